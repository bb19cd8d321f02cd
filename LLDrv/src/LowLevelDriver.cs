/*
 * Wraps a USB camera device reached through an unmanaged pointer. Connect checks the device, looks
 * up fixed sensor specs by the model byte, and resets binning and the subframe to the full sensor.
 * Most other methods pass straight through to the device. GetImage copies the device's last frame
 * into an [x, y] int array, and GetCameraState reduces the device's status to Error, Exposing or
 * Idle.
 */
using System;

namespace LLDrv
{
    /// <summary>Numbered as the ASCOM camera states that the drivers cast it to.</summary>
    public enum CameraStates { Idle, Waiting, Exposing, Reading, Download, Error }

    public unsafe partial class LowLevelDriver
    {
        /// <summary>Connects and fills Specs from the model the device reports; 0 when connected.</summary>
        public int Connect()
        {
            // Failures return a code with LastError set: 1 when the device does not connect, and 2
            // for a model SpecsOf does not know, after disconnecting again.
            if (!this.Device->Connect())
            {
                this.LastError = "Camera not found";
                return 1;
            }
            this.Specs = SpecsOf(this.Device->GetModel());
            if (this.Specs == null)
            {
                this.Device->Disconnect();
                this.LastError = "Unknown camera model " + this.Device->GetModel();
                return 2;
            }
            // Each connection starts at 1×1 binning with a subframe of the whole sensor. Model 3,
            // for example, gets 0,0 and 1392×1040.
            this.Device->SetBin(1, 1);
            this.X = 0;
            this.Y = 0;
            this.Width = this.Specs.CameraXSize;
            this.Height = this.Specs.CameraYSize;
            this.UpdateROI();
            return 0;
        }

        /// <summary>
        /// Models come in pairs that share one sensor. IsColor below is set from model % 2, so the
        /// odd number is monochrome and the even one is colour; model 2, for example, is the colour
        /// Orion camera. Any other number gives null.
        /// </summary>
        static CameraSpecs SpecsOf(byte model)
        {
            CameraSpecs s = new CameraSpecs();
            switch (model)
            {
                case 1:
                case 2:
                    s.Description = "Orion camera, Sony ICX419";
                    s.CameraXSize = 752; s.CameraYSize = 582; s.PixelSizeX = 8.6f; s.PixelSizeY = 8.3f;
                    s.CanSetTemperature = true; s.CanGetCoolerPower = true;
                    break;
                case 3:
                case 4:
                    s.Description = "G4 camera";
                    s.CameraXSize = 1392; s.CameraYSize = 1040; s.PixelSizeX = 6.45f; s.PixelSizeY = 6.45f;
                    s.CanSetTemperature = true; s.CanGetCoolerPower = true;
                    break;
                case 101:
                case 102:
                    s.Description = "Lyuba camera";
                    s.CameraXSize = 1280; s.CameraYSize = 1024; s.PixelSizeX = 5.2f; s.PixelSizeY = 5.2f;
                    break;
                default:
                    return null;
            }
            s.Model = (sbyte)model;
            s.CanAsymmetricBin = true;
            s.IsColor = model % 2 == 0;
            s.MaxBinX = 4; s.MaxBinY = 4;
            s.MaxADU = 65535;
            s.FullWellCapacity = 40000;
            s.ElectronsPerADU = 0.6;
            s.DefaultGain = 185;
            s.DefaultOffset = 127;
            return s;
        }

        /// <summary>The last frame at the current subframe, indexed [x, y], without the first offset columns.</summary>
        public object GetImage(int offset)
        {
            ushort[] frame = this.Device->GetFrame();
            if (frame == null)
                throw new Exception("No image");
            // The row stride is the device's width, and the first offset columns of each row are
            // dropped. With width 760 and offset 8, x runs from 8 to 759 and lands at 0 to 751,
            // giving a 752-wide image. The frame needs at least width × height values.
            int w = this.Device->width, h = this.GetSubframeHeight();
            int[,] image = new int[w - offset, h];
            for (int y = 0; y < h; y++)
                for (int x = offset; x < w; x++)
                    image[x - offset, y] = frame[y * w + x];
            return image;
        }

        public CameraStates GetCameraState()
        {
            // Only Error (when not connected), Exposing or Idle is returned, and the result is
            // also kept in CurrentCameraState.
            if (!this.IsConnected())
                this.CurrentCameraState = CameraStates.Error;
            else
                this.CurrentCameraState = this.Device->IsExposing() ? CameraStates.Exposing : CameraStates.Idle;
            return this.CurrentCameraState;
        }

        public void AbortExposure()
        {
            this.Device->StopExposure();
        }

        public bool IsPulseGuiding()
        {
            return this.Device->IsPulseGuiding();
        }

        public double GetTemperature()
        {
            double t;
            // The device writes into the local through a pointer; a failed read becomes an
            // exception instead of an unset value.
            if (!this.Device->GetTemperature(&t))
                throw new Exception("Cannot read the temperature");
            return t;
        }

        public bool IsCoolerOn()
        {
            return this.Device->IsCoolerOn();
        }

        public void SetCoolerOn(bool on)
        {
            this.Device->SetCoolerOn(on);
        }

        public double GetSetPointTemperature()
        {
            return this.Device->GetSetPoint();
        }

        public void SetSetPointTemperature(double temperature)
        {
            this.Device->SetSetPoint(temperature);
        }

        public void ChangeGainOffset(int gain, int offset)
        {
            this.Device->ChangeGainOffset(gain, offset);
        }

        public bool ChangeADCParameters(int offset, int gain, bool cdsEnable, int cdsTimming, bool rlcEnable, int rlcV, int rlcDac, bool mode3, int pgaScale, bool outputInvert, bool changeGain, bool changeCDS, bool changeRLC, bool changeADV)
        {
            if (changeGain)
                this.Device->ChangeGainOffset(gain, offset);
            return this.Device->IsConnected();
        }

        public bool IsFastReadout()
        {
            return this.Device->IsFastReadout();
        }

        public byte GetModel()
        {
            return this.Device->GetModel();
        }

        public void SetReverseReadoutPins(bool reverse)
        {
            this.Device->SetReverseReadoutPins(reverse);
        }

        public int GetHardwareVersion()
        {
            return this.Device->GetHardwareVersion();
        }

        public string GetSerialNumber()
        {
            return this.Device->GetSerialNumber();
        }
    }
}
