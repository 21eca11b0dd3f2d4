/*
 * Stand-in for the host application's PrimeWorks.CommonData: the logger config base class that
 * saves a config section to XML and loads it back, and the units of measure a meter reports. Only
 * the members the driver and its host call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace PrimeWorks.CommonData
{
    public enum DataUnitsEnum
    {
        ucNone,
        ucCubicMetresPerHour,
        ucCubicMetresPerMinute,
        ucLitresPerHour,
        ucLitresPerMinute,
        ucLitresPerSecond,
        ucMetresPerSecond
    }

    public class DataUnitsType
    {
        static readonly Dictionary<DataUnitsEnum, string> symbols = new Dictionary<DataUnitsEnum, string>
        {
            { DataUnitsEnum.ucNone, "" },
            { DataUnitsEnum.ucCubicMetresPerHour, "m3/h" },
            { DataUnitsEnum.ucCubicMetresPerMinute, "m3/min" },
            { DataUnitsEnum.ucLitresPerHour, "l/h" },
            { DataUnitsEnum.ucLitresPerMinute, "l/min" },
            { DataUnitsEnum.ucLitresPerSecond, "l/s" },
            { DataUnitsEnum.ucMetresPerSecond, "m/s" }
        };

        public DataUnitsType(DataUnitsEnum unit)
        {
            Unit = unit;
        }

        public DataUnitsEnum Unit { get; }

        /// <summary>
        /// With blnSymbol, text is a unit symbol such as "m3/h", and one that is not known throws;
        /// otherwise it is the enum name.
        /// </summary>
        public static DataUnitsEnum Parse(string text, bool blnSymbol)
        {
            if (blnSymbol)
            {
                return symbols.Single(s => s.Value == text && s.Key != DataUnitsEnum.ucNone).Key;
            }
            return (DataUnitsEnum)Enum.Parse(typeof(DataUnitsEnum), text);
        }

        /// <summary>
        /// Reads back the text ToString(blnSymbol, true) writes: the enum name follows the last ';'.
        /// </summary>
        public static DataUnitsType Parse(string text)
        {
            return new DataUnitsType(Parse(text.Substring(text.LastIndexOf(';') + 1), false));
        }

        public string ToString(bool blnSymbol)
        {
            return blnSymbol ? symbols[Unit] : Unit.ToString();
        }

        /// <summary>
        /// With blnName the enum name is added after a ';', e.g. "m3/h;ucCubicMetresPerHour", so
        /// Parse(string) reads the unit back.
        /// </summary>
        public string ToString(bool blnSymbol, bool blnName)
        {
            return blnName ? ToString(blnSymbol) + ";" + Unit : ToString(blnSymbol);
        }
    }

    /// <summary>
    /// Base of a meter's config. A host saves a config as one section element, named by
    /// GetCustomSectionName, under an element of its XML file, and loads it back from that section.
    /// </summary>
    public class LoggerConfig
    {
        public string LoggerFamily { get; set; } = "";

        /// <summary>
        /// The document the section being saved belongs to, for creating child elements.
        /// </summary>
        protected XmlDocument XMLDocument { get; private set; }

        public virtual string GetCustomSectionName()
        {
            return "LoggerConfig";
        }

        public virtual bool GetCustomLoggerInfo(string strMessage, ref ArrayList arData)
        {
            return false;
        }

        /// <summary>
        /// Appends this config's section to objParent and returns it.
        /// </summary>
        public XmlElement SaveXMLLoggerConfig(XmlElement objParent)
        {
            XMLDocument = objParent.OwnerDocument;
            XmlElement objSection = objParent.AppendChild(XMLDocument.CreateElement(GetCustomSectionName())) as XmlElement;
            SaveXMLLoggerConfigSection(objSection);
            return objSection;
        }

        /// <summary>
        /// Loads this config from a section that SaveXMLLoggerConfig wrote.
        /// </summary>
        public void LoadXMLLoggerConfig(XmlElement objSection)
        {
            LoadXMLLoggerConfigSection(objSection);
        }

        protected virtual void LoadXMLLoggerConfigSection(XmlElement objLoggerConfigElement)
        {
            LoggerFamily = objLoggerConfigElement.GetAttribute("LoggerFamily");
        }

        protected virtual void SaveXMLLoggerConfigSection(XmlElement objLoggerConfigElement)
        {
            objLoggerConfigElement.SetAttribute("LoggerFamily", LoggerFamily);
        }
    }
}
