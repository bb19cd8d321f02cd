/*
 * Drives captures from the camera. StartCapture sets binning and subframe, stores the capture
 * settings in fields, and starts either the requested frame or, for a light with auto dark, a
 * matching dark first. Each finished exposure arrives in ev_ExposureFinished, which reads the
 * pixels, converts a CMYG colour mosaic to RGB when asked and subtracts the last dark from an
 * auto-dark light. It then stores the result in a new or the last camera document. From there the
 * same handler starts the light after its dark, the next loop frame or the next sequence step,
 * unless AbortCapture has set CaptureAborted in between. BeginFrame, used for every frame started
 * here, asks for the shutter and starts the exposure.
 */
using System;
using System.Drawing;
using System.IO;
using OllLowLevel;

namespace CSEngine
{
    /// <summary>Single, loop and sequence captures, auto dark and colour frames.</summary>
    public unsafe partial class Engine
    {
        /// <summary>
        /// The frame type the caller asked for; after an auto dark the light is started again from
        /// this and CapturePreExposureDelay, because the exposure engine then holds Dark.
        /// </summary>
        Definitions.FrameType CaptureFrameType;
        int CapturePreExposureDelay;
        bool CaptureUseAutoDark;
        /// <summary>
        /// Set by AbortCapture and cleared by each StartCapture; ev_ExposureFinished checks it
        /// before starting another frame.
        /// </summary>
        bool CaptureAborted;
        /// <summary>
        /// True while the frame in progress is the dark that comes before a light; it makes the
        /// result a new document and makes the light follow. A failed exposure or an abort clears
        /// it.
        /// </summary>
        bool AutoDarkThenLight;
        /// <summary>
        /// Exposure length of the last dark stored as a new document by ev_ExposureFinished, -1
        /// until there is one; StartCapture compares it with the light's length.
        /// </summary>
        int AutoDarkLength = -1;

        public void StartCapture(Definitions.FrameType frameType, Definitions.ExposureSequenceType exposureType, int exposureLenght, int binX, int binY, bool useROI, ValueType roi, bool isCreateNewBuffer, int preExposureDelay, bool useAutoDark)
        {
            Camera.SetBin(binX, binY);
            // Without ROI the subframe is the whole sensor in binned pixels, e.g. a 3000 by 2000
            // sensor at bin 2 gives 0, 0, 1500, 1000; with ROI the boxed value must be a Rectangle
            // or the cast throws.
            Rectangle r = useROI ? (Rectangle)roi : new Rectangle(0, 0, Camera.GetCameraXSize() / binX, Camera.GetCameraYSize() / binY);
            Camera.SetSubframeX(r.X);
            Camera.SetSubframeY(r.Y);
            Camera.SetSubframeWidth(r.Width);
            Camera.SetSubframeHeight(r.Height);
            ExposureType = exposureType;
            ExposureEngine.ExposureType = exposureType;
            IsCreateNewBuffer = isCreateNewBuffer;
            CaptureFrameType = frameType;
            CapturePreExposureDelay = preExposureDelay;
            // Auto dark applies only to light frames; for any other frame type the flag is dropped
            // here.
            CaptureUseAutoDark = useAutoDark && frameType == Definitions.FrameType.Light;
            CaptureAborted = false;
            // A light frame with auto dark needs the dark of its length and size; it is taken first when
            // asked for or when there is none yet.
            File dark = FileMan.GetFile(FileMan.LastDarkFrameID);
            AutoDarkThenLight = CaptureUseAutoDark && (TakeAutoDarkFirst || AutoDarkLength != exposureLenght || dark == null
                || dark.GetCurrentMatrix()->Plane0->Width != Camera.GetSubframeWidth() || dark.GetCurrentMatrix()->Plane0->Height != Camera.GetSubframeHeight());
            // The dark uses the same length and pre-exposure delay as the light; the light itself
            // is started from ev_ExposureFinished once the dark is stored.
            BeginFrame(AutoDarkThenLight ? Definitions.FrameType.Dark : frameType, exposureLenght, preExposureDelay);
        }

