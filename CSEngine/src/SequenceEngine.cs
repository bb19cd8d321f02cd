/*
 * Runs a capture sequence from a list of SequenceTask entries, each asking for Repeats frames of
 * one type, duration and binning. RunSequence and every later NextStep call request one frame
 * through NewExposure, taken from the first enabled task in list order that has repeats left, and
 * count it in that task's NrRuns; when none is left, SequenceFinished is raised. StopSequence
 * raises AbortExposure, and the name and duration members read the same counters to pick unused
 * file names and report progress.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.IO;

namespace CSEngine
{
    /// <summary>
    /// NrRuns counts frames already requested for this task, which stops being chosen once it
    /// reaches Repeats; Run false leaves it out of NextStep.
    /// </summary>
    public class SequenceTask
    {
        public int ExposureDuration;
        public Definitions.FrameType ExposureType;
        public int BinX;
        public int BinY;
        public int Repeats;
        public int NrRuns;
        public bool Run;

        public SequenceTask()
        {
            NrRuns = 0;
        }
    };

    public class SequenceEngine
    {
        public delegate void NewExposureDelegate(Definitions.FrameType frameType, Definitions.ExposureSequenceType exposureType, int exposureLenght,
                                             int binX, int binY, [MarshalAs(UnmanagedType.U1)] bool useROI, System.ValueType roi, [MarshalAs(UnmanagedType.U1)] bool isCreateNewBuffer, int preExposureDelay);
        public delegate void AbortExposureDelegate();
        public delegate void SequenceFinishedDelegate();

        private NewExposureDelegate NewExposureHandler;
        public event NewExposureDelegate NewExposure
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
	        add
	        {
                NewExposureHandler = (NewExposureDelegate)System.Delegate.Combine(NewExposureHandler, value);
	        }
            [MethodImpl(MethodImplOptions.Synchronized)]
	        remove
	        {
                NewExposureHandler = (NewExposureDelegate)System.Delegate.Remove(NewExposureHandler, value);
	        }
        }
        protected void raise_NewExposure(Definitions.FrameType frameType, Definitions.ExposureSequenceType exposureType, int exposureLenght, int binX, int binY, [MarshalAs(UnmanagedType.U1)] bool useROI, System.ValueType roi, [MarshalAs(UnmanagedType.U1)] bool isCreateNewBuffer, int preExposureDelay)
        {
            NewExposureDelegate d = NewExposureHandler;
            if (d != null) d(frameType, exposureType, exposureLenght, binX, binY, useROI, roi, isCreateNewBuffer, preExposureDelay);
        }

        private AbortExposureDelegate AbortExposureHandler;
        public event AbortExposureDelegate AbortExposure
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
	        add
	        {
                AbortExposureHandler = (AbortExposureDelegate)System.Delegate.Combine(AbortExposureHandler, value);
	        }
            [MethodImpl(MethodImplOptions.Synchronized)]
	        remove
	        {
                AbortExposureHandler = (AbortExposureDelegate)System.Delegate.Remove(AbortExposureHandler, value);
	        }
        }
        protected void raise_AbortExposure()
        {
            AbortExposureDelegate d = AbortExposureHandler;
            if (d != null) d();
        }

        private SequenceFinishedDelegate SequenceFinishedHandler;
        public event SequenceFinishedDelegate SequenceFinished
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
	        add
	        {
                SequenceFinishedHandler = (SequenceFinishedDelegate)System.Delegate.Combine(SequenceFinishedHandler, value);
	        }
            [MethodImpl(MethodImplOptions.Synchronized)]
	        remove
	        {
                SequenceFinishedHandler = (SequenceFinishedDelegate)System.Delegate.Remove(SequenceFinishedHandler, value);
	        }
        }
        protected void raise_SequenceFinished()
        {
            SequenceFinishedDelegate d = SequenceFinishedHandler;
            if (d != null) d();
        }


        public SequenceEngine()
        {
            Tasks = new List<SequenceTask>();
            IsRunning = false;
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public bool RunSequence()
        {
            // Task counters are not reset here, so a run after an earlier one continues from the
            // NrRuns already recorded; always returns true.
            IsRunning = true;
            NextStep();
            return true;
        }

        public void NextStep()
        {
            int delay = TimeBeforeStart;


            // The first frame waits TimeBeforeStart and later ones TimeBetweenImages; the value is
            // multiplied by 1000 when passed on as the pre-exposure delay, so 5 becomes 5000.
            if (TotalNrFramesDone > 0) delay = TimeBetweenImages;
      
            SequenceTask first = null;
            // Tasks are served in list order, so all repeats of one task come before the next: A
            // with 2 repeats and B with 1 give A, A, B, then SequenceFinished.
            foreach (SequenceTask st in Tasks)
                if (st.Run && (st.Repeats > st.NrRuns))
                {
                    first = st;
                    break;
                }
            if (first != null)
            {
                // Sequence frames never use a region of interest and always ask for a new buffer;
                // NrRuns rises only after the handlers return, so they see the count before this
                // frame.
                if (NewExposureHandler != null) NewExposureHandler(first.ExposureType, Definitions.ExposureSequenceType.Sequence,
                                first.ExposureDuration, first.BinX, first.BinY, false, null, true, delay * 1000);
                first.NrRuns++;
                // GenerateNextFileName reads CurrentTask, so a name can only be generated after
                // NextStep has requested a frame.
                CurrentTask = first;
            }
            else
            {
                IsRunning = false;
                if (SequenceFinishedHandler != null) SequenceFinishedHandler();
            }
        }

        public string GenerateNextFileName()
        {
            string type = "L";
            // Integer division runs before Math.Round, so the duration is truncated to whole
            // seconds: 120500 gives 120.
            string exposure = ((int)Math.Round((double)(CurrentTask.ExposureDuration / 1000),0)).ToString();
            // Types other than Dark, Flat and Bias keep L; flat and bias names carry no exposure
            // part.
            switch (CurrentTask.ExposureType)
            {
                case Definitions.FrameType.Dark: type = "D"; break;
                case Definitions.FrameType.Flat: type = "F"; exposure = ""; break;
                case Definitions.FrameType.Bias: type = "B"; exposure = ""; break;

            }
            int f = 0;
            string name; 
            string path;
            string[] files;
            while (true)
            {
                // With FileName M42_, NrRuns 3 and a 120000 dark, the first candidate is
                // M42_3D120.fit; each clash tries the next number, M42_4D120.fit.
                name = FileName + (CurrentTask.NrRuns + f) + type + exposure + ".fit";
                path = Path.Combine(Dir, name);
                // The directory is listed again on every attempt, and a match needs exact,
                // case-sensitive equality with the combined path.
                files = System.IO.Directory.GetFiles(Dir);
                int i;
                for (i = 0; i < files.Length; i++)
                    if (files[i] == path) break;

                if (i >= files.Length) break;
                f++;
            }


            return name;
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public bool StopSequence()
        {
            // IsRunning is cleared before the abort handlers run; task counters keep their values.
            IsRunning = false;
            if (AbortExposureHandler != null) AbortExposureHandler();
            return true;
        }

        public string Directory
        {
            get { return this.Dir; }
            set { this.Dir = value; }
        }
        public int TimeBefore
        {
            get { return TimeBeforeStart; }
            set { TimeBeforeStart = value; }
        }
        public int TimeBetween
        {
            get { return TimeBetweenImages; }
            set { TimeBetweenImages = value; }
        }
        public string BaseFileName
        {
            get { return FileName; }
            set { FileName = value; }
        }
        public ValueType RemainingTime
        {
            get
            {
                // RemainingTime ignores the Run flag and counts bias durations, whereas
                // TotalDuration leaves bias exposures out of the time. The start delay counts only
                // until the first frame is requested.
                bool started = TotalNrFramesDone > 0;
                float t = started ? 0 : TimeBeforeStart;
                int nr = 0;
                foreach (SequenceTask task in Tasks)
                {
                    int r = task.Repeats;
                    int currentR = task.NrRuns;
                    // Integer seconds per frame times frames left: a 30000 task at 1 of 3 runs and
                    // a 60000 task at 0 of 2 give 180 s, and with 4 frames left and a gap of 10
                    // the result is 220 s.
                    t += task.ExposureDuration / 1000 * (r - currentR);
                    nr += (r - currentR);
                }

                // Before the first frame there is one gap between each pair of frames, hence
                // nr - 1 gaps; once frames are done, each frame left waits one gap.
                return TimeSpan.FromSeconds((double)(started ? nr : nr - 1) * TimeBetweenImages + t);

            }
        }
        public ValueType TotalDuration { get
        {
            float t = TimeBeforeStart;
            int nr = 0;
            foreach (SequenceTask task in Tasks)
            {
                // Bias frames add no exposure time but still count in nr and so in the gaps: start
                // delay 5, a 30000 task with 3 repeats and 2 bias frames with gap 10 give 5 + 90 +
                // 4 × 10 = 135 s.
                if (task.ExposureType != Definitions.FrameType.Bias)
                    t += task.ExposureDuration / 1000 * task.Repeats;
                nr += (task.Repeats);
            }

            // With no tasks nr is 0, giving TimeBeforeStart minus one gap.
            return TimeSpan.FromSeconds((double)(nr - 1) * TimeBetweenImages + t);

        }}
        public int TotalNrFrames { get 
        {
            int t = 0;
            foreach (SequenceTask task in Tasks)
            {
                t += task.Repeats;
            }
            return t;
        }}
        /// <summary>
        /// Sums NrRuns; NextStep and RemainingTime take a nonzero total to mean the sequence has
        /// started.
        /// </summary>
        public int TotalNrFramesDone
        {
            get
            {
                int t = 0;
                foreach (SequenceTask task in Tasks)
                {
                    t += task.NrRuns;
                }
                return t;
            }
        }
        public bool IsRunningSequence { [return: MarshalAs(UnmanagedType.U1)] get { return IsRunning; } }
        public List<SequenceTask> Tasks;
        private string Dir;
        private string FileName;
        private int TimeBeforeStart;
        private int TimeBetweenImages;
        private SequenceTask CurrentTask;
        private bool IsRunning;
    }
}
