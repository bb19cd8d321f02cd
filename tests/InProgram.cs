using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using CameraStudio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// CameraStudio finds its scripts and translation files beside the program (Application.StartupPath).
    /// Under the test host that is the host's folder, so such a test runs again in Tests.exe, started
    /// from this folder.
    /// </summary>
    public static class InProgram
    {
        static bool IsProgramFolder
        {
            get { return Path.GetFullPath(Application.StartupPath).TrimEnd('/') == Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory).TrimEnd('/'); }
        }

        /// <summary>True when the test ran in Tests.exe (and passed there); the caller then returns.</summary>
        public static bool RanElsewhere(Type test, [CallerMemberName] string method = null)
        {
            if (IsProgramFolder)
                return false;
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tests.exe") + "\" " + test.FullName + " " + method)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process p = Process.Start(start))
            {
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, output);
            }
            return true;
        }

        /// <summary>Runs one test method: its class's constructor, the method, then Dispose.</summary>
        [STAThread]
        public static int Main(string[] args)
        {
            object test = Activator.CreateInstance(Type.GetType(args[0]));
            try
            {
                test.GetType().GetMethod(args[1]).Invoke(test, null);
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.InnerException ?? e);
                return 1;
            }
            finally
            {
                if (test is IDisposable) ((IDisposable)test).Dispose();
            }
        }
    }

    /// <summary>A test of the program: its main window, shown, and closed after the test.</summary>
    public abstract class MainWindowTest : IDisposable
    {
        protected FormCameraStudio Main;

        protected MainWindowTest() { Env.Reset(); }

        protected FormCameraStudio Start()
        {
            Main = new FormCameraStudio();
            Main.Show();
            return Main;
        }

        public void Dispose()
        {
            if (Main != null) Main.Close();
        }
    }
}
