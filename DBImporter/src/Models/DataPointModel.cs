/*
 * Holds one parsed data point record; each trailing letter names the field's column with A as
 * index 0, so B is fields[1] and W is fields[22] in ImportDataPoints.
 */
using System;

namespace DBImporter.Models
{
    public class DataPointModel
    {
        //IID;NAMENSREFERENZ;NAME;W_WERT;W_DEFAULT;W_MIN;W_MAX;W_VERSUCHEREHOEHEN;W_AUTOMATIKTIMERNUTZEN;W_MANUELLTIMERNUTZEN;W_TIMERKANALNUMMER;W_FORMAT;W_EINHEIT;W_ANZNachkommastellen;W_RUNDUNGSSCHALTER;W_NIEDRIGBYTEZUERST;W_IPADRESSEID;W_OBJEKTINSTANZ;W_OBJEKTARRAYINDEX;W_OBJEKTPROPERTYID;W_WEBVISCHREIBLESEN;W_SPEICHERN;W_KOLLEKTION
        public string NameRef;//B
        public string Name;//C
        public string Value;//D
        public string DefaultValue;//E
        public string MinValue;//F
        public string MaxValue;//G
        /// <summary>
        /// Not assigned by ImportDataPoints, so imported models keep 0.
        /// </summary>
        public int ApplicationId;
        public int DataType;//L
        public int Unit;//M
        public int ValueLocation;//Q
        public string CollectionRefName;//W
        public int DisplayFormat;//L
    }
}
