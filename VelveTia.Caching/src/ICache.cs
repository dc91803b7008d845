using System;
using System.Collections.Generic;
using System.Web.Caching;
using VelveTia.Caching.Model;

namespace VelveTia.Caching
{
	public interface ICache
	{
        /// <summary>
        /// 根据key插入对象
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="key">Key</param>
        /// <param name="targetObject">目标对象</param>
        /// <param name="cacheMinutes">说明：绝对过期分钟数,为0则表示永不过期</param>
        /// <returns></returns>
        bool Set<T>(string key, T targetObject, int cacheMinutes = 0);

        /// <summary>
        /// 根据key获取对象
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="key">Key</param>
        /// <returns></returns>
        T Get<T>(string key);

        /// <summary>
        /// 根据key获取对象,如果null则初始化
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="key">Key</param>
        /// <param name="initItemFunc">Func<T></param>
        /// <param name="cacheMinutes">0 永不过期</param>
        /// <returns></returns>
        T Get<T>(string key, Func<T> initItemFunc, int cacheMinutes = 0);


        /// <summary>
        /// 根据key移出对象
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns></returns>
        bool Remove(string key);
	}

    public interface IRedis
    {
        /// <summary>
        /// 根据key插入对象
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="key">Key</param>
        /// <param name="targetObject">目标对象</param>
        /// <param name="cacheMinutes">说明：绝对过期分钟数,为0则表示永不过期</param>
        /// <returns></returns>
        bool Set<T>(string key, T targetObject, int cacheMinutes = 0);

        /// <summary>
        /// 根据key获取对象
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="key">Key</param>
        /// <returns></returns>
        T Get<T>(string key);

        /// <summary>
        /// 根据key判断是否存在对象
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns></returns>
        bool Exists(string key);

        /// <summary>
        /// 根据key获取对象,如果null则初始化
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="key">Key</param>
        /// <param name="initItemFunc">Func<T></param>
        /// <param name="cacheMinutes">0 永不过期</param>
        /// <returns></returns>
        T Get<T>(string key, Func<T> initItemFunc, int cacheMinutes = 0);

        /// <summary>
        /// 设置队列（List）中的值 
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="queueId">队列的ID</param>
        /// <param name="value">队列的值</param>
        /// <returns>当前队列的长度</returns>
        int Push<T>(string queueId, T value);

        /// <summary>
        /// 设置队列（List）中的值 
        /// </summary>
        /// <param name="queueId">队列的ID</param>
        /// <param name="value">队列的值</param>
        /// <returns>当前队列的长度</returns>
        int Push(string queueId, string value);

        /// <summary>
        /// 获取队列中第一个值
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="queueId">队列的ID</param>
        /// <returns></returns>
        T Pop<T>(string queueId);

        /// <summary>
        /// 获取队列中第一个值
        /// </summary>
        /// <param name="queueId"></param>
        /// <returns></returns>
        string Pop(string queueId);

        /// <summary>
        /// 根据key移出对象
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns></returns>
        bool Remove(string key);

        /// <summary>
        /// 获取有序集合的成员数
        /// </summary>
        /// <param name="setid">有序集合的Id</param>
        /// <returns>-1-不存在的有序集合 -2-未知异常</returns>
        int ZCARD(string setid);

        /// <summary>
        /// 添加有序集合成员，如果成员已存在则更新score值
        /// </summary>
        /// <param name="setid">有序集合的ID</param>
        /// <param name="member">成员</param>
        /// <param name="score">成员在有序集合里的排序值</param>
        /// <returns>1-成功 2-成功(已存在成员,score更新) 0-失败 -1-未知异常</returns>
        int ZADD(string setid,string member, int score);

        /// <summary>
        /// 移除有序集合成员
        /// </summary>
        /// <param name="setid">有序集合的Id</param>
        /// <param name="member">成员</param>
        /// <returns>1-成功 2-成功(不存在的成员) 0-失败 -1-未知异常</returns>
        int ZREM(string setid, string member);
        
        /// <summary>
        /// 获取有序集合成员的分数
        /// </summary>
        /// <param name="setid">有序集合的Id</param>
        /// <param name="member">成员</param>
        /// <returns>Double（-9999 不存在的成员或进程或异常）</returns>
        double ZSCORE(string setid, string member);

