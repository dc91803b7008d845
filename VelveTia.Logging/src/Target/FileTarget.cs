/*
 * Writes log text to a file whose name is a layout pattern. LayoutParser compiles that pattern
 * every time TargetWriter is read; when the result differs from the file in use, the old writer is
 * closed and a new one opened. WriteTo works under LockObj from TargetBase and asks CheckLogCache
 * whether to write now. If so, it writes the cache when non-empty, or else the single text, then
 * flushes and clears the cache. StrongWriteCache writes any leftover cache at shutdown.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using VelveTia.Logging.Config;
using VelveTia.Logging.Layout;

namespace VelveTia.Logging.Target
{
    /// <summary>
    /// 日志文件目标对象
    /// </summary>
    public class FileTarget : TargetBase, ITarget
    {
        #region 字段

        /// <summary>
        /// Created with AutoFlush off; WriteTo flushes explicitly after each write.
        /// </summary>
        private StreamWriter _TargetWriter;//输出目标对象
        private string _FileName;
        private long _FileMaxSize;
        /// <summary>
        /// 记录当前使用的文件名称，只有当当前文件名和记录的文件名不一致时，才创建新的文件
        /// </summary>
        private string _UseFileName;

        #endregion

        #region 属性

        /// <summary>
        /// 保存当前Target的日志写入对象
        /// </summary>
        public StreamWriter TargetWriter
        {
            get
            {
                string newFile = LayoutParser.CompileLayout(this.FileName);//为了保证写入到新文件中，这里的获取新文件名必须每日生命周期内检验一次
                // On the first read, _UseFileName is still null, so any compiled name differs and
                // the first branch opens the writer.
                if (newFile != this._UseFileName)
                {
                    //新文件名和当前的文件名不一致时，关闭原消息写入使用的Writer（缓存由调用者写入新文件；StrongWriteCache也经过这里，不能再调用它）
                    if (this._TargetWriter != null)
                    {
                        this._TargetWriter.Close();
                    }

                    //并建立新文件的Writer，保证写入使用的文件名时实时的，而不是在创建文件类对象之前的文件名
                    this.CreateWriter();
                }
                else
                {
                    // Same file but no writer, for example after the setter stored null, so it is
                    // opened again.
                    if (_TargetWriter == null)
                    {
                        this.CreateWriter();
                    }
                }

                return _TargetWriter;
            }
            set
            {
                _TargetWriter = value;
            }
        }

        public string FileName
        {
            get
            {
                return _FileName;
            }
            set
            {
                _FileName = value;
            }
        }

        /// <summary>
        /// 限定指定文件的大小(0表示不限制大小，单位是M)
        /// </summary>
        public long FileMaxSize
        {
            get
            {
                return _FileMaxSize;
            }
            set
            {
                _FileMaxSize = value;
            }
        }

        public string UseFileName
        {
            get
            {
                return _UseFileName;
            }
            set
            {
                _UseFileName = value;
            }
        }

        #endregion

        /// <summary>
        /// 根据域XML节点的数据得到一个file类型的日志目标对象
        /// </summary>
        /// <param name="node"></param>
        public FileTarget(XmlNode node)
            : this(XmlHelper.GetNodeAttr(node, "name"),
                    XmlHelper.GetNodeAttr(node, "islog"),
                    XmlHelper.GetNodeAttr(node, "isasyn"),                   
                    XmlHelper.GetNodeAttr(node, "layout"),
                    XmlHelper.GetNodeAttr(node, "encode"),
                    XmlHelper.GetNodeAttr(node, "LimitLogSize"),
                    XmlHelper.GetNodeAttr(node, "LimitLogCount"),
                    XmlHelper.GetNodeAttr(node, "LimitLogTimeTick"),
                    XmlHelper.GetNodeAttr(node, "filename"),
                    XmlHelper.GetNodeAttr(node, "FileMaxSize")
                    )
        {
        }

        /// <summary>
        /// 根据XML节点的数据得到一个file类型的日志目标对象
        /// </summary>
        /// <param name="name"></param>
        /// <param name="isLog"></param>
        /// <param name="layout"></param>
        /// <param name="encode"></param>
        /// <param name="fileName"></param>
        /// <param name="fileMaxSize"></param>
        public FileTarget(string name, string isLog, string isAsyn, string layout, string encode, string limitLogSize, string limitLogCount, string limitLogTimeTick,
             string fileName, string fileMaxSize)
        {
            // Shared settings such as IsLog, Encode and the cache limits go to TargetBase, with
            // this target's type set to File.
            this.InitBaseProperty(name, isLog, isAsyn, TargetConst.File, layout, encode, limitLogSize, limitLogCount, limitLogTimeTick);
 
            // Without a filename attribute, the path is the relative "FileLog.txt", resolved
            // against the current directory.
            this._FileName = (String.IsNullOrEmpty(fileName)) ? "FileLog.txt" : fileName;
            // Parsed as a whole number, so "10" gives 10 and a non-numeric value throws
            // FormatException from the constructor.
            this._FileMaxSize = (String.IsNullOrEmpty(fileMaxSize)) ? 0 : Int64.Parse(fileMaxSize);
        }

        /// <summary>
        /// 创建输出日志对象
        /// </summary>
        private void CreateWriter()
        {
            // The compiled name is stored so the TargetWriter getter can detect when the pattern
            // yields a different file.
            _UseFileName = LayoutParser.CompileLayout(this.FileName);

            string path = Path.GetDirectoryName(_UseFileName);
            // Missing directories are created; an empty directory part means the file sits in the
            // current directory.
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // Opened in append mode, so existing content is kept; the encoding is looked up by the
            // Encode name.
            this._TargetWriter = new StreamWriter(this._UseFileName, true, Encoding.GetEncoding(this.Encode));
            this._TargetWriter.AutoFlush = false;
        }

        /// <summary>
        /// 向目标对象输出日志信息
        /// </summary>
        /// <param name="logValue">待输出的日志信息</param>
        /// <param name="layout">默认的日志格式</param>
        public void WriteTo(string logValue, string layout)
        {
            // A disabled target returns before locking and is not counted by Monitor.
            if (!IsLog) { return; }

            lock (this.LockObj)
            {
                //判断当前数据是否写入缓存，并进行回收事项
                string text;
                if (this.CheckLogCache(logValue, layout, out text))
                {
                    //在这里进行数据输出
                    if (this.CacheString.Length > 0)
                    {
                        // When the cache has content, it is written in place of the current text.
                        text = CacheString.ToString();
                    }
                    // Reading TargetWriter here may switch to a new file if the compiled name has
                    // changed since the last write.
                    this.TargetWriter.WriteLine(text);
                    this.TargetWriter.Flush();
                    this.RemoveCache();
                }

                //Monitor
                Monitor.SetCount(this);
            }            
        }

        /// <summary>
        /// 当日志组件发生重置时，强制保存所有的缓存，以免缓存的数据挂死
        /// </summary>
        public void StrongWriteCache()
        {
            lock (this.LockObj)
            {
                // Only acts when the cache holds text; the writer is closed after the final write
                // to release the file.
                if (this.CacheString.Length > 0)
                {
                    //强制保存缓存
                    this.TargetWriter.WriteLine(this.CacheString.ToString());
                    this.TargetWriter.Close();
                    //清空缓存
                    this.RemoveCache();
                }
            }
        }
    }
}
