namespace VelveTia.Caching.Caches
{
    /// <summary>
    /// 缓存基类
    /// </summary>
    public abstract class CacheBase
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="cacheName">缓存名字</param>
        protected CacheBase(string cacheName)
        {
            CacheName = cacheName;
        }

        /// <summary>
        /// 缓存名字
        /// </summary>
        public string CacheName { get; private set; }
    }
}
