/*
 * Holds one meter's settings, moves them to and from an XML logger-config element, and hands them
 * to report code as label/value pairs. The settings live in plain fields with defaults set here,
 * and the constructor only fixes the logger family. SaveXMLLoggerConfigSection and
 * LoadXMLLoggerConfigSection each let the base class handle its part first. They then write or
 * read the same five child elements, Start, Parameters, Pipe, Transducer and Logging, with
 * matching attribute names. GetCustomLoggerInfo answers one message string and reports nothing for
 * any other.
 */
using System;
using System.Xml;
using System.Collections;

using PrimeWorks.CommonData;
using PrimeWorks.CommonLib;



namespace Valmebex.Meters.PrimeFlo
{
    public class PrimeFloConfig : LoggerConfig
    {
        string m_strDevice = "";
        string m_strMode = "";
        /// <summary>
        /// Start date and start time are kept apart, and until set or loaded both hold their type's
        /// minimum value.
        /// </summary>
        DateTime m_dtStart = DateTime.MinValue;
        TimeSpan m_tsStart = TimeSpan.MinValue;
        string m_strParRecord = "";
        int m_intMeasPointNo = 0;
        double m_dblOuterDiameter = 0;
        double m_dblWallThickness = 0;
        double m_dblRoughness = 0;
        string m_strPipeMaterial = "";
        string m_strLining = "";
        string m_strMedium = "";
        string m_strMediumTemp = "";
        string m_strTransducerType = "";
        string m_strSoundPath = "";
        double m_dblTransDistance = 0;
        int m_intDamping = 0;
        double m_dblFullScaleValue = 0;
        string m_strFullScaleUnits = "";
        string m_str_CurrentLoop = "";
        string m_strPhysicalQuantity = "";
        /// <summary>
        /// Defaults to one second, which Save writes as 00:00:01.
        /// </summary>
        TimeSpan m_tsInterval = TimeSpan.FromSeconds(1);
        /// <summary>
        /// Starts as the no-unit value until a load or a caller replaces it.
        /// </summary>
        DataUnitsType duUnitofMeasure = new DataUnitsType(DataUnitsEnum.ucNone);
        int m_intNoOfValues = 0;



        /// <summary>
        /// The custom section name below returns the same text independently, so renaming one does
        /// not rename the other.
        /// </summary>
        public PrimeFloConfig()
        {
            LoggerFamily = "PrimeFlo";
        }

        #region Properties

        public string Device
        {
            get { return m_strDevice; }
            set { m_strDevice = value; }
        }

        public string Mode
        {
            get { return m_strMode; }
            set { m_strMode = value; }
        }

        public TimeSpan StartTime
        {
            get { return m_tsStart; }
            set { m_tsStart = value; }
        }

        public DateTime StartDate
        {
            get { return m_dtStart; }
            set { m_dtStart = value; }
        }

        public string ParRecord
        {
            get { return m_strParRecord; }
            set { m_strParRecord = value; }
        }

        public int MeasPointNo
        {
            get { return m_intMeasPointNo; }
            set { m_intMeasPointNo = value; }
        }

        public double OuterDiameter
        {
            get { return m_dblOuterDiameter; }
            set { m_dblOuterDiameter = value; }
        }

        public double WallThickness
        {
            get { return m_dblWallThickness; }
            set { m_dblWallThickness = value; }
        }

        public double Roughness
        {
            get { return m_dblRoughness; }
            set { m_dblRoughness = value; }
        }

        public string PipeMaterial
        {
            get { return m_strPipeMaterial; }
            set { m_strPipeMaterial = value; }
        }

        public string Lining
        {
            get { return m_strLining; }
            set { m_strLining = value; }
        }

        public string Medium
        {
            get { return m_strMedium; }
            set { m_strMedium = value; }
        }

        public string MediumTemp
        {
            get { return m_strMediumTemp; }
            set { m_strMediumTemp = value; }
        }

        public string TransducerType
        {
            get { return m_strTransducerType; }
            set { m_strTransducerType = value; }
        }

