/*
 * Pairs a modem type with its list of command strings.
 */
using System.Collections.Generic;
using SOLDERIA.Enums;

namespace SOLDERIA.Models
{
    public class ModemType
    {
        public ModemTypeEnum type;

        public List<string> commands;
    }

}
