/*
 * Runs capture scenarios through an Engine. Start resets the environment to a camera model,
 * creates and connects the engine, and turns each engine event into a short string in Events, so
 * tests can assert on the exact order of events. The list is locked on every access, because
 * handlers add to it while the test polls it. Dispose cleans up the engine after each test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using CSEngine;
using OllLowLevel;
using Xunit;
using File = CSEngine.File;

namespace Tests
{
    public unsafe class CaptureTests : IDisposable
    {
        /// <summary>
        /// Set only by Start, so every test must call Start first. Otherwise Dispose meets a null
        /// EG.
        /// </summary>
        Engine EG;
        readonly List<string> Events = new List<string>();

        void Start(string model = "1")
        {
            Env.Reset(model);
            EG = new Engine();
            Assert.Equal(0, EG.Camera.Connect());
            // The entry records the success flag, whether the id is non-negative, and the
            // new-document flag, for example "finished True True True".
            EG.ExposureFinished += (good, id, isNew) => Add("finished " + good + " " + (id >= 0) + " " + isNew);
            EG.ExposureAborted += () => Add("aborted");
            // The handler records the request and also sets IsCameraCovered to the requested
            // value, answering the request at once, as a user covering or uncovering the camera
            // would.
            EG.RequestCameraShutter += cover => { Add("shutter " + cover); EG.IsCameraCovered = cover; };
            EG.RequestDither += () => Add("dither");
            EG.SeqEng.SequenceFinished += () => Add("sequence finished");
        }

        void Add(string e) { lock (Events) Events.Add(e); }

        void WaitFor(Func<bool> done)
        {
            // Waits up to 1000 tries of 10 ms, about 10 seconds. On failure the assertion message
            // lists every recorded event.
            for (int i = 0; i < 1000 && !done(); i++) Thread.Sleep(10);
            lock (Events) Assert.True(done(), string.Join(", ", Events));
        }

        /// <summary>
        /// Matches on a prefix, so "finished" counts both successful and failed frames.
        /// </summary>
        int Count(string e) { lock (Events) return Events.FindAll(x => x.StartsWith(e)).Count; }

        public void Dispose() { EG.Clean(); }

        [Fact]
        public void ABiasFrameBecomesANewDocumentAfterAShutterRequest()
        {
            Start();
            EG.StartCapture(Definitions.FrameType.Bias, Definitions.ExposureSequenceType.Single, 0, 1, 1, false, null, false, 0, false);
            WaitFor(() => Count("finished") == 1);
            // A bias frame must ask for the shutter to be covered before its only frame finishes.
            // That frame then becomes the single document and the last file from the camera.
            Assert.Equal(new[] { "shutter True", "finished True True True" }, Events);
            Assert.Single(EG.FileMan.Files);
            Assert.Equal(EG.FileMan.Files[0].ID, EG.FileMan.LastFileFromCamera);
        }

        [Fact]
        public void WithoutNewBufferTheCameraDocumentIsReplaced()
        {
            Start();
            // The camera is covered in advance, so the darks raise no shutter request.
            EG.IsCameraCovered = true;
            EG.StartCapture(Definitions.FrameType.Dark, Definitions.ExposureSequenceType.Single, 10, 1, 1, true, new Rectangle(0, 0, 100, 80), false, 0, false);
            WaitFor(() => Count("finished") == 1);
            // With the new-buffer flag false, this second capture has to reuse the existing
            // document. Its last flag is therefore False and there is still one file, now holding
            // the binned frame's width.
            EG.StartCapture(Definitions.FrameType.Dark, Definitions.ExposureSequenceType.Single, 10, 2, 2, false, null, false, 0, false);
            WaitFor(() => Count("finished") == 2);
            Assert.Equal(new[] { "finished True True True", "finished True True False" }, Events);
            Assert.Single(EG.FileMan.Files);
            Assert.Equal(376, Utils.Utils.getWidth(EG.FileMan.Files[0].GetCurrentMatrix()));
        }

        [Fact]
        public void ALoopGoesOnUntilAborted()
        {
            Start();
            EG.StartCapture(Definitions.FrameType.Light, Definitions.ExposureSequenceType.Loop, 20, 4, 4, false, null, false, 0, false);
            WaitFor(() => Count("finished True") >= 3);
            EG.AbortCapture();
            WaitFor(() => Count("finished False") == 1);
            // Successful frames are counted after the abort is seen. The 200 ms pause then checks
            // that no further frame arrives.
            int frames = Count("finished True");
            Thread.Sleep(200);
            Assert.Equal(frames, Count("finished True"));
            Assert.Equal(1, Count("aborted"));
            Assert.Single(EG.FileMan.Files);
        }

        [Fact]
        public void ASequenceSavesItsFramesInOrder()
        {
            Start();
            string dir = Path.Combine(Env.Root, "sequence");
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            // A file already named like the first light frame must stay untouched, so the light
            // frames have to be numbered 2 and 3.
            System.IO.File.WriteAllText(Path.Combine(dir, "M311L0.fit"), "taken");
            EG.SeqEng.Directory = dir;
            EG.SeqEng.BaseFileName = "M31";
            EG.SeqEng.Tasks.Add(new SequenceTask { ExposureDuration = 20, ExposureType = Definitions.FrameType.Light, BinX = 4, BinY = 4, Repeats = 2, Run = true });
            EG.SeqEng.Tasks.Add(new SequenceTask { ExposureDuration = 0, ExposureType = Definitions.FrameType.Bias, BinX = 4, BinY = 4, Repeats = 1, Run = true });
            EG.SeqEng.Tasks.Add(new SequenceTask { ExposureDuration = 10, ExposureType = Definitions.FrameType.Flat, BinX = 4, BinY = 4, Repeats = 1, Run = true });
            EG.SeqEng.RunSequence();
            WaitFor(() => Count("sequence finished") == 1);
            // Each light frame is preceded by a dither request. The bias needs the camera covered
            // and the flat needs it uncovered again.
            Assert.Equal(new[] { "dither", "finished True True True", "dither", "finished True True True", "shutter True", "finished True True True", "shutter False", "finished True True True", "sequence finished" }, Events);
            Assert.Equal("taken", System.IO.File.ReadAllText(Path.Combine(dir, "M311L0.fit")));
            foreach (string name in new[] { "M312L0.fit", "M313L0.fit", "M311B.fit", "M311F.fit" })
                Assert.True(System.IO.File.Exists(Path.Combine(dir, name)), name);
            EG.SeqEng.TimeBefore = 5;
            EG.SeqEng.TimeBetween = 2;
            // Once the sequence has finished, setting the times before and between frames must
            // still leave RemainingTime at zero.
            Assert.Equal(TimeSpan.Zero, EG.SeqEng.RemainingTime);
        }

        [Fact]
        public void AutoDarkTakesAndSubtractsTheDarkOfTheSameLengthAndSize()
        {
            Start();
            EG.IsCameraCovered = true;
            // Each pair is the binning and the total finished count expected after that capture.
            // The first light adds its dark and itself (2). The second, at the same binning,
            // reuses the dark (3). Binning 4 takes a new dark (5).
            foreach ((int bin, int finished) in new[] { (2, 2), (2, 3), (4, 5) })
            {
                EG.StartCapture(Definitions.FrameType.Light, Definitions.ExposureSequenceType.Single, 20, bin, bin, false, null, false, 0, true);
                WaitFor(() => Count("finished") == finished);
                // After subtraction the light must average within ±2, while the dark itself must
                // hold more than 500 at (10, 10).
                Assert.InRange(EG.FileMan.GetStats(EG.FileMan.LastFileFromCamera, 0, 0, 0, false, 0, 0, 0, false, 0, 0).GlobalAverage, -2, 2);
                Assert.True(Env.Pixel(EG.FileMan.GetFile(EG.FileMan.LastDarkFrameID), 10, 10) > 500);
            }
            // The same length and size reuses the dark; another size takes its own.
            Assert.Equal(new[] { "finished True True True", "shutter False", "finished True True True", "finished True True False",
                "shutter True", "finished True True True", "shutter False", "finished True True True" }, Events);

            // A colour light is corrected plane by plane with the RGB dark.
            EG.Clean();
            // Events is not cleared, so the 5 earlier finishes remain in the list. A dark and a
            // light then bring the count to 7.
            Start("2");
            EG.NewBufferColorFormat = 1;
            EG.LoadCMYGSettings(0, 0, false, 0, 1, 1, 1, 1, false);
            EG.StartCapture(Definitions.FrameType.Light, Definitions.ExposureSequenceType.Single, 500, 1, 1, true, new Rectangle(0, 0, 200, 100), true, 0, true);
            WaitFor(() => Count("finished") == 7);
            MultiMatrix* light = EG.FileMan.GetFile(EG.FileMan.LastFileFromCamera).GetCurrentMatrix();
            Assert.Equal(3, light->Planes);
            for (int p = 0; p < 3; p++)
                Assert.InRange(Module1.MatrixMean(MatrixMemory.Plane(light, p)), -1, 1);
        }

        [Fact]
        public void AColourCameraFrameBecomesRGB()
        {
            Start("2");
            EG.NewBufferColorFormat = 1;
            EG.LoadCMYGSettings(0, 0, true, 0, 1, 1, 1, 1, false);
            EG.StartCapture(Definitions.FrameType.Light, Definitions.ExposureSequenceType.Single, 0, 1, 1, false, null, true, 0, false);
            WaitFor(() => Count("finished") == 1);
            Assert.Equal(3, EG.FileMan.Files[0].GetCurrentMatrix()->Planes);
        }

        [Fact]
        public void NewTemperatureArrivesUntilClean()
        {
            Start();
            // Only the target is recorded, so "temperature -5" appears once an event carries the
            // new set point.
            EG.NewTemperature += (t, target, power) => Add("temperature " + target);
            EG.Camera.SetSetPointTemperature(-5);
            WaitFor(() => Count("temperature -5") >= 1);
            EG.Clean();
            // The first 1.2 s pause lets any event already in flight arrive. The second then
            // checks that no events follow after Clean.
            Thread.Sleep(1200);
            int seen = Count("temperature");
            Thread.Sleep(1200);
            Assert.Equal(seen, Count("temperature"));
        }
    }
}