        public string SoundPath
        {
            get { return m_strSoundPath; }
            set { m_strSoundPath = value; }
        }

        public double TransDistance
        {
            get { return m_dblTransDistance; }
            set { m_dblTransDistance = value; }
        }

        public int Damping
        {
            get { return m_intDamping; }
            set { m_intDamping = value; }
        }

        public double FullScaleValue
        {
            get { return m_dblFullScaleValue; }
            set { m_dblFullScaleValue = value; }
        }

        public string FullScaleUnits
        {
            get { return m_strFullScaleUnits; }
            set { m_strFullScaleUnits = value; }
        }

        public string CurrentLoop
        {
            get { return m_str_CurrentLoop; }
            set { m_str_CurrentLoop = value; }
        }

        public string PhysicalQuantity
        {
            get { return m_strPhysicalQuantity; }
            set { m_strPhysicalQuantity = value; }
        }

        public DataUnitsType UnitofMeasure
        {
            get { return duUnitofMeasure; }
            set { duUnitofMeasure = value; }
        }

        public TimeSpan Interval
        {
            get { return m_tsInterval; }
            set { m_tsInterval = value; }
        }

        public int NoOfValues
        {
            get { return m_intNoOfValues; }
            set { m_intNoOfValues = value; }
        }

        #endregion

        public override string GetCustomSectionName()
        {
            return "PrimeFlo";
        }

        /// <summary>
        /// Only the exact, case-sensitive message getreportsitedetails is handled; any other
        /// message leaves arData untouched and returns false. On a hit, 23 label/value pairs are
        /// appended after any existing items, label first, so a reader takes items two at a time.
        /// Lengths get two decimals and a fixed mm suffix, so an OuterDiameter of 60.3 shows as
        /// 60.30 mm in the current culture. The full-scale value takes its stored unit instead, so
        /// 5 and m/s give 5.00 m/s.
        /// </summary>
        public override bool GetCustomLoggerInfo(string strMessage, ref ArrayList arData)
        {
            bool blnSuccessful = false;

            if (strMessage == "getreportsitedetails")
            {
                arData.Add(Language.srDevice); arData.Add(this.Device);
                arData.Add(Language.srMode); arData.Add(this.Mode);
                arData.Add(Language.srDate); arData.Add(this.StartDate.ToShortDateString());
                arData.Add(Language.srTime); arData.Add(this.StartTime.ToString());
                arData.Add(Language.srParRecord); arData.Add(this.ParRecord);
                arData.Add(Language.srMeasPointNo); arData.Add(this.MeasPointNo.ToString());
                arData.Add(Language.srOuterDiameter); arData.Add(string.Format("{0:F2} mm", this.OuterDiameter));
                arData.Add(Language.srWallThickness); arData.Add(string.Format("{0:F2} mm", this.WallThickness));
                arData.Add(Language.srRoughness); arData.Add(string.Format("{0:F2} mm", this.Roughness));
                arData.Add(Language.srPipeMaterial); arData.Add(this.PipeMaterial);
                arData.Add(Language.srLining); arData.Add(this.Lining);
                arData.Add(Language.srMedium); arData.Add(this.Medium);
                arData.Add(Language.srMediumTemp); arData.Add(this.MediumTemp);
                arData.Add(Language.srTransducerType); arData.Add(this.TransducerType);
                arData.Add(Language.srSoundPath); arData.Add(this.SoundPath);
                arData.Add(Language.srTransDist); arData.Add(string.Format("{0:F2} mm", this.TransDistance));
                arData.Add(Language.srDamping); arData.Add(this.Damping.ToString());
                arData.Add(Language.srFullScale); arData.Add(string.Format("{0:F2} {1}", this.FullScaleValue, this.FullScaleUnits));
                arData.Add(Language.srCurrentLoop); arData.Add(this.CurrentLoop);
                arData.Add(Language.srInterval); arData.Add(this.Interval.ToString());
                arData.Add(Language.srPhysicalQuantity); arData.Add(this.PhysicalQuantity);
                arData.Add(Language.srUnitOfMeasure); arData.Add(this.UnitofMeasure.ToString(true));
                arData.Add(Language.srNumberOfValues); arData.Add(this.NoOfValues.ToString());

                blnSuccessful = true;
            }

            return blnSuccessful;
        }

