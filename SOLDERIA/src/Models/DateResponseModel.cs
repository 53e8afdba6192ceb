using System;

namespace SOLDERIA.Models
{
    /// <summary>
    /// model zaznamu  udalosti, pocatek 
    /// </summary>
    public class DateResponseModel : ResponseModel
    {
        /// <summary>
        /// Start and resume moments of an event record; either may be null.
        /// </summary>
        public DateTime? startDate;
        public DateTime? resumeDate;
        public int RecordID;
        public bool isCorrupted;
    }
}