        /// <summary>Asks for the shutter where the frame type needs it and starts the exposure thread.</summary>
        void BeginFrame(Definitions.FrameType frameType, int exposureLenght, int preExposureDelay)
        {
            // Darks and bias frames need the camera covered, other types uncovered; the request is
            // raised only when the covered state differs and a handler is attached.
            bool needsCover = frameType == Definitions.FrameType.Dark || frameType == Definitions.FrameType.Bias;
            if (needsCover != IsCameraCovered && RequestCameraShutter != null)
                RequestCameraShutter(needsCover);
            ExposureEngine.CurrentExposureFrameType = frameType;
            StartExposure(exposureLenght, preExposureDelay);
        }

        public void AbortCapture()
        {
            // Clearing AutoDarkThenLight keeps a pending light from starting after its dark, and
            // CaptureAborted stops loop and sequence chaining in ev_ExposureFinished.
            CaptureAborted = true;
            AutoDarkThenLight = false;
            ExposureEngine.AbortExposure = true;
            Camera.AbortExposure();
            if (ExposureAborted != null) ExposureAborted();
        }

        void ev_ExposureFinished(bool isGood)
        {
            // A failed exposure ends the capture: no document, id -1, and no further frame is
            // started.
            if (!isGood)
            {
                AutoDarkThenLight = false;
                if (ExposureFinished != null) ExposureFinished(false, -1, false);
                return;
            }
            Definitions.FrameType type = ExposureEngine.CurrentExposureFrameType;
            MultiMatrix* m = ReadCameraImage();
            // Only a light taken with auto dark is corrected; the dark is the current image of the
            // last dark document.
            File dark = type == Definitions.FrameType.Light && CaptureUseAutoDark ? FileMan.GetFile(FileMan.LastDarkFrameID) : null;
            // The conversion hands back a new three-plane matrix and releases the mosaic, so the
            // dark is subtracted afterwards; a one-plane dark is then subtracted from each colour
            // plane.
            if (Camera.IsLastImageColor() && NewBufferColorFormat != 0)
                m = CMYGToRGB(m);
            if (dark != null)
                Module1.SubtractMultiMatrix(m, dark.GetCurrentMatrix());

            int docID;
            // A light corrected with the last dark does not replace that dark.
            bool isNewDoc = IsCreateNewBuffer || AutoDarkThenLight || FileMan.GetFile(FileMan.LastFileFromCamera) == null
                || (dark != null && FileMan.LastFileFromCamera == FileMan.LastDarkFrameID);
            if (isNewDoc)
            {
                docID = CreateDocFromBuffer(m, true, type);
                // A dark stored as a new document records its length, so the next auto-dark light
                // of the same length and size can reuse it.
                if (type == Definitions.FrameType.Dark)
                    AutoDarkLength = ExposureLenght;
            }
            else
            {
                // Otherwise the last camera document is overwritten without an undo entry, and
                // ReplaceImage releases its old matrix.
                docID = FileMan.LastFileFromCamera;
                FileMan.GetFile(docID).ReplaceImage(m, false);
            }

            // After the dark the handler reports it, starts the light with the original frame type
            // and delay, and returns before any sequence saving or loop step.
            if (AutoDarkThenLight)
            {
                AutoDarkThenLight = false;
                if (ExposureFinished != null) ExposureFinished(true, docID, isNewDoc);
                if (!CaptureAborted)
                    BeginFrame(CaptureFrameType, ExposureLenght, CapturePreExposureDelay);
                return;
            }
            // Each sequence frame is saved to the sequence directory under the next generated name
            // before listeners hear of it.
            if (ExposureType == Definitions.ExposureSequenceType.Sequence)
                FileMan.SaveImage(docID, Path.Combine(SeqEng.Directory, SeqEng.GenerateNextFileName()));
            if (ExposureFinished != null) ExposureFinished(true, docID, isNewDoc);

            if (CaptureAborted)
                return;
            // A loop repeats the frame with no pre-exposure delay; no new dark is taken, so each
            // later light is corrected with the last dark.
            if (ExposureType == Definitions.ExposureSequenceType.Loop)
                BeginFrame(CaptureFrameType, ExposureLenght, 0);
            else if (ExposureType == Definitions.ExposureSequenceType.Sequence && SeqEng.IsRunningSequence)
                SeqEng.NextStep();
        }

        MultiMatrix* ReadCameraImage()
        {
            // The camera image is indexed [x, y], so dimension 0 is the width; it is copied into
            // plane 0 as floats at y * w + x.
            int[,] image = (int[,])Camera.GetImage();
            int w = image.GetLength(0), h = image.GetLength(1);
            MultiMatrix* m = MatrixMemory.NewMultiMatrix(1, w, h);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    m->Plane0->Data[y * w + x] = image[x, y];
            return m;
        }