        /// <summary>
        /// Reads each child as the first element with that tag name anywhere beneath the config
        /// element, so child order does not matter. A missing child yields null, and the following
        /// GetAttribute throws. A missing attribute reads as an empty string. Text fields then
        /// become empty, while the int, double, date and TimeSpan parses throw, leaving fields set
        /// before that point already changed.
        /// </summary>
        protected override void LoadXMLLoggerConfigSection(XmlElement objLoggerConfigElement)
        {
            // Supplies the format providers for the double and date attributes, while the integer
            // fields are parsed with the current culture.
            LanguageConversion _ifp = new LanguageConversion();

            base.LoadXMLLoggerConfigSection(objLoggerConfigElement);

            this.Device = objLoggerConfigElement.GetAttribute("DeviceID");
            this.Mode = objLoggerConfigElement.GetAttribute("Mode");

            XmlElement objStart = objLoggerConfigElement.GetElementsByTagName("Start")[0] as XmlElement;

            // Read in the day-first dd/MM/yyyy format that Save writes.
            this.StartDate = DateTime.ParseExact(objStart.GetAttribute("Date"), "dd/MM/yyyy", _ifp.DateTimeFormat);
            this.StartTime = TimeSpan.Parse(objStart.GetAttribute("Time"));

            XmlElement objParameters = objLoggerConfigElement.GetElementsByTagName("Parameters")[0] as XmlElement;

            this.ParRecord = objParameters.GetAttribute("ParRecord");
            this.MeasPointNo = int.Parse(objParameters.GetAttribute("MeasPointNo"));

            XmlElement objPipe = objLoggerConfigElement.GetElementsByTagName("Pipe")[0] as XmlElement;

            this.OuterDiameter = double.Parse(objPipe.GetAttribute("OuterDiameter"), _ifp.NumberFormat);
            this.WallThickness = double.Parse(objPipe.GetAttribute("WallThickness"), _ifp.NumberFormat);
            this.Roughness = double.Parse(objPipe.GetAttribute("Roughness"), _ifp.NumberFormat);
            this.PipeMaterial = objPipe.GetAttribute("Material");
            this.Lining = objPipe.GetAttribute("Lining");
            this.Medium = objPipe.GetAttribute("Medium");
            this.MediumTemp = objPipe.GetAttribute("MediumTemp");

            XmlElement objTransducer = objLoggerConfigElement.GetElementsByTagName("Transducer")[0] as XmlElement;

            this.TransducerType = objTransducer.GetAttribute("Type");
            this.SoundPath = objTransducer.GetAttribute("SoundPath");
            this.TransDistance = double.Parse(objTransducer.GetAttribute("Distance"), _ifp.NumberFormat);
            this.Damping = int.Parse(objTransducer.GetAttribute("Damping"));
            this.FullScaleValue = double.Parse(objTransducer.GetAttribute("FullScaleValue"), _ifp.NumberFormat);
            this.FullScaleUnits = objTransducer.GetAttribute("FullScaleUnit");
            this.CurrentLoop = objTransducer.GetAttribute("CurrentLoop");


            XmlElement objLogging = objLoggerConfigElement.GetElementsByTagName("Logging")[0] as XmlElement;

            // Interval and StartTime use TimeSpan.Parse on the TimeSpan.ToString text Save writes,
            // so one second round-trips as 00:00:01.
            this.Interval = TimeSpan.Parse(objLogging.GetAttribute("Interval"));
            // The attribute name contains dots and must match the one in Save exactly.
            this.PhysicalQuantity = objLogging.GetAttribute("Physic.Quant.");
            // Receives the text written by UnitofMeasure.ToString(true, true) on save, not the
            // ToString(true) text used in the report.
            this.UnitofMeasure = DataUnitsType.Parse(objLogging.GetAttribute("UnitOfMeasure"));
            this.NoOfValues = int.Parse(objLogging.GetAttribute("NoOfValues"));
        }

