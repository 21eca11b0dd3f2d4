using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using PrimeWorks.CommonData;
using Valmebex.Meters.PrimeFlo;
using Xunit;

// Starts the meter stand-in (stubs/meter.sh) on COM57 in the test directory with a data file of its own.
public class MeterFixture : IDisposable
{
    public string DataFile = Path.GetFullPath("meter-data.txt");
    /// <summary>
    /// Walks five directory levels up from the test binaries to the folder that holds stubs/.
    /// </summary>
    public string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
    Process meter;

    public MeterFixture()
    {
        File.Copy(Path.Combine(Root, "stubs/Meter/sample-data.txt"), DataFile, true);
        // setsid puts the script in a session of its own, so Dispose can stop the script and
        // everything it started through the process group.
        meter = Process.Start("setsid", new[] { Path.Combine(Root, "stubs/meter.sh"), "57", DataFile });
        // Polls for up to 60 seconds (600 × 100 ms) for the COM57 entry to appear in the current
        // directory, then waits one more second before any test connects.
        for (int i = 0; i < 600 && !File.Exists("COM57"); i++) Thread.Sleep(100);
        Thread.Sleep(1000);
    }

    public void Dispose()
    {
        // The negative id after "--" tells kill to signal the whole process group that setsid
        // created, not just the script.
        Process.Start("kill", "-- -" + meter.Id).WaitForExit();
    }
}

public class MeterTests : IClassFixture<MeterFixture>
{
    MeterFixture fixture;
    string sample;
    /// <summary>
    /// xUnit builds a new MeterTests for each test, so these lists start empty in every test while
    /// the fixture is shared.
    /// </summary>
    List<string> progress = new List<string>();
    List<string> traffic = new List<string>();
    List<string> failures = new List<string>();
    /// <summary>
    /// When false, Open adds no ReadbackProgress handler.
    /// </summary>
    bool watchProgress = true;

    public MeterTests(MeterFixture fixture)
    {
        this.fixture = fixture;
        // Read from the original sample rather than the fixture's copy, so it stays intact after
        // ClearsStoredData empties the data file.
        sample = File.ReadAllText(Path.Combine(fixture.Root, "stubs/Meter/sample-data.txt"));
        // Gives the stand-in time to reset the port after the previous test's session.
        Thread.Sleep(1000);
    }

    PrimeFlo Open(int port)
    {
        PrimeFlo meter = new PrimeFlo(port);
        if (watchProgress) meter.ReadbackProgress += (type, update) => progress.Add(type + ":" + update);
        meter.CommsTrafficReceived += (message, kind) => { lock (traffic) traffic.Add(kind + ":" + message); };
        meter.ReadbackFailed += (ex, name) => failures.Add(name);
        return meter;
    }

    List<PrimeFloStorage> ReadBack(string data)
    {
        File.WriteAllText(fixture.DataFile, data);
        PrimeFlo meter = Open(57);
        List<PrimeFloStorage> records = null;
        bool closed = false;
        ManualResetEvent done = new ManualResetEvent(false);
        // closed is sampled at the moment ReadbackFinished fires, so the assert below requires the
        // driver to have reported "-- Disconnected --" before finishing.
        meter.ReadbackFinished += storage => { records = storage; closed = traffic.Contains("IN:-- Disconnected --"); done.Set(); };

        Assert.True(meter.Connect());
        Assert.True(meter.SendWakeUp());
        meter.ReceiveData();
        // The 60-second bound makes a lost finish event fail the test instead of hanging it.
        Assert.True(done.WaitOne(TimeSpan.FromSeconds(60)));
        Assert.True(closed);
        return records;
    }

    [Fact]
    public void ConnectsAndWakesMeterOnChangedPort()
    {
        PrimeFlo meter = Open(9);
        Assert.False(meter.Connect());

        meter.ChangePort(57);
        Assert.True(meter.Connect());
        Assert.True(meter.SendWakeUp());
        Assert.True(meter.EndSlaveMode());
        Assert.True(meter.Disconnect());
        Assert.Contains("IN:FLUXV3\r\n", traffic);
        Assert.Contains(traffic, line => line.StartsWith("OUT:READY"));
    }

