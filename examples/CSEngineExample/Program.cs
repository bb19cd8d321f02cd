/*
 * Either captures a bias frame or processes an image file, chosen by the arguments. Capture waits
 * on an event handle that the ExposureFinished handler sets along with the document ID, then saves
 * that document. Processing loads a document and reads its current matrix through a pointer for
 * size, sum and statistics, then applies the pedestal operation and saves. The finally block runs
 * Clean on every exit.
 */
using System;
using CSEngine;

// A short run of the CSEngine library:
//   CSEngineExample capture FILE.fit         takes a bias frame from the camera (stand-in) and saves it
//   CSEngineExample IN.fit OUT.fit PEDESTAL  loads IN, prints its size, pixel sum and statistics,
//                                            adds the pedestal and saves OUT
static class Program
{
    static unsafe int Main(string[] args)
    {
        Engine eg = new Engine();
        try
        {
            if (args.Length == 2 && args[0] == "capture")
            {
                eg.Camera.Connect();
                System.Threading.ManualResetEvent done = new System.Threading.ManualResetEvent(false);
                // -1 means no document has arrived yet, so a timeout without the event fails the
                // id >= 0 tests below.
                int id = -1;
                eg.ExposureFinished += (good, docID, isNew) => { id = docID; done.Set(); };
                eg.StartCapture(Definitions.FrameType.Bias, Definitions.ExposureSequenceType.Single, 0, 1, 1, false, null, true, 0, false);
                // Waits at most 10 seconds; the result is ignored because id already shows whether
                // the event came.
                done.WaitOne(10000);
                Console.WriteLine("captured: " + (id >= 0 && eg.SaveImage(id, args[1])));
                return id >= 0 ? 0 : 1;
            }
            int doc = eg.LoadImageW(args[0]);
            if (doc < 0)
            {
                Console.WriteLine("cannot read " + args[0]);
                return 1;
            }
            File f = eg.FileMan.GetFile(doc);
            MultiMatrix* m = f.GetCurrentMatrix();
            Console.WriteLine("size: " + Utils.Utils.getWidth(m) + " x " + Utils.Utils.getHeight(m) + ", planes: " + m->Planes);
            Console.WriteLine("pixel sum: " + Utils.Utils.getPixelSum(m));
            // The statistics are centred on the middle pixel, e.g. 320, 240 for a 640 x 480 image.
            Stats s = eg.FileMan.GetStats(doc, Utils.Utils.getWidth(m) / 2, Utils.Utils.getHeight(m) / 2, 5, false, 0, 0, 0, false, 0, 0);
            Console.WriteLine("mean: " + s.GlobalAverage + ", min: " + s.GlobalMin + ", max: " + s.GlobalMax + ", noise: " + f.TestBiasNoise());
            MultiFileOperations.TwoFileOperation(f, f, int.Parse(args[2]), PixelMathOperation.None);
            Console.WriteLine("pixel sum after the pedestal: " + Utils.Utils.getPixelSum(m));
            Console.WriteLine("saved: " + eg.SaveImage(doc, args[1]));
            return 0;
        }
        finally
        {
            eg.Clean();
        }
    }
}
