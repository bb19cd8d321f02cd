/*
 * Programs firmware through the upgrade dialog and checks the camera state files it leaves behind.
 * Program fills in the path and sets the private package flag. It then presses Program while a
 * Windows Forms timer confirms every message box opened during the blocking click. The test
 * programs a plain file, a package, and a package while the camera is already in programming mode.
 */
using System;
using System.IO;
using System.Windows.Forms;
using CameraStudio;
using Ionic.Zip;
using Xunit;

namespace Tests
{
    public class FirmwareUpgradeTests : MainWindowTest
    {
        /// <summary>Presses Program in the upgrade dialog, answering Yes or OK to every message box it shows.</summary>
        static void Program(FormUpgradeFirmware f, string path, bool package)
        {
            f.Controls.Find("textBoxPath", true)[0].Text = path;
            // The field is private, so it is set through reflection. If the name changes, GetField
            // returns null and SetValue throws.
            typeof(FormUpgradeFirmware).GetField("UsingSpecialFirmwareFile", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(f, package);
            Timer answer = new Timer { Interval = 200 };
            answer.Tick += (s, e) =>
            {
                foreach (Form open in Application.OpenForms)
                    if (open.GetType().Name.Contains("MessageBox"))
                    {
                        open.DialogResult = DialogResult.Yes;
                        return;
                    }
            };
            answer.Start();
            Button program = (Button)f.Controls.Find("bt_program", true)[0];
            // PerformClick does nothing on a button that is disabled or not shown. That is why the
            // button is enabled here and the form is shown before each call.
            program.Enabled = true;
            program.PerformClick();
            answer.Stop();
        }

        [Fact]
        public void TheDialogProgramsAFirmwareFileAndAPackage()
        {
            if (InProgram.RanElsewhere(GetType())) return;
            Start().EG.Camera.Connect();
            Directory.CreateDirectory(Env.Root);
            string elf = Path.Combine(Env.Root, "plain.elf");
            System.IO.File.WriteAllText(elf, "firmware");
            using (FormUpgradeFirmware f = new FormUpgradeFirmware(Main.EG, Main.PL))
            {
                f.Show();
                Program(f, elf, false);
            }
            // The state file must hold the programmed path. No "programming" file may remain,
            // showing the camera has left programming mode.
            Assert.Equal(elf, System.IO.File.ReadAllText(Path.Combine(Env.CameraState, "firmware")).Trim());
            Assert.False(System.IO.File.Exists(Path.Combine(Env.CameraState, "programming")));

            string package = Path.Combine(Env.Root, "fw.g3f");
            using (ZipFile zip = new ZipFile())
            {
                zip.AddEntry("mono40.elf", "firmware for this camera");
                zip.AddEntry("color40.elf", "firmware for colour cameras");
                // Both entries carry 40 and differ only by the flag. The false-flagged mono40.elf
                // is the one expected, extracted into the temp folder.
                zip.AddEntry("firmware.nfo", "Version,2\nFile,mono40.elf,40,false\nFile,color40.elf,40,true\n");
                zip.Save(package);
            }
            // The camera is connected again before the package is programmed.
            Main.EG.Camera.Connect();
            using (FormUpgradeFirmware f = new FormUpgradeFirmware(Main.EG, Main.PL))
            {
                f.Show();
                Program(f, package, true);
            }
            Assert.Equal(Path.Combine(Path.GetTempPath(), "mono40.elf"), System.IO.File.ReadAllText(Path.Combine(Env.CameraState, "firmware")).Trim());
            Assert.True(Main.EG.Camera.IsConnected());

            // A camera already in programming mode can't tell its hardware, so no variant fits: the
            // package is refused and the form stays open.
            Main.EG.EnterProgrammingMode();
            using (FormUpgradeFirmware f = new FormUpgradeFirmware(Main.EG, Main.PL) { AlreadyInProgrammingMode = true })
            {
                f.Show();
                Program(f, package, true);
                Assert.False(f.IsDisposed);
            }
        }
    }
}
