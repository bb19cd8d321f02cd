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
        public AscomDriverTests() { Env.Reset(); }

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
            for (int i = 0; i < 500 && !ready(); i++) Thread.Sleep(10);
            return (int[,])image();
        }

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
                G3Settings.Default.FastReadout = true;
                Assert.True(Driver().FastReadout);
                OldSettings.Default.Offset = 200;
                ASCOM.MivaRa.Camera old = OldDriver();
                int[,] image = Expose(() => old.ImageReady, () => old.StartExposure(0, false), () => old.ImageArray);
                Assert.InRange(Mean(image), 880, 920);
            }
            finally
            {
                G3Settings.Default.Reload();
                OldSettings.Default.Reload();
            }
        }

        [Fact]
        public void ASubframeNarrowerThan32ReadsBackItsWidth()
        {
            ASCOM.JallaVex.Camera cam = Driver();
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
            Assert.InRange(Driver().CCDTemperature, -30, 30);
            Env.Reset("101");
            Assert.Equal("The operation is not supported.", Assert.Throws<Exception>(() => Driver().CCDTemperature).Message);
            Assert.Equal("The operation is not supported.", Assert.Throws<Exception>(() => OldDriver().CCDTemperature).Message);
        }

        [Fact]
        public void TheTraceLevelIsReadFromTheProfile()
        {
            string dir = Environment.GetEnvironmentVariable("ASCOM_PROFILE_DIR");
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            System.IO.File.WriteAllText(Path.Combine(dir, "profile.txt"), "Camera\tASCOM.JallaVex.Camera\tTrace Level\tfalse\n");
            new ASCOM.JallaVex.Camera().Dispose();
            Assert.False(Directory.Exists(Path.Combine(dir, "logs")) && Directory.GetFiles(Path.Combine(dir, "logs")).Length > 0);

            System.IO.File.WriteAllText(Path.Combine(dir, "profile.txt"), "");
            new ASCOM.JallaVex.Camera().Dispose();
            string log = System.IO.File.ReadAllText(Directory.GetFiles(Path.Combine(dir, "logs"))[0]);
            Assert.Contains("Starting initialisation", log);
        }

        /// <summary>Opens the driver's setup dialog, sets the gain in it and presses OK.</summary>
        static void SetGainInTheSetupDialog(Action setupDialog, int gain)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (System.Windows.Forms.Form f in System.Windows.Forms.Application.OpenForms)
                    if (f is ASCOM.JallaVex.SetupDialogForm)
                    {
                        timer.Stop();
                        ((System.Windows.Forms.NumericUpDown)f.Controls.Find("numericUpDownGain", true)[0]).Value = gain;
                        ((System.Windows.Forms.Button)f.Controls.Find("cmdOK", true)[0]).PerformClick();
                        return;
                    }
            };
            timer.Start();
            setupDialog();
        }

        [Fact]
        public void TheSetupDialogsSaveTheirSettingsOnOK()
        {
            try
            {
                SetGainInTheSetupDialog(Driver().SetupDialog, 201);
                Assert.Equal(201, G3Settings.Default.Gain);
                SetGainInTheSetupDialog(OldDriver().SetupDialog, 202);
                Assert.Equal(202, OldSettings.Default.Gain);
            }
            finally
            {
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
            Assert.NotEmpty(p.GetValue("ASCOM.JallaVex.Camera", "", "", ""));
            Assert.NotEmpty(p.GetValue("ASCOM.MivaRa.Camera", "", "", ""));
            ASCOM.JallaVex.Camera.UnregisterASCOM(typeof(ASCOM.JallaVex.Camera));
            ASCOM.MivaRa.Camera.UnregisterASCOM(typeof(ASCOM.MivaRa.Camera));
            Assert.Null(p.GetValue("ASCOM.JallaVex.Camera", "", "", null));
            Assert.Null(p.GetValue("ASCOM.MivaRa.Camera", "", "", null));
        }
    }
}
