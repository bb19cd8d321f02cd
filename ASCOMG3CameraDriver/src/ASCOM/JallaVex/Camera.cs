/*
 * Exposes a camera as an ASCOM ICameraV2 COM driver by forwarding most calls to one
 * LLDrv.LowLevelDriver instance created in the constructor. Stored user settings (fast readout,
 * overscan, gain, offset) are pushed into that driver by LoadDefinitions after each successful
 * connect and after the setup dialog closes. Most members clear LastErr on entry, log through the
 * per-instance TraceLogger, and send driver failures through ThrowException, which records the
 * message in LastErr before rethrowing; reading LastError returns that message and clears it.
 * Widths under 32 pixels are served by a 32-wide subframe plus an offset applied when the image is
 * read.
 */
using System;
using System.Collections;
using System.Drawing;

using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Globalization;
using ASCOM;
using ASCOM.Utilities;
using System.Reflection;
using System.Windows.Forms;
using ASCOMG3CameraDriver;
//

namespace ASCOM.JallaVex
{
	/// <summary>
	/// COM-visible driver class; the Guid attribute fixes its class ID, and ClassInterfaceType.None
	/// means COM clients reach it only through the ICameraV2 interface it implements.
	/// </summary>
	[Guid("D72F4772-7ECC-463F-8BD9-DFD70CDFFF92")]
	[ClassInterface(ClassInterfaceType.None)]
	public class Camera : ASCOM.DeviceInterface.ICameraV2
	{
        /// <summary>
        /// Key under which the driver is registered in the ASCOM profile and under which
        /// ReadProfile looks up the trace setting; the same string is used for registration and
        /// lookup, so changing it orphans existing profile entries.
        /// </summary>
        internal static string s_csDriverID = "ASCOM.JallaVex.Camera";	// Drivers own ID for the Chooser
        internal static string s_csDriverDescription = "Dravonix G3 Camera";	// Driver Description for Chooser
        internal static string traceStateProfileName = "Trace Level";
        /// <summary>
        /// String default handed to the profile lookup; it is parsed with Convert.ToBoolean, so it
        /// must stay a value that parses as a boolean, such as "true" or "false".
        /// </summary>
        internal static string traceStateDefault = "true";

        /// <summary>
        /// Static, so every Camera instance in the process shares it, and each constructor
        /// overwrites it through ReadProfile.
        /// </summary>
        internal static bool traceState = false;		// Trace state from Chooser. Public so form can see it.

        /// <summary>
        /// True when the last NumX request was below 32; NumX, ImageArray and ImageArrayVariant
        /// then use SmallROI_X in place of the driver's subframe width.
        /// </summary>
        private bool IsSmallROI = false;
        /// <summary>
        /// Width the client asked for when it was below 32. It is meaningful only while IsSmallROI
        /// is true and keeps its old value after a wider NumX is set.
        /// </summary>
        private int SmallROI_X;

        private object mutex;

        /// <summary>
        /// Created in the constructor and set to null by Dispose, so it must exist before the first
        /// logging call and is gone after disposal.
        /// </summary>
        private TraceLogger tl;	// Trace logger object to hold diagnostic information just for this instance of the driver.
		//
		// Constructor
		//
		public Camera()
		{
            // Early init, especially for tracelogger
            ReadProfile(); // Read device configuration from the ASCOM Profile store

            // Created only after ReadProfile has run, because its Enabled flag is taken from
            // traceState, which ReadProfile sets.
            tl = new TraceLogger("", "OrG3"); // Need to read the profile in first

            tl.Enabled = traceState; // Set to current state

            tl.LogMessage("Camera", "Starting initialisation");

            // Prepare driver default directory for logger, other files for G3 DLL
            string drv_path = Assembly.GetExecutingAssembly().Location;

            // Switches the process working directory to the folder holding this assembly, so files
            // the low-level driver opens by relative path are looked up next to the driver rather
            // than in the host application's folder.
            Environment.CurrentDirectory = System.IO.Path.GetDirectoryName(drv_path);

            // Init main driver
            try
            {
                // A failure here is only logged; Drv then stays null, and a later Connected = true
                // reports it through the "Drv is null" exception.
                Drv = new LLDrv.LowLevelDriver();
                tl.LogMessage("Ctor", "created camera driver");
            }
            catch (Exception ex)
            {
                tl.LogMessage("Camera", "Error loading driver: " + ex.Message);
            }

            // Init translations facility
            try
            {
                // Failure to load translations is logged and swallowed, so construction still
                // completes.
                Translations.SearchTranslationFiles();
            }
            catch (Exception ex)
            {
                tl.LogMessage("Camera", "Error loading translations: " + ex.Message);
            }

            tl.LogMessage("Camera", "Completed initialisation");
		}

