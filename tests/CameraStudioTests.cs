/*
 * Runs the studio application's window and helper classes. Tests that need the main window get it
 * from MainWindowTest.Start and return early unless InProgram.RanElsewhere says they run in their
 * own process. The firmware package, night vision colour and ping tests call library classes
 * directly. Find locates a named control at any depth, so buttons are pressed by their names.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Ionic.Zip;
using CameraStudio;
using Xunit;

namespace Tests
{
    public class CameraStudioTests : MainWindowTest
    {
        /// <summary>
        /// Controls.Find returns an array, so a missing name throws IndexOutOfRangeException and a
        /// control of another type throws InvalidCastException.
        /// </summary>
        static T Find<T>(Control parent, string name) where T : Control { return (T)parent.Controls.Find(name, true)[0]; }

        [Fact]
        public void TheControlPanelConnectsAndSwitchesTheCooler()
        {
            if (InProgram.RanElsewhere(GetType())) return;
            FormCameraStudio main = Start();
            main.ShowCameraControl();
            FormCameraControl panel = main.CameraControlPanel;
            // One button both connects and then changes its caption to "Disconnect".
            Find<Button>(panel, "bt_connect").PerformClick();
            Assert.True(main.EG.Camera.IsConnected());
            Assert.Equal("Disconnect", Find<Button>(panel, "bt_connect").Text);
            Assert.Equal("G3 camera", Find<Label>(panel, "label10").Text);
            Find<Button>(panel, "bt_peltierOn").PerformClick();
            Assert.True(main.EG.Camera.IsCoolerOn());
            Find<Button>(panel, "bt_peltier_off").PerformClick();
            Assert.False(main.EG.Camera.IsCoolerOn());
        }

        [Fact]
        public void TranslationsFillTheTaggedTexts()
        {
            if (InProgram.RanElsewhere(GetType())) return;
            FormCameraStudio main = Start();
            main.ShowCameraControl();
            Assert.Equal("Fast readout", Find<CheckBox>(main.CameraControlPanel, "checkBoxFastReadout").Text);
            Assert.Equal("Please cover the camera.", Translations.Get("T_0236"));
        }

        /// <summary>
        /// Any earlier package is deleted first. The package is a password-protected zip holding
        /// two firmware entries and, when nfo is not null, a firmware.nfo index.
        /// </summary>
        static string Package(string name, string nfo)
        {
            string path = Path.Combine(Env.Root, name);
            System.IO.File.Delete(path);
            using (ZipFile zip = new ZipFile())
            {
                zip.Password = "FIRMWARE_ARCHIVE_PASSWORD";
                zip.AddEntry("a.elf", "firmware a");
                zip.AddEntry("b.elf", "firmware b");
                if (nfo != null) zip.AddEntry("firmware.nfo", nfo);
                zip.Save(path);
            }
            return path;
        }

        [Fact]
        public void FirmwarePackagesListTheFirmwaresThatFit()
        {
            Directory.CreateDirectory(Env.Root);
            FirmwareFiles none = new FirmwareFiles(Package("none.g3f", null));
            // A package without firmware.nfo cannot be opened: setting Open to true leaves it
            // false.
            none.Open = true;
            Assert.False(none.Open);

            // Each File line gives a name, a number and a flag. a.elf must be chosen for (true,
            // 40), and nothing for (false, 40), because b.elf carries 41.
            FirmwareFiles ff = new FirmwareFiles(Package("two.g3f", "Version,7\nFile,a.elf,40,true\nFile,b.elf,41,false\n"));
            ff.Open = true;
            Assert.True(ff.Open);
            Assert.Equal(7, ff.FirmwareVersion());
            Assert.Equal("a.elf", ff.GetCompatibleFirmwares(true, 40)[0].FileName);
            Assert.Empty(ff.GetCompatibleFirmwares(false, 40));
            // ExtractFile returns a path to the extracted entry, which must hold the text that was
            // zipped.
            Assert.Equal("firmware b", System.IO.File.ReadAllText(ff.ExtractFile("b.elf")));
        }

        [DllImport("user32.dll")]
        static extern int GetSysColor(int index);

        [Fact]
        public void NightVisionEntersAndRestoresTheColours()
        {
            // The current colour is saved first, so leaving night vision can be checked against it
            // rather than against a fixed value.
            int window = GetSysColor((int)ThemesID.COLOR_WINDOW);
            NightVision.EnterNightVision();
            Assert.Equal(0x0000C8, GetSysColor((int)ThemesID.COLOR_WINDOW));
            NightVision.LeaveNightVision();
            Assert.Equal(window, GetSysColor((int)ThemesID.COLOR_WINDOW));
        }

        [Fact]
        public void PingCameraAnswersOnlyInProgrammingMode()
        {
            if (InProgram.RanElsewhere(GetType())) return;
            FormCameraStudio main = Start();
            Assert.False(CameraAccessUtils.PingCamera());
            main.EG.Camera.Connect();
            // Entering programming mode disconnects the camera. PingCamera must then answer and a
            // normal Connect must fail with a nonzero code. After leaving, both go back the other
            // way.
            main.EG.EnterProgrammingMode();
            Assert.False(main.EG.Camera.IsConnected());
            Assert.True(CameraAccessUtils.PingCamera());
            Assert.NotEqual(0, main.EG.Camera.Connect());
            CameraAccessUtils.LeaveFirmwareProgramming();
            Assert.False(CameraAccessUtils.PingCamera());
            Assert.Equal(0, main.EG.Camera.Connect());
        }
    }
}
