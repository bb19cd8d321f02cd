/*
 * Measures camera bias noise asynchronously: GetCameraNoise starts a thread that creates an
 * ExposureCheck and requests the first bias frame, then returns 0 at once. Each ExposureFinished
 * event adds the frame's positive TestBiasNoise reading and starts the next frame until six frames
 * have arrived. The average is then passed to the callback, which gets -1 instead if any frame
 * fails. The engine handlers are removed in both cases.
 */
using CameraStudio;
using Plugins;
using CSEngine;
using static CSEngine.Definitions;
using System.Threading;

namespace CameraStudio
{
    public static class CameraNoise
    {

        /// <summary>
        /// The returned 0 is not the measurement; the result arrives only through del.
        /// </summary>
        public static float GetCameraNoise(Engine eg, Plugins.GetNoiseDelegate del)
        {
            GetNoise(eg, del);
            return 0f;
        }

        public class GetNoiseProcedure
        {
            public Engine EG;
            public GetNoiseDelegate Del;
            public float Noise = -1;

            /// <summary>
            /// The thread ends as soon as the first capture is requested; later frames are started
            /// from EG_ExposureFinished.
            /// </summary>
            public void GetNoiseProc()
            {
                ExposureCheck ES = new ExposureCheck(EG);

                ES.LatestFile = null;
                ES.HasnewFile = false;
                ES.Del = Del;
                ES.Capture();

            }
        }


        public class ExposureCheck
        {
            private Engine EG;
            public File LatestFile = null;
            public bool HasnewFile = false;
            public int CurrentExposure = 0;
            public float Noise ;
            public int Readings = 0;
            public GetNoiseDelegate Del;

            /// <summary>
            /// CurrentExposure counts frames from 0, so the series ends on the event where it
            /// equals 5.
            /// </summary>
            public const int NrOfExposures = 6;

            public ExposureCheck(Engine eg)
            {
                EG = eg;
                EG.ExposureFinished -= new Engine.ExposureFinishedDelegate(EG_ExposureFinished);
                EG.ExposureFinished += new Engine.ExposureFinishedDelegate(EG_ExposureFinished);
                EG.RequestCameraShutter -= new Engine.RequestCameraShutterDelegate(eg_RequestCameraShutter);
                EG.RequestCameraShutter += new Engine.RequestCameraShutterDelegate(eg_RequestCameraShutter);
            }



            void eg_RequestCameraShutter(bool requiresCover)
            {
            }

            void EG_ExposureFinished(bool isGood, int docID, bool isNewDoc)
            {
                // A failed frame sets HasnewFile and ends the series: the handlers are removed and
                // Del gets -1.
                if (docID < 0 || isGood == false)
                {
                    HasnewFile = true;
                    Close();
                    Del(-1);
                    return;
                }
                LatestFile = EG.FileMan.GetFile(docID);
                HasnewFile = true;
                float noise = LatestFile.TestBiasNoise();
                // Non-positive readings are skipped, and the total is divided by the readings kept;
                // with none kept the result stays 0.
                if (noise > 0)
                {
                    Noise += noise;
                    Readings++;
                }
                // Example: readings 3, 3, 0, 3, 3, 3 give Noise 15 over 5 kept readings, so Del
                // receives 3.
                if (CurrentExposure == (NrOfExposures-1))
                {
                    Noise /= (float)System.Math.Max(Readings, 1);
                    CurrentExposure++;
                    Close();
                    Del(Noise);
                    return;
                }
                CurrentExposure++;
                this.Capture();

            }

            public void Capture()
            {
                EG.StartCapture(FrameType.Bias, ExposureSequenceType.Single, 0, 1, 1, false, null, false, 0, false);

            }

            /// <summary>
            /// Both handlers are removed before Del is called, so a later ExposureFinished event no
            /// longer reaches this finished series.
            /// </summary>
            public void Close()
            {
                EG.ExposureFinished -= new Engine.ExposureFinishedDelegate(EG_ExposureFinished);
                EG.RequestCameraShutter -= new Engine.RequestCameraShutterDelegate(eg_RequestCameraShutter);
            }


        }


        private static float GetNoise(Engine eg, Plugins.GetNoiseDelegate del)
        {

            GetNoiseProcedure proc = new GetNoiseProcedure();
            proc.EG = eg;
            proc.Del = del;

            // Running the procedure on a new thread keeps the caller from blocking while the first
            // capture is started.
            Thread th = new Thread(proc.GetNoiseProc);
            th.Start();
            return 0f;

        }
    }
}
