namespace ECULogger.Tests;

using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

// Dump files as the download writes them, loaded through the config Load button and exported through
// DataExportForm; each output is read back and compared with the logged values.
public class ExportTests
{
    // The logged channels: EngineSpeed at 200 Hz, IgnitionAdvance (signed, gain 0.1) at 100 Hz and
    // CoolantTemp (offset -40) at 6 Hz, with the raw and the scaled value of their n-th sample.
    static readonly (string name, int every, int size, Func<int, int> raw, Func<int, double> value)[] Groups =
    {
        ("EngineSpeed", 1, 2, n => 1000 + n, n => 1000 + n),
        ("IgnitionAdvance", 2, 2, n => n - 100, n => (n - 100) / 10.0),
        ("CoolantTemp", 32, 1, n => 50 + n, n => 10 + n),
    };

    // Appends logger records for up to `bytes` bytes as the logger writes them from the start of a run:
    // sub-frame k (5 ms) holds the record of each group from `first` on with k % every == every - 1. Notes the
    // offset, time (ms) and value of each record; `time` ends at the end of the last whole sub-frame.
    static void Log(List<byte> memory, int bytes, ref int time, int[] count, List<(string ch, int at, int t, double v)> log, int first = 0)
    {
        int end = memory.Count + bytes;
        for (int k = 0; ; k++, time += 5)
            for (int g = first; g < Groups.Length; g++)
            {
                if (k % Groups[g].every != Groups[g].every - 1) continue;
                if (memory.Count + Groups[g].size > end) { memory.AddRange(Enumerable.Repeat((byte)0xFF, end - memory.Count)); return; }
                log.Add((Groups[g].name, memory.Count, time + 5, Groups[g].value(count[g])));
                int raw = Groups[g].raw(count[g]++);
                memory.AddRange(Groups[g].size == 2 ? new[] { (byte)(raw >> 8), (byte)raw } : new[] { (byte)raw });
            }
    }

    // The form with the channels of the groups from `first` on configured and a dump written as the
    // download does (CMainForm.EcuJobResults): the file header, the configuration the form writes to the ECU with the
    // logger header and lap block, then the logged bytes. Lap times are in 5 ms steps.
    internal static string Dump(CMainForm form, byte[] data, int memory, bool reverse, int first, params uint[] laps)
    {
        var db = Fixture.Get<System.Windows.Forms.ListView>(form, "lstViewChannels");
        db.SelectedIndices.Clear();
        foreach (var g in Groups.Skip(first))
            db.SelectedIndices.Add(Enumerable.Range(0, db.VirtualListSize).First(i => db.Items[i].Text == g.name));
        Fixture.Call(form, "ClickedBtnAddChannel", null, EventArgs.Empty);
        Fixture.Call(form, "SaveECUConfigChannels");
        var ecu = Fixture.Get<CECUConfiguration>(form, "m_ecuconfigfile");
        ecu.LoadECUConfigHeader(Encoding.ASCII.GetBytes("FW 1.0".PadRight(38, '\0')));
        var lapBlock = new byte[832];
        lapBlock[1] = (byte)laps.Length;
        for (int i = 0; i < laps.Length; i++) BinaryPrimitives.WriteUInt32BigEndian(lapBlock.AsSpan(4 + 4 * i), laps[i]);
        ecu.LoadECUConfigLaps(lapBlock);
        byte[] setup = ecu.SaveECUConfigDump(64);
        string file = Path.Combine(Path.GetTempPath(), $"dump_{Guid.NewGuid():N}.bin");
        using var w = new BinaryWriter(File.Create(file));
        w.Write(Encoding.UTF8.GetBytes("EFITLD"));
        w.Write(new byte[] { 0, 1 });
        foreach (int v in new[] { 0, reverse ? 1 << 16 : 0, 256, 64, memory, setup.Length })
            w.Write(Be(v));
        w.Write(setup);
        w.Write(Be(data.Length));
        w.Write(data);
        return file;
    }

