/*
 * Runs the main form's ECU jobs against an ECU client whose memory comes from an image file named
 * by the ECU_IMAGE environment variable. The jobs are status polling, reading and writing the
 * logger configuration, downloading logged data and erasing. ExampleImage builds that image from
 * the example database and a four-channel configuration, and Image lays it out behind a static
 * address table. Connected writes the image to a temp file for each test and waits for the status
 * timer to report standby. Run starts a job, answers its message boxes and waits for
 * m_bDataTransferECU to clear; tests then check the shown texts and the list contents.
 */
namespace ECULogger.Tests;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;
using State = ECULogger.CMainForm.ecustate_t;

// The ECU jobs against the stand-in of stubs/EcbClientDLL.c, loaded with an image of the example ECU.
public class EcuTests : IDisposable
{
    /// <summary>
    /// Each test gets its own file, because xUnit builds a new instance for every test and Dispose
    /// removes the file and clears ECU_IMAGE.
    /// </summary>
    readonly string image = Path.GetTempFileName();

    /// <summary>
    /// Loaded once for the class and shared by ExampleImage, LoadDb callers and the download test.
    /// </summary>
    static readonly CDeviceXML Db = LoadDb();
    /// <summary>
    /// Holds 250 frames of four big-endian 16-bit values, 8 bytes per frame and 2000 bytes in all.
    /// Frame 2, for example, holds 1280, 8, 998 and 150.
    /// </summary>
    static readonly byte[] Logged = Enumerable.Range(0, 250).SelectMany(f => Be(1200 + 40 * f).Concat(Be(4 * f)).Concat(Be(1000 - f % 50)).Concat(Be(150))).ToArray();

    /// <summary>
    /// Keeps only the low 16 bits, high byte first; for example, 1280 gives 0x05, 0x00.
    /// </summary>
    static byte[] Be(int v) => new[] { (byte)(v >> 8), (byte)v };

    static CDeviceXML LoadDb()
    {
        byte[] xml = File.ReadAllBytes(Fixture.Example("example-device.xml"));
        // StreamWriter.Null discards any log output from the parse.
        return new CDeviceXML(ref xml, language_t.english, StreamWriter.Null);
    }

    // The example ECU (examples/example-ecu.img): four channels at 50 Hz, 250 logged frames, logger in standby.
    internal static byte[] ExampleImage()
    {
        var config = new CECUConfiguration(StreamWriter.Null, Encoding.GetEncoding(1252));
        foreach (string name in new[] { "EngineSpeed", "ThrottlePos", "Lambda", "IgnitionAdvance" })
        {
            // Finds the channel by its English name among all unfiltered channels; First throws if
            // the database lacks it.
            var c = Enumerable.Range(0, Db.GetNrOfUnfilteredChannels()).Select(Db.GetUnfilteredChannel).First(x => x.VarNameEN == name);
            // Copies type, size and both scaling pairs from the database and marks signed decimal
            // channels as two's complement. A sampling period of 20 gives the 50 Hz noted above.
            config.AddChannel(new CECUConfiguration.datainfo_t
            {
                name = c.VarNameEN, unit = c.Unit, size = (byte)c.NByte, complement2 = c.Type == channeltype_t.decimalsigned,
                channelType = c.Type, gain1 = c.scalingG1, offset1 = c.scalingO1, gain2 = c.scalingG2, offset2 = c.scalingO2,
                decimals = 3, addr = (short)c.TabAdr, selPeriodSampling = 20, maxPeriodSampling = (ushort)c.LoggerMaxPer
            });
        }
        config.SetTrigger(triggermode_t.continous);
        return Image(Db, config, "EURO5 example 1.0", Logged);
    }

