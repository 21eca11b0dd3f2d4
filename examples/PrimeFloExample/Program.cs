/*
 * Does the host application's part: reads the meter's stored records and prints their site details
 * and values, optionally saving their configs to an XML file and loading them back, or clears the
 * meter's stored data.
 * Usage: PrimeFloExample <port> read [config.xml] | PrimeFloExample <port> clear
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using Valmebex.Meters.PrimeFlo;

class Program
{
    /// <summary>
    /// Exits with 2 for bad arguments, 1 when the port cannot be opened, when the meter gives no
    /// wake-up reply or when readback fails, and 0 otherwise.
    /// </summary>
    static int Main(string[] args)
    {
        if (args.Length < 2 || (args[1] != "read" && args[1] != "clear"))
        {
            Console.WriteLine("Usage: PrimeFloExample <port> read [config.xml] | PrimeFloExample <port> clear");
            return 2;
        }
        // int.Parse throws on a port argument that is not a number.
        PrimeFlo meter = new PrimeFlo(int.Parse(args[0]));
        List<PrimeFloStorage> records = null;
        // Set by either the failure or the finish handler, so the wait below ends on either
        // outcome; after a failure records stays null, which selects exit code 1.
        ManualResetEvent done = new ManualResetEvent(false);
        // Only Text and FooterText updates are printed; other update types are dropped.
        meter.ReadbackProgress += (type, update) => { if (type == PrimeFlo.UpdateType.Text || type == PrimeFlo.UpdateType.FooterText) Console.WriteLine(update); };
        meter.CommsTrafficReceived += (message, traffic) => Console.WriteLine("{0}: {1}", traffic, message.TrimEnd());
        meter.ReadbackFailed += (ex, name) => { Console.WriteLine("Readback failed: {0} ({1})", name, ex.Message); done.Set(); };
        meter.ReadbackFinished += storage => { records = storage; done.Set(); };

        if (!meter.Connect())
        {
            Console.WriteLine("Could not open COM{0}: no meter there.", args[0]);
            return 1;
        }
        if (!meter.SendWakeUp())
        {
            Console.WriteLine("The meter did not answer READY.");
            meter.Disconnect();
            return 1;
        }
        // The clear path never reads records; it prints each call's result and returns 0 whatever
        // they report.
        if (args[1] == "clear")
        {
            Console.WriteLine("ClearData: {0}", meter.ClearData());
            Console.WriteLine("EndSlaveMode: {0}", meter.EndSlaveMode());
            Console.WriteLine("Disconnect: {0}", meter.Disconnect());
            return 0;
        }
        meter.ReceiveData();
        // WaitOne has no timeout, so the program blocks until one of the two handlers sets done.
        done.WaitOne();
        if (records == null)
        {
            return 1;
        }
        Console.WriteLine("{0} record(s)", records.Count);
        foreach (PrimeFloStorage record in records)
        {
            PrintSiteDetails(record.Config);
            Console.WriteLine("Values: {0}", string.Join("; ", record.LoggedData));
        }
        // The optional third argument names the XML file: each config is saved as a child section
        // of the LoggerConfigs root, then the file is reloaded and each child element goes into a
        // fresh config and is printed.
        if (args.Length > 2)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.AppendChild(doc.CreateElement("LoggerConfigs")) as XmlElement;
            records.ForEach(record => record.Config.SaveXMLLoggerConfig(root));
            doc.Save(args[2]);
            Console.WriteLine("Saved to {0}; loaded back:", args[2]);

            XmlDocument loaded = new XmlDocument();
            loaded.Load(args[2]);
            foreach (XmlElement section in loaded.DocumentElement.ChildNodes)
            {
                PrimeFloConfig config = new PrimeFloConfig();
                config.LoadXMLLoggerConfig(section);
                PrintSiteDetails(config);
            }
        }
        return 0;
    }

    static void PrintSiteDetails(PrimeFloConfig config)
    {
        ArrayList details = new ArrayList();
        config.GetCustomLoggerInfo("getreportsitedetails", ref details);
        // details holds alternating labels and values, so the loop steps by two; an odd count
        // would make details[i + 1] go out of range.
        for (int i = 0; i < details.Count; i += 2)
        {
            Console.WriteLine("  {0}: {1}", details[i], details[i + 1]);
        }
    }
}
