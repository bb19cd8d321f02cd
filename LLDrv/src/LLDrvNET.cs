/*
 * Wraps a USB camera device instance held in unmanaged memory, checking requests against a
 * CameraSpecs record before passing them to the device. Subframe position and size are kept in
 * managed fields and re-sent as a whole through UpdateROI whenever binning, subframe, overscan,
 * fast-readout or overscan-display settings change. At bin 1, an odd height is padded by one row
 * when sent and reduced by one again when read back. StartExposure checks the stored rectangle
 * against the binned sensor size, then records the duration and start time, which the getters
 * return only after a successful start.
 */
using System;
using System.Runtime.InteropServices;

namespace LLDrv
{
    /// <summary>
    /// Fixed capabilities of one camera, read by the driver's validation, getters and color logic.
    /// </summary>
    public class CameraSpecs
    {
        public short MaxBinX;
        public short MaxBinY;
        public float PixelSizeX;
        public float PixelSizeY;
        public bool CanSetTemperature;
        public bool CanGetCoolerPower;
        public int MaxADU;
        public double FullWellCapacity;
        public double ElectronsPerADU;
        public string Description;
        public bool CanAsymmetricBin;
        public int CameraXSize;
        public int CameraYSize;
        public bool IsColor;
        public sbyte Model;
        public short DefaultGain;
        public short DefaultOffset;
    }

    public unsafe partial class LowLevelDriver
    {

        /// <summary>
        /// Left null by the constructor; members that read it dereference it without a check, so
        /// calling them while it is null throws NullReferenceException.
        /// </summary>
        private CameraSpecs Specs;
        private int LastExposureDuration;
        /// <summary>
        /// Holds a boxed DateTime from DateTime.Now, taken just before the device is told to start.
        /// </summary>
        private ValueType StartTime;
        /// <summary>
        /// Subframe origin and size as requested. StartExposure checks them in binned pixels, so at
        /// bin 2 on a 3000-pixel-wide sensor, X must be in 0..1499 and Width in 1..1500.
        /// </summary>
        private int X;
        private int Y;
        private int Width;
        private int Height;
        /// <summary>
        /// Points to a native block allocated in the constructor; every device call goes through
        /// it.
        /// </summary>
        private unsafe LSIAstroUSBInterface.USBDeviceInstance* Device;
        private CameraStates CurrentCameraState;
        private string LastError;
        private bool IsFirstExposureDone;
        private bool AutoColor;
        private bool YCbCrOutput;
        public bool IsOrionRelease;

