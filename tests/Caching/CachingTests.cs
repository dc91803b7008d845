using System;
using System.IO;
using System.Threading;
using System.Web.Caching;
using System.Xml;
using VelveTia.Caching;
using VelveTia.Caching.Caches;
using VelveTia.Caching.Config;
using Xunit;

namespace VelveTia.Tests.Caching
{
    public class CachingTests
    {
        /// <summary>
        /// A fresh Guid per run keeps the log assertions to what this run wrote.
        /// </summary>
        private static readonly string LogPath = Path.Combine(Path.GetTempPath(), "velvetia-caching-" + Guid.NewGuid().ToString("N"));

        private static XmlCachingConfig Build(string caches)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<VelveTia.Caching><Global IsLog=\"true\" InnerLogPath=\"" + LogPath + "\" /><Caches>" + caches + "</Caches></VelveTia.Caching>");
            return new XmlCachingConfig(doc.DocumentElement);
        }

        private static ICache Cache(string type)
        {
            // Redis gets port 6379 and any other type gets 11211. The node is named C, so the pool
            // key is c.
            return Build("<cache name=\"C\" type=\"" + type + "\" server=\"127.0.0.1:" + (type == "redis" ? 6379 : 11211) + "\" />").CachePool["c"];
        }

        [Fact]
        public void CachePoolHoldsOneCachePerNamedNodeAndLogsUnknownType()
        {
            XmlCachingConfig config = Build("<cache name=\"One\" type=\"runtime\" /><cache name=\"Two\" type=\"runtime\" /><cache name=\"Bad\" type=\"nosuch\" />");

            Assert.Equal("One", ((RunTimeCache)config.CachePool["one"]).CacheName);
            Assert.Equal("Two", ((RunTimeCache)config.CachePool["two"]).CacheName);
            // An unknown type still takes a slot in the pool, holding null, and is reported in
            // VelveTia.Caching.log under LogPath.
            Assert.Null(config.CachePool["bad"]);
            Assert.Contains("无效缓存类型 [Name=Bad] [Type=nosuch]", File.ReadAllText(Path.Combine(LogPath, "VelveTia.Caching.log")));
        }

        [Theory]
        [InlineData("runtime")]
        [InlineData("redis")]
        [InlineData("memcache")]
        public void SetGetInitAndRemove(string type)
        {
            ICache cache = Cache(type);
            string key = type + Guid.NewGuid().ToString("N");

            Assert.True(cache.Set(key, "value"));
            Assert.Equal("value", cache.Get<string>(key));
            Assert.True(cache.Set(key + "m", "minutes", 5));
            Assert.Equal("minutes", cache.Get<string>(key + "m"));

            int calls = 0;
            Func<string> init = () => { calls++; return "made"; };
            // The second call must find the cached value, so the factory runs exactly once.
            Assert.Equal("made", cache.Get(key + "i", init));
            Assert.Equal("made", cache.Get(key + "i", init));
            Assert.Equal(1, calls);
            // A missing key reads as default(T), which is 0 for int. The overload with a factory
            // then stores and returns 7.
            Assert.Equal(0, cache.Get<int>(key + "n"));
            Assert.Equal(7, cache.Get(key + "n", () => 7));

            Assert.True(cache.Remove(key));
            Assert.Null(cache.Get<string>(key));
        }

        [Fact]
        public void RunTimeCacheRefreshesThroughUpdateCallback()
        {
            // A program of its own, so that the runtime cache holds no items of other tests.
            object seen = Isolated.Run(Isolated.NewProgram(), () =>
            {
                RunTimeCache cache = (RunTimeCache)Cache("runtime");
                ManualResetEvent called = new ManualResetEvent(false);
                CacheItemUpdateCallback callback = (string k, CacheItemUpdateReason reason, out object item, out CacheDependency dependency, out DateTime absolute, out TimeSpan sliding) =>
                {
                    item = "refreshed";
                    dependency = null;
                    absolute = DateTime.Now.AddMinutes(1);
                    sliding = System.Web.Caching.Cache.NoSlidingExpiration;
                    called.Set();
                };
                cache.Set("refresh", "first", 1, callback);
                // The wait allows up to 110 seconds for the cache to invoke the callback. The 200
                // ms pause gives the refreshed item time to be stored before it is read.
                bool refreshed = called.WaitOne(TimeSpan.FromSeconds(110));
                Thread.Sleep(200);
                Isolated.Result(refreshed + ":" + cache.Get<string>("refresh"));
            });

            // The string carries both facts out of the isolated program: that the callback ran,
            // and the value read afterwards.
            Assert.Equal("True:refreshed", seen);
        }

        public class Item
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        [Fact]
        public void RedisQueuesSortedSetsAndHashesGiveTheirCodes()
        {
            IRedis redis = (IRedis)Cache("redis");
            string id = Guid.NewGuid().ToString("N");

            Assert.True(redis.Set("obj" + id, new Item { Name = "a", Count = 2 }));
            Assert.Equal(2, redis.Get<Item>("obj" + id).Count);
            Assert.True(redis.Exists("obj" + id));
            Assert.False(redis.Exists("none" + id));

            Assert.Equal(1, redis.Push("q" + id, new Item { Name = "first" }));
            // Push accepts an object to serialize or a ready JSON string and returns the new
            // length. Pop is first in, first out, and gives null on an empty queue.
            Assert.Equal(2, redis.Push("q" + id, "{\"Name\":\"second\"}"));
            Assert.Equal("first", redis.Pop<Item>("q" + id).Name);
            Assert.Equal("{\"Name\":\"second\"}", redis.Pop("q" + id));
            Assert.Null(redis.Pop("q" + id));

            string set = "z" + id;
            // ZCARD gives -1 for a key that does not exist, and -2 for a key that holds another
            // type, as the object key below shows.
            Assert.Equal(-1, redis.ZCARD(set));
            // ZADD gives 1 when the member is new and 2 when it only updates an existing score.
            Assert.Equal(1, redis.ZADD(set, "a", 5));
            Assert.Equal(1, redis.ZADD(set, "b", 1));
            Assert.Equal(2, redis.ZADD(set, "a", 7));
            Assert.Equal(2, redis.ZCARD(set));
            Assert.Equal(7, redis.ZSCORE(set, "a"));
            // ZSCORE gives -9999 for a missing member, and ZINCRBY gives -1 rather than creating
            // it. For a, 7 plus 3 gives 10.
            Assert.Equal(-9999, redis.ZSCORE(set, "none"));
            Assert.Equal(10, redis.ZINCRBY(set, "a", 3));
            Assert.Equal(-1, redis.ZINCRBY(set, "none", 3));
            // ZRANGE orders by ascending score, so b (1) comes before a (10). ZREVRANGE with
            // withScores returns the top member's score.
            Assert.Equal(new[] { "b", "a" }, redis.ZRANGE(set, 0, -1).ConvertAll(m => m.Member));
            Assert.Equal(10, redis.ZREVRANGE(set, 0, 0, true)[0].Score);
            // ZREM gives 1 when it removes the member and 2 when the member is already gone.
            Assert.Equal(1, redis.ZREM(set, "a"));
            Assert.Equal(2, redis.ZREM(set, "a"));
            Assert.Equal(-2, redis.ZCARD("obj" + id));

            string hash = "h" + id;
            // HDel gives 2 when the hash does not exist, 1 after deleting a field, and 0 when the
            // field is missing.
            Assert.Equal(2, redis.HDel(hash, "f"));
            Assert.Equal(1, redis.HSet(hash, "f", "abc"));
            Assert.Equal(1, redis.HSet(hash, "g", new Item { Name = "x" }));
            Assert.Equal("abc", redis.HGet(hash, "f"));
            Assert.Equal("x", redis.HGet<Item>(hash, "g").Name);
            // HLen here equals the summed value lengths: 3 for abc plus 22 for the Item's JSON,
            // with Count serialized as 0, giving 25.
            Assert.Equal(3 + "{\"Name\":\"x\",\"Count\":0}".Length, redis.HLen(hash));
            Assert.Equal(1, redis.HDel(hash, "f"));
            Assert.Equal(0, redis.HDel(hash, "f"));
            // HSet on a key that holds a plain value gives -1.
            Assert.Equal(-1, redis.HSet("obj" + id, "f", "v"));
        }
    }
}