    [Fact]
    public void ReadsBackStoredRecords()
    {
        List<PrimeFloStorage> records = ReadBack(sample);

        Assert.Equal(2, records.Count);
        // The -9999.99 entry is kept as an ordinary value rather than dropped.
        Assert.Equal(new[] { 12.5, -9999.99, 13.75 }, records[0].LoggedData);
        Assert.Equal(new[] { 1.25, 1.3 }, records[1].LoggedData);
        PrimeFloConfig first = records[0].Config, second = records[1].Config;
        // The full start moment is the sum of the separate date and time parts.
        Assert.Equal(new DateTime(2026, 12, 23) + new TimeSpan(8, 15, 30), first.StartDate + first.StartTime);
        Assert.Equal(TimeSpan.FromMinutes(5), first.Interval);
        Assert.Equal("1", first.ParRecord.Trim());
        Assert.Equal("m/s", first.FullScaleUnits);
        Assert.Equal(DataUnitsEnum.ucCubicMetresPerHour, first.UnitofMeasure.Unit);
        Assert.Equal(7, second.MeasPointNo);
        Assert.Equal(114.3, second.OuterDiameter);
        Assert.Equal(20, second.Damping);
        Assert.Equal(DataUnitsEnum.ucLitresPerSecond, second.UnitofMeasure.Unit);
        // Progress entries read type + ":" + update.
        Assert.Contains("Max:22", progress);
        Assert.Contains("Value:2", progress);
        Assert.Empty(failures);

        // A host may read back without watching progress.
        Thread.Sleep(1000);
        watchProgress = false;
        // The second session reuses the same lists, so failures must still be empty after both
        // reads.
        Assert.Equal(2, ReadBack(sample).Count);
        Assert.Empty(failures);
    }

    [Fact]
    public void ClearsStoredData()
    {
        File.WriteAllText(fixture.DataFile, sample);
        PrimeFlo meter = Open(57);

        Assert.True(meter.Connect());
        Assert.True(meter.SendWakeUp());
        Assert.True(meter.ClearData());
        Assert.True(meter.EndSlaveMode());
        meter.Disconnect();
        Assert.Equal("", File.ReadAllText(fixture.DataFile));
    }

    [Fact]
    public void ReadbackNamesBadTimeLineAndGoesOnPastUnknownUnit()
    {
        // Two faults are injected: an unknown unit symbol and a time without seconds.
        List<PrimeFloStorage> records = ReadBack(sample.Replace("[m3/h]", "[bbl/d]").Replace("HEURE : 14:00:00", "HEURE : 14:00"));

        // The unknown symbol leaves the unit at ucNone, yet all three values of the record are
        // still read.
        Assert.Equal(DataUnitsEnum.ucNone, records[0].Config.UnitofMeasure.Unit);
        Assert.Equal(3, records[0].LoggedData.Count);
        // The failure name starts with the offending line's label, and readback still finishes.
        Assert.Contains(failures, name => name.StartsWith("TIME : parsing"));
    }
}

public class ConfigTests
{
    [Fact]
    public void ReportsSiteDetailsOnlyForItsMessage()
    {
        // Pins the culture so the expected strings below don't depend on the machine's settings.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        PrimeFloConfig config = new PrimeFloConfig { OuterDiameter = 60.3, FullScaleValue = 5, FullScaleUnits = "m/s" };
        ArrayList details = new ArrayList();

        // Any other message returns false and leaves the list untouched.
        Assert.False(config.GetCustomLoggerInfo("getsitedetails", ref details));
        Assert.Empty(details);
        Assert.True(config.GetCustomLoggerInfo("getreportsitedetails", ref details));
        // 46 entries are 23 label/value pairs; indices 13 and 35 are values, here formatted with
        // two decimals and their unit.
        Assert.Equal(46, details.Count);
        Assert.Equal("60.30 mm", details[13]);
        Assert.Equal("5.00 m/s", details[35]);
    }

    [Fact]
    public void SavesAndLoadsConfigUnderMonthFirstCulture()
    {
        // Under a month-first culture, 5 March would come back as 3 May if saving and loading
        // disagreed on day order.
        CultureInfo.CurrentCulture = new CultureInfo("en-US");
        PrimeFloConfig saved = new PrimeFloConfig { Device = "PF-100", StartDate = new DateTime(2026, 3, 5), StartTime = new TimeSpan(14, 0, 0),
            OuterDiameter = 114.3, Damping = 20, Interval = TimeSpan.FromMinutes(1), UnitofMeasure = new DataUnitsType(DataUnitsEnum.ucLitresPerSecond), NoOfValues = 2 };
        XmlDocument document = new XmlDocument();
        saved.SaveXMLLoggerConfig(document.AppendChild(document.CreateElement("Loggers")) as XmlElement);
        // Reparsing from text makes the load read serialized attributes, not the nodes just built.
        document.LoadXml(document.OuterXml);

        PrimeFloConfig loaded = new PrimeFloConfig();
        loaded.LoadXMLLoggerConfig(document.DocumentElement.FirstChild as XmlElement);
        ArrayList expected = new ArrayList(), actual = new ArrayList();
        saved.GetCustomLoggerInfo("getreportsitedetails", ref expected);
        loaded.GetCustomLoggerInfo("getreportsitedetails", ref actual);
        // Comparing the full site-details lists covers every reported field at once.
        Assert.Equal(expected.ToArray(), actual.ToArray());
    }
}
