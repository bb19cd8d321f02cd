/*
 * Tests LowLevelDriver through its public calls: connecting and model specs, binning limits,
 * subframe checks, exposure, abort, cooling and the errors reported before any exposure. Each test
 * starts from Env.Reset, and a test that calls Env.Reset again then connects a new driver.
 */
using System;
using System.Threading;
using LLDrv;
using Xunit;

namespace Tests
{
    public class LowLevelDriverTests
    {
        public LowLevelDriverTests() { Env.Reset(); }

        /// <summary>
        /// Fails the calling test here if Connect returns a nonzero code.
        /// </summary>
        static LowLevelDriver Connected()
        {
            LowLevelDriver drv = new LowLevelDriver();
            Assert.Equal(0, drv.Connect());
            return drv;
        }

        /// <summary>
        /// Polls up to 500 times at 10 ms, about five seconds, then asserts readiness before
        /// casting the frame.
        /// </summary>
        static int[,] Expose(LowLevelDriver drv, int ms, int offset = 0)
        {
            drv.StartExposure(ms);
            for (int i = 0; i < 500 && !drv.IsImageReady(); i++) Thread.Sleep(10);
            Assert.True(drv.IsImageReady());
            return (int[,])drv.GetImage(offset);
        }

        [Fact]
        public void ConnectReadsTheSpecsOfTheModel()
        {
            LowLevelDriver drv = Connected();
            Assert.True(drv.IsConnected());
            // Model 1 reports a 752 by 582 monochrome sensor, and the subframe width starts at the
            // full sensor width.
            Assert.Equal(752, drv.GetCameraXSize());
            Assert.Equal(582, drv.GetCameraYSize());
            Assert.False(drv.IsColor());
            Assert.Equal(1, drv.GetModel());
            Assert.Equal(752, drv.GetSubframeWidth());
            // Commas become dots, so either decimal separator passes.
            Assert.Equal("1.23", drv.GetFirmware().Replace(',', '.'));

            Env.Reset("2");
            Assert.True(Connected().IsColor());

            // Without a camera, Connect returns nonzero and GetLastError names the reason.
            Env.Reset(attached: false);
            LowLevelDriver none = new LowLevelDriver();
            Assert.NotEqual(0, none.Connect());
            Assert.False(none.IsConnected());
            Assert.Equal("Camera not found", none.GetLastError());
        }

        [Fact]
        public void SetBinKeepsToTheCameraRules()
        {
            LowLevelDriver drv = Connected();
            drv.SetBin(2, 2);
            Assert.Equal(2, drv.GetBinX());
            // Factors 0 and 5 both throw, and X and Y may differ, as SetBin(1, 2) shows.
            Assert.Throws<Exception>(() => drv.SetBin(0, 1));
            Assert.Throws<Exception>(() => drv.SetBin(5, 5));
            drv.SetBin(1, 2);
            Assert.Equal(2, drv.GetBinY());
        }

        [Fact]
        public void AnOddHeightGoesOutOneRowTallerAndReadsBackAsSet()
        {
            LowLevelDriver drv = Connected();
            drv.SetSubframeHeight(101);
            Assert.Equal(101, drv.GetSubframeHeight());
            int[,] image = Expose(drv, 0);
            // GetImage returns [x, y], so GetLength(1) counts rows.
            Assert.Equal(101, image.GetLength(1));
        }

        [Fact]
        public void StartExposureChecksTheSubframeAndTheFrameHasItsSize()
        {
            LowLevelDriver drv = Connected();
            // The setters accept these values and StartExposure does the checking: x 400, and x 10
            // plus width 400, both exceed 376, half of the 752-pixel width at binning 2.
            drv.SetBin(2, 2);
            drv.SetSubframeX(400);
            Assert.Equal("Invalid x", Assert.Throws<Exception>(() => drv.StartExposure(0)).Message);
            drv.SetSubframeX(10);
            drv.SetSubframeY(20);
            drv.SetSubframeWidth(400);
            drv.SetSubframeHeight(200);
            Assert.Equal("Invalid width", Assert.Throws<Exception>(() => drv.StartExposure(0)).Message);
            drv.SetSubframeWidth(64);
            int[,] image = Expose(drv, 50);
            Assert.Equal(64, image.GetLength(0));
            Assert.Equal(200, image.GetLength(1));
            // Offset 12 drops the first 12 columns: 64 - 12 = 52 remain, and cut column 0 equals
            // image column 12.
            int[,] cut = (int[,])drv.GetImage(12);
            Assert.Equal(52, cut.GetLength(0));
            Assert.Equal(image[12, 5], cut[0, 5]);
            Assert.Equal(50, drv.GetLastExposureDuration());
        }

        [Fact]
        public void AbortEndsTheExposure()
        {
            LowLevelDriver drv = Connected();
            drv.StartExposure(5000);
            Assert.Equal(CameraStates.Exposing, drv.GetCameraState());
            drv.AbortExposure();
            Assert.Equal(CameraStates.Idle, drv.GetCameraState());
            Thread.Sleep(50);
            Assert.False(drv.IsImageReady());
            drv.Disconnect();
            Assert.Equal(CameraStates.Error, drv.GetCameraState());

            // Aborted while a full frame is being read out: the next exposure is ready after its own time, with its own frame.
            Env.Reset("3");
            drv = Connected();
            drv.StartExposure(0);
            Thread.Sleep(30);
            drv.AbortExposure();
            drv.ChangeGainOffset(185, 200);
            // The new frame must not be ready at 300 of its 500 ms, and its pixel must then sit in
            // 850..960 after ChangeGainOffset(185, 200).
            drv.StartExposure(500);
            Thread.Sleep(300);
            Assert.False(drv.IsImageReady());
            for (int i = 0; i < 500 && !drv.IsImageReady(); i++) Thread.Sleep(10);
            Assert.InRange(((int[,])drv.GetImage(0))[10, 10], 850, 960);
        }

        [Fact]
        public void TheCoolerMovesTowardTheSetPoint()
        {
            LowLevelDriver drv = Connected();
            double start = drv.GetTemperature();
            drv.SetSetPointTemperature(-10);
            drv.SetCoolerOn(true);
            Assert.True(drv.IsCoolerOn());
            // The temperature must drop over 0.5 degrees within 1.1 seconds; a duty cycle of 90
            // reads back as power 0.9.
            Thread.Sleep(1100);
            Assert.True(drv.GetTemperature() < start - 0.5);
            Assert.Equal(-10, drv.GetSetPointTemperature());
            drv.SetCoolingDutyCycle(90);
            Assert.Equal(0.9, drv.GetCoolingPower(), 3);
        }

        [Fact]
        public void NothingIsRecordedBeforeTheFirstExposure()
        {
            LowLevelDriver drv = Connected();
            // Before the first exposure both calls throw with fixed messages instead of returning
            // empty values.
            Assert.Equal("No error message", Assert.Throws<Exception>(() => drv.GetLastError()).Message);
            Assert.Equal("No exposure", Assert.Throws<Exception>(() => drv.GetLastExposureDuration()).Message);
        }
    }
}