        /// <summary>
        /// Read the device configuration from the ASCOM Profile store
        /// </summary>
        internal void ReadProfile()
        {
            // The Profile is disposed at the end of the using block; DeviceType must be set before
            // GetValue so the lookup targets the Camera branch of the profile.
            using (Profile driver_profile = new Profile())
            {
                driver_profile.DeviceType = "Camera";

                // When no stored value exists, the fourth argument "true" is returned and parsed,
                // so tracing is on by default even though the field initializer is false.
                traceState = Convert.ToBoolean(driver_profile.GetValue(Camera.s_csDriverID,  // traceState default=true
                   traceStateProfileName, string.Empty, traceStateDefault));
            }
        }

        #region Private members & functions

        #region RegUnReg Functions

        //
        // Register or unregister driver function
        //
        private static void RegUnregASCOM(bool bRegister)
        {
            // Registration adds s_csDriverID with its description under the Camera device type so
            // ASCOM clients can list the driver; unregistration removes that entry.
            using (Profile driverProfile = new Profile())
            {
                driverProfile.DeviceType = "Camera";
                if (bRegister)
                {
                    driverProfile.Register(s_csDriverID, s_csDriverDescription);
                }
                else
                {
                    driverProfile.Unregister(s_csDriverID);
                }
            }
        }
        /// <summary>
        /// Invoked by COM registration of the assembly; the Type argument is not used.
        /// </summary>
        [ComRegisterFunction]
        public static void RegisterASCOM(Type t)
        {
            RegUnregASCOM(true);
        }

        /// <summary>
        /// Invoked by COM unregistration; it removes the ASCOM profile entry that RegisterASCOM
        /// added.
        /// </summary>
        [ComUnregisterFunction]
        public static void UnregisterASCOM(Type t)
        {
            RegUnregASCOM(false);
        }

        #endregion

        #region Exception functions

        /// <summary>
        /// Always throws, after logging and storing the message in LastErr so a later LastError
        /// read can return it.
        /// </summary>
        private void ThrowException(string error)
        {
            tl.LogMessage("ThrowException", "exception:" + error);
            LastErr = error;
            throw new Exception(error);
        }
        /// <summary>
        /// Wraps the incoming exception in a plain Exception with the same message and the original
        /// as InnerException, so callers see type Exception whatever the driver threw, and LastErr
        /// keeps only the message text.
        /// </summary>
        private void ThrowException(Exception ex)
        {
            tl.LogMessage("ThrowException", "exception:" + ex.Message);
            LastErr = ex.Message;
            throw new Exception(ex.Message, ex);
        }

        /// <summary>
        /// Called on entry by most members, so LastErr reflects only failures in the most recent
        /// call that cleared it.
        /// </summary>
        private void ClearLastError()
        {
            LastErr = null;
        }
        #endregion


        #endregion

        #region ICamera members

        /// <summary>
        /// Single low-level driver shared by all members; it is null if construction of it failed.
        /// </summary>
        private LLDrv.LowLevelDriver Drv;
        /// <summary>
        /// Holds the message of the last failure reported through ThrowException; null means there
        /// is nothing for LastError to return.
        /// </summary>
        private string LastErr;

        /// <summary>
        /// Stops a currently running exposure
        /// </summary>
        public void AbortExposure()
        {
            tl.LogMessage("Camera", "Abort");
            ClearLastError();

            // CanAbortExposure returns true unconditionally, so with the current getter the abort
            // path is always taken.
            if (CanAbortExposure)
            {
                
                try
                {
                    Drv.AbortExposure();
                }
                catch (Exception)
                {
                    // The original exception is dropped and replaced by a fixed message, so
                    // LastErr reads "Cannot complete operation" regardless of the driver's reason.
                    ThrowException("Cannot complete operation");
                    
                }
            }
            else
            {
                tl.LogMessage("Camera", "Abort not supported");
                throw new Exception("The operation is not supported.");
            }
        }

        /// <summary>
        /// Horizontal and vertical binning are set together through Drv.SetBin, so each setter
        /// reads the other axis's current value and passes it unchanged.
        /// </summary>
        public short BinX
        {
            get
            {
                
                try
                {
                    tl.LogMessage("Camera", "Get BinX");
                    ClearLastError();

                    short binX = Drv.GetBinX();
                    tl.LogMessage("Camera", "BinX: " + binX);
                    return binX;
                }
                catch (Exception ex)
                {
                    ThrowException(ex);
                }
                // Never reached because ThrowException always throws; it exists only so every code
                // path returns a value.
                return 1;
                
            }
            set
            {
                
                tl.LogMessage("Camera", "Set BinX: " + value);
                ClearLastError();

                try
                {
                    // Reads BinY through its property, which itself logs and clears LastErr, then
                    // sends both factors; setting BinX to 2 while BinY is 1 calls SetBin(2, 1).
                    Drv.SetBin(value, BinY);
                }
                catch (Exception ex)
                {
                    ThrowException(ex);
                }
                
            }
        }

        public short BinY
        {
            // Has no try block, so a driver exception here propagates unwrapped and LastErr is not
            // set.
            get 
            {
                
                tl.LogMessage("Camera", "Get BinY");
                ClearLastError();
                return Drv.GetBinY();
                
            }
            set
            {
                
                tl.LogMessage("Camera", "Set BinY: " + value);
                ClearLastError();

                try
                {
                    // Mirror of the BinX setter: the current BinX is read through its property and
                    // sent with the new vertical factor.
                    Drv.SetBin(BinX, value);
                }
                catch (Exception ex)
                {
                    ThrowException(ex);
                }
                
            }
        }

