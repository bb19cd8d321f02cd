/*
 * Runs two ASCOM camera driver classes through the same scenarios against a camera environment
 * that Env.Reset sets up through environment variables. The constructor resets that environment
 * before every test. Driver and OldDriver each create and connect one driver, and Expose takes any
 * driver through the same start, poll and read sequence, so one scenario can be checked on both.
 * Tests that change application settings restore them in a finally block, so later tests start
 * from known values. The dialog test returns early when InProgram.RanElsewhere says it runs in a
 * separate process.
 */
using System;
using System.IO;
using System.Threading;
using ASCOM.Utilities;
using Xunit;
using G3Settings = ASCOMG3CameraDriver.Properties.Settings;
using OldSettings = TorlaVex.Properties.Settings;

namespace Tests
{
    public class AscomDriverTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with an emptied camera
        /// state folder and the default model, attached.
        /// </summary>
        public AscomDriverTests() { Env.Reset(); }

        /// <summary>
        /// Returns an already connected driver. The assertion fails the calling test at once if
        /// setting Connected leaves the driver disconnected without throwing.
        /// </summary>
        static ASCOM.JallaVex.Camera Driver()
        {
            ASCOM.JallaVex.Camera cam = new ASCOM.JallaVex.Camera();
            cam.Connected = true;
            Assert.True(cam.Connected);
            return cam;
        }

        static ASCOM.MivaRa.Camera OldDriver()
        {
            ASCOM.MivaRa.Camera cam = new ASCOM.MivaRa.Camera();
            cam.Connected = true;
            Assert.True(cam.Connected);
            return cam;
        }

        static int[,] Expose(Func<bool> ready, Action start, Func<object> image)
        {
            start();
            // Polls every 10 ms for at most 500 tries, about 5 seconds. After a timeout the image
            // is still read, so a frame that never arrives shows up as whatever ImageArray does
            // then, not as a hang.
            for (int i = 0; i < 500 && !ready(); i++) Thread.Sleep(10);
            return (int[,])image();
        }

        /// <summary>
        /// foreach visits every element of a two-dimensional array and Length is the total element
        /// count. For example, a 2 by 3 image of sixes sums to 36, and 36 / 6 gives 6. An empty
        /// image gives 0 / 0, which is NaN for a double.
        /// </summary>
        static double Mean(int[,] image)
        {
            double sum = 0;
            foreach (int v in image) sum += v;
            return sum / image.Length;
        }

        [Fact]
        public void ConnectingPushesTheSavedSettings()
        {
            try
            {
                // The saved value is set before connecting, which checks that connecting copies it
                // into the driver. The driver property is then written back, which checks the
                // reverse direction into the settings.
                G3Settings.Default.FastReadout = true;
                ASCOM.JallaVex.Camera cam = Driver();
                Assert.True(cam.FastReadout);
                cam.FastReadout = false;
                Assert.False(G3Settings.Default.FastReadout);
                Assert.False(G3Settings.Default.OverScan);
                // The offset goes into the other driver's settings before it connects. A
                // zero-second dark exposure from it is then expected to average between 880 and
                // 920.
                OldSettings.Default.Offset = 200;
                ASCOM.MivaRa.Camera old = OldDriver();
                int[,] image = Expose(() => old.ImageReady, () => old.StartExposure(0, false), () => old.ImageArray);
                Assert.InRange(Mean(image), 880, 920);
                // With the camera detached, both drivers must refuse to connect with the same
                // message. New instances are needed because the earlier ones are already
                // connected.
                Env.Reset(attached: false);
                Assert.Equal("Camera not found", Assert.Throws<Exception>(() => new ASCOM.JallaVex.Camera().Connected = true).Message);
                Assert.Equal("Camera not found", Assert.Throws<Exception>(() => new ASCOM.MivaRa.Camera().Connected = true).Message);
            }
            finally
            {
                // The two settings objects are restored differently: Reset returns the first to
                // its defaults, while Reload rereads the second's saved values and drops the
                // unsaved Offset set above.
                G3Settings.Default.Reset();
                OldSettings.Default.Reload();
            }
        }

