/*
 * Prepares the shared test environment and image helpers. Reset uses environment variables to
 * point the camera state and ASCOM profile at folders under a temporary root for this process,
 * then deletes the camera state. Image builds MultiMatrix images, Pixel reads them, and Stars
 * gives pixel values for simulated star fields. The assembly attribute turns off parallel tests,
 * because every test changes process-wide environment variables and shared folders.
 */
using System;
using System.Diagnostics;
using System.IO;
using OllLowLevel;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The stand-ins' settings for a test, in folders of this test run, and images made in the test.</summary>
    static unsafe class Env
    {
        /// <summary>
        /// The process id keeps separate test processes from sharing folders.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "camera-tests-" + Process.GetCurrentProcess().Id);
        public static string CameraState { get { return Path.Combine(Root, "camera"); } }

        public static void Reset(string model = "1", bool attached = true)
        {
            Environment.SetEnvironmentVariable("LSI_CAMERA_STATE_DIR", CameraState);
            Environment.SetEnvironmentVariable("ASCOM_PROFILE_DIR", Path.Combine(Root, "ascom"));
            Environment.SetEnvironmentVariable("LSI_CAMERA_MODEL", model);
            Environment.SetEnvironmentVariable("LSI_CAMERA_ATTACHED", attached ? "1" : "0");
            // Only the camera state is deleted; the profile folder and anything else under Root
            // remain.
            if (Directory.Exists(CameraState))
                Directory.Delete(CameraState, true);
        }

        /// <summary>
        /// Plane p holds the pixel function scaled by p + 1. For example, with three planes a value
        /// of 57 becomes 57, 114 and 171, so the planes can be told apart.
        /// </summary>
        public static MultiMatrix* Image(int w, int h, Func<int, int, float> pixel, int planes = 1)
        {
            MultiMatrix* m = MatrixMemory.NewMultiMatrix(planes, w, h);
            for (int p = 0; p < planes; p++)
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                        MatrixMemory.Plane(m, p)->Data[y * w + x] = pixel(x, y) * (p + 1);
            return m;
        }

        public static float Pixel(CSEngine.File f, int x, int y, int plane = 0)
        {
            Matrix* a = MatrixMemory.Plane(f.GetCurrentMatrix(), plane);
            return a->Data[y * a->Width + x];
        }

        /// <summary>Gaussian stars of the given peak on a background of 100.</summary>
        public static float Stars(int x, int y, float[,] stars)
        {
            double v = 100;
            for (int i = 0; i < stars.GetLength(0); i++)
            {
                double dx = x - stars[i, 0], dy = y - stars[i, 1];
                // Each row of stars is x, y and peak. The falloff exp(-r²/4.5) means 2σ² = 4.5, so
                // σ = 1.5. At the centre a star adds its full peak.
                v += stars[i, 2] * Math.Exp(-(dx * dx + dy * dy) / 4.5);
            }
            return (float)v;
        }
    }
}