        public double CCDTemperature
        {
            get 
            {
                
                tl.LogMessage("Camera", "Get temperature"); ;
                ClearLastError();
                // Temperature is reported only when the driver says the setpoint can be set;
                // otherwise the getter throws "not supported".
                if (Drv.CanSetTemperature())
                {
                    try
                    {
                        return Drv.GetTemperature();
                    }
                    catch (Exception ex)
                    {
                        ThrowException(ex);
                    }
                    
                }
                else
                {
                    ThrowException("The operation is not supported.");
                }
                return 0.0;
                
            }
        }

        public DeviceInterface.CameraStates CameraState
        {
            get 
            {
                
                tl.LogMessage("Camera", "Get State");
                ClearLastError();
                // Reads Connected, which queries the driver and clears LastErr again before the
                // state is fetched.
                if (Connected)
                {
                    // The driver's integer is cast directly, so it must use the same numbering as
                    // CameraStates, where 0 is cameraIdle.
                    DeviceInterface.CameraStates state = (DeviceInterface.CameraStates)Drv.GetCameraState();
                    return state;
                }
                else
                {
                    tl.LogMessage("Camera", "Camera state not available, camera disconnected");
                    ThrowException("The status is unavailable.");
                }
                return DeviceInterface.CameraStates.cameraIdle;
                
            }
        }

        public int CameraXSize
        {
            get 
            {
                
                tl.LogMessage("Camera", "GetCamera X Size");
                ClearLastError();
                try
                {
                    int retValue = Drv.GetCameraXSize();
                    return retValue;
                }
                catch (Exception ex)
                {
                    tl.LogMessage("Camera", "CameraXSize, camera disconnected");
                    ThrowException(ex);
                }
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
                    tl.LogMessage("Camera", "CameraYSize");

                    int retValue = Drv.GetCameraYSize();
                    return retValue;
                }
                catch (Exception ex)
                {
                    tl.LogMessage("Camera", "Camera YSize not available, camera disconnected");
                    ThrowException(ex);
                }
                return 0;
                
            }
        }

        public bool CanAbortExposure
        {
            get 
            {
                
                // Fixed to true, which makes AbortExposure always forward the request to the
                // driver.
                return true;
                
            }
        }

        public bool CanAsymmetricBin
        {
            get 
            {
                
                tl.LogMessage("Camera", "CanAsymmetricBin");
                ClearLastError();
                bool canAsymmBin = Drv.CanAsymmetricBin();
                return canAsymmBin;
                
            }
        }

        public bool CanGetCoolerPower
        {
            get 
            {
                
                tl.LogMessage("Camera", "CanGetCoolerPower");
                ClearLastError();
                bool canGetPwr = Drv.CanGetCoolerPower();
                return canGetPwr;
                
            }
        }

        public bool CanPulseGuide
        {
            get 
            {
                // Fixed to true; PulseGuide forwards every request to the driver without checking
                // the direction or duration.
                return true;
            }
        }

        public bool CanSetCCDTemperature
        {
            get 
            {
                
                ClearLastError();
                tl.LogMessage("Camera", "CanSetTemperature");
                bool retValue = Drv.CanSetTemperature();
                return retValue;
                
            }
        }

        public bool CanStopExposure
        {
            get 
            {
                
                // Fixed to false, so StopExposure always fails.
                return false;
                
            }
        }

