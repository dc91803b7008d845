/*
 * Holds the shared state and caching rules for log targets. InitBaseProperty parses the string
 * settings from configuration. CheckLogCache then decides for each entry whether the derived
 * target should send now or keep buffering, using up to three limits: cached characters, cached
 * entries and seconds since the last flush. RemoveCache empties the buffer and restarts both the
 * count and the timer after a send. Derived targets call these methods while holding LockObj.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using VelveTia.Logging.Layout;

namespace VelveTia.Logging.Target
{
    /// <summary>
    /// 目标基类
    /// </summary>
    public abstract class TargetBase
    {
        #region 成员变量
        /// <summary>
        /// 是否写入日志
        /// </summary>
        protected bool _IsLog;
        /// <summary>
        /// 是否异步写入
        /// </summary>
        protected bool _IsAsyn;
        /// <summary>
        /// 目标类的名称
        /// </summary>
        protected string _Name;
        /// <summary>
        /// 目标类型
        /// </summary>
        protected string _TargetType;
        /// <summary>
        /// 布局
        /// </summary>
        protected string _Layout;
        /// <summary>
        /// 单次日志存储量限制
        /// </summary>
        protected int _LimitLogSize;
        /// <summary>
        /// 缓存日志
        /// </summary>
        protected StringBuilder _CacheString;
        /// <summary>
        /// 缓存日志条目限制
        /// </summary>
        protected int _LimitLogCount;
        /// <summary>
        /// 缓存日志条目数
        /// </summary>
        protected int _CacheLogCount;
        /// <summary>
        /// 缓存日志时间限制
        /// </summary>
        protected int _LimitLogTimeTick;
        /// <summary>
        /// 上次的缓存时间
        /// </summary>
        protected DateTime _CacheLogTimeTick;
        /// <summary>
        /// 文件编码
        /// </summary>
        protected string _Encode;

        #endregion

        #region 属性

        /// <summary>
        /// 是否写入日志
        /// </summary>
        public bool IsLog
        {
            get
            {
                return _IsLog;
            }
            set
            {
                _IsLog = value;
            }
        }

        /// <summary>
        /// 是否异步写入
        /// </summary>
        public bool IsAsyn
        {
            get
            {
                return _IsAsyn;
            }
            set
            {
                _IsAsyn = value;
            }
        }

        /// <summary>
        /// 目标类的名称
        /// </summary>
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }

        /// <summary>
        /// 目标类型
        /// </summary>
        public string TargetType
        {
            get
            {
                return _TargetType;
            }

            set
            {
                _TargetType = value;
            }
        }

        /// <summary>
        /// 布局
        /// </summary>
        public string Layout
        {
            get
            {
                return _Layout;
            }

            set
            {
                _Layout = value;
            }
        }

        /// <summary>
        /// 单次日志存储量限制
        /// </summary>
        public int LimitLogSize
        {
            get
            {
                return _LimitLogSize;
            }
            set
            {
                // Values above 104,857,600 (100 × 1024 × 1024) are ignored and the previous limit
                // stays, whereas LimitLogCount and LimitLogTimeTick clamp to their maximum.
                if (value > 1024 * 1024 * 100)
                {
                    return;
                }
                _LimitLogSize = value;
            }
        }

        /// <summary>
        /// 缓存日志
        /// </summary>
        protected StringBuilder CacheString
        {
            get
            {
                return _CacheString;
            }

            set
            {
                _CacheString = value;
            }
        }

        /// <summary>
        /// 缓存日志条目限制
        /// </summary>
        public int LimitLogCount
        {
            get
            {
                return _LimitLogCount;
            }
            set
            {
                // Counts above 10000 are stored as 10000; zero or less means CheckLogCache applies
                // no count limit.
                if (value > 10000)
                {
                    _LimitLogCount = 10000;
                    return;
                }
                _LimitLogCount = value;
            }
        }

        /// <summary>
        /// 缓存日志条目数
        /// </summary>
        protected int CacheLogCount
        {
            get
            {
                return _CacheLogCount;
            }
            set
            {
                _CacheLogCount = value;
            }
        }

        /// <summary>
        /// 缓存日志时间限制
        /// </summary>
        public int LimitLogTimeTick
        {
            get
            {
                return _LimitLogTimeTick;
            }
            set
            {
                // The limit is in seconds and is capped at 86400, one day.
                if (value > 60 * 60 * 24)
                {
                    _LimitLogTimeTick = 60 * 60 * 24;
                    return;
                }
                _LimitLogTimeTick = value;
            }
        }

        /// <summary>
        /// 上次的缓存时间
        /// </summary>
        protected DateTime CacheLogTimeTick
        {
            get
            {
                return _CacheLogTimeTick;
            }
            set
            {
                _CacheLogTimeTick = value;
            }
        }

        /// <summary>
        /// 文件编码
        /// </summary>
        public string Encode
        {
            get
            {
                return _Encode;
            }
            set
            {
                _Encode = value;
            }
        }


        #endregion

        #region 方法

        /// <summary>
        /// 移除缓存内容
        /// </summary>
        protected void RemoveCache()
        {
            //清除缓存
            this.CacheString.Remove(0, this.CacheString.Length);
            // Resetting the timestamp restarts the time window, so LimitLogTimeTick is measured
            // from the last flush rather than from the first cached entry.
            this.CacheLogCount = 0;
            this.CacheLogTimeTick = DateTime.Now;
        }

        /// <summary>
        /// 初始化参数
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="isLog">是否写入日志</param>
        /// <param name="isAsyn">是否异步写入</param>
        /// <param name="targetType">类型</param>
        /// <param name="layout">Layout</param>
        /// <param name="encode">编码</param>
        /// <param name="limitLogSize">单次存储限制</param>
        /// <param name="limitLogCount">缓存日志条数限制</param>
        /// <param name="limitLogTimeTick">缓存</param>
        protected void InitBaseProperty(string name, string isLog, string isAsyn, string targetType, string layout, string encode, string limitLogSize, string limitLogCount, string limitLogTimeTick)
        {
            // These settings are written straight to the fields, so the caps in the LimitLog
            // setters do not apply to configured values.
            this._Name = string.IsNullOrEmpty(name) ? "File" : name;
            // Logging stays on unless isLog is "false" in any letter case; isAsyn works the other
            // way and is on only for "true".
            this._IsLog = isLog.ToLower() == "false" ? false : true;
            this._IsAsyn = isAsyn.ToLower() == "true" ? true : false;
            this._TargetType = targetType;
            this._Layout = layout;
            // Without an encode setting, the web name of the platform default encoding is used;
            // derived targets later pass this name to Encoding.GetEncoding.
            this._Encode = string.IsNullOrEmpty(encode) ? Encoding.Default.WebName : encode;

            // An empty limit means 0, which disables that limit. Non-numeric text makes int.Parse
            // throw FormatException, and construction fails.
            this._LimitLogSize = string.IsNullOrEmpty(limitLogSize) ? 0 : int.Parse(limitLogSize);
            this._CacheString = new StringBuilder();
            this._LimitLogCount = string.IsNullOrEmpty(limitLogCount) ? 0 : int.Parse(limitLogCount);
            this._CacheLogCount = 0;
            this._LimitLogTimeTick = string.IsNullOrEmpty(limitLogTimeTick) ? 0 : int.Parse(limitLogTimeTick);
            this._CacheLogTimeTick = DateTime.Now;
        }

        /// <summary>
        /// 检查记录是否强制写入日志
        /// </summary>
        /// <param name="logValue">日志记录</param>
        /// <param name="layout">Logger传过来的Layout（级别的，否则Logger的），目标自身的Layout为空时才用它</param>
        /// <param name="logContent">处理后的日志内容(Layout)</param>
        /// <returns>true:强制写入所有日志  false:未满足强制要求，继续缓存</returns>
        protected bool CheckLogCache(string logValue, string layout, out string logContent)
        {
            // The target's own Layout wins; the caller's layout is only the fallback.
            layout = string.IsNullOrEmpty(this.Layout) ? layout : this.Layout; //当this.Layout为空的时候取Logger传过来的Layout
            logContent = LayoutParser.CompileLayout(layout);
            // With no layout at all the raw logValue is used; otherwise every {message} in the
            // compiled layout is replaced by it.
            logContent = string.IsNullOrEmpty(layout) ? logValue : logContent.Replace("{message}", logValue);
            bool isMustWrite = true;
            // With all three limits at 0 nothing is cached and the method returns true, so every
            // entry is sent on its own.
            if (this.LimitLogSize > 0 || LimitLogCount > 0 || LimitLogTimeTick > 0)//当缓存限制为0时，表示无限制
            {
                isMustWrite = false; //先设置为false
                this.CacheString.Append(logContent);//填充cache
                // Example with LimitLogCount 3 and the other limits at 0: entries a and b are
                // appended with a newline after each and return false. Entry c brings the count to
                // 3 and returns true, with the cache holding a, newline, b, newline, c.
                if (LimitLogSize > 0 && this.CacheString.Length >= this.LimitLogSize)
                {
                    isMustWrite = true; //缓存日志满足字数限制
                }
                // The count is increased only when the size limit did not already trigger;
                // RemoveCache resets it after a send either way.
                if (!isMustWrite && LimitLogCount > 0)
                {
                    this.CacheLogCount += 1; //缓存数+1
                    if (this.CacheLogCount >= this.LimitLogCount)
                    {
                        isMustWrite = true; //缓存日志满足条目限制
                    }
                }
                if (!isMustWrite && LimitLogTimeTick > 0)
                {
                    // Time is checked only when an entry arrives, so a cache whose time limit has
                    // passed is not sent until the next entry or a StrongWriteCache call.
                    if (DateTime.Now >= this.CacheLogTimeTick.AddSeconds(LimitLogTimeTick))
                    {
                        isMustWrite = true; //缓存日志满足时间限制
                    }
                }
                if (!isMustWrite)
                {
                    // The separator is appended only when buffering continues, so the method adds
                    // no trailing newline after the last entry of the text to be sent.
                    this.CacheString.Append(Environment.NewLine);//继续缓存时在条目之间加入换行
                }
            }

            return isMustWrite;
        }
        #endregion



        /// <summary>
        /// Per-target lock object that WriteTo and StrongWriteCache in EMailTarget, HttpTarget,
        /// MSMQTarget and UdpTarget take before touching the cache.
        /// </summary>
        internal object LockObj = new object();
    }
}
