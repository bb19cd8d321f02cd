// Stand-in for the ASCOM Platform's ASCOM.DeviceInterface: the camera interface (ICameraV2) that an
// ASCOM client calls on 002's driver, and its enums. No ASCOM Platform is served here.
using System;
using System.Collections;

namespace ASCOM.DeviceInterface
{
    public enum CameraStates { cameraIdle, cameraWaiting, cameraExposing, cameraReading, cameraDownload, cameraError }

    public enum SensorType { Monochrome, Color, RGGB, CMYG, CMYG2, LRGB }

    public enum GuideDirections { guideNorth, guideSouth, guideEast, guideWest }

    public interface ICameraV2 : IDisposable
    {
        void AbortExposure();
        short BinX { get; set; }
        short BinY { get; set; }
        double CCDTemperature { get; }
        CameraStates CameraState { get; }
        int CameraXSize { get; }
        int CameraYSize { get; }
        bool CanAbortExposure { get; }
        bool CanAsymmetricBin { get; }
        bool CanGetCoolerPower { get; }
        bool CanPulseGuide { get; }
        bool CanSetCCDTemperature { get; }
        bool CanStopExposure { get; }
        bool Connected { get; set; }
        bool CoolerOn { get; set; }
        double CoolerPower { get; }
        string Description { get; }
        double ElectronsPerADU { get; }
        double FullWellCapacity { get; }
        string CommandString(string Command, bool Raw);
        bool HasShutter { get; }
        double HeatSinkTemperature { get; }
        object ImageArray { get; }
        object ImageArrayVariant { get; }
        bool ImageReady { get; }
        bool IsPulseGuiding { get; }
        string LastError { get; }
        double LastExposureDuration { get; }
        string LastExposureStartTime { get; }
        int MaxADU { get; }
        short MaxBinX { get; }
        short MaxBinY { get; }
        int NumX { get; set; }
        int NumY { get; set; }
        double PixelSizeX { get; }
        double PixelSizeY { get; }
        void PulseGuide(GuideDirections Direction, int Duration);
        double SetCCDTemperature { get; set; }
        void SetupDialog();
        void StartExposure(double Duration, bool Light);
        int StartX { get; set; }
        int StartY { get; set; }
        void StopExposure();
        short ReadoutMode { get; set; }
        ArrayList ReadoutModes { get; }
        string SensorName { get; }
        SensorType SensorType { get; }
        short PercentCompleted { get; }
        short Gain { get; set; }
        short GainMax { get; }
        short GainMin { get; }
        ArrayList Gains { get; }
        bool FastReadout { get; set; }
        double ExposureMax { get; }
        double ExposureMin { get; }
        double ExposureResolution { get; }
        bool CanFastReadout { get; }
        short BayerOffsetX { get; }
        short BayerOffsetY { get; }
        ArrayList SupportedActions { get; }
        string Name { get; }
        string DriverVersion { get; }
        short InterfaceVersion { get; }
        string DriverInfo { get; }
        void CommandBlind(string command, bool raw);
        bool CommandBool(string command, bool raw);
        string Action(string actionName, string actionParameters);
    }
}