        public bool Connected
        {
            get 
            {
                
                ClearLastError();
                tl.LogMessage("Camera", "Checking if it is connected");
                // Asks the driver each time rather than caching, so the result follows the
                // hardware state.
                bool isConnected = Drv.IsConnected();
                tl.LogMessage("Camera", "Checking if it is connected: " + isConnected);
                return isConnected;
                
                
            }
            set 
            {
                ClearLastError();
                if (value)
                {
                    tl.LogMessage("Camera", "Trying to connect");


                    try
                    {
                        // Connect failures, including a null Drv or a non-zero status, are
                        // logged and thrown to the caller.
                        int connectStatus = 0;
                        // Drv is null only when its construction failed in the constructor; this
                        // turns that case into a thrown error instead of a null dereference.
                        if (Drv == null)
                        { throw new Exception("Drv is null"); }
                        else
                        {
                            connectStatus = Drv.Connect();
                            tl.LogMessage("Camera", "Connect attempt return: " + connectStatus);
                            // Any non-zero return from Drv.Connect counts as failure, and the
                            // driver's own last-error text becomes the exception message.
                            if (connectStatus != 0)
                            {
                                tl.LogMessage("Camera", "Connection error: " + connectStatus);
                                throw new Exception(Drv.GetLastError());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        tl.LogMessage("Camera", "Error connecting: " + ex.Message + " \n" + ex.Source + "\n" + ex.StackTrace);
                        // Rethrows, so LoadDefinitions below runs only after a successful connect.
                        ThrowException(ex);
                    }
                    // Connected is read through its getter, which queries the driver again and
                    // clears LastErr.
                    tl.LogMessage("Camera", "Camera is :" + Connected.ToString());
                    // Runs after every successful connect and pushes the saved readout, overscan,
                    // gain and offset settings to the driver. A failure here is thrown to the
                    // caller.
                    LoadDefinitions();
                }
                else
                {
                    tl.LogMessage("Camera", "Trying to disconnect");

                    // Disconnect has no state check here, so setting false on an already
                    // disconnected camera still calls the driver.
                    Drv.Disconnect();
                }
                
            }
        }

        public bool CoolerOn
        {
            get 
            {
                
                tl.LogMessage("Camera", "Get cooler on");
                ClearLastError();
                try
                {
                    bool coolerOn = Drv.IsCoolerOn();
                    tl.LogMessage("Camera", "Get cooler on: " + coolerOn);
                    return coolerOn;
                }
                catch (Exception ex)
                {
                    tl.LogMessage("Camera", "Camera cooler state could not be retrieved"); 
                    ThrowException(ex);
                }
                return false;

            } 
            // Unlike most setters this does not call ClearLastError first, so an earlier LastErr
            // survives a successful set.
            set 
            {
                tl.LogMessage("Camera", "Set cooler on: " + value);
                try
                {
                    Drv.SetCoolerOn(value);
                }
                catch (Exception ex)
                {
                    tl.LogMessage("Camera", "Camera cooler state could not be set");
                    ThrowException(ex);
                }
                 
            }
        }

        public double CoolerPower
        {
            get 
            {
                
                tl.LogMessage("Camera", "Get CoolerPower");
                ClearLastError();
                bool canGetPow = Drv.CanGetCoolerPower();
                // When cooler power is unsupported this throws before the driver is asked for a
                // value.
                if (!canGetPow)
                {
                    tl.LogMessage("Camera", "Camera cooler power is not supported");
                    ThrowException("The operation is not supported.");
                }

                try
                {
                    // Scales the driver value by 100; a driver reading of 0.42 is reported as 42.
                    double coolerPower = Drv.GetCoolingPower() * 100.0;
                    return coolerPower;
                }
                catch (Exception ex)
                {
                    tl.LogMessage("Camera", "Error reading Camera cooler state");
                    ThrowException(ex);
                }
                return 0.0;
                
            }
        }

        public string Description
        {
            get 
            {
                
                ClearLastError();

                tl.LogMessage("Camera", "GetDescription");
                string desc = Drv.GetDescription();

                return desc;
                
            }
        }

        public double ElectronsPerADU
        {
            get 
            {
                ClearLastError();
                tl.LogMessage("Camera", "Get e/ADU");
                double elPerAdu = Drv.GetElectronsPerADU();
                return elPerAdu;
            }
        }

        public double FullWellCapacity
        {
            get 
            {
                
                tl.LogMessage("Camera", "Get FullWell");
                ClearLastError();

                double fullWell = Drv.GetFullWellCapacity();

                return fullWell;
                
            }
        }


        public string CommandString(string Command, bool Raw)
        {
            // Returns null for every command without logging or contacting the driver.
            return null;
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
                // ImageReady is checked outside the try, so a not-ready image is reported with the
                // message "Image is not ready" rather than a wrapped driver exception.
                if (!ImageReady)
                {
                    ThrowException("Image is not ready");
                }
                try
                {
                    tl.LogMessage("Camera", "Get ImageArray");
                    if (IsSmallROI)
                    {
                        //Need to do offset horizontally at read time
                        object image = Drv.GetImage(32 - SmallROI_X);
                        return image;
                    }
                    else
                    {
                        object image = Drv.GetImage();
                        return image;
                    }

                }
                catch (Exception ex)
                {
                    tl.LogMessage("Camera", "Error reading image: " + ex.Message);
                    ThrowException(ex);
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
                {
                    ThrowException("Image is not ready");
                }

                tl.LogMessage("Camera", "reading image");
                try
                {
                    int[,] image;
                    // The driver image is cast to int[,], so GetImage must return that array type
                    // or an InvalidCastException is wrapped and rethrown below.
                    image = (int[,])Drv.GetImage();

                    if (IsSmallROI)
                    {
                        //Need to do offset horizontally at read time
                        image = (int[,])Drv.GetImage(32 - SmallROI_X);
                    }
                    // Builds an object array of NumX by NumY and boxes each pixel, with x as the
                    // first index as in the driver array.
                    Array array2D = Array.CreateInstance(typeof(Object), NumX,NumY);
                    // NumX and NumY are properties, so each loop test reads them again, and NumX
                    // returns SmallROI_X in the small-width case, limiting the copy to the
                    // requested width.
                    for (int y = 0; y < NumY; y++)
                    {
                        for (int x = 0; x < NumX; x++)
                        {
                            array2D.SetValue(image[x, y], x, y);
                        }

                    }


                    tl.LogMessage("Camera", "Image read");
                    return array2D;
                }
                catch (Exception ex)
                {
                    tl.LogMessage("Camera", "Error reading imagevariant: " + ex.Message);
                    ThrowException(ex);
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
                    tl.LogMessage("Camera", "IsImageReady?");
                    // Queried from the driver on each call; ImageArray and ImageArrayVariant
                    // depend on this before reading pixels.
                    bool isImageReady = Drv.IsImageReady();

                    tl.LogMessage("Camera", "IsImageReady: " + isImageReady);

                    return isImageReady;
                }
                catch (Exception ex)
                {
                    tl.LogMessage("Camera", "Camera image ready could not be retrieved: " + ex.Message);
                    ThrowException(ex);
                }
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
                    tl.LogMessage("Camera","IsPulseGuiding");
                    bool isPulseGuiding = Drv.IsPulseGuiding();
                    return isPulseGuiding;

                }
                catch (Exception ex)
                {
                    ThrowException(ex);                    
                }
                return false;
                
            }
        }

        public string LastError
        {
            get 
            {
                tl.LogMessage("Camera", "Last error");

                // Throws when no failure is recorded, so callers must expect an exception after a
                // successful call.
                if (LastErr == null)
                {
                    throw new Exception("No error to be displayed.");
                }
                string lastError = LastErr;
                // Reading the error consumes it; a second read without a new failure throws.
                ClearLastError();
                return lastError;
            }
        }

        public double LastExposureDuration
        {
            get 
            {
                
                ClearLastError();
                try
                {
                    tl.LogMessage("Camera", "Get LastExposureDuration");
                    // Divides the driver value by 1000; a driver value of 2500 is reported as 2.5.
                    double lastExposureDuration = Drv.GetLastExposureDuration() / 1000.0;
                    return lastExposureDuration;
                }
                catch (Exception ex)
                {
                    ThrowException(ex);
                }
                return 0.0;
                
            }
        }

        public string LastExposureStartTime
        {
            get 
            {
                
                ClearLastError();

                try
                {
                    tl.LogMessage("Camera", "Get LastExposuretime");

                    // The driver's value is unboxed as DateTime and formatted without time zone
                    // conversion, so it comes out in whatever zone the driver used.
                    DateTime retTime = (DateTime)Drv.GetLastExposureStartTime();
                    string drvTime = retTime.ToString("yyyy-MM-ddTHH:mm:ss.fff");//iso 8601

                    return drvTime;
                }
                catch (Exception ex)
                {
                    ThrowException(ex);
                }
                return null;
                
            }
        }

        public int MaxADU
        {
            get 
            {
                
                
                ClearLastError();
                tl.LogMessage("Camera", "Get MaxADU");
                int retValue = Drv.GetMaxADU();
                return retValue;
                
            }
        }

        public short MaxBinX
        {
            get 
            {
                
                
                ClearLastError();
                tl.LogMessage("Camera", "Get MaxBinX");
                short retValue = Drv.GetMaxBinX();
                return retValue;
                
            }
        }

        public short MaxBinY
        {
            get 
            {
                
                ClearLastError();
                tl.LogMessage("Camera", "Get MaxBinY");
                short retValue = Drv.GetMaxBinY();
                return retValue;
                
            }
        }

        public int NumX
        {
            get 
            {
                
                ClearLastError();
                tl.LogMessage("Camera", "Get NumX ");

                try
                {
                    if (IsSmallROI)
                    {
                        // Returns the remembered small width rather than the driver's 32-pixel
                        // subframe width.
                        return SmallROI_X;
                    }

                    return Drv.GetSubframeWidth();
                }
                catch (Exception ex)
                {
                    tl.LogMessage("Camera", "Get NumX exception:" + ex.Message);
                    ThrowException(ex);

                }
                return 0;
                
            }
            set 
            {
                
                tl.LogMessage("Camera", "Set NumX:" + value);
                ClearLastError();

                try
                {
                    // Widths below 32 are not sent to the driver; the subframe is set to 32 and
                    // the real width is kept for NumX and the image reads.
                    if (value < 32)
                    {
                        IsSmallROI = true;
                        Drv.SetSubframeWidth(32);//Force sw to smallest supported width
                        SmallROI_X = value;//Remember and use when read
                    }
                    else
                    {
                        // Any width of 32 or more clears the small-width mode, so later reads use
                        // the driver's full subframe again.
                        IsSmallROI = false;
                        Drv.SetSubframeWidth(value);
                    }
                }
                catch (Exception ex)
                {
                    tl.LogMessage("Camera", "Set NumX exception: " + ex.Message);

                    ThrowException(ex);

                }
                
            }
        }

        public int NumY
        {
            get 
            {  
                ClearLastError();
                try
                {
                    tl.LogMessage("Camera", "Get NumY");
                    int retValue = Drv.GetSubframeHeight();
                    return retValue;
                }
                catch (Exception ex)
                {
                    tl.LogMessage("Camera", "Get NumY exception:" + ex.Message);
                    ThrowException(ex);
                }
                return 0;
                
            }
            set 
            {
                
                tl.LogMessage("Camera", "Set NumY:" + value);
                ClearLastError();


                try
                {
                    // Height has no minimum handling here; the value goes straight to the driver.
                    Drv.SetSubframeHeight(value);
                }
                catch (Exception ex)
                {
                    tl.LogMessage("Camera", "Set NumY exception:" + ex.Message);
                    ThrowException(ex);
                }

                
            }
        }

        public double PixelSizeX
        {
            get 
            {
                
                ClearLastError();
                try
                {
                    tl.LogMessage("GetPixelSizeX", "get");
                    double retValue = Drv.GetPixelSizeX();
                    return retValue;
                }
                catch (Exception ex)
                {
                    ThrowException(ex);
                }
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
                    tl.LogMessage("GetPixelSizeY", "get");
                    double retValue = Drv.GetPixelSizeY();
                    return retValue;
                }
                catch (Exception ex)
                {
                    ThrowException(ex);
                }
                return 0;
                
            }
        }

