/*
 * Wraps a SerialPort to the meter, turning received text into whole lines and sending commands
 * that wait for an expected reply. Each received line is logged as traffic, kept in a rolling list
 * and raised through DataReceived. Comms_DataReceived, subscribed in the constructor, watches
 * those lines for the reply that a Send or SendByte call is waiting on. The sending call polls the
 * m_blnFoundResponse flag on its own thread while the serial event thread sets it, so a reply is
 * noticed only while the caller blocks in that poll. Read errors go to FailedRead, and all
 * traffic, errors included, goes to CommsTrafficReceived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO.Ports;
using PrimeWorks.CommonLib;

namespace Valmebex.Meters.PrimeFlo
{
	public class Comms
	{
        #region Delegates
        /// <summary>
        /// Direction labels as used here: IN marks text written to the device and connection
        /// notices, and OUT marks lines read from it.
        /// </summary>
        public enum Traffic { IN, OUT,ERROR }
		public delegate void newdatareceived(string newline);
		public delegate void failedread(Exception ex);
		public delegate void commstraffic(string strMessage, Traffic traffic);

		public event commstraffic CommsTrafficReceived;
		/// <summary>
		/// Need to wrap the dataRecived Event in this to be access from low level
		/// </summary>
		public event newdatareceived DataReceived;

		//Need to wrap the ErrorReceived Event in this to be access from low level
		public event failedread FailedRead;
		#endregion

		#region Private members
		/// <summary>
		/// Used to send/receive data
		/// </summary>
		SerialPort port = new SerialPort();

		// Wait for response
		private bool m_blnWaitForResponse = false;
		/// <summary>
		/// Set on the serial event thread when a received line contains m_strwaitResponse; cleared
		/// at the start of each Send or SendByte that waits for a reply.
		/// </summary>
		private bool m_blnFoundResponse = false;
		private string m_strwaitResponse = "";

        /// <summary>
        /// Rolling store of received lines, held at 100 entries at most.
        /// </summary>
        private List<string> strings = new List<string>();

        #endregion

        #region Private Methods
        /// <summary>
        /// Public constructor.  
        /// </summary>        
        public Comms(int portnum)
        {
            //Set up the SerialPort
            port.PortName = string.Format("COM{0}", portnum);
            // The link runs at 9600 baud with 8 data bits, even parity, two stop bits and RTS/CTS
            // flow control, and these settings must match the meter.
            port.BaudRate = 9600;
            port.DataBits = 8;
            port.Parity = Parity.Even;
            port.StopBits = StopBits.Two;
            port.Handshake = Handshake.RequestToSend;

            port.DataReceived += new SerialDataReceivedEventHandler(port_DataReceived);
            // Subscribing its own handler means DataReceived always has at least this listener,
            // which is how the awaited replies are spotted.
            DataReceived += new newdatareceived(Comms_DataReceived);
            port.ErrorReceived += new SerialErrorReceivedEventHandler(port_ErrorReceived);
            port.PinChanged += new SerialPinChangedEventHandler(port_PinChanged);
           
            //Set the NewLine character, Because we are reading in lines from the
            //data logger we need to tell the sreial port how to determine a readline
            port.NewLine = "\r\n";

            //Set Some Comms information
            port.WriteTimeout = 2000;
            // ReadLine waits at most 3 s for a full line and otherwise throws TimeoutException,
            // which port_DataReceived reports as a failed read.
            port.ReadTimeout = 3000;

        }

        private void SendTraffic(string strMessage, Traffic traffic)
        {
            if (CommsTrafficReceived != null)
            {
                CommsTrafficReceived(strMessage, traffic);
            }
        }

        void port_PinChanged(object sender, SerialPinChangedEventArgs e)
        {
        }

        /// <summary>
        /// Error Recived event when we have a communications error
        /// </summary>
        private void port_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            SendTraffic(e.ToString() + " " + e.EventType.ToString(), Traffic.ERROR);
        }

        /// <summary>
        /// Test to see if we should set the m_blnFoundResponse
        /// if the line that we have read contains what we are waiting for
        /// </summary>
        /// <param name="newline"></param>
        private void Comms_DataReceived(string newline)
        {
            // Matches only while a send is waiting, and the substring test means the reply text
            // may appear anywhere in the line.
            if (m_blnWaitForResponse)
            {
                if (newline.Contains(m_strwaitResponse))
                {
                    m_blnFoundResponse = true;
                }
            }
        }

        private void port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            //This event will be raised when ANY character has been received.
            //All we want is a 'newline' character.  Actually, ReadLine 
            //only throws newline at the end of a full line.
            if (e.EventType == SerialData.Chars)
            {
                try
                {
                    if (port.IsOpen)
                    {
                        //Read in all available text
                        string newline = port.ReadLine();

                        SendTraffic(newline, Traffic.OUT);

                        // Removing the oldest entry before each add once the list holds 100 keeps it from
                        // growing past 100.
                        if (strings.Count > 99)
                        {
                            strings.RemoveAt(0);
                        }
                        strings.Add(newline);

                        if (DataReceived != null)
                        {
                            // Empty lines are not passed on to listeners.
                            lock (newline)
                            {
                                //Inform that we have new data available
                                if (newline.Length > 0)
                                {
                                    DataReceived(newline);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A read timeout or a port closed mid-read ends up here; in PrimeFlo this
                    // handler stops the readback and reports a comms failure.
                    if (FailedRead != null)
                    {
                        FailedRead(ex);
                    }
                    SendTraffic("Error on data received : " + ex.ToString(), Traffic.ERROR);
                }
            }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Open the comport
        /// </summary>
        /// <returns></returns>
        public bool Connect()
        {
            try
            {
                if (port.IsOpen == false)
                {
                    port.Open();
                }
                if (port.IsOpen)
                {
                    SendTraffic("-- Connected --", Traffic.IN);
                }
            }
            catch (Exception ex)
            {
                SendTraffic("-- Connection Failed --", Traffic.IN);
                ApplicationLog.Instance.Error(ex.Message);
            }
            // Open failures are logged, not thrown, so the caller learns of them only from the
            // false result.
            return port.IsOpen;
        }

        /// <summary>
        /// Close the comport
        /// </summary>
        /// <returns></returns>
        public bool Disconnect()
        {
            port.Close();

            if (port.IsOpen == false)
            {
                SendTraffic("-- Disconnected --", Traffic.IN);
            }
            return !port.IsOpen;
        }

        /// <summary>
        /// Sends the characters of 'command' over the comms and waits for 'response' in the input line
        /// </summary>
        /// <param name="command"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public bool Send(string command, string response)
        {
            // Up to three attempts are made, each writing the whole command and then polling every
            // 200 ms for up to 5 s, so a silent device blocks the caller for roughly 15 s.
            int intTries = 3;
            int intAttempts = 0;
            m_blnFoundResponse = false;
            m_strwaitResponse = response;

            SendTraffic(command, Traffic.IN);

            while (intAttempts < intTries && m_blnFoundResponse == false)
            {
                intAttempts++;

                DateTime Timeout = DateTime.Now.AddSeconds(5);
                m_blnWaitForResponse = true;

                try
                {
                    foreach (char c in command.ToCharArray())
                    {
                        // Characters go out one at a time with a 10 ms pause after each.
                        port.Write(c.ToString());
                        Thread.Sleep(10);
                    }
                    do
                    {
                        Thread.Sleep(200);
                    } while (m_blnFoundResponse == false && DateTime.Now <= Timeout);
                }
                catch (TimeoutException ex)
                {
                    ApplicationLog.Instance.Error(ex);
                    // A write timeout abandons all remaining attempts and returns false.
                    return false;
                }
            }
            return m_blnFoundResponse;
        }

        /// <summary>
        /// Send a byte
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public bool SendByte(byte command)
        {
            bool blnSuccess = false;

            // No reply is awaited, so true means only that the byte was written within
            // WriteTimeout.
            SendTraffic(command.ToString(), Traffic.IN);

            try
            {
                port.Write(new byte[] { command }, 0, 1);
                blnSuccess = true;
            }
            catch (TimeoutException Tx)
            {
                blnSuccess = false;
                SendTraffic("SendByte TimeOut Error : " + Tx.ToString(), Traffic.ERROR);
            }

            return blnSuccess;
        }

        public bool SendByte(byte command, string response)
        {
            // Uses the same three-attempt, 5 s polling pattern as Send, except that a write
            // timeout is logged and the next attempt still runs.
            int intTries = 3;
            int intAttempts = 0;
            m_blnFoundResponse = false;
            m_strwaitResponse = response;

            SendTraffic(command.ToString(), Traffic.IN);


            while (intAttempts < intTries && m_blnFoundResponse == false)
            {
                intAttempts++;

                DateTime Timeout = DateTime.Now.AddSeconds(5);
                m_blnWaitForResponse = true;
                try
                {
                    port.Write(new byte[] { command }, 0, 1);
                    do
                    {
                        Thread.Sleep(200);
                    } while (m_blnFoundResponse == false && DateTime.Now <= Timeout);
                }
                catch (TimeoutException Tx)
                {
                    SendTraffic("SendByte TimeOut Error : " + Tx.ToString(), Traffic.ERROR);
                }
            }
            return m_blnFoundResponse;
        }

        #endregion
    }
}
