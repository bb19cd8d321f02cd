using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.IO;

namespace CameraStudio
{
    /// <summary>
    /// This class holds info about each firmware file.
    /// The IsColor indicates what color of hardware this firmware file supports
    /// the HardwareVersion indicates th eversion of hardware the firmware file is written for.
    /// </summary>
    class FirmwareFile
    {
        public FirmwareFile(string name, int version, bool color)
        {
            FileName = name;
            HardwareVersion = version;
            IsColor = color;
        }
        public int HardwareVersion;
        public string FileName = "";
        public bool IsColor = true;
    }

    /// <summary>
    /// Thsi class handles all functions related to he v2 firmware file.
    /// </summary>
    class FirmwareFiles
    {
        string Filename;
        List<FirmwareFile> Files = new List<FirmwareFile>();
        bool IsFileOpen;
        int Version;
        bool IsValidV2File;
        string Password = "FIRMWARE_ARCHIVE_PASSWORD";
        int CameraVersion = 2;
        bool UsePassword = true;

        public FirmwareFiles(string filename)
        {
            Filename = filename;
        }

        /// <summary>
        /// Sets whether the firmware file shouldbe open or closed.
        /// The firmware file does not stay open all the time, only when required. This is so that other applications can acccess the file at any time.
        /// </summary>
        public bool Open
        {
            set
            {
                // Opening always resets the state first, so a failed open leaves no files listed
                // and the version at -1.
                if (value == true)
                {
                    IsFileOpen = false;
                    IsValidV2File = false;
                    Files.Clear();
                    Version = -1;
                    // IsFirmwareFileV2 has to run first because ReadContent refuses to read unless
                    // it has set IsValidV2File.
                    if (!IsFirmwareFileV2())
                        return;
                    if (!ReadContent())
                        return;

                    IsValidV2File = true;
                    IsFileOpen = true;
                }
                else
                {
                    IsFileOpen = false;
                    IsValidV2File = false;
                    Files.Clear();
                    Version = -1;
                }
            }
            get
            {
                return IsFileOpen;
            }
        }

        /// <summary>
        /// This function can extract any file in the firmware file to the temp folder
        /// </summary>
        /// <param name="file">the file to extract</param>
        public string ExtractFile(string file)
        {
            string zipToUnpack = Filename;
            string unpackDirectory = Path.GetTempPath();
            using (ZipFile zip1 = ZipFile.Read(zipToUnpack))
            {
                foreach (ZipEntry e in zip1)
                {
                    if (e.FileName == file)
                    {
                        if (UsePassword)
                            e.Password = Password;
                        e.Extract(unpackDirectory, ExtractExistingFileAction.OverwriteSilently);
                        string regularPath = Path.Combine(Path.GetTempPath(), e.FileName);
                        return regularPath;

                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Tries to read the information out of the firmware fie.
        /// </summary>
        bool ReadContent()
        {
            if (!IsValidV2File)
                return false;


            Files.Clear();
            string zipToUnpack = Filename;
            string unpackDirectory = Path.GetTempPath();
            using (ZipFile zip1 = ZipFile.Read(zipToUnpack))
            {
                foreach (ZipEntry e in zip1)
                {
                    // An entry with an empty name stops the scan, so any .nfo entry after it is
                    // never found.
                    if (e.FileName == null || e.FileName == String.Empty)
                        break;
                    if (Path.GetExtension(e.FileName) == ".nfo")
                    {
                        if (UsePassword)
                            e.Password = Password;
                        e.Extract(unpackDirectory, ExtractExistingFileAction.OverwriteSilently);
                        string regularPath = Path.GetTempPath() + "\\" + e.FileName;
                        if (!File.Exists(regularPath))
                            return false;
                        bool filesDetected = false;
                        bool versionDetected = false;

                        using (StreamReader sr = File.OpenText(regularPath))
                        {
                            string s = "";
                            while ((s = sr.ReadLine()) != null)
                            {
                                string[] v = s.Split(',');
                                // A malformed line stops reading altogether, but entries and a
                                // version already parsed are still kept.
                                if (v.Length < 2)
                                    break; //possibly corrupt file.
                                if (v[0] == "File")
                                {
                                    if (v.Length < 4)
                                        break; //possibly corrupt file

                                    int hwver = 0;
                                    if (!int.TryParse(v[2], out hwver))
                                        break; //possibly corrupt file

                                    bool iscolor = true;
                                    if (!bool.TryParse(v[3], out iscolor))
                                        break; //possibly corrupt file

                                    Files.Add(new FirmwareFile(v[1], hwver, iscolor));
                                    filesDetected = true;
                                }
                                if (v[0] == "Version")
                                {
                                    // A failed parse sets Version to 0, because TryParse always
                                    // writes its out argument.
                                    if (int.TryParse(v[1], out Version))
                                        versionDetected = true;
                                }
                            }
                        }
                        if (filesDetected)
                            if (versionDetected)
                                return true;
                        return false;

                    }
                }
            }
            return false;

        }

        /// <summary>
        /// Only checks that the file exists and has the .g3f extension. The archive contents are
        /// checked later by ReadContent.
        /// </summary>
        public bool IsFirmwareFileV2()
        {

            IsValidV2File = false;
            if (!File.Exists(Filename))
                return false;
            if (Path.GetExtension(Filename) != ".g3f")
                return false;
            IsValidV2File = true;
            return true;

        }

        public int FirmwareVersion()
        {
            return Version;
        }

        /// <summary>
        /// Returns a list of all the files in the firmware file that will work with the color of camera and hardare version specified.
        /// </summary>
        public List<FirmwareFile> GetCompatibleFirmwares(bool isColor, int hardwareVersion)
        {
            List<FirmwareFile> fn = new List<FirmwareFile>();
            foreach (FirmwareFile ff in Files)
            {
                if (ff.IsColor == isColor && ff.HardwareVersion == hardwareVersion)
                {
                    fn.Add(new FirmwareFile(ff.FileName, ff.HardwareVersion, ff.IsColor));
                }
            }
            return fn;
        }
    }
}
