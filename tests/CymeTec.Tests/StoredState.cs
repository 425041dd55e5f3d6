/*
 * An xUnit collection fixture that records, when created, whether the company's application-data
 * folder and current-user registry key already exist, then removes on disposal only what the tests
 * added.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace CymeTec.Tests
{
    /// <summary>
    /// Tests that store preferences, associations and recent files run one at a time, and the
    /// application-data folder and registry key that they create are removed afterwards.
    /// </summary>
    public sealed class StoredState : IDisposable
    {
        /// <summary>
        /// Company and product names come from the entry assembly's version resource, so every path
        /// below depends on which process started the tests.
        /// </summary>
        private static readonly FileVersionInfo Entry = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
        private static readonly string CompanyFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Entry.CompanyName);
        private static readonly string CompanyKey = @"Software\" + Entry.CompanyName;
        public static readonly string RecentFilesPath = Path.Combine(CompanyFolder, Entry.ProductName, "recentfiles");

        /// <summary>
        /// Both flags are captured at construction, before any test in the collection runs.
        /// </summary>
        private readonly bool hadFolder = Directory.Exists(CompanyFolder);
        private readonly bool hadKey = Registry.CurrentUser.OpenSubKey(CompanyKey) != null;

        public void Dispose()
        {
            // A pre-existing folder is kept, and only the recent-files file is deleted.
            if (!hadFolder && Directory.Exists(CompanyFolder))
                Directory.Delete(CompanyFolder, true);
            else if (File.Exists(RecentFilesPath))
                File.Delete(RecentFilesPath);
            // Passing false stops DeleteSubKeyTree from throwing when the tests never created the
            // key.
            if (!hadKey)
                Registry.CurrentUser.DeleteSubKeyTree(CompanyKey, false);
        }
    }

    /// <summary>
    /// Test classes marked [Collection("Stored state")] share one StoredState instance.
    /// </summary>
    [CollectionDefinition("Stored state")]
    public class StoredStateCollection : ICollectionFixture<StoredState>
    {
    }
}
