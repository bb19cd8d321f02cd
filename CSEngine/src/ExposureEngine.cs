/*
 * ExposureThread reads Camera, Exposure and PreExposureDelay from static fields, sets IsExposing,
 * waits out the delay, starts the exposure and polls for the image, then clears IsExposing and
 * reports the result through ExposureFinished. AbortExposure is checked every 10 ms in both waits,
 * so setting it from another thread ends the run within about one poll with a false result. Both
 * events keep their handlers in static delegates.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace CSEngine
{
    public class ExposureEngine
    {
        public static int Exposure;
        public static LLDrv.LowLevelDriver Camera;
        public static bool AbortExposure;
        public static Definitions.FrameType CurrentExposureFrameType;
        public static Definitions.ExposureSequenceType ExposureType;
        public static bool IsExposing;
        public static bool FinishedLoopExposure;
        public static ValueType ExposureStarTime;
        /// <summary>
        /// In milliseconds; zero or a negative value skips the wait.
        /// </summary>
        public static int PreExposureDelay;
        int Timeout;

        /// <summary>
        /// Waits the pre-exposure delay, exposes, and waits for the image; an abort ends either wait.
        /// Raises ExposureFinished with whether a frame is ready.
        /// </summary>
        public static void ExposureThread()
        {
            IsExposing = true;
            bool isGood = false;
            try
            {
                DateTime start = DateTime.Now;
                while (!AbortExposure && (DateTime.Now - start).TotalMilliseconds < PreExposureDelay)
                    System.Threading.Thread.Sleep(10);
                // An abort during the delay reports false without the camera ever being started.
                if (!AbortExposure)
                {
                    Camera.StartExposure(Exposure);
                    while (!AbortExposure && !Camera.IsImageReady())
                        System.Threading.Thread.Sleep(10);
                    // If the abort arrives in the same poll as a ready image, the frame is still
                    // reported as not good.
                    isGood = !AbortExposure;
                }
            }
            catch (Exception)
            {
                // Driver exceptions become a failed frame, so IsExposing is still cleared and the
                // event still fires.
                isGood = false;
            }
            IsExposing = false;
            raise_ExposureFinished(isGood);
        }

        public delegate void ExposureFinishedDelegate( [MarshalAs(UnmanagedType.U1)] bool isGood);
        public delegate void ExposureFinishedEstimatedDelegate();

        static ExposureFinishedDelegate ExposureFinishedHandler;

        public static event ExposureFinishedDelegate ExposureFinished
        {
            // On a static accessor Synchronized locks the ExposureEngine type, so concurrent
            // subscribers cannot lose each other's changes.
            [MethodImpl(MethodImplOptions.Synchronized)]
	        add
	        {
                ExposureFinishedHandler= (ExposureFinishedDelegate)System.Delegate.Combine(ExposureFinishedHandler, value);
	        }
            [MethodImpl(MethodImplOptions.Synchronized)]
	        remove
	        {
                ExposureFinishedHandler= (ExposureFinishedDelegate)System.Delegate.Remove(ExposureFinishedHandler, value);
	        }
        }
        static protected void raise_ExposureFinished([MarshalAs(UnmanagedType.U1)] bool isGood)
        {
            // The local copy stops a handler removed on another thread after the null check from
            // becoming a null call; handlers run on the raising thread.
            ExposureFinishedDelegate d = ExposureFinishedHandler; 
            if (d != null) d(isGood);
        }

        static ExposureFinishedEstimatedDelegate ExposureFinishedEstimatedHandler;
        public static event ExposureFinishedEstimatedDelegate ExposureFinishedEstimated
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
	        add
	        {
                ExposureFinishedEstimatedHandler= (ExposureFinishedEstimatedDelegate)System.Delegate.Combine(ExposureFinishedEstimatedHandler, value);
	        }
            [MethodImpl(MethodImplOptions.Synchronized)]
	        remove
	        {
                ExposureFinishedEstimatedHandler= (ExposureFinishedEstimatedDelegate)System.Delegate.Remove(ExposureFinishedEstimatedHandler, value);
	        }
        }
        static protected void raise_ExposureFinishedEstimated()
        {
            ExposureFinishedEstimatedDelegate d = ExposureFinishedEstimatedHandler; 
            if (d != null) d();
        }


    };

    
}
