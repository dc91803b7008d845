/*
 * Stores, reads and removes objects in the ASP.NET process-wide runtime cache, under a cache name
 * read from an XML node or passed in directly. Every instance writes to the same
 * HttpRuntime.Cache, so the cache name only labels log messages and does not separate keys. Both
 * Set overloads turn a minute count into an absolute expiry, and the loading Get stores whatever
 * its factory builds through the simpler Set. Set and Remove catch exceptions, log them and return
 * false.
 */
using System;
using System.Web;
using System.Web.Caching;
using System.Xml;

namespace VelveTia.Caching.Caches
{
    public class RunTimeCache : CacheBase, ICache, IRunTime
    {
        /// <summary>
        /// Holds the shared HttpRuntime.Cache, so two instances with different names that use the
        /// key "user" overwrite each other's entry.
        /// </summary>
        private System.Web.Caching.Cache SysCache = System.Web.HttpRuntime.Cache;

        #region 构造函数
        /// <summary>
        /// The cache name comes from the node's "name" attribute.
        /// </summary>
        public RunTimeCache(XmlNode xml)
            : base(XmlHelper.GetNodeAttr(xml, "name"))
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="name">缓存名字</param>
        public RunTimeCache(string name)
            : base(name)
        {

        }
        #endregion


        #region  ICache 函数

        /// <summary>
        /// 检索
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="key">Key</param>
        /// <param name="targetObject">目标对象</param>
        /// <param name="cacheMinutes">说明：绝对过期分钟数,为0则表示永不过期</param>
        /// <returns>True/False</returns>
        public bool Set<T>(string key, T targetObject, int cacheMinutes = 0)
        {
            bool rslt;
            try
            {
                // Zero and negative minutes both mean no expiry; for example, 5 makes the entry
                // expire five minutes after now.
                if (cacheMinutes <= 0)
                {
                    // TimeSpan.Zero turns off sliding expiration, and High priority makes the
                    // runtime less likely to drop the item under memory pressure.
                    SysCache.Insert(key, targetObject, null, System.Web.Caching.Cache.NoAbsoluteExpiration, TimeSpan.Zero, CacheItemPriority.High, null);
                }
                else
                {
                    SysCache.Insert(key, targetObject, null, DateTime.Now.AddMinutes(cacheMinutes), TimeSpan.Zero, CacheItemPriority.High, null);
                }
                rslt = true;
            }
            catch (Exception exception)
            {
                InnerLogger.Error("RunTimeCache->Set(" + key + ")发生异常 [Name=" + CacheName + "] Ex=" + exception.Message);
                rslt = false;
            }
            return rslt;
        }
        /// <summary>
        /// 根据key设置缓存
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="key">Key</param>
        /// <param name="targetObject">目标对象</param>
        /// <param name="cacheMinutes">说明：绝对过期分钟数,为0则表示永不过期</param>
        /// <param name="updateCallBack">缓存过时 更新 回调函数 public T func()--> func()</param>
        public bool Set<T>(string key, T targetObject, int cacheMinutes, CacheItemUpdateCallback updateCallBack)
        {

            bool rslt;
            try
            {
                // With no expiry the item never becomes stale, so updateCallBack is dropped in
                // this branch.
                if (cacheMinutes <= 0)
                {
                    //永不过期：不会过时，也就不需要更新回调
                    SysCache.Insert(key, targetObject, null, System.Web.Caching.Cache.NoAbsoluteExpiration, TimeSpan.Zero, CacheItemPriority.High, null);
                }
                else
                {
                    //缓存有效时间
                    SysCache.Insert(key, targetObject, null, DateTime.Now.AddMinutes(cacheMinutes), TimeSpan.Zero, updateCallBack);
                }
                rslt = true;
            }
            catch (Exception exception)
            {
                InnerLogger.Error("RunTimeCache->Set(" + key + ")发生异常 [Name=" + CacheName + "] Ex=" + exception.Message);
                rslt = false;
            }
            return rslt;

        }


        /// <summary>
        /// 根据key获取对象
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="key">Key</param>
        /// <returns></returns>
        public T Get<T>(string key)
        {
            var item = SysCache.Get(key);
            // A missing key gives default(T), so Get<int> returns 0 for both a missing key and a
            // stored 0; a stored object of another type throws InvalidCastException here, which is
            // not caught.
            return item == null ? default(T) : (T)item;
        }

        /// <summary>
        /// 根据key获取对象,如果null则初始化
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="key">Key</param>
        /// <param name="initItemFunc">Func<T></param>
        /// <param name="cacheMinutes">0 永不过期</param>
        /// <returns></returns>
        public T Get<T>(string key, Func<T> initItemFunc, int cacheMinutes = 0)
        {
            var item = SysCache.Get(key);
            var t = item == null ? default(T) : (T)item;
            // Lookup and store are separate calls, so callers that ask for the same missing key at
            // the same time may each run initItemFunc.
            if (item == null)
            {
                // The result of Set is not checked, so a value that fails to store is still
                // returned to the caller.
                t = initItemFunc();
                //设置值
                Set(key, t, cacheMinutes);
            }
            return t;
        }

        /// <summary>
        /// 根据key移出对象
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns></returns>
        public bool Remove(string key)
        {
            try
            {
                // A missing key does not throw, so Remove returns true whether or not anything was
                // removed.
                SysCache.Remove(key);
                return true;
            }
            catch (Exception exception)
            {
                InnerLogger.Error("RunTimeCache->Remove(" + key + ")发生异常 [Name=" + CacheName + "] Ex=" + exception.Message);
                return false;
            }
        }
        #endregion

    }
}
