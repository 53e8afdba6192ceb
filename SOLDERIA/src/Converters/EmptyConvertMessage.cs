using System.Collections.Generic;
using System.Text;

namespace SOLDERIA.Converters
{
    /// <summary>
    ///  Users of converter class need to know if any value inside was converted to empty string because of lenght.
    ///  We are using this EmptyConvertMessage object to pass reference into converter method and then ask converter
    ///  If value was converted.
    /// </summary>
    public class EmptyConvertMessage
    {

        StringBuilder stringBuilder = new StringBuilder();
        HashSet<string> reportedItems = new HashSet<string>();

        /// <summary>
        ///  Aggregating messages for item if neccesary.
        /// </summary>
        /// <param name="itemName">Name of item that message is aggregated to</param>
        /// <param name="message">Meassage itself if all conditions for it are met</param>
        public void AddMessage(string itemName, string message)
        {
            if (reportedItems.Contains(itemName))
                return;

            stringBuilder.AppendLine(message);
            reportedItems.Add(itemName);
        }

        /// <summary>
        /// All aggregated messages, one per line.
        /// </summary>
        public string Message { get { return stringBuilder.ToString(); } }

    }
}