        public LowLevelDriver()
        {
            this.LastExposureDuration = 0;
            // AllocHGlobal returns uninitialized memory, so the next line writes a default struct
            // into it before use.
            this.Device = (LSIAstroUSBInterface.USBDeviceInstance*)Marshal.AllocHGlobal(sizeof(LSIAstroUSBInterface.USBDeviceInstance));
            *this.Device = new LSIAstroUSBInterface.USBDeviceInstance();
            this.Specs = null;
            this.LastError = null;
            this.IsFirstExposureDone = false;
            this.AutoColor = false;
            this.YCbCrOutput = false;
            this.IsOrionRelease = true;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsConnected()
        {
            return this.Device->IsConnected();
        }

        public void Disconnect()
        {
            this.Device->Disconnect();
        }

        public void SetBin(int x, int y)
        {
            if (x < 1 || y < 1)
                throw new Exception("Invalid Binning values");

            // Upper limits come from Specs, so binning can't be set before Specs is assigned.
            if (x > this.Specs.MaxBinX || y > this.Specs.MaxBinY)
                throw new Exception("Invalid Binning values");

            if (x != y && !this.Specs.CanAsymmetricBin)
                throw new Exception("Invalid Binning values");



            // The casts to byte are lossless because MaxBinX and MaxBinY bound the values first.
            this.Device->SetBin((byte)x, (byte)y);
            // Re-sends the stored rectangle after the binning changes, because UpdateROI's padding
            // depends on the Y bin.
            this.UpdateROI();
        }

        public short GetBinX()
        {
            return this.Device->GetBinX();
        }

        public short GetBinY()
        {
            return this.Device->GetBinY();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetTemperature(double* temperature)
        {
            return this.Device->GetTemperature(temperature);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetTemperaturePIDGain(byte errorGain, byte differentialGain, byte timeFactor)
        {
            return this.Device->SetTemperaturePIDGain(errorGain, differentialGain, timeFactor);
        }

        public int GetCameraXSize()
        {
            return this.Specs.CameraXSize;
        }

        public int GetCameraYSize()
        {
            return this.Specs.CameraYSize;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool CanAsymmetricBin()
        {
            return this.Specs.CanAsymmetricBin;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool CanGetCoolerPower()
        {
            return this.Specs.CanGetCoolerPower;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool CanSetTemperature()
        {
            return this.Specs.CanSetTemperature;
        }

        public string GetDescription()
        {
            return this.Specs.Description;
        }

        public double GetElectronsPerADU()
        {
            return this.Specs.ElectronsPerADU;
        }

        public double GetFullWellCapacity()
        {
            return this.Specs.FullWellCapacity;
        }

        public int GetLastImageColorShiftX()
        {
            if (!this.IsLastImageColor())
                return 0;

            // Returns 1 when colorImage is even and 0 when it is odd: with 0, ~0 is -1 and -1 & 1
            // gives 1.
            return (~this.Device->colorImage & 1);
        }

        public int GetLastImageColorShiftY()
        {
            if (!this.IsLastImageColor())
                return 0;

            // Together these branches give (4 - Y mod 4) mod 4. For example, Y = 5 has remainder 1
            // and returns 3, and Y = 6 returns 2.
            if ((this.Y % 4) == 0)
                return 0;

            if ((this.Y % 2) == 0)
                return 2;

            if (((this.Y + 1) % 4) == 0)
                return 1;

            if (((this.Y + 3) % 4) == 0)
                return 3;

            return 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsColor()
        {
            return this.Specs.IsColor;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsLastImageColor()
        {
            // Reads the device's current binning, not the binning used for the last exposure, so
            // the answer follows later SetBin calls.
            if (this.Specs.IsColor && this.GetBinX() == 1 && this.GetBinY() == 1)
                return true;
            return false;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsImageReady()
        {
            return this.Device->imageReady != 0;
        }

        public string GetLastError()
        {
            if (this.LastError == null)
                throw new Exception("No error message");

            return this.LastError;
        }

        public int GetLastExposureDuration()
        {
            if (this.IsFirstExposureDone == false)
                throw new Exception("No exposure");

            return this.LastExposureDuration;
        }

        public void StartExposure(int duration)
        {
            if (duration < 0)
                throw new Exception("Invalid duration");

            // Only the origin and the size are each checked against the binned sensor dimensions;
            // their sum is not.
            if (this.X < 0 || this.X >= this.Specs.CameraXSize / this.GetBinX())
                throw new Exception("Invalid x");

            if (this.Y < 0 || this.Y >= this.Specs.CameraYSize / this.GetBinY())
                throw new Exception("Invalid y");

            if (this.Width <= 0 || this.Width > this.Specs.CameraXSize / this.GetBinX())
                throw new Exception("Invalid width");

            if (this.Height <= 0 || this.Height > this.Specs.CameraYSize / this.GetBinY())
                throw new Exception("Invalid height");

            // Duration and start time are stored before the device call, so a failed start still
            // overwrites them, but IsFirstExposureDone stays unchanged.
            this.LastExposureDuration = duration;
            this.StartTime = System.DateTime.Now;
            // A negative duration was rejected above, so the cast to uint keeps its value.
            if (!this.Device->StartExposure((uint)duration))
                throw new Exception("Start exposure failed.");

            this.IsFirstExposureDone = true;
        }

        public void StopExposure()
        {
            // A stopped exposure then reports a last duration of 0.
            this.LastExposureDuration = 0;
            this.Device->StopExposure();
        }

        public ValueType GetLastExposureStartTime()
        {
            if (this.IsFirstExposureDone == false)
                throw new Exception("No exposure");

            return this.StartTime;
        }

        public int GetMaxADU()
        {
            return this.Specs.MaxADU;
        }

        public short GetMaxBinX()
        {
            return this.Specs.MaxBinX;
        }

        public short GetMaxBinY()
        {
            return this.Specs.MaxBinY;
        }

        public void SetSubframeX(int x)
        {
            // Each subframe setter pushes the whole rectangle to the device at once, so the other
            // three values are sent as they stand.
            this.X = x;
            this.UpdateROI();
        }

        public void SetSubframeY(int y)
        {
            this.Y = y;
            this.UpdateROI();
        }

        public void SetSubframeWidth(int width)
        {
            this.Width = width;
            this.UpdateROI();
        }

        public void SetSubframeHeight(int height)
        {
            this.Height = height;
            this.UpdateROI();
        }

        public int GetSubframeX()
        {
            return this.X;
        }

        public int GetSubframeY()
        {
            return this.Y;
        }

        public int GetSubframeWidth()
        {
            // Returns the width the device reports, which may differ from the stored Width.
            return this.Device->width;
        }

        public int GetSubframeHeight()
        {
            // Removes the extra row UpdateROI adds for an odd height at bin 1. A request for 101
            // rows is sent as 102, and this returns one less than the device height.
            if (this.Height % 2 != 0 && this.GetBinY() <= 1U)
                return this.Device->height - 1;

            return this.Device->height;
        }

        public float GetPixelSizeX()
        {
            return this.Specs.PixelSizeX;
        }

        public float GetPixelSizeY()
        {
            return this.Specs.PixelSizeY;
        }

        public void PulseGuide(int direction, int duration)
        {
            // In the default unchecked context, the casts truncate: a duration of 70000 becomes
            // 4464.
            this.Device->PulseGuide((byte)direction, (UInt16)duration);
        }



        public object GetImage()
        {
            return GetImage(0);
        }

        public void EnterProgrammingMode()
        {
            this.Device->EnterProgrammingMode();
        }

        public void SetCoolingDutyCycle(ushort cycle)
        {
            // The value is halved before it is sent, so 200 is sent as 100. GetCoolingDutyCycle
            // returns the device value without doubling it.
            this.Device->SetCoolingDutyCycle((ushort)(cycle >> 1));
        }

        public ushort GetCoolingDutyCycle()
        {
            return this.Device->GetCoolingDutyCycle();
        }

        public double GetCoolingPower()
        {
            if (this.Device->CanGetCoolerPower())
                return this.GetCoolingDutyCycle() / 50.0;
            else
                return 0.0;
        }

        public void ChangeOverscan([MarshalAs(UnmanagedType.U1)] bool useVertical, [MarshalAs(UnmanagedType.U1)] bool useHorizontal)
        {
            // Always passes false as the third argument, then re-sends the stored rectangle under
            // the new overscan setting.
            this.Device->ChangeOverscan(useVertical, useHorizontal, false);
            UpdateROI();
        }

        private void UpdateROI()
        {
            // At bin 1, an odd height is rounded up to even by adding one row: 101 is sent as 102.
            // At larger Y bins, the height is sent unchanged.
            if (this.Height % 2 != 0 && this.GetBinY() <= 1U)
            {
                // The uint casts reinterpret negative values, so X = -1 is sent as 4294967295;
                // values are only checked in StartExposure.
                this.Device->SetROI((uint)this.X, (uint)this.Y, (uint)this.Width, (uint)(this.Height + 1));
            }
            else
            {
                this.Device->SetROI((uint)this.X, (uint)this.Y, (uint)this.Width, (uint)this.Height);
            }
        }

        public void SetFastReadout([MarshalAs(UnmanagedType.U1)] bool fastReadout)
        {
            this.Device->SetFastReadout(fastReadout);

            UpdateROI();
        }

        public void ShowOverScanArea([MarshalAs(UnmanagedType.U1)] bool show)
        {
            // Sets the device flag directly, then re-sends the rectangle so the device uses it
            // with the flag changed.
            this.Device->backgroundImage = show;
            this.UpdateROI();
        }

        public unsafe string GetFirmware()
        {
            IntPtr myPtr;
            void* p;
            short firmwareVersion;
            // Returns null both when the device is disconnected and when the firmware query fails.
            if (this.Device->IsConnected() == false)
            {
                return null;
            }

            // A one-byte native buffer is zeroed and handed to the device to fill; this method
            // owns it and frees it on both the failure and success paths.
            p = (void*)Marshal.AllocHGlobal(1);
            if (p!= null)
            {
                *(sbyte*)p = 0;
                myPtr = (IntPtr)p;
            }
            else
            {
                myPtr = (IntPtr)0;
            }
            if (!this.Device->Firmware((sbyte*)myPtr))
            {
                Marshal.FreeHGlobal(myPtr);
                return null;
            }
            // The byte is read as unsigned and divided by 100. For example, 123 becomes "1.23",
            // and the text follows the current culture's decimal separator.
            firmwareVersion = *(byte*)myPtr;
            Marshal.FreeHGlobal(myPtr);
            float fw = (float)(firmwareVersion / 100.0);
            return Convert.ToString(fw);
        }


    }
}
