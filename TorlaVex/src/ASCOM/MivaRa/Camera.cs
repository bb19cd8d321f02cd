/*
 * Adapts a low-level camera driver object to the ASCOM ICamera interface so ASCOM clients can
 * drive the camera through COM. Each member clears the stored error text, forwards to the single
 * driver instance, converts units where ASCOM and the driver differ, and routes failures through
 * ThrowException, which records the message that LastError later hands out. Saved settings for
 * readout, overscan, gain, offset and cooler power reach the device through LoadDefinitions, which
 * runs right after a successful connect and again after the setup dialog closes. Subframe widths
 * below 32 are emulated: the device is given width 32 and image reads are told how much to trim.
 * The static COM registration hooks add or remove the driver ID in the ASCOM Profile.
 */
using ASCOM.Interface;
using ASCOM.Helper;
using ASCOM.JallaVex;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;
using Properties = TorlaVex.Properties;

namespace ASCOM.MivaRa
{
    //
    // Your driver's DeviceID is ASCOM.MivaRa.Camera
    //
    // The Guid attribute sets the CLSID for ASCOM.MivaRa.Camera
    // The ClassInterface/None addribute prevents an empty interface called
    // _MivaRa from being created and used as the [default] interface
    //
    [Guid("D41CF9B5-BF52-41A3-A98A-D665A616D356")]
    [ClassInterface(ClassInterfaceType.None)]
    public class Camera : ICamera
    {
        /// <summary>
        /// IsSmallROI and SmallROI_X record a requested width below 32 and change only in the NumX
        /// setter. While the flag is set, NumX reports SmallROI_X instead of the device width, and
        /// both image getters pass 32 - SmallROI_X to GetImage.
        /// </summary>
        private bool IsSmallROI = false;
        private int SmallROI_X = 0;

        /// <summary>
        /// The one driver instance, created in the constructor and never replaced. Every ASCOM
        /// member below forwards to it.
        /// </summary>
        private LLDrv.LowLevelDriver Drv = null;
        /// <summary>
        /// Text of the most recent failure. ThrowException sets it, and most members clear it on
        /// entry, so it only ever describes the latest call; reading LastError also clears it.
        /// </summary>
        private string LastErr = null;

        // Driver ID and descriptive string that shows in the Chooser.
        private static string s_csDriverID = "ASCOM.MivaRa.Camera";
        private static string s_csDriverDescription = "Jalnodor Camera";

        //
        // Constructor - Must be public for COM registration!
        //
        public Camera()
        {
            // The working directory is moved to the folder holding this assembly before the driver
            // object is built. Relative paths used by the code that runs afterwards then resolve
            // beside the DLL rather than in the host process's directory.
            string dll = Assembly.GetExecutingAssembly().Location;
            System.Environment.CurrentDirectory=System.IO.Path.GetDirectoryName(dll);
            Drv = new LLDrv.LowLevelDriver();
            Drv.IsOrionRelease = false;
            Translations.SearchTranslationFiles();
        }
        //
        // Register or unregister driver for ASCOM
        //

        /// <summary>
        /// Register or unregister the driver with the ASCOM Platform.
        /// This is harmless if the driver is already registered/unregistered.
        /// </summary>
        /// <param name="bRegister">If <c>true</c>, registers the driver, otherwise unregisters it.</param>
        private static void RegUnregASCOM(bool bRegister)
        {
            // The Profile is a COM object. It is released explicitly below, and any error from
            // that release is swallowed so it cannot undo a registration that already succeeded.
            Helper.Profile P = new Helper.ProfileClass();
            P.DeviceTypeV = "Camera";
            if (bRegister)
            {
                P.Register(s_csDriverID, s_csDriverDescription);
            }
            else
            {
                P.Unregister(s_csDriverID);
            }
            try
            {
                Marshal.ReleaseComObject(P);
            }
            catch (Exception) { }
            P = null;
        }

        /// <summary>
        /// This function registers the driver with the ASCOM Chooser and
        /// is called automatically whenever this class is registered for COM Interop.
        /// </summary>
        /// <param name="t">Type of the class being registered, not used.</param>
        [ComRegisterFunction]
        public static void RegisterASCOM(Type t)
        {
            RegUnregASCOM(true);
        }

