/*
 * Extends the response with a day and three on/off time pairs (a, b and c), exposes them as lists,
 * and produces copies with a chosen application id.
 */
using System.Collections.Generic;

namespace SOLDERIA.Models
{
    /// <summary>
    /// model reprezentujici prostou dvojici cas do, pouziva se mimo jine pro hdo 
    /// </summary>
    public class TimeResponseModel : ResponseModel
    {
        public int Day;
        public int a_on;
        public int a_off;
        public int b_on;
        public int b_off;
        public int c_on;
        public int c_off;

        /// <summary>
        /// vraci list 
        /// </summary>
        /// <returns></returns>
        public List<int> GetListOfPoints()
        {
            // The order is a_on, a_off, b_on, b_off, c_on, c_off. Each call builds a new list, so
            // edits to it do not write back to the fields.
            return new List<int> { a_on, a_off, b_on, b_off, c_on, c_off };
        }

        /// <summary>
        /// vraci list cas od 
        /// </summary>
        /// <returns></returns>
        public List<int> GetListOfOnPoints()
        {
            return new List<int> { a_on, b_on, c_on };
        }

        /// <summary>
        /// vraci list cas do 
        /// </summary>
        /// <returns></returns>
        public List<int> GetListOfOffPoints()
        {
            return new List<int> { a_off, b_off, c_off };
        }

        public TimeResponseModel GetCopy(int appid = 1)
        {
            TimeResponseModel copy = new TimeResponseModel();
            copy.applicationId = applicationId;
            copy.a_on = a_on;
            copy.a_off = a_off;
            copy.b_on = b_on;
            copy.b_off = b_off;
            copy.c_on = c_on;
            copy.c_off = c_off;
            // This overwrites the line above, so the copy's applicationId is always appid (1 when
            // omitted), never the source's.
            copy.applicationId = appid;
            // A List<int> payload is cloned; any other payload object is shared with the original.
            copy.data = GetDataFromObj();
            copy.cType = cType;
            copy.dataPointId = dataPointId;

            copy.Day = this.Day;
            copy.isDisplayed = this.isDisplayed;
            return copy;
        }

        object GetDataFromObj()
        {
            List<int> newList = new List<int>();
            // A List<int> (or a subclass) is copied element by element, so {60, 120} becomes a new
            // {60, 120}. A null or other payload is returned as the same reference.
            if (this.data is List<int>)
            {
                foreach (int point in (this.data as List<int>)) { newList.Add(point); }
            }
            else
            {
                return this.data;
            }

            return newList;
        }
    }
}
