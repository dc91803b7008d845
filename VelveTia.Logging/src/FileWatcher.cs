/*
 * Watches a single file through a FileSystemWatcher. Each created, deleted, changed or renamed
 * event only formats the affected path into a message and writes it with InnerLogger.Info. The
 * constructor wires the watcher, but no event is raised until Start is called.
 */
using System;
using System.IO;

namespace VelveTia.Logging
{
    public class FileWatcher
    {
        private FileSystemWatcher _Watcher;
        public FileSystemWatcher Watcher
        {
            get
            {
                return _Watcher;
            }
            set
            {
                _Watcher = value;
            }
        }

        public FileWatcher(string fileName)
        {
            this._Watcher = new FileSystemWatcher();
            // Path takes the directory and Filter takes the file name, so only entries with that
            // exact name match.
            this._Watcher.Path = Path.GetDirectoryName(fileName);
            this._Watcher.Filter = Path.GetFileName(fileName);
            // Only last-write changes produce Changed events; Created, Deleted and Renamed are
            // still raised independently of this filter.
            this._Watcher.NotifyFilter = NotifyFilters.LastWrite;//文件被修改的过滤器

            // Subdirectories are watched too, so a file with the same name in a subfolder also
            // triggers the handlers.
            this._Watcher.IncludeSubdirectories = true;
            this._Watcher.Created += OnCreated;
            this._Watcher.Deleted += OnDeleted;
            this._Watcher.Changed += OnChanged;
            this._Watcher.Renamed += OnRenamed;
        }

        public void Start()
        {
            this._Watcher.EnableRaisingEvents = true;//激活监控文件的
        }

        private void OnCreated(Object source, FileSystemEventArgs sender)
        {
            string str = "配置文件[{0}] 激活OnCreated事件，被创建，但由于默认行为，未进行重新初始化日志组件！";
            str = string.Format(str, sender.FullPath);
            InnerLogger.Info(str);
        }

        private void OnDeleted(Object source, FileSystemEventArgs sender)
        {
            string str = "配置文件[{0}] 激活OnDeleted事件，被删除，但由于默认行为，未进行重新初始化日志组件！";
            str = string.Format(str, sender.FullPath);
            InnerLogger.Info(str);
        }

        private void OnChanged(Object source, FileSystemEventArgs sender)
        {
            string str = "配置文件[{0}] 激活OnChanged事件，被修改，执行默认行为，重新初始化日志组件！";
            str = string.Format(str, sender.FullPath);
            InnerLogger.Info(str);
        }

        private void OnRenamed(Object source, RenamedEventArgs sender)
        {
            string str = "配置文件[{0}] 激活OnRenamed事件，被重命名为：{1}！";
            // The renamed message shows the old full path first and then the new one.
            str = string.Format(str, sender.OldFullPath, sender.FullPath);
            InnerLogger.Info(str);
        }
    }
}