        /// <summary>
        /// This function unregisters the driver from the ASCOM Chooser and
        /// is called automatically whenever this class is un-registered from COM Interop.
        /// </summary>
        /// <param name="t">Type of the class being registered, not used.</param>
        [ComUnregisterFunction]
        public static void UnregisterASCOM(Type t)
        {
            RegUnregASCOM(false);
        }

        /// <summary>
        /// Stores the message in LastErr and then throws, so control never returns to the caller.
        /// The return statements that follow its calls elsewhere never run; they exist only because
        /// the compiler requires every path to return a value.
        /// </summary>
        private void ThrowException(string error)
        {
            LastErr = error;
            throw new Exception(error);
        }
        /// <summary>
        /// Keeps the driver's exception as InnerException, while LastErr holds only its message
        /// text.
        /// </summary>
        private void ThrowException(Exception ex)
        {
            LastErr = ex.Message;
            throw new Exception(ex.Message,ex);
        }

        private void ClearLastError()
        {
            LastErr = null;
        }

        #region ICameraV2 Members

        /// <summary>
        /// Any driver failure here is replaced by a generic message and the original exception is
        /// dropped. Because CanAbortExposure is the constant true, the else branch is not reached.
        /// </summary>
        public void AbortExposure()
        {
            ClearLastError();
            if (CanAbortExposure)
            {
                try
                {
                    Drv.AbortExposure();
                }
                catch (Exception)
                { ThrowException("Cannot complete operation"); }
            }
            else
                throw new Exception("The operation is not supported.");
        }

        public short BinX
        {
            get
            {
                ClearLastError();
                return Drv.GetBinX();
            }
            set
            {
                ClearLastError();
                try
                {
                    // The current BinY is read back from the device and sent together with the new
                    // X value, so SetBin always receives a full pair. For example, with BinY at 2,
                    // setting BinX to 3 calls SetBin(3, 2).
                    Drv.SetBin(value, BinY);
                }
                catch (Exception ex)
                { ThrowException(ex); }
            }
        }

        public short BinY
        {
            get
            {
                ClearLastError();
                return Drv.GetBinY();
            }
            set
            {
                ClearLastError();
                try
                {
                    // This mirrors BinX: the current BinX is read back and paired with the new Y
                    // value.
                    Drv.SetBin(BinX, value);
                }
                catch (Exception ex)
                { ThrowException(ex); }
            }
        }

        public double CCDTemperature
        {
            get
            {
                ClearLastError();
                // The temperature reading is gated on the driver's set-point capability, not on a
                // separate read capability. Without it the getter throws "The operation is not
                // supported."
                if (!Drv.CanSetTemperature())
                {
                    ThrowException("The operation is not supported.");
                    return 0.0;
                }
                try
                {
                    double temp = Drv.GetTemperature();
                    return temp;
                }
                catch (Exception ex)
                { ThrowException(ex); }
                return 0;
            }
        }

        public CameraStates CameraState
        {
            get
            {
                ClearLastError();
                if (Connected)
                {
                    // The driver's integer state is cast straight to CameraStates, so the driver's
                    // codes must use the same numbering as the ASCOM enum. A disconnected camera
                    // throws instead of returning a state.
                    var res = (CameraStates)Drv.GetCameraState();
                    return res;
                }
                else
                {
                    ThrowException("The status is unavailable.");
                    return (CameraStates)(0);
                }
            }
        }

        public int CameraXSize
        {
            get
            {
                ClearLastError();
                try
                {
                    return Drv.GetCameraXSize();
                }
                catch (Exception ex)
                { ThrowException(ex); }
                return 0;
            }
        }

        public int CameraYSize
        {
            get
            {
                ClearLastError();
                try
                {
                    return Drv.GetCameraYSize();
                }
                catch (Exception ex)
                { ThrowException(ex); }
                return 0;
            }
        }

        /// <summary>
        /// These capabilities are fixed constants rather than queried from the driver. Because
        /// CanStopExposure is false, StopExposure always ends in an exception.
        /// </summary>
        public bool CanAbortExposure
        {
            get { return true; }
        }

        public bool CanAsymmetricBin
        {
            get
            {
                ClearLastError();
                return Drv.CanAsymmetricBin();
            }
        }

        public bool CanGetCoolerPower
        {
            get
            {
                ClearLastError();
                return Drv.CanGetCoolerPower();
            }
        }

        public bool CanPulseGuide
        {
            get { return true; }
        }

