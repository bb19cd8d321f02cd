/*
 * Publishes camera temperature readings to NewTemperature handlers, which run on the polling
 * thread, and keeps the latest temperature and set point in static fields. A shared Generation
 * counter lets only the most recently started of several polling threads keep running.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace CSEngine
{
    public class TemperaturePooling
    {
        public delegate void NewTemperatureDelegate( double temperature,  double target, double power);


        static NewTemperatureDelegate NewTemperatureHandler;

        public static event NewTemperatureDelegate NewTemperature
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
	        add
	        {
                NewTemperatureHandler= (NewTemperatureDelegate)System.Delegate.Combine(NewTemperatureHandler, value);
	        }
            [MethodImpl(MethodImplOptions.Synchronized)]
	        remove
	        {
                NewTemperatureHandler= (NewTemperatureDelegate)System.Delegate.Remove(NewTemperatureHandler, value);
	        }
        }
        static protected void raise_NewTemperature(double temperature, double target, double power)
        {
            NewTemperatureDelegate d = NewTemperatureHandler; 
            if (d != null) d(temperature, target, power);
        }

        static int Generation;

        /// <summary>
        /// Reads the temperature, set point and cooler power of a connected camera about once a second
        /// while ReadTemperature is true; a newer polling thread ends the older one.
        /// </summary>
        public static void TemperaturePoolingThread()
        {
            // Interlocked.Increment gives each thread a distinct number even when two start
            // together; an older thread may still take one more reading before it notices.
            int generation = System.Threading.Interlocked.Increment(ref Generation);
            while (ReadTemperature && generation == Generation)
            {
                try
                {
                    // Nothing is read or raised while the camera is missing or disconnected, but
                    // the loop keeps waiting rather than ending.
                    if (Camera != null && Camera.IsConnected())
                    {
                        LastTemperature = Camera.GetTemperature();
                        LastSetTemperature = Camera.GetSetPointTemperature();
                        raise_NewTemperature(LastTemperature, LastSetTemperature, Camera.GetCoolingPower());
                    }
                }
                catch (Exception) { }
                // An exception above skips only this reading; the wait is ten 100 ms sleeps and
                // stops early once ReadTemperature is cleared.
                for (int i = 0; i < 10 && ReadTemperature; i++)
                    System.Threading.Thread.Sleep(100);
            }
        }

        public static LLDrv.LowLevelDriver Camera;
        /// <summary>
        /// Starts true and the loop never sets it back, so once cleared it must be set true again
        /// before a new thread will poll.
        /// </summary>
        public static bool ReadTemperature = true;
        public static double LastTemperature = 0;
        public static double LastSetTemperature = 0;

    };
}
