/*
 * Drives a readback from the meter over a Comms serial link and turns the received text lines into
 * PrimeFloStorage records. Each line that Comms raises arrives at Process. A DEVICE line opens a
 * new record, and header lines fill its Config in ProcessHeader until a DATA line switches to
 * ProcessData. ProcessData appends values until NoOfValues are held, then returns to header mode
 * for the next record. An end-of-transmission line ends slave mode, closes the port and hands the
 * whole list to ReadbackFinished. The flags m_blnIsHeader and m_blnReadingBack carry this state
 * from line to line, and Disconnect and every failure path reset them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using PrimeWorks.CommonLib;
using PrimeWorks.CommonData;

namespace Valmebex.Meters.PrimeFlo
{
    public class PrimeFlo
    {
        #region Delegates

        /// <summary>
        /// Tells a ReadbackProgress handler how to read its object argument: Text and FooterText
        /// carry a string, Max and Value an int, and Increment carries null.
        /// </summary>
        public enum UpdateType { Text, FooterText, Value, Max, Increment}

        public delegate void ReadbackFinishedDelegate(List<PrimeFloStorage> deviceStorage);

        /// <summary>
        /// Raised when the end-of-transmission line arrives, with every record gathered since the
        /// last Connect.
        /// </summary>
        public event ReadbackFinishedDelegate ReadbackFinished;

        public event UpdateReadbackDelegate ReadbackProgress = delegate { };

        /// <summary>
        /// Raised from the comms read-failure path and from any exception while parsing a line; the
        /// string is either the comms-failure text or currentparse, which names the line being
        /// parsed.
        /// </summary>
        public event ReadbackFailedDelegate ReadbackFailed;

        public delegate void UpdateReadbackDelegate(UpdateType type, object update);

        public delegate void ReadbackFailedDelegate(Exception ex, string name);

        public event commstraffic CommsTrafficReceived;

        public delegate void commstraffic(string strMessage, Comms.Traffic traffic);


        #endregion

        #region Private Variables

        /// <summary>
        /// Holds one PrimeFloStorage per DEVICE line, in arrival order; Connect replaces it with an
        /// empty list.
        /// </summary>
        private List<PrimeFloStorage> deviceStorage = new List<PrimeFloStorage>();
        private Comms flocomms;
        /// <summary>
        /// The record that header and data lines are written into; Process replaces it on each
        /// DEVICE line.
        /// </summary>
        private PrimeFloStorage currentStorage;
        /// <summary>
        /// True from ReceiveData until a '----' line, a failure or Disconnect; ProcessData stores
        /// nothing while it is false.
        /// </summary>
        private bool m_blnReadingBack;
        /// <summary>
        /// Chooses ProcessHeader (true) or ProcessData (false) for lines that are not DEVICE,
        /// '----' or end-of-transmission lines.
        /// </summary>
        private bool m_blnIsHeader = true;

        /// <summary>
        /// Describes the line last being parsed, so a failure report says which field broke.
        /// </summary>
        private string currentparse = "";

        LanguageConversion convert = new LanguageConversion();
        #endregion

        #region Private Methods
        /// <summary>
        /// Communication Received a new line of data
        /// </summary>
        /// <param name="newline"></param>
        private void flocomms_DataReceived(string newline)
        {
            // Runs on the thread that raises Comms.DataReceived, which is the serial port's event
            // thread, not the caller's.
            Process(newline);
        }

        /// <summary>
        /// Communication Failed Event
        /// </summary>
        /// <param name="ex"></param>
        private void flocomms_FailedRead(Exception ex)
        {
            ApplicationLog.Instance.Error("Failed Read ::" + ex.Message);

            // Resetting both flags makes a later readback start in header mode and ignore value
            // lines until ReceiveData is called again.
            m_blnIsHeader = true;
            m_blnReadingBack = false;

            if (ReadbackFailed != null)
            {
                ReadbackFailed(ex, Language.srCommsFailure);
            }
        }

        void flocomms_CommsTrafficReceived(string strMessage, Comms.Traffic traffic)
        {
            if (CommsTrafficReceived != null)
            {
                CommsTrafficReceived(strMessage, traffic);
            }
        }

        /// <summary>
        /// Parse the input string and determine the correct data to set
        /// </summary>
        /// <param name="strdata">new line data</param>
        private void Process(string strdata)
        {
            try
            {
                // strdata is passed by reference, so the branches below work with whatever text
                // the check leaves in it. The DEVICE, '----' and end-of-transmission tests come
                // before the mode test, so these lines are recognised in header and data mode
                // alike.
                if (ResponseCheck.StartsWith(ResponseCheck.Response.DEVICE,ref strdata))
                {
                    currentparse = @"\DEVICE : parsing: " + strdata;
                    //START OF NEW DATALOGGER
                    currentStorage = new PrimeFloStorage();
                    // The record joins the list before any of its fields are parsed, so a record
                    // whose header fails part way stays in the list with the fields read so far.
                    deviceStorage.Add(currentStorage);
                    currentStorage.Config.Device = strdata;
                    m_blnIsHeader = true;
                }
                else if (strdata.StartsWith("----"))
                {
                    // From here on, ProcessData ignores value lines until ReceiveData sets the
                    // flag again.
                    m_blnReadingBack = false;
                }
                else if (ResponseCheck.StartsWith( ResponseCheck.Response.ENDOFTRANS, ref strdata))
                {
                    currentparse = "END OF TRAN : parsing: " + strdata;
                    // Slave mode is ended and the port closed before the caller is told, so a
                    // ReadbackFinished handler sees a disconnected device.
                    EndSlaveMode();
                    Disconnect();

                    if (ReadbackFinished != null)
                    {
                        ReadbackFinished(deviceStorage);
                    }
                }
                else if (m_blnIsHeader)
                {
                    ProcessHeader(strdata);
                }
                else
                {
                    ProcessData(strdata);
                }
            }
            catch (Exception ex)
            {
                // Any exception while parsing puts the reader back into header mode with readback
                // stopped, then reports the text in currentparse.
                m_blnIsHeader = true;
                m_blnReadingBack = false;
                if (ReadbackFailed != null)
                {
                    ReadbackFailed(ex, currentparse);
                }
            }
        }

        /// <summary>
        /// Matches the line against each header label in turn and stores the value in
        /// currentStorage.Config. The first label that matches wins, and a line that matches no
        /// label is dropped. Most branches report one Increment on success; a parse error throws up
        /// to Process, which reports it as a failure.
        /// </summary>
        private void ProcessHeader(string strdata)
        {
            if (ResponseCheck.Contains(ResponseCheck.Response.MODE, ref strdata))
            {
                currentparse = @"\MODE : parsing: " + strdata;
                currentStorage.Config.Mode = strdata;
                ReadbackProgress(UpdateType.Text, string.Format("{0}..", Language.srReadingHeader));
                // Sets the progress range for the header section; each header field read
                // afterwards adds one Increment.
                ReadbackProgress(UpdateType.Max, 22);
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.DATE, ref strdata))
            {
                currentparse = "DATE : parsing: " + strdata;
                // The parts are taken in day, month, year order: [0] is the day, [1] the month and
                // [2] the year. The time of day stays at zero here, and the TIME line fills
                // StartTime separately.
                string[] datestring = strdata.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                currentStorage.Config.StartDate = new DateTime(Convert.ToInt32(datestring[2]), Convert.ToInt32(datestring[1]), Convert.ToInt32(datestring[0]), 0, 0, 0);
                ReadbackProgress(UpdateType.Increment, null);
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.TIME, ref strdata))
            {
                currentparse = "TIME : parsing: " + strdata;
                string  time = strdata.Trim();
                // For example, 08:15:30 splits into three parts and becomes 8 h 15 min 30 s; any
                // other number of parts throws, which Process reports as a failure.
                string[] timestring = time.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

                if (timestring.Length == 3)
                {
                    TimeSpan stime = new TimeSpan(Convert.ToInt32(timestring[0].Trim()),
                                                        Convert.ToInt32(timestring[1].Trim()),
                                                        Convert.ToInt32(timestring[2].Trim()));
                    currentStorage.Config.StartTime = stime;
                }
                else
                {
                    throw new Exception("Failed Reading Time!");
                }
                ReadbackProgress(UpdateType.Increment, null);
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.PARRECORD, ref strdata))
            {
                currentparse = "Par.Record : parsing: " + strdata;
                currentStorage.Config.ParRecord = strdata;
                ReadbackProgress(UpdateType.Increment, null);
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.MEASPOINT, ref strdata))
            {
                currentparse = "Meas. Point No.: : parsing: " + strdata;
                string noString = strdata;
                // Colons and dashes are stripped so only the number remains, so ': 12' parses to
                // 12; text that still will not parse sets the point number to 0 rather than
                // failing.
                noString = noString.Replace(":", "");
                noString = noString.Replace("-", "").Trim();
                int measpoint = 0;
                if (int.TryParse(noString, out measpoint))
                {
                    currentStorage.Config.MeasPointNo = measpoint;
                }
                else
                {
                    currentStorage.Config.MeasPointNo = 0;
                }
                ReadbackProgress(UpdateType.Increment, null);
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.OUTERDIAMETER, ref strdata, "mm"))
            {
                currentparse = "Outer Diameter : parsing: " + strdata;
                currentStorage.Config.OuterDiameter = ConvertToDouble(strdata);
                ReadbackProgress(UpdateType.Increment, null);
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.WALLTHICKNESS, ref strdata, "mm"))
            {
                currentparse = "Wall Thickness : parsing: " + strdata;
                currentStorage.Config.WallThickness = ConvertToDouble(strdata);
                ReadbackProgress(UpdateType.Increment, null);
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.ROUGHNESS, ref strdata, "mm"))
            {
                currentparse = "Roughness : parsing: " + strdata;
                currentStorage.Config.Roughness = ConvertToDouble(strdata);
                ReadbackProgress(UpdateType.Increment, null);
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.PIPEMATERIAL, ref strdata))
            {
                currentparse = "Pipe Material : parsing: " + strdata;
                currentStorage.Config.PipeMaterial = strdata;
                ReadbackProgress(UpdateType.Increment, null);
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.LINING, ref strdata))
            {
                currentparse = "Lining : parsing: " + strdata;
                currentStorage.Config.Lining = strdata;
                ReadbackProgress(UpdateType.Increment, null);
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.MEDIUMTEMP, ref strdata))
            {
                currentparse = "Medium Temperat. : parsing: " + strdata;
                currentStorage.Config.MediumTemp = strdata;
                ReadbackProgress(UpdateType.Increment, null);
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.MEDIUM, ref strdata))
            {
                currentparse = "Medium : parsing: " + strdata;
                currentStorage.Config.Medium = strdata;
                ReadbackProgress(UpdateType.Increment, null);
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.TRANSDUCERTYPE, ref strdata))
            {
                currentparse = "Transducer Type : parsing: " + strdata;
                currentStorage.Config.TransducerType = strdata;
                ReadbackProgress(UpdateType.Increment, null);
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.SOUNDPATH, ref strdata))
            {
                currentparse = "Sound Path : parsing: " + strdata;
                currentStorage.Config.SoundPath = strdata;
                ReadbackProgress(UpdateType.Increment, null);
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.TRANSDISTANCE, ref strdata, "mm"))
            {
                currentparse = "Transd. Distance : parsing: " + strdata;
                currentStorage.Config.TransDistance = ConvertToDouble(strdata);
                ReadbackProgress(UpdateType.Increment, null);
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.DAMPING, ref strdata, "s"))
            {
                currentparse = "Damping : parsing: " + strdata;
                // Convert.ToInt32 accepts only a whole number, so a fractional damping value
                // throws.
                currentStorage.Config.Damping = Convert.ToInt32(strdata);
                ReadbackProgress(UpdateType.Increment, null);
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.FULLSCALEVAL, ref strdata))
            {
                currentparse = "Full-Scale Val. : parsing: " + strdata;
                // Split on spaces: the first item is the number and the second is the unit, so
                // '100,0 m3/h' gives 100.0 and 'm3/h'; a line with fewer than two items throws.
                string[] fsvitems = strdata.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                currentStorage.Config.FullScaleValue = ConvertToDouble(fsvitems[0]);
                currentStorage.Config.FullScaleUnits = fsvitems[1];
                ReadbackProgress(UpdateType.Increment, null);
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.CURRENTLOOP, ref strdata))
            {
                currentparse = "Current Loop : parsing: " + strdata;
                currentStorage.Config.CurrentLoop = strdata;
                ReadbackProgress(UpdateType.Increment, null);
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.STORAGERATE, ref strdata))
            {
                currentparse = "Storage Rate : parsing: " + strdata;
                string storeString = strdata;

                //have to remove weird 'AVERAGE'
                storeString = storeString.Replace("AVERAGE", "");
                //have to remove the 'SAMPLES'
                storeString = storeString.Replace("SAMPLES", "").Trim();

                // Once the words are removed, 00:05:00 for example gives a five-minute Interval;
                // any count of parts other than three throws.
                string[] storeitems = storeString.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

                if (storeitems.Length == 3)
                {
                    TimeSpan stime = new TimeSpan(
                        Convert.ToInt32(storeitems[0]),
                        Convert.ToInt32(storeitems[1]),
                        Convert.ToInt32(storeitems[2]));
                    currentStorage.Config.Interval = stime;
                }
                else
                {
                    throw new Exception("Failed Storage Rate!");
                }
                ReadbackProgress(UpdateType.Increment, null);
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.PHYSICALQUANT, ref strdata))
            {
                currentparse = "Physic. Quant : parsing: " + strdata;
                currentStorage.Config.PhysicalQuantity = strdata;
                ReadbackProgress(UpdateType.Increment, null);
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.UNITOFMEASURE, ref strdata))
            {
                try
                {
                    currentparse = "Unit Of Measure : parsing: " + strdata;
                    Boolean isCapturing = false;

                    List<string> strsplit = new List<string>();
                    String sbResults = "";


                    // Collects the text inside each [...] pair into strsplit, so 'x [abc]' yields
                    // 'abc'; only the first pair is used.
                    foreach (char c in strdata)
                    {
                        if (isCapturing)
                        {
                            if (c == ']')
                            {
                                isCapturing = false;
                                strsplit.Add(sbResults);
                                continue;
                            }
                            else
                            {
                                sbResults += c;
                            }
                        }
                        else if (c == '[')
                        {
                            isCapturing = true;
                            sbResults = "";
                        }
                    }

                    // If no bracket pair is closed, strsplit[0] throws; that and any parse failure
                    // land in the catch below.
                    currentStorage.Config.UnitofMeasure = new DataUnitsType( DataUnitsType.Parse(strsplit[0], true));
                    ReadbackProgress(UpdateType.Increment, null);
                }
                catch
                {
                    // A failure here is absorbed: the unit becomes ucNone, no Increment is
                    // reported and the readback carries on.
                    currentStorage.Config.UnitofMeasure = new DataUnitsType( DataUnitsEnum.ucNone);
                }
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.NUMBEROFVALUES, ref strdata))
            {
                currentparse = "Numb. Of Meas.Val : parsing: " + strdata;
                // This count ends the data block: ProcessData returns to header mode once this
                // many values are stored.
                currentStorage.Config.NoOfValues = Convert.ToInt32(strdata);
                if (ReadbackProgress != null)
                {
                    ReadbackProgress(UpdateType.Increment, null);
                    // The progress range switches from the header fields to the value count.
                    ReadbackProgress(UpdateType.Max, currentStorage.Config.NoOfValues);
                }
            }
            else if (ResponseCheck.Contains(ResponseCheck.Response.DATA, ref strdata))
            {
                currentparse = @"\DATA : parsing: " + strdata;
                // Later lines go to ProcessData until NoOfValues values have been read.
                m_blnIsHeader = false;
                ReadbackProgress(UpdateType.Text, string.Format("{0}...", Language.srReadingValues));
            }
        }

        private void ProcessData(string strdata)
        {
            currentparse = @"Data retrieval : parsing: " + strdata;
            // Lines starting with a backslash are skipped, whether or not readback is active.
            if (strdata.StartsWith("\\") == false)
            {
                if (m_blnReadingBack == true)
                {
                    // Only the first ';' field is used, so '12,5;...' gives 12.5. A '???' field is
                    // stored as -9999.99, so it still counts towards NoOfValues.
                    string[] data = strdata.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    string tosplit = data[0].Trim();

                    string numeric = tosplit.TrimEnd(new char[] { ';', '\t' });
                    numeric = numeric.Replace(",", ".");
                    if (numeric == "???")
                        numeric = "-9999.99";

                    // Any other non-numeric field makes double.Parse throw, and Process reports
                    // the failure.
                    currentStorage.LoggedData.Add(double.Parse(numeric, convert.NumberFormat));
                    ReadbackProgress(UpdateType.FooterText, string.Format("{0}...{1} {2} {3}", Language.srReadingValue, currentStorage.LoggedData.Count,Language.srOf, currentStorage.Config.NoOfValues));
                    // Value carries the zero-based index of the value just stored.
                    ReadbackProgress(UpdateType.Value, currentStorage.LoggedData.Count - 1);

                    // The test is for equality, so with NoOfValues at 0 the reader stays in data
                    // mode; otherwise the next lines are read as a new header.
                    if (currentStorage.LoggedData.Count == currentStorage.Config.NoOfValues)
                    {
                        m_blnIsHeader = true;
                    }
                }
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Only builds the Comms link; the port opens in Connect.
        /// </summary>
        public PrimeFlo(int port)
        {
            ChangePort(port);
        }

        private double ConvertToDouble(string value)
        {
            // Commas become dots before parsing, so both '1,5' and '1.5' reach double.Parse as
            // '1.5'; text that is not a number throws.
            value = value.Replace(",",".");

            return double.Parse(value, convert.NumberFormat);
        }

        public bool EndSlaveMode()
        {
            // Waits for a received line containing READY, using the retry loop in Comms.SendByte.
            return flocomms.SendByte(PrimeFloCommands.EndSlaveMode(),"READY");
        }

        public void ReceiveData()
        {
            // The flag is set before the request byte goes out, so the first value lines are not
            // dropped.
            m_blnReadingBack = true;
            flocomms.SendByte(PrimeFloCommands.ReceiveStoredData());
        }

        public bool SendWakeUp()
        {
            // Sends the start command one character at a time and returns whether a line
            // containing READY came back.
            return flocomms.Send(PrimeFloCommands.StartSlaveMode(),"READY");
        }

        public bool ClearData()
        {
            bool blnResult = true;
            try
            {
                // No reply is awaited; false comes back only if the write throws.
                flocomms.SendByte(PrimeFloCommands.ClearStoredData());
            }
            catch
            {
                blnResult = false;
            }
            return blnResult;
        }

        public bool Connect()
        {
            // A fresh list on each Connect means ReadbackFinished reports only records read since
            // then.
            deviceStorage = new List<PrimeFloStorage>();
            currentStorage = new PrimeFloStorage();
            // Returns whether the port is open afterwards.
            return flocomms.Connect();
        }

        public bool Disconnect()
        {
            m_blnIsHeader = true;
            m_blnReadingBack = false;
            return flocomms.Disconnect();
        }

        public void ChangePort(int port)
        {
            // Builds a new Comms on the given COM number and wires its line, failure and traffic
            // events into this reader, after closing any link it had before.
            flocomms?.Disconnect();
            flocomms = new Comms(port);

            flocomms.DataReceived += new Comms.newdatareceived(flocomms_DataReceived);
            flocomms.FailedRead += new Comms.failedread(flocomms_FailedRead);
            flocomms.CommsTrafficReceived += flocomms_CommsTrafficReceived;
        }
        #endregion
    }
}
