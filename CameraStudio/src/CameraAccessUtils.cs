/*
 * Drives camera maintenance through batch scripts in the application folder: flashing firmware,
 * writing, reading and clearing three user-page bytes, and checking whether the camera answers.
 * The three bytes hold a model, a hardware version and a marker value. Every operation goes
 * through RunCommand, which starts the script elevated and blocks until it exits, so results are
 * read from files the script leaves behind. ProgramFlash writes model, hardware version and
 * FlashSetString in that order, and ReadFlash reads them back from the same positions of the
 * dumped file. ReadFlash rejects data whose third byte is not FlashSetString. Failures are
 * rethrown as plain exceptions carrying only the original message.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CSEngine;
using File = System.IO.File;

namespace CameraStudio
{
    public static class CameraAccessUtils
    {
        /// <summary>
        /// Each value is sent to the camera as one byte by ProgramFlash, so it must stay within
        /// 0–255; ModelLyubaMono, for example, goes out as 0x65.
        /// </summary>
        public enum Model : short
        {
            ModelOrionMono = 1,
            ModelOrionColor = 2,
            ModelG4Mono = 3,
            ModelG4Color = 4,
            ModelLyubaMono = 101,
            ModelLyubaColor = 102,

        }

        /// <summary>
        /// Marker written as the third user-page byte and compared as text by ReadFlash, so it must
        /// stay a two-character hex string to match the two-character slice read from the dump.
        /// </summary>
        public static string FlashSetString = "98";
        public static string UserPageFile = "userpage.hex";

        /// <summary>
        /// Starts the process and returns "OK" once it has ended, so callers read what the script
        /// wrote; its exit code is not checked.
        /// </summary>
        public static string RunCommand(string command, string arguments)
        {
            // Sets the current directory for the whole process, so after any call relative paths
            // elsewhere, such as UserPageFile in PingCamera, resolve against the executable's
            // folder.
            string CameraStudioPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Environment.CurrentDirectory = CameraStudioPath;

            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = command.Trim();
                startInfo.Arguments = arguments;
                startInfo.RedirectStandardOutput = false;
                // Shell execution is required for the "runas" verb, which asks Windows for
                // administrator elevation; it also rules out redirecting the script's output.
                startInfo.UseShellExecute = true;
                startInfo.WorkingDirectory = CameraStudioPath;
                startInfo.CreateNoWindow = false;
                startInfo.Verb = "runas";
                Process proc = new Process();
                proc.StartInfo = startInfo;
                proc.Start();
                // Blocks the calling thread until the script ends, so the several scripts run by
                // ProgramFlash or ClearFlash run strictly one after another.
                proc.WaitForExit();
                proc.Dispose();
                return "OK";
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        public static bool LeaveFirmwareProgramming()
        {
            // Returns true or throws; no path returns false.
            string command = Application.StartupPath + "\\resetFirmwareMode.bat ";
            try
            {
                RunCommand(command, "");
                return true;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        public static void ProgramFirmware(string firmwareFile, Engine eg)
        {
            eg.EnterProgrammingMode();
            // Fixed 15-second wait after EnterProgrammingMode before the flashing script is
            // started.
            Thread.Sleep(TimeSpan.FromSeconds(15));
            string command = Application.StartupPath + "\\flashbatchd.bat ";
            try
            {
                // The path is wrapped in quotes so a firmware file in a folder with spaces reaches
                // the script as one argument.
                RunCommand(command, "\"" + firmwareFile + "\"");
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }

        }

        public static void ProgramFlash(int hardwareVersion, Model m, Engine eg)
        {
            // Only the low byte of hardwareVersion survives the cast: 10 becomes "0a", giving the
            // argument "0x0a", and 266 would also become "0a".
            byte[] ba = new byte[1] { (byte)hardwareVersion };
            String hardwareHexString = ByteArrayToString(ba);


            string command = Application.StartupPath + "\\WFlash.bat ";

            ba[0] = (byte)m;

            String hexString = ByteArrayToString(ba);
            try
            {
                // Order and slots must match ReadFlash: model in the first byte, hardware version
                // in the second, marker in the third.
                RunCommand(command, "0x00 0x00 0x" + hexString);
                RunCommand(command, "0x01 0x01 0x" + hardwareHexString);
                RunCommand(command, "0x02 0x02 0x" + FlashSetString);

            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }

        }

        public static void ReadFlash(out int hardwareVersion, out Model m, Engine eg)
        {
            hardwareVersion = 0;
            // These defaults only satisfy the out parameters; every path either overwrites both
            // from the dump or throws.
            m = Model.ModelOrionColor;
            string command = Application.StartupPath + "\\RFlash.bat ";
            string tempFile = Path.GetTempPath() + UserPageFile;

            try
            {
                RunCommand(command, "\"" + tempFile + "\"");
                using (StreamReader sr = File.OpenText(tempFile))
                {
                    string s = "";
                    int j = 0;
                    while ((s = sr.ReadLine()) != null)
                    {
                        // Only the second line of the dump is parsed; a file with fewer lines
                        // falls through to the throw after the loop.
                        if (j == 1)
                        {
                            // Worked example: with "02" at index 9, "0a" at 11 and "98" at 13, m
                            // becomes ModelOrionColor and hardwareVersion 10; a model value with
                            // no enum member is still cast without error.
                            string hexModel = s.Substring(9, 2);
                            string hexHW = s.Substring(11, 2);
                            string FlashSet = s.Substring(13, 2);

                            int model = int.Parse(hexModel, System.Globalization.NumberStyles.HexNumber);
                            hardwareVersion = int.Parse(hexHW, System.Globalization.NumberStyles.HexNumber);
                            m = (Model)model;
                            if (FlashSet != FlashSetString)
                            {
                                throw new Exception("Invalid flash Data");
                            }
                            return;
                        }
                        j++;
                    }

                }

            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            throw new Exception("Invalid flash Data");
        }

        public static void ClearFlash()
        {
            string command = Application.StartupPath + "\\WFlash.bat ";
            try
            {
                // Overwrites the same three bytes that ProgramFlash sets, so a later ReadFlash
                // finds "ff" in place of the marker and throws.
                RunCommand(command, "0x00 0x00 0xFF");
                RunCommand(command, "0x01 0x01 0xFF");
                RunCommand(command, "0x02 0x02 0xFF");


            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        public static bool PingCamera()
        {
            try
            {
                // Deleting first means a leftover dump cannot make the check pass; any exception,
                // including one from the script, ends as false.
                if (File.Exists(UserPageFile))
                    File.Delete(UserPageFile);

                string command = Application.StartupPath + "\\RFlash.bat ";

                // Success depends only on UserPageFile existing afterwards in the current
                // directory, which RunCommand has just set to the executable's folder.
                RunCommand(command, "");

                if (File.Exists(UserPageFile))
                    return true;
            }
            catch
            {
            }
            return false;

        }

        public static string ByteArrayToString(byte[] ba)
        {
            // Produces two lowercase hex digits per byte with no separators; an empty array gives
            // an empty string.
            System.Text.StringBuilder hex = new System.Text.StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
            {
                hex.AppendFormat("{0:x2}", b);
            }
            return hex.ToString();
        }
    }
}
