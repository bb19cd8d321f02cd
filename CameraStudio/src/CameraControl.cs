/*
 * Implements ICameraControl for plug-ins by forwarding each call to the Engine, its Camera,
 * CameraAccessUtils or CameraNoise. The class holds no state beyond the Engine reference.
 */
using System;
using CSEngine;
using Plugins;

namespace CameraStudio
{
    /// <summary>The ICameraControl service that plug-ins get: the Engine's camera and the flash tools.</summary>
    public class CameraControl : ICameraControl
    {
        readonly Engine EG;

        public CameraControl(Engine eg)
        {
            EG = eg;
        }

        public void EnterProgrammingMode() { EG.EnterProgrammingMode(); }

        public string GetSerialNumber() { return EG.Camera.GetSerialNumber(); }

        public string GetFirmwareVersion() { return EG.Camera.GetFirmware(); }

        public int GetHardwareVersion() { return EG.Camera.GetHardwareVersion(); }

        public void GetCameraFlashValues(out int hardwareVersion, out int model, out string serialNr)
        {
            // The model is read from flash as an enum and returned as an int. The serial number
            // comes from the camera call, not from this flash read.
            CameraAccessUtils.Model m;
            CameraAccessUtils.ReadFlash(out hardwareVersion, out m, EG);
            model = (int)m;
            serialNr = GetSerialNumber();
        }

        public bool IsColor() { return EG.Camera.IsColor(); }

        public bool IsConnected() { return EG.Camera.IsConnected(); }

        public string GetModelDescription(int model)
        {
            FormCameraControl.CameraModel m = (FormCameraControl.CameraModel)model;
            // Strips the first five characters, the length of "Model", from the member name, so a
            // member ModelX gives "X". Values outside the enum give "Unknown".
            return Enum.IsDefined(typeof(FormCameraControl.CameraModel), m) ? m.ToString().Substring("Model".Length) : "Unknown";
        }

        public void GetNoise(GetNoiseDelegate del) { CameraNoise.GetCameraNoise(EG, del); }

        /// <summary>
        /// The camera's temperature is narrowed to float for the interface.
        /// </summary>
        public float GetTemperature() { return (float)EG.Camera.GetTemperature(); }

        public void TurnCoolingOn(bool on) { EG.CoolingChange(on); }

        public void WriteToFlash(float hardwareVersion, int model)
        {
            // The float hardware version is truncated to int before programming, so 2.9 becomes 2.
            CameraAccessUtils.ProgramFlash((int)hardwareVersion, (CameraAccessUtils.Model)model, EG);
        }

        public void ClearFlash() { CameraAccessUtils.ClearFlash(); }
    }
}