        [Fact]
        public void LyubaBinsThroughBothDrivers()
        {
            // The model is set before Driver connects, so the connection sees it.
            Env.Reset("101");
            ASCOM.JallaVex.Camera cam = Driver();
            cam.BinX = 2;
            cam.BinY = 2;
            cam.NumX = 640;
            cam.NumY = 512;
            int[,] image = Expose(() => cam.ImageReady, () => cam.StartExposure(0.01, true), () => cam.ImageArray);
            // Dimension 0 is the width, so a 2x2-binned 640 by 512 subframe must come back with
            // exactly those sizes.
            Assert.Equal(new[] { 640, 512 }, new[] { image.GetLength(0), image.GetLength(1) });

            ASCOM.MivaRa.Camera old = OldDriver();
            // Y is set before X, and both must read back 4, so setting one axis must not change
            // the other.
            old.BinY = 4;
            old.BinX = 4;
            Assert.Equal(new[] { 4, 4 }, new[] { (int)old.BinX, (int)old.BinY });
        }

        [Fact]
        public void AFullFrameImageArrayVariantWithTracingOnTakesSeconds()
        {
            // Without profile.txt there is no Trace Level entry, which the trace level test shows
            // leads to logging, so this exposure runs with tracing on.
            System.IO.File.Delete(Path.Combine(Environment.GetEnvironmentVariable("ASCOM_PROFILE_DIR"), "profile.txt"));
            ASCOM.JallaVex.Camera cam = Driver();
            Expose(() => cam.ImageReady, () => cam.StartExposure(0.01, true), () => cam.ImageArray);
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            // ImageArrayVariant yields an object array, one element per pixel. The full 752-wide
            // frame must come back within 10 seconds even with tracing.
            object[,] image = (object[,])cam.ImageArrayVariant;
            Assert.Equal(752, image.GetLength(0));
            Assert.InRange(watch.Elapsed.TotalSeconds, 0, 10);
            cam.Dispose();
        }

        [Fact]
        public void ASubframeNarrowerThan32ReadsBackItsWidth()
        {
            ASCOM.JallaVex.Camera cam = Driver();
            // Both widths, 20 and 7, are below 32. Each driver must report and deliver exactly the
            // requested width and height.
            cam.NumX = 20;
            cam.NumY = 10;
            int[,] image = Expose(() => cam.ImageReady, () => cam.StartExposure(0.01, true), () => cam.ImageArray);
            Assert.Equal(20, cam.NumX);
            Assert.Equal(new[] { 20, 10 }, new[] { image.GetLength(0), image.GetLength(1) });

            ASCOM.MivaRa.Camera old = OldDriver();
            old.NumX = 7;
            old.NumY = 4;
            image = Expose(() => old.ImageReady, () => old.StartExposure(0.01, true), () => old.ImageArray);
            Assert.Equal(new[] { 7, 4 }, new[] { image.GetLength(0), image.GetLength(1) });
        }

        [Fact]
        public void StopExposureIsRefusedAndLastErrorIsReadOnce()
        {
            ASCOM.JallaVex.Camera cam = Driver();
            // StopExposure must throw and leave "Not supported" in LastError. Reading LastError a
            // second time must then throw, so each error can be read only once.
            Assert.Throws<Exception>(() => cam.StopExposure());
            Assert.Equal("Not supported", cam.LastError);
            Assert.Throws<Exception>(() => cam.LastError);

            ASCOM.MivaRa.Camera old = OldDriver();
            Assert.Throws<Exception>(() => old.StopExposure());
            Assert.Equal("Not supported", old.LastError);
            Assert.Throws<Exception>(() => old.LastError);
        }

        [Fact]
        public void CCDTemperatureNeedsACameraThatSetsItsTemperature()
        {
            // The default model from the constructor gives a reading between -30 and 30. After
            // switching models, new drivers are created so that they see the new model, and both
            // must refuse with the same message.
            Assert.InRange(Driver().CCDTemperature, -30, 30);
            Env.Reset("101");
            Assert.Equal("The operation is not supported.", Assert.Throws<Exception>(() => Driver().CCDTemperature).Message);
            Assert.Equal("The operation is not supported.", Assert.Throws<Exception>(() => OldDriver().CCDTemperature).Message);
        }