        public void PulseGuide(DeviceInterface.GuideDirections Direction, int Duration)
        {
            
                
                ClearLastError();
                try
                {
                    tl.LogMessage("PulseGuide", "set");
                    // The direction enum is passed as its integer value and the duration
                    // unchanged, so the driver must use the same direction numbering as
                    // GuideDirections.
                    Drv.PulseGuide((int)Direction, Duration);
                }
                catch (Exception ex)
                {
                    tl.LogMessage("PulseGuide", "exception: " + ex.Message);
                    ThrowException(ex);
                }
                
            
        }

        public double SetCCDTemperature
        {
            get 
            {
                
                tl.LogMessage("Camera", "Get CCD Temp");
                ClearLastError();
                // Both getter and setter require the temperature-control capability and throw "not
                // supported" before contacting the driver if it is absent.
                if (!Drv.CanSetTemperature())
                {
                    ThrowException("The operation is not supported.");
                }
                try
                {
                    double temp = Drv.GetSetPointTemperature();
                    return temp;
                }
                catch (Exception ex)
                {
                    tl.LogMessage("Camera", "get CCD temp exception:" + ex.Message);
                    ThrowException(ex);
                }
                return 0;

            }
            set 
            {
                
                tl.LogMessage("Camera", "Set CCD Temp:" + value);
                ClearLastError();
                if (!Drv.CanSetTemperature())
                {
                    ThrowException("The operation is not supported.");
                }

                try
                {
                    // Setting a setpoint turns the cooler on first, so writing this property also
                    // changes CoolerOn.
                    Drv.SetCoolerOn(true);
                    Drv.SetSetPointTemperature(value);
                }
                catch (Exception ex)
                {
                    tl.LogMessage("Camera", "Set CCD Temp exception:" + ex.Message);
                    ThrowException(ex);
                }
                
            }
        }

