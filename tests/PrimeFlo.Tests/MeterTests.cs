using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Valmebex.Meters.PrimeFlo;
using Xunit;

// Starts the meter stand-in (stubs/meter.sh) on COM57 in the test directory with a data file of its own.
public class MeterFixture : IDisposable
{
    public string DataFile = Path.GetFullPath("meter-data.txt");
    public string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
    Process meter;

    public MeterFixture()
    {
        File.Copy(Path.Combine(Root, "stubs/Meter/sample-data.txt"), DataFile, true);
        meter = Process.Start("setsid", new[] { Path.Combine(Root, "stubs/meter.sh"), "57", DataFile });
        for (int i = 0; i < 600 && !File.Exists("COM57"); i++) Thread.Sleep(100);
        Thread.Sleep(1000);
    }

    public void Dispose()
    {
        Process.Start("kill", "-- -" + meter.Id).WaitForExit();
    }
}

public class MeterTests : IClassFixture<MeterFixture>
{
    MeterFixture fixture;
    public MeterTests(MeterFixture fixture) { this.fixture = fixture; }

    [Fact]
    public void ReadsBackStoredRecords()
    {
        PrimeFlo meter = new PrimeFlo(57);
        List<PrimeFloStorage> records = null;
        List<string> progress = new List<string>();
        ManualResetEvent done = new ManualResetEvent(false);
        meter.ReadbackProgress += (type, update) => progress.Add(type + ":" + update);
        meter.ReadbackFailed += (ex, name) => done.Set();
        meter.ReadbackFinished += storage => { records = storage; done.Set(); };

        Assert.True(meter.Connect());
        Assert.True(meter.SendWakeUp());
        meter.ReceiveData();
        Assert.True(done.WaitOne(TimeSpan.FromSeconds(60)));

        Assert.Equal(2, records.Count);
        Assert.Equal(new[] { 12.5, -9999.99, 13.75 }, records[0].LoggedData);
        Assert.Contains("Max:22", progress);
    }
}
