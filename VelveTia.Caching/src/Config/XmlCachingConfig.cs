/*
 * Builds caching settings from an XML configuration node: a GlobalConfig from the "Global" child,
 * then one ICache per "Caches/cache" child, keyed by its lowercased name. The global part runs
 * first so that the log path is set before the cache steps write to the log. ConvertXmlToCache
 * chooses the cache class from each node's "type" attribute. The parameterless constructor leaves
 * the global config null and the pool empty.
 */
using System.Collections.Generic;
using System.Xml;

namespace VelveTia.Caching.Config
{
	public class XmlCachingConfig
	{
		#region 私有成员

		private GlobalConfig _GlobalConfig;
		private Dictionary<string, ICache> _CachePool = new Dictionary<string, ICache>();
        public XmlNodeList AllCacheXmlNodeList;

		#endregion
        
		#region 构造函数 / 析构

		/// <summary>
		/// 构造函数
		/// </summary>
		public XmlCachingConfig()
		{

		}

		/// <summary>
		/// XML Config段构造函数
		/// </summary>
		/// <param name="configNode">XML Config对应的XmlNode</param>
		public XmlCachingConfig(XmlNode configNode)
			: this(configNode, string.Empty) //调用两形参构造函数构造configNode时默认将configFile设置为string.Empty
		{

		}

		/// <summary>
		/// XML Config段构造函数
		/// </summary>
		/// <param name="configNode">XML Config对应的XmlNode</param>
		/// <param name="configFile">XML配置文件的路径（如果内存加载配置文件，那么此值为String.Empty）</param>
		public XmlCachingConfig(XmlNode configNode, string configFile)
		{
			try
			{
				//Global配置项的XmlNode
				var globalXmlNode = configNode.SelectSingleNode("Global");
				// This step runs before the caches are read so that InnerLogger already has its
				// path when they log.
				ConfigureGlobalConfigFromXml(globalXmlNode);

                //所有缓存配置项的XmlNode集合
			    AllCacheXmlNodeList = configNode.SelectNodes("Caches/cache");
				ConfigureCachesFromXml(AllCacheXmlNodeList);
			}
			catch (System.Exception exception)
			{
				// Any exception from either step, including a duplicate cache name, ends setup and
				// goes to Unity.CreateException, which leaves the pool with only the caches added
				// up to that point.
				Unity.CreateException(exception.Message, exception);
			}
		}

		#endregion

		#region 属性

		/// <summary>
		/// 缓存池
		/// </summary>
		public Dictionary<string, ICache> CachePool
		{
			get { return _CachePool; }
		}

		/// <summary>
		/// 全局配置对象
		/// </summary>
		public GlobalConfig GlobalConfig
		{
			get { return _GlobalConfig; }
		}

		#endregion

		#region 私有函数

		/// <summary>
		/// 从Xml中配置Global对象
		/// </summary>
		/// <param name="node">Global节点对象</param>
		private void ConfigureGlobalConfigFromXml(XmlNode node)
		{
			if (node != null)
			{
				_GlobalConfig = new GlobalConfig(node);
				//日志
				if (_GlobalConfig.IsLog)
				{
					// The log path is set only when IsLog is true.
					InnerLogger.InnerLogPath = _GlobalConfig.InnerLogPath;
				}

				InnerLogger.Info("*******************New Begin***********************");
				InnerLogger.Info("VelveTia.Caching初始化配置开始");
				InnerLogger.Info("初始化全局配置对象成功");
			}
			else
			{
				// When the Global node is missing, the defaults do not throw exceptions and do not
				// log.
				_GlobalConfig = new GlobalConfig
				{
					ThrowException = false,
					IsLog = false,
					InnerLogPath = ""
				};
				InnerLogger.Info("初始化全局配置对象失败，启用默认配置 [EX=未发现Global配置项!]");
			}
		}

		/// <summary>
		/// 从Xml中配置Cache集合
		/// </summary>
		/// <param name="nodeList">XmlNodeList对象</param>
		private void ConfigureCachesFromXml(XmlNodeList nodeList)
		{
            InnerLogger.Info("开始初始化缓存对象");

			if (nodeList != null)
			{
				var nodeName = string.Empty;
				foreach (XmlNode node in nodeList)
				{
					// Names are stored in lowercase, so name="UserCache" becomes the key
					// "usercache".
					nodeName = XmlHelper.GetNodeAttr(node, "name").ToLower();
					// Nodes with no name are skipped.
					if (!string.IsNullOrEmpty(nodeName))
					{
						// A repeated name makes Dictionary.Add throw, and an unknown type adds a
						// null value to the pool.
						_CachePool.Add(nodeName, ConvertXmlToCache(node));
					}
				}

				InnerLogger.Info("初始化缓存对象成功 [CachesCount=" + _CachePool.Count + "]");
			}
			else
			{
                InnerLogger.Warn("初始化缓存对象失败 [EX=XmlNodeList is no childNode!]");
			}
		}

		#endregion

		#region 内部函数

		/// <summary>
		/// XmlNode转换成缓存对象
		/// </summary>
		/// <param name="xmlNode">XmlNode对象</param>
		/// <returns>ICache</returns>
		internal static ICache ConvertXmlToCache(XmlNode xmlNode)
		{
			ICache cache;
			try
			{
				// Type matching ignores case, so "Redis" and "redis" both create a RedisCache.
				switch (XmlHelper.GetNodeAttr(xmlNode,"type").ToLower())
				{
					case "runtime":
						cache = new Caches.RunTimeCache(xmlNode);
						break;
					case "redis":
						cache = new Caches.RedisCache(xmlNode);
						break;
					case "memcache":
						cache = new Caches.MemcacheCache(xmlNode);
						break;
					default:
                        InnerLogger.Error("初始化缓存对象警告：无效缓存类型 [Name=" + XmlHelper.GetNodeAttr(xmlNode,"name") + "] [Type=" + XmlHelper.GetNodeAttr(xmlNode, "type") + "]");
						// An unknown type gives null, which the caller still adds to the pool.
						cache = null;
						break;
				}
			}
			catch(System.Exception exception)
			{
                InnerLogger.Error("初始化缓存目标发生异常 [Name=" + XmlHelper.GetNodeAttr(xmlNode, "name") + "] [Type=" + XmlHelper.GetNodeAttr(xmlNode, "type") + "] 异常信息：[" + exception.ToString() + "]");
				// Exceptions thrown while building a cache are logged with the full exception
				// text, and null is returned instead of the exception being passed on.
				return null;
			}
			return cache;
		}

		#endregion
	}
}