        public void SetupDialog()
        {
            
            ClearLastError();
            // The form receives the live driver and is filled from the stored user settings before
            // it is shown.
            SetupDialogForm F = new SetupDialogForm(Drv);
            F.FastReadout = ASCOMG3CameraDriver.Properties.Settings.Default.FastReadout;
            F.Gain = ASCOMG3CameraDriver.Properties.Settings.Default.Gain;
            F.Offset = ASCOMG3CameraDriver.Properties.Settings.Default.Offset;
            F.OverScanCorrection = ASCOMG3CameraDriver.Properties.Settings.Default.OverScan;
            // Settings are written and saved only when the dialog returns OK; Cancel leaves them
            // as they were.
            if (F.ShowDialog() == DialogResult.OK)
            {
                ASCOMG3CameraDriver.Properties.Settings.Default.FastReadout = F.FastReadout;
                ASCOMG3CameraDriver.Properties.Settings.Default.Gain = F.Gain;
                ASCOMG3CameraDriver.Properties.Settings.Default.Offset = F.Offset;
                ASCOMG3CameraDriver.Properties.Settings.Default.OverScan = F.OverScanCorrection;
                ASCOMG3CameraDriver.Properties.Settings.Default.Save();
                             

            }
            // The form is disposed here instead of in a using block, so an exception from
            // ShowDialog skips this call.
            F.Dispose();

            // Runs on both OK and Cancel, pushing the stored settings to the driver; if the driver
            // rejects them the exception leaves SetupDialog.
            LoadDefinitions();
            
        }

        private void LoadDefinitions()
        {
            ClearLastError();

            


            try
            {
                tl.LogMessage("LoadDefinitions", "get");
                // Order of the three driver calls is fast readout, overscan, then gain and offset,
                // all taken from the stored user settings.
                Drv.SetFastReadout(ASCOMG3CameraDriver.Properties.Settings.Default.FastReadout);
                // The single OverScan setting is passed as both arguments.
                Drv.ChangeOverscan(ASCOMG3CameraDriver.Properties.Settings.Default.OverScan, ASCOMG3CameraDriver.Properties.Settings.Default.OverScan);
                Drv.ChangeGainOffset(ASCOMG3CameraDriver.Properties.Settings.Default.Gain, ASCOMG3CameraDriver.Properties.Settings.Default.Offset);
            }
            catch (Exception ex)
            {
                tl.LogMessage("LoadDefinitions", "exception: " + ex.Message);
                ThrowException(ex);
            }
            
        }

