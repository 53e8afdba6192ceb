/*
 * Holds twelve nullable DateTime fields in six numbered pairs, each plain field with an "a"
 * companion, and contains no logic.
 */
using System;

namespace SOLDERIA.Helpers
{
    public class HolidayZoneHelper
    {

        public DateTime? ZoneX1;
        public DateTime? ZoneX1a;
        public DateTime? ZoneX2;
        public DateTime? ZoneX2a;
        public DateTime? ZoneX3;
        public DateTime? ZoneX3a;
        public DateTime? ZoneX4;
        public DateTime? ZoneX4a;
        public DateTime? ZoneX5;
        public DateTime? ZoneX5a;
        public DateTime? ZoneX6;
        public DateTime? ZoneX6a;
    }
}