        public bool CanSetCCDTemperature
        {
            get
            {
                ClearLastError();
                return Drv.CanSetTemperature();
            }
        }

        public bool CanStopExposure
        {
            get { return false; }
        }

        public bool Connected
        {
            get
            {
                ClearLastError();
                return Drv.IsConnected();
            }
            set
            {
                ClearLastError();
                // Connect to the driver
                if (value)
                {
                    // Gain, offset, readout speed and overscan from the saved settings are pushed
                    // to the device right after connecting. A fresh connection therefore always
                    // starts with the stored values. A failed connect is thrown to the caller.
                    if (Drv.Connect() != 0)
                        ThrowException(Drv.GetLastError());
                    LoadDefinitions();
                }
                else
                {   // Disconnect from the driver
                    Drv.Disconnect();
                }
            }
        }

        public bool CoolerOn
        {
            get
            {
                ClearLastError();
                try
                {
                    return Drv.IsCoolerOn();
                }
                catch (Exception ex)
                { ThrowException(ex); }
                return false;
            }
            set
            {
                ClearLastError();
                try
                {
                    // Switching the cooler on or off also sends the saved Power setting as the
                    // duty cycle. The duty cycle therefore follows the setup dialog value every
                    // time CoolerOn is written.
                    Drv.SetCoolerOn(value);
                    Drv.SetCoolingDutyCycle((ushort)Properties.Settings.Default.Power);
                }
                catch (Exception ex)
                { ThrowException(ex); }
            }
        }

        public double CoolerPower
        {
            get
            {
                ClearLastError();
                if (!Drv.CanGetCoolerPower())
                    ThrowException("The operation is not supported.");
                try
                {
                    // The driver value is scaled by 100 to give the ASCOM percentage; for example,
                    // 0.35 becomes 35.
                    double res = Drv.GetCoolingPower() * 100;
                    return res;
                }
                catch (Exception ex)
                { ThrowException(ex); }
                return 0;
            }
        }

        public string Description
        {
            get
            {
                ClearLastError();
                return Drv.GetDescription();
            }
        }

        public double ElectronsPerADU
        {
            get
            {
                ClearLastError();
                return Drv.GetElectronsPerADU();
            }
        }

        public double FullWellCapacity
        {
            get
            {
                ClearLastError();
                return Drv.GetFullWellCapacity();
            }
        }

        public bool HasShutter
        {
            get { return false; }
        }

        public double HeatSinkTemperature
        {
            get { return 0; }
        }

        public object ImageArray
        {
            get
            {
                ClearLastError();
                // The ready check runs before any driver image call, so reading too early throws
                // "Image is not ready" without touching the device.
                if (!ImageReady)
                    ThrowException("Image is not ready");
                else
                {
                    try
                    {
                        if (IsSmallROI)
                        {
                            // In small-ROI mode the device was set to width 32, and the argument
                            // tells GetImage the difference. For example, NumX set to 20 gives
                            // SmallROI_X 20, and this calls GetImage(12).
                            var res = Drv.GetImage(32 - SmallROI_X);
                            return res;
                        }
                        else
                        {
                            var res = Drv.GetImage();
                            return res;
                        }
                    }
                    catch (Exception ex)
                    { ThrowException(ex); }
                }
                return null;
            }
        }

        public object ImageArrayVariant
        {
            get
            {
                ClearLastError();
                if (!ImageReady)
                    ThrowException("Image is not ready");
                else
                {
                    try
                    {
                        // In small-ROI mode the second GetImage result replaces the first. The
                        // copy then boxes each int into an object array of NumX by NumY indexed
                        // [x, y]. Because NumX returns SmallROI_X in that mode, only the requested
                        // width is copied.
                        int[,] img = (int[,])Drv.GetImage();
                        if (IsSmallROI)
                            img = (int[,])Drv.GetImage(32 - SmallROI_X);
                        Array imageVariant = Array.CreateInstance(typeof(object), NumX, NumY);

                        for (int j = 0; j < NumY; ++j)
                            for (int i = 0; i < NumX; ++i)
                                imageVariant.SetValue(img[i, j], i, j);
                        return imageVariant;
                    }
                    catch (Exception ex)
                    { ThrowException(ex); }
                }
                return null;
            }
        }

        public bool ImageReady
        {
            get
            {
                ClearLastError();
                try
                {
                    return Drv.IsImageReady();
                }
                catch (Exception ex)
                { ThrowException(ex); }
                return false;
            }
        }

