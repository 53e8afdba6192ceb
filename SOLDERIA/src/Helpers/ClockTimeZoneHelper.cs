/*
 * An empty helper class with only a parameterless constructor.
 */
using SOLDERIA.Converters;
using SOLDERIA.Resources;

namespace SOLDERIA.Helpers
{
    public class ClockTimeZoneHelper
    {
        public ClockTimeZoneHelper()
        {
        }
    }
}