        public void StartExposure(double Duration, bool Light)
        {
            ClearLastError();
            try
            {
                tl.LogMessage("Camera", "Starting exposure");
                tl.BlankLine();
                // Converts seconds to whole milliseconds; 1.5 s becomes 1500. Math.Round with no
                // mode rounds exact halves to the even neighbour. The Light flag is not passed to
                // the driver.
                Drv.StartExposure(Convert.ToInt32(Math.Round(Duration * 1000.0, 0)));

                tl.LogMessage("Camera", "Starting exposure returned");
            }
            catch (Exception ex)
            {
                tl.LogMessage("Camera", "Start exposure exception: " + ex.Message);
                ThrowException(ex);
            }
            
            
        }

        public int StartX
        {
            get 
            {
                
                ClearLastError();
                try
                {
                    tl.LogMessage("Camera", "Get StartX:");

                    // Start positions are passed to and from the driver as is, with no adjustment
                    // for small-width mode.
                    int ssX = Drv.GetSubframeX();
                    return ssX;
                }
                catch (Exception ex)
                {
                    ThrowException(ex);
                }
                return 0;
                
            }
            set 
            {
                
                tl.LogMessage("Camera", "Set StartX:" + value);
                ClearLastError();


                try
                {
                    Drv.SetSubframeX(value);
                }
                catch (Exception ex)
                {
                    ThrowException(ex);
                }
                
            }
        }

        public int StartY
        {
            get 
            {


                tl.LogMessage("Camera", "Get StartY");
                ClearLastError();

                try
                {
                    int sY = Drv.GetSubframeY();
                    return sY;
                }
                catch (Exception ex)
                {
                    ThrowException(ex);
                }
                return 0;
                
            }
            set 
            {
                
                tl.LogMessage("Camera", "Set StartY:" + value);
                ClearLastError();

                try
                {
                    Drv.SetSubframeY(value);
                }
                catch (Exception ex)
                {
                    ThrowException(ex);
                }
                
            }
        }