    // Lays out the stand-in's image of a static table ECU: header, logger blocks written by the
    // configuration's own writers, logger cells, channel variables, logged data, then the table.
    internal static byte[] Image(CDeviceXML db, CECUConfiguration config, string firmware, byte[] logged)
    {
        // Addresses start at 0x1000, and Add hands out Base plus the current length, so the first
        // block sits at 0x1000.
        const uint Base = 0x1000;
        int max = db.getDataloggerMaxChannels();
        var mem = new List<byte>();
        // Maps each static table index to the address and length of the block placed for it.
        var table = new SortedDictionary<uint, (uint address, int size)>();
        // Appends a block, records it under its table index when one is given, and returns its
        // address. If an index is repeated, the last block wins.
        uint Add(uint? index, byte[] bytes)
        {
            uint a = Base + (uint)mem.Count;
            if (index != null) table[index.Value] = (a, bytes.Length);
            mem.AddRange(bytes);
            return a;
        }
        // Overwrites bytes that were already appended, starting at address a, which must lie
        // inside mem.
        void Set(long a, byte[] b) { for (int i = 0; i < b.Length; i++) mem[(int)(a - Base) + i] = b[i]; }
        // Takes the low n bytes of v (low byte first on a little-endian host) and reverses them
        // for big-endian. For example, Num(0x1234, 2, true) gives 0x12, 0x34.
        byte[] Num(long v, int n, bool big) { var b = BitConverter.GetBytes(v).Take(n).ToArray(); if (big) Array.Reverse(b); return b; }
        // Multi-byte cells follow the ECU's byte order as given by the database.
        bool be = !db.isMicrochipLittleEndian();
        // The name is zero-padded to 32 bytes, and CopyTo throws for a longer name.
        byte[] name = new byte[32];
        Encoding.ASCII.GetBytes(firmware).CopyTo(name, 0);
        Add(db.getDataloggerAddrHeaderBegin(), name.Concat(Num(1717236000, 6, false)).ToArray());
        Add(db.getDataloggerAddrSetupBegin(), config.SaveECUConfigSetup(max));
        // A zeroed laps block with no table index, placed right after the setup.
        Add(null, new byte[CECUConfiguration.ECUCONFIG_LAPS_SIZE]);
        // Reserves 55 bytes per channel slot, so 64 slots give 3520 bytes, the size the write and
        // download tests pass.
        Add(db.getDataloggerAddrChannelInfoBegin(), config.SaveECUConfigChannelInfo(55 * max, max));
        Add(db.getDataloggerAddrChannelInfoSize(), Num(55 * max, 2, be));
        Add(db.getAddrFirmwareName(), name);
        // The order matters: cells[4] and cells[5] are patched below, and all six addresses go
        // into the image header.
        uint[] cells = new[]
        {
            Add(db.getDataloggerAddrLoggerStopCmd(), new byte[1]), Add(db.getDataloggerAddrLoggerClearCmd(), new byte[1]),
            Add(db.getDataloggerAddrLoggerRunState(), new byte[1]), Add(db.getAddrEraseFeedback(), new byte[1]),
            Add(db.getDataloggerAddrDataBegin(), new byte[4]), Add(db.getDataloggerAddrDataEnd(), new byte[4])
        };
        // One zeroed variable per database channel, reachable through its TabAdr index.
        for (int i = 0; i < db.GetNrOfUnfilteredChannels(); i++)
            Add(db.GetUnfilteredChannel(i).TabAdr, new byte[db.GetUnfilteredChannel(i).NByte]);
        uint data = Add(null, logged);
        // The begin and end cells bracket the logged block, with end exclusive: data + 2000 for
        // the example.
        Set(cells[4], Num(data, 4, be));
        Set(cells[5], Num(data + logged.Length, 4, be));
        // Six bytes per index from 0 to the largest one used; unused slots stay zero.
        uint tab = Add(null, new byte[6 * (table.Keys.Max() + 1)]);
        // Each entry is a 4-byte address, big-endian if the ECU is big-endian or the database
        // forces it, followed by the block length capped at 255.
        foreach (var e in table)
            Set(tab + 6 * e.Key, Num(e.Value.address, 4, be || db.isStaticTableAddrForcedBigEndian()).Concat(new[] { (byte)Math.Min(e.Value.size, 255) }).ToArray());
        // The file holds the ASCII tag, then base, memory length, table address and the six cell
        // addresses in host byte order, then the memory itself.
        return Encoding.ASCII.GetBytes("ECUIMG01").Concat(new[] { Base, (uint)mem.Count, tab }.Concat(cells)
            .SelectMany(v => BitConverter.GetBytes(v))).Concat(mem).ToArray();
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("ECU_IMAGE", null);
        File.Delete(image);
    }

