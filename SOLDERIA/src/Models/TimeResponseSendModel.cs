namespace SOLDERIA.Models
{
    /// <summary>
    /// model reprezentujici prostou dvojici cas do, pouziva se mimo jine pro hdo 
    /// </summary>
    public class TimeResponseSendModel
    {
        /// <summary>
        /// Record number plus on/off flags for the first, second and third intervals.
        /// </summary>
        public int Recordnum;
        public bool firstonoff;
        public bool secondonoff;
        public bool thirdonoff;
    }
}
