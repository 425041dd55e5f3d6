/*
 * Keeps a most-recently-used list of file paths and stores it as a sequence of BinaryWriter
 * length-prefixed strings in a file under the user's application-data folder, in a subfolder built
 * from the entry assembly's company and product version info. Load replaces the in-memory list
 * with the stored paths that still exist on disk. AddEntries inserts or moves paths to the front,
 * trims the list to NumRecentFiles, saves at once and raises the static NewFileEvent. The static
 * Clear deletes the stored file and raises the same event, and the finalizer saves one more time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Linq;

namespace CymeTec
{
    public class RecentFilesManager
    {
        public static event EventHandler NewFileEvent;

        const int NumRecentFiles = 10;
        const string RecentFilesFileName = "recentfiles";

        ObservableCollection<string> RecentFiles;

        /// <summary>
        /// Recomputed on every access as AppData\&lt;company&gt;\&lt;product&gt;\recentfiles, from
        /// the entry assembly's version resource.
        /// </summary>
        static string FileName
        {
            get
            {
                var v = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    v.CompanyName, v.ProductName, RecentFilesFileName);
            }
        }

        public IList<string> Files
        {
            // Returns a copy, so callers cannot reorder or edit the stored list through it.
            get { return RecentFiles.ToList(); }
        }

        public RecentFilesManager()
        {
            RecentFiles = new ObservableCollection<string>();
        }

        public void Load()
        {
            // Any read error, such as a missing file or a truncated string, ends loading silently
            // and keeps the entries read before it. Paths that no longer exist are dropped.
            RecentFiles.Clear();
            try
            {
                using (var r = new BinaryReader(new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read)))
                {
                    //reader is now positioned at the beginning of the file

                    while (r.BaseStream.Position < r.BaseStream.Length)
                    {
                        string file = r.ReadString();
                        if (File.Exists(file))
                        {
                            RecentFiles.Add(file);
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        public void Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FileName));
                // FileMode.Create truncates any earlier file, so the file holds exactly the
                // current entries, most recent first.
                using (var w = new BinaryWriter(new FileStream(FileName, FileMode.Create, FileAccess.Write, FileShare.Read)))
                {
                    foreach (var s in RecentFiles)
                    { w.Write(s); }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Paths are applied in order and each one goes to the front, so the last path given ends
        /// up first. With a full list of ten, a new path is inserted at index 0, the count becomes
        /// 11 and index 10 (the oldest) is removed. A known path is only moved, so nothing drops.
        /// Matching uses exact, case-sensitive string equality.
        /// </summary>
        public void AddEntries(IEnumerable<string> paths)
        {
            foreach (var p in paths)
            {
                if (!RecentFiles.Contains(p))
                {
                    RecentFiles.Insert(0, p);
                }
                else
                {
                    var i = RecentFiles.IndexOf(p);
                    RecentFiles.Move(i, 0);
                }
                if (RecentFiles.Count > NumRecentFiles)
                {
                    RecentFiles.RemoveAt(NumRecentFiles);
                }
            }
            // Saving and notifying happen once per call, after all paths are applied.
            Save();
            if (NewFileEvent != null)
                NewFileEvent(null, null);
        }

        public void AddEntry(string path)
        {
            AddEntries(new List<string> { path });
        }

        /// <summary>
        /// Removes only the stored file. Entries already held in memory by existing instances are
        /// left in place.
        /// </summary>
        public static void Clear()
        {
            File.Delete(FileName);
            if (NewFileEvent != null)
                NewFileEvent(null, null);
        }

        ~RecentFilesManager()
        {
            Save();
        }
    }
}
