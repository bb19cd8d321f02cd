/*
 * Ties a camera driver, exposure engine, temperature poller, sequence engine and file manager
 * behind one class, which the host uses for capture, files and alignment. The constructor hands
 * one LowLevelDriver to ExposureEngine and TemperaturePooling through their static fields,
 * subscribes to their static events and starts the polling thread. The sequence engine drives
 * capture through seqeng_NewExposure and seqeng_AbortCapture. Exposures run on their own thread,
 * set up through static ExposureEngine fields that every Engine shares. Clean should run before
 * the engine is dropped, so its handlers leave those shared events.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using LLDrv;
using System.Threading;

namespace CSEngine
{
    #region Public Enums

    public enum ScaleType
    {
        OneByte,
        TwoBytes
    };
    public enum ExportType
    {
        JPEG,
        TIFF
    }
    #endregion

    public partial class Engine
    {
        #region Delegates and Events Declarations
        /// <summary>
        /// MarshalAs I1 sends each bool as one byte when the delegate crosses into unmanaged code,
        /// rather than the default four-byte BOOL.
        /// </summary>
        public delegate void ExposureFinishedDelegate([MarshalAs(UnmanagedType.I1)] bool isGood, int docID, [MarshalAs(UnmanagedType.I1)] bool isNewDoc);
        public delegate void ExposureAbortedDelegate();
        public delegate void NewTemperatureDelegate(double temperature, double target, double power);
        public delegate void RequestCameraShutterDelegate([MarshalAs(UnmanagedType.I1)] bool requiresCover);
        public delegate void RequestDitherDelegate();

        public event ExposureFinishedDelegate ExposureFinished;
        public event ExposureAbortedDelegate ExposureAborted;
        public event NewTemperatureDelegate NewTemperature;
        public event RequestCameraShutterDelegate RequestCameraShutter;
        public event RequestDitherDelegate RequestDither;

        #endregion
        #region Public Methods

        public Engine()
        {
            SeqEng = new SequenceEngine();
            FileMan = new FileManager();
            Camera = new LowLevelDriver();
            Camera.IsOrionRelease = true;
            Exposure = new ExposureEngine();
            // Static assignment, so a second Engine would replace this driver for all exposures.
            ExposureEngine.Camera = Camera;
            ExposureEngine.CurrentExposureFrameType = Definitions.FrameType.Light;
            ExposureEngine.ExposureFinished += new ExposureEngine.ExposureFinishedDelegate(ev_ExposureFinished);

            IsCreateNewBuffer = false;

            TemperatureEng = new TemperaturePooling();
            TemperaturePooling.Camera = Camera;
            TemperaturePooling.NewTemperature += new TemperaturePooling.NewTemperatureDelegate(ev_NewTemperature);
            // Set before the thread starts so the polling loop does not see a cleared flag and
            // exit at once.
            TemperaturePooling.ReadTemperature = true;
            // The thread is not stored or joined. As a foreground thread by default, it can keep
            // the process alive until Clean clears ReadTemperature.
            Thread tempPoolingThread = new Thread(TemperaturePooling.TemperaturePoolingThread);
            tempPoolingThread.Start();
            // The sequence engine drives capture only through these two handlers.
            SeqEng.AbortExposure += new SequenceEngine.AbortExposureDelegate(seqeng_AbortCapture);
            SeqEng.NewExposure += new SequenceEngine.NewExposureDelegate(seqeng_NewExposure);

            IsCameraCovered = false;

            UseAutoDark = false;
            TakeAutoDarkFirst = false;

            NewBufferColorFormat = 0;
        }
        /// <summary>
        /// Prepare engine for shutdown
        /// </summary>
        public void Clean()
        {
            // Clears the flag the polling loop checks; it does not wait for the thread to
            // exit, so one last reading may still be raised. The shared static events drop this
            // engine's handlers, so a later Engine gets its exposures alone.
            TemperaturePooling.ReadTemperature = false;
            ExposureEngine.ExposureFinished -= new ExposureEngine.ExposureFinishedDelegate(ev_ExposureFinished);
            TemperaturePooling.NewTemperature -= new TemperaturePooling.NewTemperatureDelegate(ev_NewTemperature);

        }
        public void LoadCMYGSettings(int offsetX, int offsetY, [MarshalAs(UnmanagedType.I1)] bool autoLevels, int encoding, float mgGain, float yeGain, float cyGain, float gGain, [MarshalAs(UnmanagedType.I1)] bool noiseRedux)
        {
            // Only stores the values in fields; nothing here applies them to an image.
            CMYGNoiseReduction = noiseRedux;
            CMYGAutoLevels = autoLevels;
            CMYGOutputType = encoding;
            CMYGCyGain = cyGain;
            CMYGMgGain = mgGain;
            CMYGGGain = gGain;
            CMYGYeGain = yeGain;
            CMYGX = offsetX;
            CMYGY = offsetY;
        }
        #endregion
        

        #region Events from Engines
        void ev_NewTemperature(double temperature, double target, double power)
        {
            // The null check skips the call when nobody has subscribed.
            if (NewTemperature!=null)NewTemperature(temperature, target, power);
        }
        #endregion

        #region File Manager Methods

        public int LoadImageW(string filename)
        {
            return FileMan.LoadImageW(filename);
        }
        [return: MarshalAs(UnmanagedType.I1)]
        public bool SaveImage(int id, string filename)
        {
            return FileMan.SaveImage(id, filename);
        }
        /// <summary>
        /// The document is always created. A Dark frame also becomes LastDarkFrameID, so each later
        /// dark frame replaces the earlier one.
        /// </summary>
        public unsafe int CreateDocFromBuffer(MultiMatrix* m, [MarshalAs(UnmanagedType.I1)] bool isFromCamera, Definitions.FrameType type)
        {
            int docID = FileMan.CreateDoc(m, isFromCamera);
            if (type == Definitions.FrameType.Dark)
            {
                FileMan.LastDarkFrameID = docID;
            }
            return docID;
        }
        public int DeInterlace(int id, [MarshalAs(UnmanagedType.I1)] bool interpolate)
        {
            return FileMan.DeInterlace(id, interpolate);
        }

        #endregion



        #region Exposure Management Methods
        /// <summary>
        /// Handler for the sequence engine's NewExposure event. Dithering is requested only before
        /// Light frames, so dark and other calibration frames keep the mount still.
        /// </summary>
        public void seqeng_NewExposure(Definitions.FrameType frameType, Definitions.ExposureSequenceType exposureType, int exposureLenght, int binX, int binY, [MarshalAs(UnmanagedType.I1)] bool useROI, ValueType roi, [MarshalAs(UnmanagedType.I1)] bool isCreateNewBuffer, int preExposureDelay)
        {
            if (frameType == Definitions.FrameType.Light)
            {
                if (RequestDither != null) RequestDither();
            }

            // UseAutoDark is read at each exposure, so a change takes effect on the next frame of
            // a running sequence.
            StartCapture(frameType, exposureType, exposureLenght, binX, binY, useROI, roi, isCreateNewBuffer, preExposureDelay, UseAutoDark);
        }
        /// <summary>
        /// Starts one exposure on a new thread. The thread is not kept; it is stopped only through
        /// the static AbortExposure flag.
        /// </summary>
        private void StartExposure(int exposureLenght, int preExposureDelay)
        {
            ExposureEngine.ExposureStarTime = DateTime.Now;
            // Both flags are cleared before the thread starts, so an abort or loop-end left over
            // from the last exposure does not end this one at once.
            ExposureEngine.AbortExposure = false;
            ExposureEngine.FinishedLoopExposure = false;
            ExposureEngine.PreExposureDelay = preExposureDelay;
            ExposureEngine.Exposure = exposureLenght;
            // Private copy of the length, kept apart from the static value the exposure thread
            // reads.
            ExposureLenght = exposureLenght;
            Thread exposureThread = new Thread(ExposureEngine.ExposureThread);
            exposureThread.Start();
        }
        void seqeng_AbortCapture()
        {
            AbortCapture();
        }

        [return: MarshalAs(UnmanagedType.I1)]
        public bool ChangeADCParameters(int offset, int gain, [MarshalAs(UnmanagedType.I1)] bool cdsEnable, int cdsTimming, [MarshalAs(UnmanagedType.I1)] bool rlcEnable, int rlcV, int rlcDac, [MarshalAs(UnmanagedType.I1)] bool mode3, int pgaScale, [MarshalAs(UnmanagedType.I1)] bool outputInvert, [MarshalAs(UnmanagedType.I1)] bool changeGain, [MarshalAs(UnmanagedType.I1)] bool changeCDS, [MarshalAs(UnmanagedType.I1)] bool changeRLC, [MarshalAs(UnmanagedType.I1)] bool changeADV)
        {
          
            return Camera.ChangeADCParameters(offset, gain, cdsEnable, cdsTimming, rlcEnable, rlcV, rlcDac, mode3, pgaScale, outputInvert, changeGain, changeCDS, changeRLC, changeADV);
        }
        public void CoolingChange([MarshalAs(UnmanagedType.I1)] bool on)
        {
            Camera.SetCoolerOn(on);
        }

        public void EnterProgrammingMode()
        {
            Camera.EnterProgrammingMode();
        }
        #endregion

        #region MultiFileOperations Methods

        [return: MarshalAs(UnmanagedType.I1)]
        public bool AlignImagesAutoStar(List<int> fileIDs, int referenceFile, int starSearchBoxSize, int starSearchStarSize, int mapSize)
        {

            // Builds a separate FileManager holding only the requested files, in FileMan.Files
            // order rather than fileIDs order. For example, files 1, 2, 3 and fileIDs [3, 1] give
            // fm the files 1 then 3. An ID listed twice appends its file twice, and an ID with no
            // file is skipped.
            FileManager fm = new FileManager();
            foreach (File f in FileMan.Files)
            {
                foreach (int fileID in fileIDs)
                {
                    if (f.ID == fileID) fm.AppendFile(f);
                }
            }
            MultiFileOperations mfo = new MultiFileOperations(fm);
            mfo.FileIDs = fileIDs;
            return mfo.AlignFilesAutoStar(referenceFile, starSearchBoxSize, starSearchStarSize, 0, mapSize);
        }
        [return: MarshalAs(UnmanagedType.I1)]
        public bool AlignImages(List<int> fileIDs, int referenceFile, List<ImageAlignmentInfo> alignments)
        {
            // Unlike the auto-star overload, this passes the whole FileMan and leaves the choice
            // of documents to FileIDs.
            MultiFileOperations mfo = new MultiFileOperations(FileMan);
            mfo.FileIDs = fileIDs;
            return mfo.AlignFiles1StarManual(referenceFile, alignments);
        }
        [return: MarshalAs(UnmanagedType.I1)]
        public bool AlignImages(List<int> fileIDs, int referenceFile)
        {
            // Same setup as the manual overload, but with the simpleStacker algorithm and no
            // alignment points.
            MultiFileOperations mfo = new MultiFileOperations(FileMan);
            mfo.FileIDs = fileIDs;
            return mfo.AlignFiles(AlignAlgorithm.simpleStacker, referenceFile);

        }
        #endregion
        #region Public Variables
        public FileManager FileMan;
        public LowLevelDriver Camera;
        public ExposureEngine Exposure;

        public TemperaturePooling TemperatureEng;
        public Definitions.ExposureSequenceType ExposureType;

        /// <summary>
        /// Written by StartExposure and not read in this file.
        /// </summary>
        int ExposureLenght;
        public bool IsCreateNewBuffer;

        public SequenceEngine SeqEng;
        public bool IsCameraCovered;

        public bool UseAutoDark;
        public bool TakeAutoDarkFirst;

        public int NewBufferColorFormat;

        public bool CMYGNoiseReduction;
        public bool CMYGAutoLevels;
        public int CMYGOutputType;
        public float CMYGCyGain;
        public float CMYGMgGain;
        public float CMYGGGain;
        public float CMYGYeGain;
        public int CMYGX;
        public int CMYGY;


        #endregion
    }
}