    // A form with the example database, on a fresh copy of the example ECU, after the status timer found its logger.
    CMainForm Connected()
    {
        // A fresh image every time, so writes or erases from an earlier test don't carry over.
        File.WriteAllBytes(image, ExampleImage());
        Environment.SetEnvironmentVariable("ECU_IMAGE", image);
        var form = Fixture.NewForm();
        Fixture.Call(form, "LoadDeviceDatabase", Fixture.Example("example-device.xml"));
        // Waits for both standby and a nonzero frame size before any test reads logger values.
        Assert.True(Fixture.WaitFor(() => Fixture.Get<State>(form, "m_ecustate") == State.ECU_STANDBY && Fixture.Get<int>(form, "logger_framesize") > 0));
        return form;
    }

    static string Text(CMainForm form, string control) => Fixture.Get<Control>(form, control).Text;

    /// <summary>
    /// Column 1 of the selected-channel list holds the channel name.
    /// </summary>
    static List<string> Selected(CMainForm form) =>
        Fixture.Get<ListView>(form, "lstViewSelectedChannels").Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToList();

    // runs what the button starts and answers its closing message(s)
    static List<string> Run(CMainForm form, DialogResult answer, Action start) =>
        Fixture.Answering(answer, () =>
        {
            start();
            // The job signals completion by clearing the transfer flag, and the assertion fails if
            // WaitFor gives up.
            Assert.True(Fixture.WaitFor(() => !Fixture.Get<bool>(form, "m_bDataTransferECU")));
        });

    /// <summary>
    /// Requires one of the shown messages to contain the loaded-OK text.
    /// </summary>
    static void ReadConfig(CMainForm form) =>
        Assert.Contains(Run(form, DialogResult.OK, () => Fixture.Call(form, "ClickedBtnReadECUConfig", form, EventArgs.Empty)), s => s.Contains(strings.txtWarningLoadedConfigOK));

    [Fact]
    public void TheStatusTimerShowsTheEcuTypeTheLoggerStateAndTheRemainingCaptureTime()
    {
        using var form = Connected();
        Assert.Equal("ECU: EURO5", Text(form, "txtDeviceEcuType"));
        Assert.Equal(strings.txtEcuTypeVerificationOK, Text(form, "txtEcuTypeVerification"));
        // 250 frames of 8 bytes give 2000 bytes.
        Assert.Equal(2000, Fixture.Get<int>(form, "logger_usedmemory"));
        // Waits for the remaining-time suffix, which can appear later than the state text.
        Assert.True(Fixture.WaitFor(() => Text(form, "txtStatusMsg").StartsWith(strings.txtStatusStandbyLogger + " (")));
        // (65536 - 2000) bytes / 8-byte frames * 20 ms
        Assert.Equal($"{strings.txtStatusStandbyLogger} ({strings.txtStatusRemaingCaptureTime}: 00:02:38)", Text(form, "txtStatusMsg"));
    }

    [Fact]
    public void ReadConfigFillsTheConfigListsWithTheEcuChannels()
    {
        using var form = Connected();
        ReadConfig(form);
        Assert.Equal(new[] { "EngineSpeed", "ThrottlePos", "Lambda", "IgnitionAdvance" }, Selected(form));
        Assert.Equal("EURO5 example 1.0", Fixture.Get<CConfigurationFile>(form, "m_configfile").GetFirmwareName());
    }

    [Fact]
    public void WriteConfigAndDownloadStopAtThePermissionMessage()
    {
        using var form = Connected();
        var shown = Run(form, DialogResult.OK, () => Fixture.Call(form, "ClickedBtnWriteECUConfig", form, EventArgs.Empty));
        shown.AddRange(Run(form, DialogResult.OK, () => Fixture.Call(form, "ClickedBtnReadData", form, EventArgs.Empty)));
        // Each button shows exactly one message, the permission error, in this order.
        Assert.Equal(2, shown.Count);
        Assert.Contains(strings.txtErrEFIInterPermissMod, shown[0]);
        Assert.Contains(strings.txtErrEFIInterPermissDownload, shown[1]);
    }

