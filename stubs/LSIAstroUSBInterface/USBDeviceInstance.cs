// Stand-in for the camera's USB device (LSIAstroUSBInterface.USBDeviceInstance). A device is not
// rebuilt here: this simulates one camera so that LowLevelDriver and its callers can run. It is an
// unmanaged struct, kept by LowLevelDriver at a fixed address; its managed state lives in a table
// keyed by Handle. Settings (environment variables): LSI_CAMERA_ATTACHED (0: no camera),
// LSI_CAMERA_MODEL, LSI_CAMERA_HARDWARE, LSI_CAMERA_FIRMWARE, LSI_CAMERA_SERIAL, LSI_CAMERA_STATE_DIR.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace LSIAstroUSBInterface
{
    public unsafe struct USBDeviceInstance
    {
        public byte imageReady;
        public int colorImage;
        public int width;
        public int height;
        public bool backgroundImage;
        int Handle;

        class State
        {
            public bool Connected, FastReadout, CoolerOn, Overscan;
            public byte BinX = 1, BinY = 1;
            public int X, Y, Gain = 185, Offset = 127, Exposure;
            public ushort DutyCycle;
            public double Temperature = 20, SetPoint = 0;
            public DateTime LastCooling = DateTime.Now, GuideEnd = DateTime.MinValue;
            public ushort[] Frame;
            public Timer Timer;
            public int Stops; // StopExposure counts up, so a read-out of a stopped exposure knows it
            public Random Noise = new Random();
        }

        static readonly List<State> States = new List<State>();

        State S
        {
            get
            {
                lock (States)
                {
                    if (Handle == 0) { States.Add(new State()); Handle = States.Count; }
                    return States[Handle - 1];
                }
            }
        }

        static string Setting(string name, string fallback)
        {
            string v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? fallback : v;
        }

        static string StateFolder
        {
            get
            {
                string dir = Setting("LSI_CAMERA_STATE_DIR", Path.Combine(Path.GetTempPath(), "lsiastro-camera"));
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        static string ProgrammingMarker { get { return Path.Combine(StateFolder, "programming"); } }

        /// <summary>The user page bytes (hex pairs in the file "userpage"), or null when none is written.</summary>
        static byte[] UserPage()
        {
            string file = Path.Combine(StateFolder, "userpage");
            if (!System.IO.File.Exists(file)) return null;
            string[] hex = System.IO.File.ReadAllText(file).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            byte[] page = new byte[hex.Length];
            for (int i = 0; i < hex.Length; i++) page[i] = Convert.ToByte(hex[i], 16);
            return page;
        }

        static bool FlashSet(out byte[] page)
        {
            page = UserPage();
            return page != null && page.Length > 2 && page[2] == 0x98;
        }

        public bool Connect()
        {
            if (Setting("LSI_CAMERA_ATTACHED", "1") == "0" || System.IO.File.Exists(ProgrammingMarker))
                return false;
            S.Connected = true;
            return true;
        }

        public bool IsConnected() { return S.Connected; }

        public void Disconnect() { StopExposure(); S.Connected = false; }

        public byte GetModel()
        {
            byte[] page;
            return FlashSet(out page) ? page[0] : byte.Parse(Setting("LSI_CAMERA_MODEL", "1"));
        }

        public int GetHardwareVersion()
        {
            byte[] page;
            return FlashSet(out page) ? page[1] : int.Parse(Setting("LSI_CAMERA_HARDWARE", "40"));
        }

        public string GetSerialNumber() { return Setting("LSI_CAMERA_SERIAL", "SIM00001"); }

        public bool Firmware(sbyte* version)
        {
            *version = (sbyte)byte.Parse(Setting("LSI_CAMERA_FIRMWARE", "123"));
            return S.Connected;
        }

        public void SetBin(byte x, byte y) { S.BinX = x; S.BinY = y; }
        public short GetBinX() { return S.BinX; }
        public short GetBinY() { return S.BinY; }

        public void SetROI(uint x, uint y, uint w, uint h)
        {
            S.X = (int)x; S.Y = (int)y;
            width = (int)w; height = (int)h;
        }

        public void SetFastReadout(bool fast) { S.FastReadout = fast; }
        public bool IsFastReadout() { return S.FastReadout; }
        public void ChangeOverscan(bool vertical, bool horizontal, bool show) { S.Overscan = vertical || horizontal; }
        public void ChangeGainOffset(int gain, int offset) { S.Gain = gain; S.Offset = offset; }
        public void SetReverseReadoutPins(bool reverse) { }

        /// <summary>The cooler moves the temperature toward the set point (or back to 20 °C when off) by at most 1 °C a second.</summary>
        void UpdateCooling()
        {
            State s = S;
            double seconds = (DateTime.Now - s.LastCooling).TotalSeconds;
            s.LastCooling = DateTime.Now;
            double target = s.CoolerOn ? s.SetPoint : 20;
            double step = Math.Min(Math.Abs(target - s.Temperature), seconds);
            s.Temperature += Math.Sign(target - s.Temperature) * step;
        }

        public bool GetTemperature(double* temperature)
        {
            if (!S.Connected) return false;
            UpdateCooling();
            *temperature = S.Temperature;
            return true;
        }

        public bool SetTemperaturePIDGain(byte errorGain, byte differentialGain, byte timeFactor) { return S.Connected; }
        public void SetCoolerOn(bool on) { UpdateCooling(); S.CoolerOn = on; }
        public bool IsCoolerOn() { return S.CoolerOn; }
        public void SetSetPoint(double t) { UpdateCooling(); S.SetPoint = t; }
        public double GetSetPoint() { return S.SetPoint; }
        public void SetCoolingDutyCycle(ushort cycle) { S.DutyCycle = cycle; }
        public ushort GetCoolingDutyCycle() { return S.DutyCycle; }
        public bool CanGetCoolerPower() { return S.Connected; }

        public void PulseGuide(byte direction, ushort duration) { S.GuideEnd = DateTime.Now.AddMilliseconds(duration); }
        public bool IsPulseGuiding() { return DateTime.Now < S.GuideEnd; }

        /// <summary>Starts an exposure; a timer makes the frame and sets imageReady once the time has passed.</summary>
        public bool StartExposure(uint ms)
        {
            if (!S.Connected || width <= 0 || height <= 0) return false;
            StopExposure();
            State s = S;
            s.Exposure = (int)ms;
            int stops = s.Stops;
            fixed (USBDeviceInstance* self = &this)
            {
                IntPtr device = (IntPtr)self;
                s.Timer = new Timer(_ => ((USBDeviceInstance*)device)->ReadOut(stops), null, ms, Timeout.Infinite);
            }
            return true;
        }

        /// <summary>A frame of the ROI: a bias level that follows the offset, read noise, and dark signal growing with the exposure time.</summary>
        void ReadOut(int stops)
        {
            State s = S;
            ushort[] frame = new ushort[width * height];
            double bias = 100 + s.Offset * 4, dark = s.Exposure / 1000.0 * 5 * s.BinX * s.BinY;
            double noise = s.FastReadout ? 12 : 8;
            lock (s.Noise)
                for (int i = 0; i < frame.Length; i++)
                {
                    double gauss = Math.Sqrt(-2 * Math.Log(1 - s.Noise.NextDouble())) * Math.Cos(2 * Math.PI * s.Noise.NextDouble());
                    frame[i] = (ushort)Math.Max(0, Math.Min(65535, bias + dark + noise * gauss));
                }
            lock (s)
            {
                if (stops != s.Stops) return;
                s.Frame = frame;
                colorImage = s.X & 1;
                imageReady = 1;
            }
        }

        public void StopExposure()
        {
            State s = S;
            if (s.Timer != null) { s.Timer.Dispose(); s.Timer = null; }
            lock (s) { s.Stops++; imageReady = 0; }
        }

        public bool IsExposing() { return S.Timer != null && imageReady == 0; }

        /// <summary>The last frame, width by height, row after row.</summary>
        public ushort[] GetFrame() { return S.Frame; }

        public void EnterProgrammingMode()
        {
            System.IO.File.WriteAllText(ProgrammingMarker, "");
            Disconnect();
        }
    }
}
