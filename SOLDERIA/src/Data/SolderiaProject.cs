/*
 * Serializable record of a saved project: its descriptive text, the target device and that
 * device's parameter tree. Language starts as an empty string rather than null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SOLDERIA.Models;
using SOLDERIA.Enums;

namespace SOLDERIA.Data
{
    [Serializable]
    public class SolderiaProject
    {
        public string ProjectName;
        public string ProjectDescription;
        public double SV;
        public string Device;
        public List<DeviceNode> DeviceParameters;
        public string Language = string.Empty;
    }
}
