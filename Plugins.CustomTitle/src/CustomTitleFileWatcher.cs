/*
 * Raises Changed when the file at one path is created, deleted, modified or renamed, or when its
 * folder is renamed to or from the watched folder name while the file exists. Start builds two
 * FileSystemWatchers rooted one folder above the file's folder, and Stop disposes them; calling
 * Start a second time restarts both. Renamed events go to a separate handler that checks both the
 * old and the new paths.
 */
using System;
using System.IO;

namespace Plugins.CustomTitle
{
    public class CustomTitleFileWatcher
    {
        /// <summary>
        /// Guards both watcher fields. The lock is reentrant, so Start can call Stop while holding
        /// it.
        /// </summary>
        private readonly object m_lock = new object();

        public event EventHandler Changed = delegate { };

        private FileSystemWatcher m_fileSystemWatcher;
        private FileSystemWatcher m_parentFileSystemWatcher;

        private readonly string m_path;

        private readonly string m_fileName;
        private readonly string m_directoryName;
        private readonly string m_parentDirectoryName;

        /// <summary>
        /// For "C:\a\b\title.txt" the file name is "title.txt", the folder is "C:\a\b" and the
        /// parent is "C:\a", which is where both watchers are rooted.
        /// </summary>
        public CustomTitleFileWatcher(string path)
        {
            m_path = path;

            m_fileName = Path.GetFileName(path);
            m_directoryName = Path.GetDirectoryName(path);
            m_parentDirectoryName = Path.GetDirectoryName(m_directoryName);
        }

        public void Start()
        {
            lock (m_lock)
            {
                try
                {
                    Stop();

                    // Rooting one level up keeps the watch alive if the file's folder is removed
                    // or replaced. Same-named files in sibling folders fail the full-path check in
                    // the handler.
                    m_fileSystemWatcher = new FileSystemWatcher(m_parentDirectoryName, m_fileName)
                    {
                        IncludeSubdirectories = true,
                        EnableRaisingEvents = true,
                    };
                    m_fileSystemWatcher.Created += FileChanged;
                    m_fileSystemWatcher.Deleted += FileChanged;
                    m_fileSystemWatcher.Changed += FileChanged;
                    m_fileSystemWatcher.Renamed += FileChanged;

                    // This watcher has no filter, so it reports every rename under the parent,
                    // including renames of the file's folder, which the name-filtered watcher
                    // would not see.
                    m_parentFileSystemWatcher = new FileSystemWatcher(m_parentDirectoryName)
                    {
                        IncludeSubdirectories = true,
                        EnableRaisingEvents = true,
                    };
                    m_parentFileSystemWatcher.Renamed += FileChanged;
                }
                catch (Exception e)
                {
                    // Failures such as a missing parent folder are logged and swallowed. Any
                    // watcher not yet created stays null, so it raises no events.
                    Finkit.ManicTime.Shared.Logging.ApplicationLog.WriteError(e);
                }
            }
        }

        public void Stop()
        {
            lock (m_lock)
            {
                if (m_fileSystemWatcher != null)
                {
                    m_fileSystemWatcher.EnableRaisingEvents = false;
                    m_fileSystemWatcher.Created -= FileChanged;
                    m_fileSystemWatcher.Deleted -= FileChanged;
                    m_fileSystemWatcher.Changed -= FileChanged;
                    m_fileSystemWatcher.Renamed -= FileChanged;
                    m_fileSystemWatcher.Dispose();
                    m_fileSystemWatcher = null;
                }

                if (m_parentFileSystemWatcher != null)
                {
                    m_parentFileSystemWatcher.EnableRaisingEvents = false;
                    m_parentFileSystemWatcher.Renamed -= FileChanged;
                    m_parentFileSystemWatcher.Dispose();
                    m_parentFileSystemWatcher = null;
                }
            }
        }

        private void FileChanged(object sender, FileSystemEventArgs args)
        {
            lock (m_lock)
            {
                if (m_fileSystemWatcher != null)
                {
                    // The invariant-culture comparison is case-sensitive, so the event path must
                    // match m_path exactly, casing included.
                    if (string.Compare(args.FullPath, m_path, StringComparison.InvariantCulture) == 0)
                    {
                        OnChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Renamed events bind to this overload because its parameter matches RenamedEventHandler
        /// exactly. It runs without taking m_lock.
        /// </summary>
        private void FileChanged(object sender, RenamedEventArgs args)
        {
            // Fires when the file's folder is renamed away from or back to its name while the file
            // exists, or when the file itself is renamed away, or another file onto its name.
            if (string.Compare(args.OldFullPath, m_directoryName, StringComparison.InvariantCulture) == 0 &&
                File.Exists(Path.Combine(args.FullPath, m_fileName)) ||
                (string.Compare(args.FullPath, m_directoryName, StringComparison.InvariantCulture) == 0 &&
                 File.Exists(Path.Combine(args.FullPath, m_fileName))) ||
                string.Compare(args.OldFullPath, m_path, StringComparison.InvariantCulture) == 0 ||
                string.Compare(args.FullPath, m_path, StringComparison.InvariantCulture) == 0)
            {
                OnChanged();
            }
        }

        private void OnChanged()
        {
            // Changed starts with an empty delegate, so this call never meets a null event.
            // Handlers run on the thread that raised the FileSystemWatcher event.
            Changed(this, EventArgs.Empty);
        }
    }
}