        public bool IsPulseGuiding
        {
            get
            {
                ClearLastError();
                try
                {
                    return Drv.IsPulseGuiding();
                }
                catch (Exception ex)
                { ThrowException(ex); }
                return false;
            }
        }

        public string LastError
        {
            get 
            {
                // Reading consumes the message: it is returned and then cleared. A second read
                // with no failure in between throws "No error to be displayed."
                if (LastErr == null)
                    throw new Exception("No error to be displayed.");
                string err = LastErr;
                ClearLastError();
                return err;
            }
        }

        public double LastExposureDuration
        {
            get
            {
                ClearLastError();
                try
                {
                    // The driver reports milliseconds and ASCOM expects seconds; for example, 2500
                    // becomes 2.5.
                    return (Drv.GetLastExposureDuration() / 1000.0);
                }
                catch (Exception ex)
                { ThrowException(ex); }
                return 0;
            }
        }

        public string LastExposureStartTime
        {
            get
            {
                ClearLastError();
                try
                {
                    // The driver result must be a DateTime or the cast fails, and that failure is
                    // rewrapped below. The string carries milliseconds and no time-zone suffix.
                    DateTime LastDate = (DateTime)Drv.GetLastExposureStartTime();
                    string date = LastDate.ToString("yyyy-MM-ddTHH:mm:ss.fff");
                    return date;
                }
                catch (Exception ex)
                { ThrowException(ex); }
                return null;
            }
        }

        public int MaxADU
        {
            get {
                ClearLastError();
                return Drv.GetMaxADU();
            }
        }

        public short MaxBinX
        {
            get {
                ClearLastError();
                return Drv.GetMaxBinX();
            }
        }

        public short MaxBinY
        {
            get {
                ClearLastError();
                return Drv.GetMaxBinY();
            }
        }

        public int NumX
        {
            get
            {
                ClearLastError();
                try
                {
                    if (IsSmallROI)
                    {
                        return SmallROI_X;
                    }else
                        return Drv.GetSubframeWidth();
                }
                catch (Exception ex)
                { ThrowException(ex); }
                return 0;
            }
            set
            {
                ClearLastError();
                try
                {
                    // Widths below 32 are emulated. For example, 20 sets the flag, sends 32 to the
                    // device and remembers 20. Any value of 32 or more, such as 64, clears the
                    // flag and is sent unchanged.
                    if (value < 32)
                    {
                        IsSmallROI = true;
                        Drv.SetSubframeWidth(32);
                        SmallROI_X = value;
                    } else
                    {
                        IsSmallROI = false;
                        Drv.SetSubframeWidth(value);
                    }
                }
                catch (Exception ex)
                { ThrowException(ex); }
            }
        }

        public int NumY
        {
            get
            {
                ClearLastError();
                try
                {
                    return Drv.GetSubframeHeight();
                }
                catch (Exception ex)
                { ThrowException(ex); }
                return 0;
            }
            set
            {
                ClearLastError();
                try
                {
                    // Height has no small-ROI emulation and is forwarded as is.
                    Drv.SetSubframeHeight(value);
                }
                catch (Exception ex)
                { ThrowException(ex); }
            }
        }

        public double PixelSizeX
        {
            get
            {
                ClearLastError();
                try
                {
                    return Drv.GetPixelSizeX();
                }
                catch (Exception ex)
                { ThrowException(ex); }
                return 0;
            }
        }

        public double PixelSizeY
        {
            get
            {
                ClearLastError();
                try
                {
                    return Drv.GetPixelSizeY();
                }
                catch (Exception ex)
                { ThrowException(ex); }
                return 0;
            }
        }

        public void PulseGuide(GuideDirections Direction, int Duration)
        {
            ClearLastError();
            try
            {
                // The ASCOM direction enum is passed as its integer value. Duration is passed
                // unchanged, in the milliseconds the ASCOM interface defines.
                Drv.PulseGuide((int)Direction, Duration);
            }
            catch (Exception ex)
            { ThrowException(ex); }
        }