    static byte[] Be(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

    // Loads the dump through the config Load button and saves its data through the export dialog.
    static string Export(CMainForm form, string dump, string format)
    {
        string path = Path.Combine(Path.GetTempPath(), $"export_{Guid.NewGuid():N}.{format.ToLower()}");
        var shown = Fixture.Clicking(() =>
        {
            Fixture.Call(form, "ClickedBtnLoadConfigFile", null, EventArgs.Empty);
            Assert.True(Fixture.WaitFor(() => !Fixture.Get<bool>(form, "m_bDataTransferECU")));
        }, dump, "No", "Save As " + format, path, "OK");
        Assert.Equal(new[] { "Unsaved changes", "Data Export", "Save logger data", "Done" }, shown.Skip(1).Select(t => t.Split('\n')[0]));
        return path;
    }

    // channel -> (time in s, value) of each exported sample, and the lap markers in s
    static (Dictionary<string, List<(double t, double v)>>, double[]) Read(string format, string path)
    {
        var samples = new Dictionary<string, List<(double t, double v)>>();
        if (format == "CSV")
        {
            string[] lines = File.ReadAllLines(path);
            var rows = lines.Skip(1).Select(l => l.Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray()).ToList();
            string[] names = lines[0].Split(',');
            for (int c = 1; c < names.Length; c++)
                samples[names[c].Substring(0, names[c].IndexOf('('))] = rows.Where(r => r.Length > c).Select(r => (r[0], r[c])).ToList();
            return (samples, new double[0]);
        }
        if (format == "2D")
        {
            // one file of raw 16-bit samples per channel, the first sample written twice; scaling in the .LDF
            string stub = Path.Combine(path, Path.GetFileNameWithoutExtension(path));
            byte[] ldf = File.ReadAllBytes(stub + ".LDF");
            for (int c = 0; File.Exists($"{stub}.A{c:000}"); c++)
            {
                int at = 136 + 106 * c;
                double[] p = Enumerable.Range(0, 4).Select(i => BitConverter.ToDouble(ldf, at + 34 + 8 * i)).ToArray();
                byte[] a = File.ReadAllBytes($"{stub}.A{c:000}");
                samples[Encoding.ASCII.GetString(ldf, at + 8, 16).TrimEnd('\0')] = Enumerable.Range(1, a.Length / 2 - 1)
                    .Select(i => BitConverter.ToUInt16(a, 2 * i)).Select(x => (double.NaN, (p[0] * x + p[1]) / (p[2] * x + p[3]))).ToList();
            }
            byte[] lap = File.ReadAllBytes(stub + ".LAP");
            return (samples, Enumerable.Range(3, BitConverter.ToInt32(lap, 0)).Select(i => BitConverter.ToUInt32(lap, 4 * i) / 1000.0).ToArray());
        }
        // MDF 3.3: data groups of one record layout each, the time channel first, conversions in CC blocks
        byte[] b = File.ReadAllBytes(path);
        int I(int at) => BitConverter.ToInt32(b, at);
        int U(int at) => BitConverter.ToUInt16(b, at);
        int lastGroup = 0;
        for (int dg = I(68); dg != 0; dg = I(dg + 4))
        {
            int cg = I(dg + 8), data = I(dg + 16), size = U(cg + 20);
            var channels = new List<(string name, Func<int, double> value)>();
            for (int cn = I(cg + 8); cn != 0; cn = I(cn + 4))
            {
                int at = U(cn + 186) / 8, bytes = U(cn + 188) / 8, type = U(cn + 190), cc = I(cn + 8), conversion = U(cc + 42);
                double[] p = Enumerable.Range(0, U(cc + 44)).Select(i => BitConverter.ToDouble(b, cc + 46 + 8 * i)).ToArray();
                channels.Add((Encoding.ASCII.GetString(b, cn + 26, 32).TrimEnd('\0'), record =>
                {
                    long x = 0;
                    for (int i = 0; i < bytes; i++) x = x << 8 | b[record + at + (type >= 9 && type <= 10 ? i : bytes - 1 - i)];
                    if ((type == 1 || type == 10 || type == 14) && x >= 1L << (8 * bytes - 1)) x -= 1L << (8 * bytes);
                    return conversion == 0 ? p[0] + p[1] * x : conversion == 9 ? (p[0] * x * x + p[1] * x + p[2]) / (p[3] * x * x + p[4] * x + p[5]) : x;
                }));
            }
            foreach (var (name, value) in channels.Skip(1))
                samples[name] = Enumerable.Range(0, I(cg + 22)).Select(r => (channels[0].value(data + r * size), value(data + r * size))).ToList();
            lastGroup = dg;
        }
        int tr = I(lastGroup + 12);
        return (samples, tr == 0 ? new double[0] : Enumerable.Range(0, U(tr + 8)).Select(i => BitConverter.ToDouble(b, tr + 10 + 24 * i)).ToArray());
    }

    // Every logged sample is in the export with its scaled value and time (2D files keep no times, only
    // the order), and the fastest channel has no others.
    static void AssertHolds(string format, string path, List<(string ch, int at, int t, double v)> logged)
    {
        var (samples, _) = Read(format, path);
        foreach (var ch in logged.GroupBy(s => s.ch))
        {
            var got = samples[ch.Key];
            if (format == "2D")
                Assert.Equal(ch.Select(s => Math.Round(s.v, 2)), got.Select(s => Math.Round(s.v, 2)));
            else
                foreach (var s in ch)
                    Assert.True(got.Any(g => Math.Abs(g.t * 1000 - s.t) < 1e-6 && Math.Abs(g.v - s.v) < 0.006), $"{format} {s.ch} {s.t} ms {s.v}");
        }
        string fastest = Groups.First(g => logged.Any(s => s.ch == g.name)).name;
        Assert.Equal(logged.Count(s => s.ch == fastest), samples[fastest].Count);
    }

    [Theory]
    [InlineData("CSV")]
    [InlineData("MDF")]
    [InlineData("2D")]
    public void ExportingADumpWritesItsRunsAndLapsAsLogged(string format)
    {
        using var form = LoggerConfigTests.Open();
        // a run with laps at 0.5 s and 1 s, ending in the middle of a 160 ms frame, then a page-aligned
        // run of 10 frames and the one page the export leaves out at the end
        var memory = new List<byte>();
        var logged = new List<(string ch, int at, int t, double v)>();
        int time = 0;
        var count = new int[Groups.Length];
        Log(memory, 606, ref time, count, logged);
        memory.AddRange(Enumerable.Repeat((byte)0xFF, 768 - memory.Count));
        Log(memory, 970, ref time, count, logged);
        memory.AddRange(Enumerable.Repeat((byte)0xFF, 256));
        string dump = Dump(form, memory.ToArray(), memory.Count, false, 0, 100, 200, 0);

        string path = Export(form, dump, format);
        AssertHolds(format, path, logged);
        Assert.Equal(format == "CSV" ? new double[0] : new[] { 0.5, 1.0 }, Read(format, path).Item2);
    }

    [Theory]
    [InlineData("CSV")]
    [InlineData("MDF")]
    [InlineData("2D")]
    public void AConfigurationWithoutA200HzChannelIsTimedByTheSubFramesThatHoldRecords(string format)
    {
        using var form = LoggerConfigTests.Open();
        // IgnitionAdvance at 100 Hz and CoolantTemp at 6 Hz logged for 0.4 s with laps at 0.2 s and 0.4 s,
        // then the one page the export leaves out
        var memory = new List<byte>();
        var logged = new List<(string ch, int at, int t, double v)>();
        int time = 0;
        Log(memory, 82, ref time, new int[Groups.Length], logged, 1);
        memory.AddRange(Enumerable.Repeat((byte)0xFF, 512 - memory.Count));
        string dump = Dump(form, memory.ToArray(), memory.Count, false, 1, 40, 80, 0);

        string path = Export(form, dump, format);
        AssertHolds(format, path, logged);
        Assert.Equal(format == "CSV" ? new double[0] : new[] { 0.2, 0.4 }, Read(format, path).Item2);
    }

    [Fact]
    public void DataThatFillsTheMdfRecordsExactlyIsExportedAsMdf()
    {
        using var form = LoggerConfigTests.Open();
        // two whole 160 ms frames of 97 bytes, one run with a lap at their end: every group's records are all written
        var memory = new List<byte>();
        var logged = new List<(string ch, int at, int t, double v)>();
        int time = 0;
        Log(memory, 2 * 97, ref time, new int[Groups.Length], logged);
        string dump = Dump(form, memory.ToArray(), memory.Count, false, 0, 64, 0);

        string path = Export(form, dump, "MDF");
        AssertHolds("MDF", path, logged);
        Assert.Equal(new[] { 0.32 }, Read("MDF", path).Item2);
    }

    [Theory]
    [InlineData("CSV")]
    [InlineData("MDF")]
    [InlineData("2D")]
    public void AReverseReadDumpStartingMidFrameExportsItsWholeRecords(string format)
    {
        using var form = LoggerConfigTests.Open();
        // the download read the last 964 bytes of a 3000 byte memory, from the 6 Hz record that ends a frame; the export leaves out the last page
        var memory = new List<byte>();
        var logged = new List<(string ch, int at, int t, double v)>();
        int time = 0;
        Log(memory, 3000, ref time, new int[Groups.Length], logged);
        string dump = Dump(form, memory.Skip(2036).ToArray(), 3000, true, 0);

        string path = Export(form, dump, format);
        var kept = logged.Where(s => s.at >= 2036 && s.at + Groups.First(g => g.name == s.ch).size <= 3000 - 256).ToList();
        // a CSV row starts with the fastest channel, so slower records ahead of it are left out
        int first = kept.First(s => s.ch == "EngineSpeed").t;
        AssertHolds(format, path, format == "CSV" ? kept.Where(s => s.t >= first).ToList() : kept);
    }

    [Fact]
    public void ACsvSampleOfTheSlowGroupAheadOfTheFastGroupIsWrittenWhenTheFastGroupReachesIt()
    {
        // a 200 Hz and a 6 Hz channel: the 6 Hz sample at 15 ms comes after the 200 Hz ones at 5 and 10 ms
        MDF.freqgroupconfig_t Group(string name, double interval) => new MDF.freqgroupconfig_t(1, interval, new[] { new MDF.datachannelconfig_t(
            name, name, "", MDF.datatype_t.unsignedint, MDF.datasize_t.bit8, MDF.endianess_t.motorola, 0, 0, MDF.conversiontype_t.linear, "", "") });
        string path = Path.Combine(Path.GetTempPath(), $"export_{Guid.NewGuid():N}.csv");
        var csv = new CSV(Encoding.ASCII, CultureInfo.InvariantCulture, path, new[] { Group("Fast", 0.005), Group("Slow", 0.16) });
        csv.writeRecord(0, 5, new byte[] { 1 }, true);
        csv.writeRecord(0, 10, new byte[] { 2 }, true);
        csv.writeRecord(1, 15, new byte[] { 9 }, true);
        csv.writeRecord(0, 15, new byte[] { 3 }, true);
        csv.close();
        Assert.Equal(new[] { "0.005,1.00,9.00", "0.010,2.00,9.00", "0.015,3.00,9.00" }, File.ReadAllLines(path).Skip(1));
    }
}
