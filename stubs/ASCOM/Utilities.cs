// Stand-in for the ASCOM Platform's ASCOM.Utilities: the Profile store and the TraceLogger. The
// profile lives in a file in the folder that ASCOM_PROFILE_DIR names (default ~/.ascom-profile);
// trace logs go to its "logs" folder.
using System;
using System.Collections.Generic;
using System.IO;

namespace ASCOM.Utilities
{
    public class Profile : IDisposable
    {
        public string DeviceType = "Telescope";

        internal static string Folder
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("ASCOM_PROFILE_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".ascom-profile");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        static string StoreFile { get { return Path.Combine(Folder, "profile.txt"); } }

        /// <summary>Entries as device type, driver ID, value name, value; a driver is registered by its entry with no name.</summary>
        static List<string[]> Read()
        {
            List<string[]> entries = new List<string[]>();
            if (File.Exists(StoreFile))
                foreach (string line in File.ReadAllLines(StoreFile))
                {
                    string[] e = line.Split('\t');
                    if (e.Length == 4) entries.Add(e);
                }
            return entries;
        }

        static void Write(List<string[]> entries)
        {
            File.WriteAllLines(StoreFile, entries.ConvertAll(e => string.Join("\t", e)));
        }

        void Set(string driverId, string name, string value)
        {
            List<string[]> entries = Read();
            entries.RemoveAll(e => e[0] == DeviceType && e[1] == driverId && e[2] == name);
            entries.Add(new[] { DeviceType, driverId, name, value });
            Write(entries);
        }

        /// <summary>The stored value, or the default; the empty name gives the registered description.</summary>
        public string GetValue(string driverId, string name, string subKey, string defaultValue)
        {
            string[] entry = Read().Find(e => e[0] == DeviceType && e[1] == driverId && e[2] == name);
            return entry == null ? defaultValue : entry[3];
        }

        public void Register(string driverId, string description)
        {
            Set(driverId, string.Empty, description);
        }

        public void Unregister(string driverId)
        {
            List<string[]> entries = Read();
            entries.RemoveAll(e => e[0] == DeviceType && e[1] == driverId);
            Write(entries);
        }

        public void Dispose() { }
    }

    public class TraceLogger : IDisposable
    {
        public bool Enabled;
        string LogFile;
        StreamWriter Writer;

        /// <summary>Logs to the given file, or with an empty path to ASCOM.type.date.time.txt in the profile's logs folder.
        /// The file is opened at the first line and stays open until Dispose.</summary>
        public TraceLogger(string logFileName, string logFileType)
        {
            if (string.IsNullOrEmpty(logFileName))
            {
                string dir = Path.Combine(Profile.Folder, "logs");
                Directory.CreateDirectory(dir);
                logFileName = Path.Combine(dir, "ASCOM." + logFileType + "." + DateTime.Now.ToString("yyyyMMdd.HHmmss.fffffff") + ".txt");
            }
            LogFile = logFileName;
        }

        void Append(string line)
        {
            if (!Enabled) return;
            lock (this)
            {
                if (Writer == null)
                    Writer = new StreamWriter(new FileStream(LogFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
                Writer.WriteLine(line);
            }
        }

        public void LogMessage(string identifier, string message)
        {
            Append(DateTime.Now.ToString("HH:mm:ss.fff") + " " + identifier.PadRight(20) + " " + message);
        }

        public void BlankLine()
        {
            Append(string.Empty);
        }

        public void Dispose()
        {
            Enabled = false;
            lock (this)
                Writer?.Dispose();
        }
    }
}