        /// <summary>
        /// 留意这是按score的增量来增加
        /// </summary>
        /// <param name="setid">有序集合的Id</param>
        /// <param name="member">成员</param>
        /// <param name="increment">增量</param>
        /// <returns>-1-不存在的成员或进程 -2-异常</returns>
        double ZINCRBY(string setid, string member, int increment);

        /// <summary>
        /// 返回有序集合中指定区间的成员
        /// </summary>
        /// <param name="setid">有序集合的Id</param>
        /// <param name="start">最小值</param>
        /// <param name="stop">最大值</param>
        /// <param name="withScore">是否用score排列。true-是 false-否</param>
        /// <returns>List(SortedSetMember)</returns>
        List<SortedSetMemberInfo> ZRANGE(string setid,int start,int stop,bool withScore = false);

        /// <summary>
        /// 返回有序集合中指定成员的索引
        /// </summary>
        /// <param name="setid">有序集合的Id</param>
        /// <param name="start">最大值</param>
        /// <param name="stop">最小值</param>
        /// <param name="withScore">是否用score排列。true-是 false-否</param>
        /// <returns>List(SortedSetMember)</returns>
        List<SortedSetMemberInfo> ZREVRANGE(string setid, int start, int stop, bool withScore = false);

        /// <summary>
        /// 设置Hash指定Field的值
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="hashId">HASH的Id</param>
        /// <param name="field">HASH的Field</param>
        /// <param name="value">值</param>
        /// <returns>1:设置成功 0:设置失败 -1:异常</returns>
        int HSet<T>(string hashId, string field, T value);

        /// <summary>
        /// 设置Hash指定Field的值
        /// </summary>
        /// <param name="hashId">HASH的Id</param>
        /// <param name="field">HASH的Field</param>
        /// <param name="value">值</param>
        /// <returns>1:设置成功 0:设置失败 -1:异常</returns>
        int HSet(string hashId, string field, string value);

        /// <summary>
        /// 获取Hash指定Field的值
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="hashId">HASH的Id</param>
        /// <param name="field">HASH的Field</param>
        /// <returns>值</returns>
        T HGet<T>(string hashId, string field);

        /// <summary>
        /// 获取Hash指定Field的值
        /// </summary>
        /// <param name="hashId">HASH的Id</param>
        /// <param name="field">HASH的Field</param>
        /// <returns>值</returns>
        string HGet(string hashId, string field);

        /// <summary>
        /// 删除Hash指定Field的值
        /// </summary>
        /// <param name="hashId">HASH的Id</param>
        /// <param name="field">HASH的Field</param>
        /// <returns>1成功 0不存在Field 2不存在的hash -1异常</returns>
        int HDel(string hashId, string field);

        /// <summary>
        /// 获取Hash指定key所有FiledValue(序列化)长度之和(字节数)
        /// </summary>
        /// <param name="hashId">HASH的Id</param>
        int HLen(string hashId);
    }

    public interface IRunTime
    {
        /// <summary>
        /// 根据key插入对象
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="key">Key</param>
        /// <param name="targetObject">目标对象</param>
        /// <param name="cacheMinutes">说明：绝对过期分钟数,为0则表示永不过期</param>
        /// <returns></returns>
        bool Set<T>(string key, T targetObject, int cacheMinutes = 0);

        /// <summary>
        /// 根据key插入对象
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="key">Key</param>
        /// <param name="targetObject">目标对象</param>
        /// <param name="cacheMinutes">说明：绝对过期分钟数,为0则表示永不过期</param>
        /// <param name="updateCallBack">缓存过时 更新 回调函数 public T func()--> func()</param>
        bool Set<T>(string key, T targetObject, int cacheMinutes, CacheItemUpdateCallback updateCallBack);

        /// <summary>
        /// 根据key获取对象
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="key">Key</param>
        /// <returns></returns>
        T Get<T>(string key);

        /// <summary>
        /// 根据key获取对象,如果null则初始化
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="key">Key</param>
        /// <param name="initItemFunc">Func<T></param>
        /// <param name="cacheMinutes">0 永不过期</param>
        /// <returns></returns>
        T Get<T>(string key, Func<T> initItemFunc, int cacheMinutes = 0);
        /// <summary>
        /// 根据key移出对象
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns></returns>
        bool Remove(string key);
    }
}
