/*
 * A console demonstration that exercises the library in turn and prints each result. It covers
 * lattice geometry from a metric tensor, a tagged binary data block, a licence check of the code
 * given as the only argument, saved preferences, a recent-files list and a manual update check.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using CymeTec;

namespace CymeTecExample
{
    /// <summary>
    /// Program-specific settings stored through Preferences&lt;ExampleSettings&gt;.
    /// </summary>
    [Serializable]
    public class ExampleSettings
    {
        public string LastStructure;

        private ExampleSettings()
        {
        }
    }

    /// <summary>
    /// Usage: CymeTecExample licenceCode
    /// Uses the library as a program does and prints what each call gave. Run it with http_proxy
    /// pointing at the update-server stand-in for the update check.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exits with 2 unless there is exactly one argument.
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: CymeTecExample licenceCode");
                return 2;
            }

            // Lattice geometry from a hexagonal cell's metric tensor: a = b = 4.9134, c = 5.4052, gamma = 120.
            CMMatrix tensor = CMMatrixMath.CMTensorFromComponents(4.9134 * 4.9134, 4.9134 * 4.9134, 5.4052 * 5.4052, 0, 0, -4.9134 * 4.9134 / 2);
            // In the tensor, -a²/2 equals a·b·cos 120°, because a = b and cos 120° = -1/2.
            Console.WriteLine("Angle [100]^[010]: {0:F2} degrees", CMVectorMath.LatticeVectorsIncludedAngle(new CMVector(1, 0, 0), new CMVector(0, 1, 0), tensor));
            Console.WriteLine("Length of [111]: {0:F4}", CMVectorMath.LatticeVectorMagnitude(new CMVector(1, 1, 1), tensor));

            // A data block of two records, read back.
            byte[] name = Encoding.UTF8.GetBytes("Quartz");
            // Three doubles of 8 bytes each form a 24-byte payload in the machine's byte order.
            byte[] cell = new[] { 4.9134, 4.9134, 5.4052 }.SelectMany(BitConverter.GetBytes).ToArray();
            // Each record is a 4-character ASCII tag, a 4-byte length, then that many bytes: 4 + 4
            // + 6 for NAME and 4 + 4 + 24 for CELL, 46 bytes in all.
            byte[] block = Encoding.ASCII.GetBytes("NAME").Concat(BitConverter.GetBytes(name.Length)).Concat(name)
                .Concat(Encoding.ASCII.GetBytes("CELL")).Concat(BitConverter.GetBytes(cell.Length)).Concat(cell).ToArray();
            CMDataDictionary data = CMDataDictionary.FromData(block);
            Console.WriteLine("Data block: NAME = {0}, CELL = {1}", data.ReadString("NAME"), data.ReadVector("CELL"));

            // The licence code given on the command line.
            AuthenticateResult licence = new CMXLicense(args[0]).Authenticate(ProductCode.ZalsaTor, PlatformType.Win, 10, null);
            // On failure, both the error and its detail are shown.
            Console.WriteLine("Licence {0}: {1}", args[0], licence.Valid ? "valid" : licence.Error + ". " + licence.DetailError);

            // Preferences and recent files.
            Preferences<ExampleSettings> prefs = Preferences<ExampleSettings>.Load();
            // The name read back from the data block becomes the saved last structure.
            prefs.UserPreferences.LastStructure = data.ReadString("NAME");
            prefs.Save();
            Console.WriteLine("Preferences saved: check for updates {0}, last structure {1}", prefs.CheckForUpdates, prefs.UserPreferences.LastStructure);

            // Files go in a CymeTecExample folder under the temp directory; CreateDirectory does
            // nothing if the folder exists.
            string folder = Path.Combine(Path.GetTempPath(), "CymeTecExample");
            Directory.CreateDirectory(folder);
            RecentFilesManager recent = new RecentFilesManager();
            recent.Load();
            foreach (string file in new[] { "quartz.xtl", "calcite.xtl" })
            {
                // Empty files are written first, so the entries name files that exist.
                File.WriteAllText(Path.Combine(folder, file), "");
                recent.AddEntry(Path.Combine(folder, file));
            }
            Console.WriteLine("Recent files:");
            foreach (string file in recent.Files)
                Console.WriteLine("  " + file);

            // The update check.
            CMUpdater updater = new CMUpdater
            {
                Product = "ZalsaTor",
                Version = "10.0.1",
                SerialNumber = "4400",
                Preferences = prefs,
                OnNotifyUser = (type, choice, title, message) =>
                {
                    // Returning false declines every offer, so the updater never opens a web page.
                    Console.WriteLine("{0}: {1}", title, message);
                    return false;
                }
            };
            // No argument means a manual check, so every outcome, including offline and up to
            // date, is printed.
            updater.CheckForUpdate();
            // If the server could not be reached, LastUpdateCheck keeps its earlier value.
            Console.WriteLine("Update check done at {0}; blacklist: {1}", prefs.LastUpdateCheck, string.Join(", ", prefs.BlackList));
            return 0;
        }
    }
}