        /// <summary>
        /// Writes the base section first, then appends the five children in the order Start,
        /// Parameters, Pipe, Transducer, Logging. Elements are appended rather than replaced, so
        /// calling this twice on one element leaves two of each, and Load reads only the first.
        /// </summary>
        protected override void SaveXMLLoggerConfigSection(XmlElement objLoggerConfigElement)
        {
            LanguageConversion _ifp = new LanguageConversion();

            base.SaveXMLLoggerConfigSection(objLoggerConfigElement);

            objLoggerConfigElement.SetAttribute("DeviceID", this.Device);
            objLoggerConfigElement.SetAttribute("Mode", this.Mode);

            // AppendChild accepts only nodes created by the element's own owner document, so
            // XMLDocument must be that document.
            XmlElement objStart = objLoggerConfigElement.AppendChild(XMLDocument.CreateElement("Start")) as XmlElement;

            // Uses a fixed day-first pattern formatted with the provider's DateTimeFormat.
            objStart.SetAttribute("Date", this.StartDate.ToString("dd/MM/yyyy", _ifp.DateTimeFormat));
            objStart.SetAttribute("Time", this.StartTime.ToString());

            XmlElement objParameters = objLoggerConfigElement.AppendChild(XMLDocument.CreateElement("Parameters")) as XmlElement;

            objParameters.SetAttribute("ParRecord", this.ParRecord);
            objParameters.SetAttribute("MeasPointNo", this.MeasPointNo.ToString());

            XmlElement objPipe = objLoggerConfigElement.AppendChild(XMLDocument.CreateElement("Pipe")) as XmlElement;

            // Doubles use the same NumberFormat provider that Load parses them with, so the
            // decimal separator matches.
            objPipe.SetAttribute("OuterDiameter", this.OuterDiameter.ToString(_ifp.NumberFormat));
            objPipe.SetAttribute("WallThickness", this.WallThickness.ToString(_ifp.NumberFormat));
            objPipe.SetAttribute("Roughness", this.Roughness.ToString(_ifp.NumberFormat));
            objPipe.SetAttribute("Material", this.PipeMaterial);
            objPipe.SetAttribute("Lining", this.Lining);
            objPipe.SetAttribute("Medium", this.Medium);
            objPipe.SetAttribute("MediumTemp", this.MediumTemp);

            XmlElement objTransducer = objLoggerConfigElement.AppendChild(XMLDocument.CreateElement("Transducer")) as XmlElement;

            objTransducer.SetAttribute("Type", this.TransducerType);
            objTransducer.SetAttribute("SoundPath", this.SoundPath);
            objTransducer.SetAttribute("Distance", this.TransDistance.ToString(_ifp.NumberFormat));
            // Integers are written with the current culture, the same culture Load reads them
            // with.
            objTransducer.SetAttribute("Damping", this.Damping.ToString());
            objTransducer.SetAttribute("FullScaleValue", this.FullScaleValue.ToString(_ifp.NumberFormat));
            objTransducer.SetAttribute("FullScaleUnit", this.FullScaleUnits);
            objTransducer.SetAttribute("CurrentLoop", this.CurrentLoop);

            XmlElement objLogging = objLoggerConfigElement.AppendChild(XMLDocument.CreateElement("Logging")) as XmlElement;

            objLogging.SetAttribute("Interval", this.Interval.ToString());
            objLogging.SetAttribute("Physic.Quant.", this.PhysicalQuantity);
            objLogging.SetAttribute("UnitOfMeasure", this.UnitofMeasure.ToString(true, true));
            objLogging.SetAttribute("NoOfValues", this.NoOfValues.ToString());
        }
    }
}
