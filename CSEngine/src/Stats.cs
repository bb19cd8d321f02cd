namespace CSEngine
{
    /// <summary>
    /// Simple class to hold image statistics, audo screen stretch
    /// parameters, and the HFD of a star if one was detected
    /// </summary>
    public class Stats
    {
        /// <summary>
        /// Whole-image fields use the Global prefix; region fields use ROI; Even and Odd averages
        /// are stored separately for both.
        /// </summary>
        public double Average;
        public double StdDeviation;
        public double Maximum;
        public double Minimum;
        public double Actual;
        public double GlobalAverage;
        public double GlobalEvenAverage;
        public double GlobalOddAverage;
        public double GlobalVariance;
        public double GlobalMax;
        public double GlobalMin;
        public double ROIAverage;
        public double ROIEvenAverage;
        public double ROIOddAverage;
        public double ROIVariance;
        public double ROIMax;
        public double ROIMin;
        /// <summary>
        /// X and Y together with HFD describe the detected star; HFD may be left unset when no star
        /// is found.
        /// </summary>
        public int X;
        public int Y;
        public double HFD;
    }
}
