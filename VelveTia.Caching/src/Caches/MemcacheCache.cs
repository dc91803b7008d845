/*
 * Stores and reads cached objects on one memcached server through an Enyim MemcachedClient, named
 * by the XML node's name attribute. The constructor builds the client once from the node's server
 * attribute, and each ICache call then goes straight to that client. Set and Remove catch
 * exceptions, log them through InnerLogger with the cache name and return false, while both Get
 * overloads let exceptions propagate to the caller.
 */
using System;
using System.Xml;
using Enyim.Caching;
using Enyim.Caching.Configuration;
using Enyim.Caching.Memcached;

namespace VelveTia.Caching.Caches
{
    /// <summary>
    /// memcached缓存
    /// </summary>
    public class MemcacheCache : CacheBase, ICache
    {
        private MemcachedClient Client;

        #region 构造函数
        /// <summary>
        /// 构造函数，server属性为memcached服务器（host:port）
        /// </summary>
        public MemcacheCache(XmlNode xml)
            : base(XmlHelper.GetNodeAttr(xml, "name"))
        {
            MemcachedClientConfiguration config = new MemcachedClientConfiguration();
            // The server attribute is passed as given in host:port form; a missing attribute
            // reaches AddServer as an empty string.
            config.AddServer(XmlHelper.GetNodeAttr(xml, "server"));
            Client = new MemcachedClient(config);
        }
        #endregion

        #region ICache 函数

        public bool Set<T>(string key, T targetObject, int cacheMinutes = 0)
        {
            try
            {
                // Zero or a negative minute count stores the item with no expiry; 30 stores it for
                // 30 minutes, and StoreMode.Set replaces any existing value.
                if (cacheMinutes <= 0)
                {
                    return Client.Store(StoreMode.Set, key, targetObject);
                }
                return Client.Store(StoreMode.Set, key, targetObject, TimeSpan.FromMinutes(cacheMinutes));
            }
            catch (Exception exception)
            {
                InnerLogger.Error("MemcacheCache->Set(" + key + ")发生异常 [Name=" + CacheName + "] Ex=" + exception.Message);
                return false;
            }
        }

        public T Get<T>(string key)
        {
            return Client.Get<T>(key);
        }

        public T Get<T>(string key, Func<T> initItemFunc, int cacheMinutes = 0)
        {
            object value;
            // TryGet separates a missing key from a stored default value; on a miss the factory
            // runs, its result is stored with the same lifetime, and that result is returned even
            // if storing failed.
            if (Client.TryGet(key, out value))
            {
                return (T)value;
            }
            T t = initItemFunc();
            //设置值
            Set(key, t, cacheMinutes);
            return t;
        }

        public bool Remove(string key)
        {
            try
            {
                // The result of Client.Remove is ignored, so removing an absent key still returns
                // true; only an exception gives false.
                Client.Remove(key);
                return true;
            }
            catch (Exception exception)
            {
                InnerLogger.Error("MemcacheCache->Remove(" + key + ")发生异常 [Name=" + CacheName + "] Ex=" + exception.Message);
                return false;
            }
        }
        #endregion
    }
}
