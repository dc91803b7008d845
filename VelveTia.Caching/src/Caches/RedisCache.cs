/*
 * Wraps a StackExchange.Redis connection as a named cache, a first-in first-out queue store, a
 * sorted-set store and a hash store, with objects saved as JavaScriptSerializer JSON text. The
 * connection is opened once in the constructor and every call reaches the database through the Db
 * property. ToJson and FromJson convert values on the way in and out. Set, Remove, ZCARD, ZADD,
 * ZREM, ZSCORE, ZINCRBY, HSet and HDel catch exceptions, log them through LogError and report
 * failure as false or a negative code. The Get, Exists, queue, range, HGet and HLen methods let
 * exceptions propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using System.Xml;
using StackExchange.Redis;
using VelveTia.Caching.Model;

namespace VelveTia.Caching.Caches
{
    /// <summary>
    /// Redis缓存，对象以JSON保存
    /// </summary>
    public class RedisCache : CacheBase, ICache, IRedis
    {
        private ConnectionMultiplexer Connection;

        #region 构造函数
        /// <summary>
        /// 构造函数，server属性为Redis服务器（host:port）
        /// </summary>
        public RedisCache(XmlNode xml)
            : base(XmlHelper.GetNodeAttr(xml, "name"))
        {
            Connection = ConnectionMultiplexer.Connect(XmlHelper.GetNodeAttr(xml, "server"));
        }
        #endregion

        private IDatabase Db
        {
            // GetDatabase is called on every access and, with no argument, selects the default
            // database of the one shared multiplexer.
            get { return Connection.GetDatabase(); }
        }

        private static string ToJson<T>(T targetObject)
        {
            return new JavaScriptSerializer().Serialize(targetObject);
        }

        private static T FromJson<T>(RedisValue value)
        {
            // A null RedisValue, as for a missing key, an empty list or an absent hash field, maps
            // to default(T) without calling the serializer.
            return value.IsNull ? default(T) : new JavaScriptSerializer().Deserialize<T>(value);
        }

        private void LogError(string method, string key, Exception exception)
        {
            InnerLogger.Error("RedisCache->" + method + "(" + key + ")发生异常 [Name=" + CacheName + "] Ex=" + exception.Message);
        }

        #region ICache 函数

        public bool Set<T>(string key, T targetObject, int cacheMinutes = 0)
        {
            try
            {
                // A minute count of zero or less passes a null expiry so the key never expires;
                // StringSet overwrites any existing value.
                return Db.StringSet(key, ToJson(targetObject), cacheMinutes <= 0 ? (TimeSpan?)null : TimeSpan.FromMinutes(cacheMinutes));
            }
            catch (Exception exception)
            {
                LogError("Set", key, exception);
                return false;
            }
        }

        public T Get<T>(string key)
        {
            return FromJson<T>(Db.StringGet(key));
        }

        public bool Exists(string key)
        {
            return Db.KeyExists(key);
        }

        public T Get<T>(string key, Func<T> initItemFunc, int cacheMinutes = 0)
        {
            RedisValue value = Db.StringGet(key);
            // Only a missing key runs the factory; its result is stored with the given lifetime
            // and returned even if storing fails, because Set only logs the error.
            if (value.IsNull)
            {
                T t = initItemFunc();
                //设置值
                Set(key, t, cacheMinutes);
                return t;
            }
            return FromJson<T>(value);
        }

        public bool Remove(string key)
        {
            try
            {
                Db.KeyDelete(key);
                return true;
            }
            catch (Exception exception)
            {
                LogError("Remove", key, exception);
                return false;
            }
        }
        #endregion

        #region 队列

        /// <summary>
        /// Values are appended on the right and taken from the left, so the list behaves as a
        /// first-in first-out queue; the return value is the list length after the push, e.g. 1 for
        /// the first item of a new queue.
        /// </summary>
        public int Push<T>(string queueId, T value)
        {
            return Push(queueId, ToJson(value));
        }

        public int Push(string queueId, string value)
        {
            return (int)Db.ListRightPush(queueId, value);
        }

        public T Pop<T>(string queueId)
        {
            return FromJson<T>(Db.ListLeftPop(queueId));
        }

        public string Pop(string queueId)
        {
            return Db.ListLeftPop(queueId);
        }
        #endregion

        #region 有序集合

        public int ZCARD(string setid)
        {
            try
            {
                // Returns -1 when the set key does not exist, -2 on an exception, and otherwise
                // the member count.
                if (!Db.KeyExists(setid))
                {
                    return -1;
                }
                return (int)Db.SortedSetLength(setid);
            }
            catch (Exception exception)
            {
                LogError("ZCARD", setid, exception);
                return -2;
            }
        }

        public int ZADD(string setid, string member, int score)
        {
            try
            {
                // SortedSetAdd is true only for a new member, giving 1; an existing member gets
                // its score updated, and a second read returns 2 when the score now equals the
                // given one, otherwise 0; -1 means an exception.
                if (Db.SortedSetAdd(setid, member, score))
                {
                    return 1;
                }
                return Db.SortedSetScore(setid, member) == score ? 2 : 0;
            }
            catch (Exception exception)
            {
                LogError("ZADD", setid, exception);
                return -1;
            }
        }

        public int ZREM(string setid, string member)
        {
            try
            {
                // Returns 1 when the member was removed, 2 when it was not present, and -1 on an
                // exception.
                return Db.SortedSetRemove(setid, member) ? 1 : 2;
            }
            catch (Exception exception)
            {
                LogError("ZREM", setid, exception);
                return -1;
            }
        }

        public double ZSCORE(string setid, string member)
        {
            try
            {
                // -9999 stands for a missing member or set as well as for an exception, so a real
                // score of -9999 cannot be told apart from these cases.
                return Db.SortedSetScore(setid, member) ?? -9999;
            }
            catch (Exception exception)
            {
                LogError("ZSCORE", setid, exception);
                return -9999;
            }
        }

        public double ZINCRBY(string setid, string member, int increment)
        {
            try
            {
                // The score is read first so that a missing member is not created by the
                // increment, giving -1; -2 means an exception; otherwise the new score is
                // returned, e.g. 5 increased by 3 gives 8.
                if (Db.SortedSetScore(setid, member) == null)
                {
                    return -1;
                }
                return Db.SortedSetIncrement(setid, member, increment);
            }
            catch (Exception exception)
            {
                LogError("ZINCRBY", setid, exception);
                return -2;
            }
        }

        public List<SortedSetMemberInfo> ZRANGE(string setid, int start, int stop, bool withScore = false)
        {
            return Range(setid, start, stop, withScore, Order.Ascending);
        }

        public List<SortedSetMemberInfo> ZREVRANGE(string setid, int start, int stop, bool withScore = false)
        {
            return Range(setid, start, stop, withScore, Order.Descending);
        }

        /// <summary>
        /// start and stop are inclusive ranks, counted from the end when negative as in Redis, so 0
        /// and -1 return the whole set; without scores only Member is filled and Score stays 0.
        /// </summary>
        private List<SortedSetMemberInfo> Range(string setid, int start, int stop, bool withScore, Order order)
        {
            if (withScore)
            {
                return Db.SortedSetRangeByRankWithScores(setid, start, stop, order)
                    .Select(entry => new SortedSetMemberInfo { Member = entry.Element, Score = entry.Score }).ToList();
            }
            return Db.SortedSetRangeByRank(setid, start, stop, order)
                .Select(member => new SortedSetMemberInfo { Member = member }).ToList();
        }
        #endregion

        #region Hash

        public int HSet<T>(string hashId, string field, T value)
        {
            return HSet(hashId, field, ToJson(value));
        }

        public int HSet(string hashId, string field, string value)
        {
            try
            {
                // HashSet overwrites an existing field, so 1 is returned for both new and updated
                // fields; -1 means an exception.
                Db.HashSet(hashId, field, value);
                return 1;
            }
            catch (Exception exception)
            {
                LogError("HSet", hashId, exception);
                return -1;
            }
        }

        public T HGet<T>(string hashId, string field)
        {
            return FromJson<T>(Db.HashGet(hashId, field));
        }

        public string HGet(string hashId, string field)
        {
            return Db.HashGet(hashId, field);
        }

        public int HDel(string hashId, string field)
        {
            try
            {
                // Returns 2 when the hash key does not exist, 1 when the field was deleted, 0 when
                // the hash lacks that field, and -1 on an exception.
                if (!Db.KeyExists(hashId))
                {
                    return 2;
                }
                return Db.HashDelete(hashId, field) ? 1 : 0;
            }
            catch (Exception exception)
            {
                LogError("HDel", hashId, exception);
                return -1;
            }
        }

        public int HLen(string hashId)
        {
            // Sums RedisValue.Length() over every value in the hash, e.g. values "ab" and "cde"
            // give 5; all values are loaded to compute it.
            return (int)Db.HashValues(hashId).Sum(value => value.Length());
        }
        #endregion
    }
}
