// Stand-in for the older ASCOM Platform's ASCOM.Interface: the camera interface (ICamera) that an
// ASCOM client calls on 001's driver, and its enums. No ASCOM Platform is served here.
namespace ASCOM.Interface
{
    public enum CameraStates { cameraIdle, cameraWaiting, cameraExposing, cameraReading, cameraDownload, cameraError }

    public enum GuideDirections { guideNorth, guideSouth, guideEast, guideWest }

    public interface ICamera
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
    }
}