        public void StopExposure()
        {
            
            ClearLastError();
            try
            {
                tl.LogMessage("Camera", "Stop exposure");

                // Because CanStopExposure is false, this always throws; the outer catch then wraps
                // that exception once more through ThrowException.
                if (!CanStopExposure)
                {
                    ThrowException("Not supported");
                }
                Drv.StopExposure();
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
        }



        #endregion

        #region Readout Properties and Methods
        // readout means image bits go from well analogue to digital conversion then over USB cable into PC memory for display/storage
        // Not used in this driver
        public short ReadoutMode
        {
            // Only one readout mode exists, so index 0 is always reported and the setter ignores
            // the value; fast readout is controlled through FastReadout instead.
            get
            {
                return 0;
            }
            set
            {
            }
        }

        public ArrayList ReadoutModes
        {
            get
            {
                tl.LogMessage("ReadoutModes", "get");
                // A new single-entry list is built on each call; index 0 matches ReadoutMode.
                return new ArrayList(new object[] { "Normal" });
            }
        }

        public string SensorName
        {
            get
            {
                tl.LogMessage("SensorName Get", "Sony ICX419");
                // Fixed string returned without contacting the driver.
                return "Sony ICX419";
            }
        }

        public DeviceInterface.SensorType SensorType
        {
            get
            {
                // Requires a connection because the colour check asks the driver; the
                // NotConnectedException is thrown directly, not through ThrowException, so LastErr
                // is not set.
                if (!this.Connected)
                {
                    throw new NotConnectedException(); ;
                }
                // Colour sensors are reported as CMYG2, which together with BayerOffsetX 1 and
                // BayerOffsetY 0 tells clients how to interpret the colour pattern.
                if (Drv.IsColor())
                {
                    tl.LogMessage("SensorType Get", "SensorType.CMYG2");
                    return DeviceInterface.SensorType.CMYG2;
                }
                else
                {
                    tl.LogMessage("SensorType Get", "SensorType.MonoChrome");
                    return DeviceInterface.SensorType.Monochrome;
                }
            }
        }

        public short PercentCompleted
        {
            get
            {
                // Fixed at 0; no progress is reported during exposure or readout.
                return 0;
            }
        }

        #endregion

        #region Gain Properties and methods

        /// <summary>
        /// The ASCOM Gain members are unimplemented; the gain value stored in the user settings
        /// reaches the driver only through LoadDefinitions.
        /// </summary>
        public short Gain
        {
            get
            {
                tl.LogMessage("Gain Get", "Not implemented");
                throw new PropertyNotImplementedException("Gain", false);
            }
            set
            {
                tl.LogMessage("Gain Set", "Not implemented");
                throw new PropertyNotImplementedException("Gain", true);
            }
        }

        public short GainMax
        {
            get
            {
                tl.LogMessage("GainMax Get", "Not implemented");
                throw new PropertyNotImplementedException("GainMax", false);
            }
        }

        public short GainMin
        {
            get
            {
                tl.LogMessage("GainMin Get", "Not implemented");
                throw new PropertyNotImplementedException("GainMin", true);
            }
        }

        public ArrayList Gains
        {
            get
            {
                tl.LogMessage("Gains Get", "Not implemented");
                throw new PropertyNotImplementedException("Gains", true);
            }
        }
        #endregion

        #region FastReadout Properties and Methods

        public bool FastReadout
        {
            get
            {
                if (!this.Connected)
                {
                    tl.LogMessage("FastReadout Get", "Not connected");
                    throw new NotConnectedException();
                }
                // Reports the driver's current state rather than the stored setting.
                bool fastReadNow = Drv.IsFastReadout();
                tl.LogMessage("FastReadout Get", fastReadNow.ToString());
                return fastReadNow;
            }
            set
            {
                if (!this.Connected)
                {
                    throw new NotConnectedException();
                }
                tl.LogMessage("FastReadout Set", value.ToString());
                Drv.SetFastReadout(value);
                // The new value is also saved to the user settings, so LoadDefinitions restores it
                // on the next connect.
                ASCOMG3CameraDriver.Properties.Settings.Default.FastReadout = value;
                ASCOMG3CameraDriver.Properties.Settings.Default.Save();

            }
        }

        public double ExposureMax
        {
            // Exposure limits and resolution are constants in seconds; StartExposure does not
            // check durations against them.
            get { return 1400; }
        }

        public double ExposureMin
        {
            // A float literal, so the returned double is the float's nearest value to 0.01 rather
            // than the exact double 0.01.
            get { return .010f; }
        }

        public double ExposureResolution
        {
            get { return .001f;}
        }

        public bool CanFastReadout
        {
            get 
            {
                tl.LogMessage("CanFastReadout Get", true.ToString());
                return true;
            }
        }

        /// <summary>
        /// Fixed offsets describing where the colour pattern starts; they are returned whether or
        /// not the sensor is colour.
        /// </summary>
        public short BayerOffsetX
        {
            get { return 1; }
        }

        public short BayerOffsetY
        {
            get { return 0; }
        }

        #endregion

        #region V2 Specific Methods

        public ArrayList SupportedActions
        {
            get
            {
                tl.LogMessage("SupportedActions Get", "Returning empty arraylist");
                // Empty list, consistent with Action throwing for every action name.
                return new ArrayList();
            }
        }

        public string Name
        {
            get
            {
                string name = "Dravonix Starshoot G3";
                tl.LogMessage("Name Get", name);
                return name;
            }
        }

        public string DriverVersion
        {
            get
            {
                // Only Major and Minor of the assembly version are shown; build and revision are
                // dropped, and InvariantCulture keeps the output culture-independent.
                Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                String driverInfo = String.Format(CultureInfo.InvariantCulture, "{0}.{1}", version.Major, version.Minor);
                tl.LogMessage("DriverVersion Get", driverInfo);
                return driverInfo;
            }
        }

        public short InterfaceVersion
        {
            // V2 Interface (ICameraV2)
            get
            {
                tl.LogMessage("InterfaceVersion Get", "2");
                // Parses the string "2" to the short value 2, declaring the V2 camera interface.
                return Convert.ToInt16("2");
            }
        }

        public string DriverInfo
        {
            get
            {
                Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                // Same Major.Minor text as DriverVersion, prefixed with the fixed driver name.
                String driverInfo = "Dravonix Starshoot G3. Version: "
                    + String.Format(CultureInfo.InvariantCulture, "{0}.{1}", version.Major, version.Minor);
                tl.LogMessage("DriverInfo Get", driverInfo);
                return driverInfo;
            }
        }
        #endregion

        #region Legacy Ascom Methods & Properties made of no use.

        public void CommandBlind(string command, bool raw)
        {
            tl.LogMessage("CommandBlind", "Not implemented");
            // Unsupported command methods throw ASCOM's MethodNotImplementedException instead of
            // failing silently.
            throw new MethodNotImplementedException("CommandBlind");
        }

        public bool CommandBool(string command, bool raw)
        {
            tl.LogMessage("CommandBlind", "Not implemented");
            throw new MethodNotImplementedException("CommandBool");
        }

        #endregion

        #region IDisposable Members

        public string Action(string actionName, string actionParameters)
        {
            tl.LogMessage("CommandBlind", "Not implemented");
            // Every action name is rejected, including names not listed anywhere, with the name
            // placed in the message.
            throw new ActionNotImplementedException("Action " + actionName + " is not implemented by this driver");
        }


        /// <summary>
        /// tl is set to null, so calling any logging member after Dispose throws
        /// NullReferenceException. The camera is disconnected.
        /// </summary>
        public void Dispose()
        {
            // Disconnects only when a driver was created; the logger is disabled before disposal
            // so nothing more is written.
            if (Drv != null)
                Drv.Disconnect();
            tl.Enabled = false;
            tl.Dispose();
            // Clearing the field releases the logger; any member that logs afterwards fails on the
            // null reference.
            tl = null;
        }

        #endregion
    }
}