        [Fact]
        public void TheTraceLevelIsReadFromTheProfile()
        {
            string dir = Environment.GetEnvironmentVariable("ASCOM_PROFILE_DIR");
            // Recreating the folder removes logs from earlier runs, so the first assertion sees
            // only what this construction writes. The profile line is tab-separated and sets the
            // driver's Trace Level to false.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            System.IO.File.WriteAllText(Path.Combine(dir, "profile.txt"), "Camera\tASCOM.JallaVex.Camera\tTrace Level\tfalse\n");
            // No connection is made: construction alone must decide whether a log is written.
            new ASCOM.JallaVex.Camera().Dispose();
            Assert.False(Directory.Exists(Path.Combine(dir, "logs")) && Directory.GetFiles(Path.Combine(dir, "logs")).Length > 0);

            // An empty profile has no Trace Level entry. A log must then appear, and its first
            // file must hold the initialisation message.
            System.IO.File.WriteAllText(Path.Combine(dir, "profile.txt"), "");
            new ASCOM.JallaVex.Camera().Dispose();
            string log = System.IO.File.ReadAllText(Directory.GetFiles(Path.Combine(dir, "logs"))[0]);
            Assert.Contains("Starting initialisation", log);
        }

        /// <summary>Opens the driver's setup dialog, sets the gain in it and presses OK; returns the dialog's title.</summary>
        static string SetGainInTheSetupDialog(Action setupDialog, int gain)
        {
            string title = null;
            // A Windows Forms timer ticks through the UI thread's message loop. setupDialog() is
            // expected to block while its form is open, so the tick handler can find that form and
            // press OK from inside the blocking call.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (System.Windows.Forms.Form f in System.Windows.Forms.Application.OpenForms)
                    if (f is ASCOM.JallaVex.SetupDialogForm)
                    {
                        // The timer is stopped before anything else, so a later tick cannot act on
                        // the same form while OK is being handled.
                        timer.Stop();
                        title = f.Text;
                        ((System.Windows.Forms.NumericUpDown)f.Controls.Find("numericUpDownGain", true)[0]).Value = gain;
                        ((System.Windows.Forms.Button)f.Controls.Find("cmdOK", true)[0]).PerformClick();
                        return;
                    }
            };
            timer.Start();
            setupDialog();
            // Null if no SetupDialogForm was open at any tick before setupDialog returned.
            return title;
        }

        [Fact]
        public void TheSetupDialogsSaveTheirSettingsOnOK()
        {
            // In a process of its own, so that 001's dialog is translated by what 001 loads.
            if (InProgram.RanElsewhere(GetType())) return;
            try
            {
                // Each dialog gets a different gain, 202 and 201, so each assertion can tell which
                // settings object received its value.
                Assert.Equal("Camera Setup", SetGainInTheSetupDialog(OldDriver().SetupDialog, 202));
                Assert.Equal(202, OldSettings.Default.Gain);
                Assert.Equal("Camera Setup", SetGainInTheSetupDialog(Driver().SetupDialog, 201));
                Assert.Equal(201, G3Settings.Default.Gain);
                // A menu strip that holds only a separator checks that GetAllFormControls gets
                // through a non-menu-item entry. The test only needs it not to throw.
                System.Windows.Forms.Form menuForm = new System.Windows.Forms.Form();
                menuForm.Controls.Add(new System.Windows.Forms.MenuStrip());
                ((System.Windows.Forms.MenuStrip)menuForm.Controls[0]).Items.Add(new System.Windows.Forms.ToolStripSeparator());
                ASCOM.JallaVex.FormsCollection.GetAllFormControls(menuForm);
            }
            finally
            {
                // Both settings objects are reset to defaults here, because both dialogs saved
                // values on OK.
                G3Settings.Default.Reset();
                OldSettings.Default.Reset();
            }
        }

        [Fact]
        public void RegisterThenUnregister()
        {
            Profile p = new Profile { DeviceType = "Camera" };
            ASCOM.JallaVex.Camera.RegisterASCOM(typeof(ASCOM.JallaVex.Camera));
            ASCOM.MivaRa.Camera.RegisterASCOM(typeof(ASCOM.MivaRa.Camera));
            // With an empty-string default, NotEmpty proves that registration wrote a real value.
            // After unregistering, a null default comes back as null, showing each entry is gone.
            Assert.NotEmpty(p.GetValue("ASCOM.JallaVex.Camera", "", "", ""));
            Assert.NotEmpty(p.GetValue("ASCOM.MivaRa.Camera", "", "", ""));
            ASCOM.JallaVex.Camera.UnregisterASCOM(typeof(ASCOM.JallaVex.Camera));
            ASCOM.MivaRa.Camera.UnregisterASCOM(typeof(ASCOM.MivaRa.Camera));
            Assert.Null(p.GetValue("ASCOM.JallaVex.Camera", "", "", null));
            Assert.Null(p.GetValue("ASCOM.MivaRa.Camera", "", "", null));
        }
    }
}