    [Fact]
    public void AWrittenConfigIsReadBackFromTheEcu()
    {
        using var form = Connected();
        ReadConfig(form);
        // Drops ThrottlePos (index 1) before the write.
        Fixture.Get<CConfigurationFile>(form, "m_configfile").RemoveSelectedChannel(1);
        // Run waits for the job to clear this flag, so it has to be set first.
        Fixture.Set(form, "m_bDataTransferECU", true);
        Fixture.Call(form, "SaveECUConfigChannels");
        // The sizes match Image: 64 channel slots of 55 bytes.
        var arg = new CMainForm.argEcuJobWriteConfig
        {
            addrSetup = Fixture.Get<uint>(form, "configsetup_address"), maxChannels = 64,
            addrChannelInfo = Fixture.Get<uint>(form, "channelinfo_address"), sizeChannelInfo = 55 * 64,
            addrClearLoggerCmd = Fixture.Get<uint>(form, "clearlogger_address"), addrStopLoggerCmd = Fixture.Get<uint>(form, "stoplogger_address")
        };
        var shown = Run(form, DialogResult.OK, () => Fixture.Get<System.ComponentModel.BackgroundWorker>(form, "m_ecujob_writeconfig").RunWorkerAsync(arg));
        Assert.Contains(strings.txtWarningWrittenConfigOK, shown.Single());
        ReadConfig(form);
        // The read-back list lacks only the removed channel and keeps the order.
        Assert.Equal(new[] { "EngineSpeed", "Lambda", "IgnitionAdvance" }, Selected(form));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void DownloadWritesItsDumpAndTheEraseRunsUntilTheEcuReportsDone(bool reverse)
    {
        using var form = Connected();
        var client = Fixture.Get<CEcbClient>(form, "m_ecbclient");
        int id = Db.getCANIDPcToEcu();
        // Reads the cells that Image set to bracket the logged block, so end - begin is 2000.
        uint begin = client.readUINTFromECU(id, Fixture.Get<uint>(form, "datastart_address"), true).val;
        uint end = client.readUINTFromECU(id, Fixture.Get<uint>(form, "dataend_address"), true).val;
        var arg = new CMainForm.argEcuJobReadData
        {
            addrHeader = client.GetStaticTableChannelInfo(id, Fixture.Get<uint>(form, "statictable_address"), Db.getDataloggerAddrHeaderBegin(), true).address,
            addrSetup = Fixture.Get<uint>(form, "configsetup_address"),
            maxChannels = 64, addrChannelInfo = Fixture.Get<uint>(form, "channelinfo_address"), sizeChannelInfo = 55 * 64 + 2,
            addrLoggedData = begin, sizeLoggedData = (int)(end - begin), sizeDataBuffer = 65536,
            addrStopLoggerCmd = Fixture.Get<uint>(form, "stoplogger_address"), readreverse = reverse
        };
        string dumps = Fixture.Get<UserSettings>(form, "m_usersettings").getStoragePathDumpFile();
        // One second back, so a dump written within the same second as this timestamp still
        // qualifies.
        var before = DateTime.Now.AddSeconds(-1);
        Fixture.Set(form, "m_bDataTransferECU", true);
        Fixture.Set(form, "m_bReadingLoggerDataECU", true);
        Fixture.Set(form, "m_loggeddata_reversed", reverse);
        bool erasing = false;
        // Yes answers the erase question that ends the download.
        var shown = Run(form, DialogResult.Yes, () => Fixture.Get<System.ComponentModel.BackgroundWorker>(form, "m_ecujob_readdata").RunWorkerAsync(arg));
        Assert.Contains(strings.txtWarningEraseMemoryQuestion, shown[0]);
        string dump = new DirectoryInfo(dumps).GetFiles("dump_*.bin").Where(f => f.LastWriteTime >= before).OrderBy(f => f.LastWriteTime).Last().FullName;
        // Whatever the read direction, the last 2000 bytes of the dump must equal Logged.
        Assert.Equal(Logged, File.ReadAllBytes(dump).Skip((int)new FileInfo(dump).Length - Logged.Length));
        // erasing latches once ECU_ERASING has been seen, so the wait ends only on a RUNNING state
        // that follows an erase.
        Assert.True(Fixture.WaitFor(() => (erasing |= Fixture.Get<State>(form, "m_ecustate") == State.ECU_ERASING) && Fixture.Get<State>(form, "m_ecustate") == State.ECU_RUNNING));
        // After the erase the logger reports no used memory.
        Assert.Equal(0, Fixture.Get<int>(form, "logger_usedmemory"));
    }
}
