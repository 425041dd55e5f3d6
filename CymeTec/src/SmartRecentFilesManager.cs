using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Threading;
using log4net;
using log4net.Appender;
using System.Globalization;

namespace CymeTec
{
    /// <summary>
    /// A smart recent files manager is an object that manages a collection of recently used files
    /// and keeps it synchronized across all instances of CrystalMeasure.
    ///
    /// It watches the containing directory of the recently used file database, for changes, so when a file
    /// is opened, the changes a file in that directory, propogates to all instances of CrystalMeasure.
    /// </summary>

    public class SmartRecentFilesManager
    {
        /// <summary>
        /// At most this many paths are kept. AddEntries drops the oldest beyond it.
        /// </summary>
        const int NumRecentFiles = 10;
        const string RecentFilesFileName = "recentfiles";
        ObservableCollection<string> RecentFiles;

        /// <summary>
        /// Returns a snapshot copy, so callers can enumerate it while the list changes.
        /// </summary>
        public IList<string> Files => RecentFiles.ToList<string>();

        // A watcher on the directory, used to watch for updates to the recent files.
        private static FileSystemWatcher watcher = null;

        // A global event for when a new file is added. Should only by SmartRecentFilesManagers, but threading is tough. Shouldn't have more than 2-4 instances open.
        public static event EventHandler NewFileEvent;

        #region Logging facilities
        // Logging facilities
        private static ILog _Log;
        private static ILog Logger
        {
            get
            {
                if (_Log == null)
                {
                    _Log = log4net.LogManager.GetLogger(typeof(SmartRecentFilesManager));
                }
                return _Log;
            }
        }
        #endregion

        /// <summary>
        /// Returns the full, interpolated path to the "recentfiles" we'll be using to synchronize the instances of CrystalMeasure.
        /// </summary>
        static private string FileName
        {
            get
            {
                // The folder comes from the entry assembly's company and product names, so each
                // product keeps its own list. A null name makes Path.Combine throw.
                FileVersionInfo ProductInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ProductInfo.CompanyName, ProductInfo.ProductName, RecentFilesFileName);
            }
        }


        // Create a watcher using what we know from FileName get and the above static constructors
        static SmartRecentFilesManager()
        {
            // Create their recent files directory, if it doesn't already exist
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));

            // One watcher per process feeds the static NewFileEvent. Handlers get a null sender
            // and null args, so a handler has to call Load to see the new list.
            try
            {
                watcher = new FileSystemWatcher();
                watcher.Path = Path.GetDirectoryName(FileName);
                
                watcher.NotifyFilter = NotifyFilters.Size; // Was .LastWrite; which on some systems was getting fired before all the bytes were written.
                watcher.Filter = Path.GetFileName(FileName);
                
                // Changed and Created both raise the event. Writes by this same process raise it
                // too. A deletion through Clear raises nothing, since Deleted is not handled.
                watcher.Changed += (s, e) => { NewFileEvent?.Invoke(null, null); };
                watcher.Created += (s, e) => { NewFileEvent?.Invoke(null, null); };
                watcher.EnableRaisingEvents = true;
            } catch (Exception e)
            {
                // Failure only stops cross-instance updates. Load and Save still work.
                Logger.InfoFormat(CultureInfo.InvariantCulture, "Could not create FileSystemWatcher on Directory: {0}. Error: {1}", Path.GetDirectoryName(FileName), e.ToString());
            }
        }

        // Used to guarantee that only one thread at a time loads or saves the recent file entries from the file system.
        object AccessLocker = new object();

        public SmartRecentFilesManager()
        {
            RecentFiles = new ObservableCollection<string>();
        }
        public void Load()
        {
            // TryEnter skips the whole load, rather than waiting, if another thread is loading or
            // saving. The list then keeps its current contents.
            if (Monitor.TryEnter(AccessLocker))
            {
                RecentFiles.Clear();
                try
                {
                    // A missing or unreadable file is swallowed and leaves the list empty.
                    // FileShare.ReadWrite lets other instances write while this one reads.
                    using (BinaryReader file = new BinaryReader(new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))) {

                        // The file is a run of BinaryWriter length-prefixed strings up to its end.
                        // Paths whose file no longer exists are dropped.
                        while (file.BaseStream.Position < file.BaseStream.Length)
                        {
                            string s = file.ReadString();

                            if (File.Exists(s))
                            {
                                RecentFiles.Add(s);
                            }
                        }
                    }
                } catch (Exception)
                {
                }
                finally
                {
                    Monitor.Exit(AccessLocker);
                }
            }
        }
        public void Save()
        {
            // Same skip rule as Load: a save attempted during another load or save is lost.
            // Failures are ignored.
            if (Monitor.TryEnter(AccessLocker))
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FileName));

                    // FileMode.Create truncates, so the file holds exactly the current list,
                    // newest first.
                    using (BinaryWriter file = new BinaryWriter(new FileStream(FileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))) {

                        foreach (var s in RecentFiles)
                        {
                            file.Write(s);
                        }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    Monitor.Exit(AccessLocker);
                }
            }
        }
        public void AddEntries(IEnumerable<string> paths)
        {
            // Each path goes to the front, and an existing entry is moved rather than duplicated.
            // Later paths end up nearer the front, e.g. adding A then B gives B, A.
            foreach (var path in paths)
            {
                if (!RecentFiles.Contains(path))
                {
                    RecentFiles.Insert(0, path);
                }
                else
                {
                    int idx = RecentFiles.IndexOf(path);
                    RecentFiles.Move(idx, 0);
                }

                // One insert can exceed the limit by one at most, so removing the entry at index
                // NumRecentFiles restores it.
                if (RecentFiles.Count > NumRecentFiles)
                {
                    RecentFiles.RemoveAt(NumRecentFiles);
                }
            }
            // A single save after the loop fires the watcher once for every instance, this one
            // included.
            Save();
        }

        public void AddEntry(string path)
        {
            AddEntries(new List<string> {path});
        }

        /// <summary>
        /// Deleting the file leaves lists already loaded in memory untouched.
        /// </summary>
        public static void Clear()
        {
            File.Delete(FileName);
        }

        ~SmartRecentFilesManager()
        {
            
        }
    }
}