        public double SetCCDTemperature
        {
            get
            {
                ClearLastError();
                // The getter returns the driver's target temperature, not a measured value.
                if (!Drv.CanSetTemperature())
                    ThrowException("The operation is not supported.");
                else
                {
                    try
                    {
                        return Drv.GetSetPointTemperature();
                    }
                    catch (Exception ex)
                    { ThrowException(ex); }
                }
                return 0;
            }
            set
            {
                ClearLastError();
                // When the capability is missing, ThrowException leaves the setter before the
                // cooler is touched.
                if (!Drv.CanSetTemperature())
                    ThrowException("The operation is not supported.");
                try
                {
                    // The cooler is switched on before the set point is written, so assigning a
                    // target temperature also starts cooling.
                    Drv.SetCoolerOn(true);
                    Drv.SetSetPointTemperature(value);
                }
                catch (Exception ex)
                { ThrowException(ex); }
            }
        }

        public void SetupDialog()
        {
            ClearLastError();
            // The form receives the driver instance and is filled from the saved settings. Values
            // are written back and persisted only when the user confirms with OK.
            SetupDialogForm F = new SetupDialogForm(Drv);
            //Load Settings
            F.FastReadout = Properties.Settings.Default.FastReadout;
            F.Gain = Properties.Settings.Default.Gain;
            F.Offset = Properties.Settings.Default.Offset;
            F.OverScanCorrection = Properties.Settings.Default.OverScan;
            F.Power = Properties.Settings.Default.Power;
            
            if (F.ShowDialog() == DialogResult.OK)
            {
                //Save sttings
                Properties.Settings.Default.FastReadout=F.FastReadout;
                Properties.Settings.Default.Gain=F.Gain;
                Properties.Settings.Default.Offset=F.Offset;
                Properties.Settings.Default.OverScan=F.OverScanCorrection;
                Properties.Settings.Default.Power = F.Power;
                Properties.Settings.Default.Save();
            }
            F.Dispose();
            // This runs whether the dialog was confirmed or cancelled, so the device is brought
            // back in line with whatever settings are now stored.
            LoadDefinitions();
        }

        /// <summary>
        /// Sends the stored settings in a fixed order: readout speed, then overscan, then gain and
        /// offset. Both overscan arguments receive the same OverScan setting. Any driver failure is
        /// rewrapped, and when this is called from the Connected setter it reaches the caller of
        /// that setter.
        /// </summary>
        private void LoadDefinitions()
        {
            ClearLastError();
            try
            {
                Drv.SetFastReadout(Properties.Settings.Default.FastReadout);
                Drv.ChangeOverscan(Properties.Settings.Default.OverScan, Properties.Settings.Default.OverScan);
                Drv.ChangeGainOffset(Properties.Settings.Default.Gain, Properties.Settings.Default.Offset);
            }
            catch (Exception ex)
            { ThrowException(ex); }
        }

        public void StartExposure(double Duration, bool Light)
        {
            ClearLastError();
            try
            {
                // Seconds are converted to whole milliseconds; for example, 1.5 becomes 1500.
                // Math.Round uses banker's rounding for exact halves. A duration too large for an
                // int makes Convert.ToInt32 throw, and that error is rewrapped below.
                Drv.StartExposure(Convert.ToInt32(Math.Round(Duration * 1000.0, 0)));
            }
            catch (Exception ex)
            { ThrowException(ex); }
        }

        public int StartX
        {
            get
            {
                ClearLastError();
                try
                {
                    // The subframe origin is forwarded unchanged, including in small-ROI mode.
                    return Drv.GetSubframeX();
                }
                catch (Exception ex)
                { ThrowException(ex); }
                return 0;
            }
            set
            {
                ClearLastError();
                try
                {
                    Drv.SetSubframeX(value);
                }
                catch (Exception ex)
                { ThrowException(ex); }
            }
        }

        public int StartY
        {
            get
            {
                ClearLastError();
                try
                {
                    return Drv.GetSubframeY();
                }
                catch (Exception ex)
                { ThrowException(ex); }
                return 0;

            }
            set
            {
                ClearLastError();
                try
                {
                    Drv.SetSubframeY(value);
                }
                catch (Exception ex)
                { ThrowException(ex); }
            }
        }

        public void StopExposure()
        {
            ClearLastError();
            try
            {
                // The exception raised here is caught by the catch below and rethrown through
                // ThrowException(ex). The caller therefore receives an exception whose
                // InnerException carries "Not supported", and the driver's StopExposure is never
                // reached.
                if (!CanStopExposure)
                    ThrowException("Not supported");
                Drv.StopExposure();
            }
            catch (Exception ex)
            { ThrowException(ex); }
        }

        #endregion

    }
}