        /// <summary>
        /// Converts a CMYG mosaic to RGB, cell by 2x2 cell: the rows hold cyan and yellow, then magenta and
        /// green (green and magenta every other row pair), phased by the camera's colour shifts plus CMYGX
        /// and CMYGY. Cy = G + B, Ye = R + G and Mg = R + B give the three colours.
        /// </summary>
        MultiMatrix* CMYGToRGB(MultiMatrix* mosaic)
        {
            int w = mosaic->Plane0->Width, h = mosaic->Plane0->Height;
            int sx = Camera.GetLastImageColorShiftX() + CMYGX, sy = Camera.GetLastImageColorShiftY() + CMYGY;
            float* d = mosaic->Plane0->Data;
            MultiMatrix* rgb = MatrixMemory.NewMultiMatrix(3, w, h);
            // Each 2x2 cell yields one RGB value written to all four of its pixels; an odd last
            // row or column stays 0 in the new matrix.
            for (int cy = 0; cy + 1 < h; cy += 2)
                for (int cx = 0; cx + 1 < w; cx += 2)
                {
                    float cyan = 0, yellow = 0, magenta = 0, green = 0;
                    for (int j = 0; j < 2; j++)
                        for (int i = 0; i < 2; i++)
                        {
                            int x = cx + i, y = cy + j;
                            float v = d[y * w + x];
                            // px picks the column within a pair and py the row within a four-row
                            // period: rows 0 and 2 hold cyan then yellow, row 1 magenta then
                            // green, row 3 green then magenta.
                            int px = (x + sx) & 1, py = (y + sy) & 3;
                            if ((py & 1) == 0) { if (px == 0) cyan = v * CMYGCyGain; else yellow = v * CMYGYeGain; }
                            else if ((px == 0) == (py == 1)) magenta = v * CMYGMgGain;
                            else green = v * CMYGGGain;
                        }
                    // Example: Cy 30, Ye 50, Mg 40, G 22 give r = (50 + 40 - 30) / 2 = 30 and b =
                    // (30 + 40 - 50) / 2 = 10, and g averages the derived (30 + 50 - 40) / 2 = 20
                    // with the measured 22 to 21.
                    float r = (yellow + magenta - cyan) / 2, b = (cyan + magenta - yellow) / 2, g = ((cyan + yellow - magenta) / 2 + green) / 2;
                    for (int j = 0; j < 2; j++)
                        for (int i = 0; i < 2; i++)
                        {
                            int o = (cy + j) * w + cx + i;
                            rgb->Plane0->Data[o] = r;
                            rgb->Plane1->Data[o] = g;
                            rgb->Plane2->Data[o] = b;
                        }
                }
            // The smoothing is a 3x3 mean read from a copy of the plane, so smoothed values do not
            // feed their neighbours; border pixels keep their values.
            if (CMYGNoiseReduction)
                for (int p = 0; p < 3; p++)
                {
                    Matrix* plane = MatrixMemory.Plane(rgb, p);
                    Matrix* copy = Module1.CopyMatrixArea(plane, 0, 0, w, h, false);
                    for (int y = 1; y < h - 1; y++)
                        for (int x = 1; x < w - 1; x++)
                        {
                            float sum = 0;
                            for (int j = -1; j <= 1; j++)
                                for (int i = -1; i <= 1; i++) sum += copy->Data[(y + j) * w + x + i];
                            plane->Data[y * w + x] = sum / 9;
                        }
                    MatrixMemory.FreeMatrix(copy);
                    Module1.delete(copy);
                }
            if (CMYGAutoLevels)
            {
                // Each plane with a non-zero pixel sum is scaled so that its sum becomes a third
                // of getPixelSum's result; a plane summing to 0 is left as it is.
                float mean = Utils.Utils.getPixelSum(rgb) / 3;
                for (int p = 0; p < 3; p++)
                {
                    Matrix* plane = MatrixMemory.Plane(rgb, p);
                    float sum = 0;
                    for (int i = 0; i < w * h; i++) sum += plane->Data[i];
                    if (sum != 0) Utils.Utils.matrix_transform_scalar(plane, mean / sum);
                }
            }
            Module1.ReleaseMultiMatrix(mosaic, 1);
            return rgb;
        }
    }
}
