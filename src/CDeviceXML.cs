/*
 * Device database: the ECU's CAN and micro settings, the logger's memory cells (addresses, or
 * static table indexes when statictable is set) and its channel list, read from plain XML:
 *   <device ecutype="euro5" elf="name.elf">
 *     <ecutype name="euro5" prefix="EURO5"/>                 (firmware name prefix -> ECU type)
 *     <can bitrate="" canidtoecu="" canidfromecu="" extended=""/>
 *     <micro littleendian="" statictable="" tableaddrbigendian=""/>
 *     <logger memorysize="" pagesize="" maxchannels="" blocksize="" cleartimeout="(ms)" header=""
 *             setup="" channelinfo="" channelinfosize="" databegin="" dataend="" stopcmd=""
 *             runstate="" clearcmd="" erasefeedback="" firmwarename=""/>
 *     <channels><channel name="" name_it="" desc="" desc_it="" unit="" notes="" factory=""
 *       address="" tabindex="" size="1|2|4" signed="" gain1="" offset1="" gain2="" offset2=""
 *       period="(ms)" min="" max="" offsetcorrectable=""/></channels>
 *   </device>
 * Numbers are decimal or 0x hex; channelinfosize, erasefeedback and firmwarename are optional.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace ECULogger
{
    /// <summary>
    /// Holds the device database parsed from the XML bytes given to the constructor. The
    /// constructor reads and checks every section; any missing or malformed value throws
    /// ApplicationException carrying a message from strings, so the object is never left
    /// half-built. After construction only the sort order and the name filter change, and both
    /// rebuild the channel views.
    /// </summary>
    class CDeviceXML
    {
        /// <summary>
        /// One entry of &lt;channels&gt;. VarName and Desc are already chosen for the language
        /// passed to the constructor, while VarNameEN and VarNameIT keep both names so callers can
        /// match a channel by either.
        /// </summary>
        public class Channel_t
        {
            public string VarName, VarNameEN, VarNameIT, Unit, Desc, Notes, FactoryName;
            /// <summary>
            /// Address is uint.MaxValue when the attribute is absent and TabAdr is 0 when absent.
            /// NByte is only ever 1, 2 or 4, and LoggerMaxPer comes from the period attribute.
            /// </summary>
            public uint TabAdr, Address, NByte, LoggerMaxPer;
            public channeltype_t Type;
            /// <summary>
            /// The scaled value is (G1*x+O1)/(G2*x+O2), as the trace line prints it. The defaults
            /// 1, 0, 0, 1 give the raw value unchanged; with gain1 0.5 and offset1 -40, a raw 200
            /// becomes (100-40)/(0*200+1) = 60.
            /// </summary>
            public float scalingG1, scalingO1, scalingG2, scalingO2, Min, Max;
            public bool OffsetCorrectable;
        }

        private int m_canidtoecu, m_canidfromecu, m_bitrate;
        private bool m_extended, m_littleendian, m_statictable, m_tableaddrbigendian;
        private int m_memorysize, m_pagesize, m_maxchannels, m_blocksize, m_cleartimeout;
        private uint m_header, m_setup, m_chinfo, m_databegin, m_dataend, m_stopcmd, m_runstate, m_clearcmd;
        /// <summary>
        /// Optional logger addresses: null when the attribute is absent, and the getters hand that
        /// null back unchanged.
        /// </summary>
        private uint? m_chinfosize, m_erasefeedback, m_firmwarename;
        private string m_elfname;
        private CMainForm.ecutype_t m_ecutype = CMainForm.ecutype_t.unknown;
        /// <summary>
        /// Firmware-name prefix rules in document order; CheckEcutype returns the type of the first
        /// rule that matches.
        /// </summary>
        private List<(string prefix, CMainForm.ecutype_t type)> m_ecutyperules = new List<(string, CMainForm.ecutype_t)>();
        /// <summary>
        /// Channels in file order. This list is never reordered, and the unfiltered accessors index
        /// into it.
        /// </summary>
        private List<Channel_t> m_channels = new List<Channel_t>();
        /// <summary>
        /// m_sorted is m_channels in the current sort order; m_all is m_sorted filtered by name;
        /// m_logger and m_offset split m_all by OffsetCorrectable. UpdateViews rebuilds all of the
        /// last three.
        /// </summary>
        private List<Channel_t> m_sorted, m_all, m_logger, m_offset;
        /// <summary>
        /// Name filter fragments; a null or empty fragment places no constraint on the name.
        /// </summary>
        private string m_filterstart, m_filtermiddle, m_filterend;

        public CDeviceXML(ref byte[] xml, language_t language, StreamWriter trace)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                // Malformed XML raises XmlException, which is turned into the same "invalid
                // database" error used for a wrong root element.
                doc.Load(XmlReader.Create(new MemoryStream(xml)));
            }
            catch (XmlException)
            {
                throw new ApplicationException(strings.txtErrDbInvXML);
            }
            XmlElement root = doc.DocumentElement;
            // The root element must be named exactly "device"; an empty document gives a null root
            // and fails the same way.
            if (root == null || root.Name != "device")
                throw new ApplicationException(strings.txtErrDbInvXML);

            m_elfname = root.GetAttribute("elf");
            // Without the attribute the type stays unknown; an attribute naming no enum member
            // throws through EcuType.
            if (root.HasAttribute("ecutype"))
                m_ecutype = EcuType(root.GetAttribute("ecutype"));
            foreach (XmlElement rule in root.SelectNodes("ecutype"))
            {
                // The prefix is required. The name goes through EcuType, so an empty or unknown
                // name also throws.
                if (rule.GetAttribute("prefix").Length == 0)
                    throw new ApplicationException(strings.txtErrDbProgSettingsMiss);
                m_ecutyperules.Add((rule.GetAttribute("prefix"), EcuType(rule.GetAttribute("name"))));
            }

            XmlElement can = Section(root, "can", strings.txtErrDbSecCANMiss);
            m_extended = Flag(can, "extended", strings.txtErrDbCANIDextMissing, strings.txtErrDbCANIDextInv);
            // Standard CAN identifiers have 11 bits and extended ones have 29, so the extended
            // flag must be read before the IDs are checked. For example, 0x7E0 passes either way,
            // while 0x800 is rejected unless extended="true".
            uint maxid = m_extended ? 0x1FFFFFFFu : 0x7FFu;
            uint id = Num(can, "canidtoecu", strings.txtErrDbCANIDToEcuMissing, strings.txtErrDbCANIDToEcuInv).Value;
            if (id > maxid)
                throw new ApplicationException(strings.txtErrDbCANIDToEcuInv);
            m_canidtoecu = (int)id;
            id = Num(can, "canidfromecu", strings.txtErrDbCANIDFromEcuMissing, strings.txtErrDbCANIDFromEcuInv).Value;
            if (id > maxid)
                throw new ApplicationException(strings.txtErrDbCANIDFromEcuInv);
            m_canidfromecu = (int)id;
            uint bitrate = Num(can, "bitrate", strings.txtErrDbBitrateMissing, strings.txtErrDbBitrateInv).Value;
            // The bitrate must be between 1 and 1000000 bit/s. Zero or too high gets its own
            // message, separate from a parse error.
            if (bitrate == 0 || bitrate > 1000000)
                throw new ApplicationException(strings.txtErrDbBitrate);
            m_bitrate = (int)bitrate;

            XmlElement micro = Section(root, "micro", strings.txtErrDbSecMicroMiss);
            m_littleendian = Flag(micro, "littleendian", strings.txtErrDbMicroSettingsMiss, strings.txtErrDbMicroSettingsInv);
            m_statictable = Flag(micro, "statictable", strings.txtErrDbMicroSettingsMiss, strings.txtErrDbMicroSettingsInv);
            // Passing null for the missing-attribute message makes this flag optional; when absent
            // it is false.
            m_tableaddrbigendian = Flag(micro, "tableaddrbigendian", null, strings.txtErrDbMicroSettingsInv);

            XmlElement logger = Section(root, "logger", strings.txtErrDbSecLoggerMiss);
            // Every logger attribute shares one missing message and one invalid message, except an
            // invalid cleartimeout, which has its own.
            string miss = strings.txtErrDbLoggerSettingsMiss, inv = strings.txtErrDbLoggerSettingsInv;
            m_memorysize = Int(logger, "memorysize", miss, inv);
            m_pagesize = Int(logger, "pagesize", miss, inv);
            m_maxchannels = Int(logger, "maxchannels", miss, inv);
            m_blocksize = Int(logger, "blocksize", miss, inv);
            m_cleartimeout = Int(logger, "cleartimeout", miss, strings.txtErrDbTimeOutInvXML);
            m_header = Num(logger, "header", miss, inv).Value;
            m_setup = Num(logger, "setup", miss, inv).Value;
            m_chinfo = Num(logger, "channelinfo", miss, inv).Value;
            // Optional, so Value is not taken here; a null result stays null.
            m_chinfosize = Num(logger, "channelinfosize", null, inv);
            m_databegin = Num(logger, "databegin", miss, inv).Value;
            m_dataend = Num(logger, "dataend", miss, inv).Value;
            m_stopcmd = Num(logger, "stopcmd", miss, inv).Value;
            m_runstate = Num(logger, "runstate", miss, inv).Value;
            m_clearcmd = Num(logger, "clearcmd", miss, inv).Value;
            m_erasefeedback = Num(logger, "erasefeedback", null, inv);
            m_firmwarename = Num(logger, "firmwarename", null, inv);

            // Null optional addresses are formatted as empty text, so the trace shows a bare "0x"
            // for them.
            trace.WriteLine(string.Format("device database: ecu type {0}, elf \"{1}\", CAN 0x{2:x} to / 0x{3:x} from ECU{4}, {5} bit/s, {6} endian{7}",
                m_ecutype, m_elfname, m_canidtoecu, m_canidfromecu, m_extended ? " (ext)" : "", m_bitrate,
                m_littleendian ? "little" : "big", m_statictable ? ", static table indexes" : ""));
            trace.WriteLine(string.Format("logger: header 0x{0:x}, setup 0x{1:x}, channel info 0x{2:x} (size 0x{3:x}), data begin 0x{4:x}, end 0x{5:x}, stop 0x{6:x}, run 0x{7:x}, clear 0x{8:x}, erase feedback 0x{9:x}, firmware name 0x{10:x}",
                m_header, m_setup, m_chinfo, m_chinfosize, m_databegin, m_dataend, m_stopcmd, m_runstate, m_clearcmd, m_erasefeedback, m_firmwarename));
            trace.WriteLine(string.Format("logger: memory {0} bytes, page {1} bytes, max {2} channels, block {3} bytes, clear timeout {4} ms",
                m_memorysize, m_pagesize, m_maxchannels, m_blocksize, m_cleartimeout));

            // The channels section is optional; without it the database is valid but has zero
            // channels.
            XmlElement channels = root["channels"];
            if (channels != null)
            {
                string chinv = strings.txtErrDbChRefInv;
                foreach (XmlElement c in channels.SelectNodes("channel"))
                {
                    Channel_t ch = new Channel_t();
                    ch.VarNameEN = c.GetAttribute("name");
                    if (ch.VarNameEN.Length == 0)
                        throw new ApplicationException(chinv);
                    // name_it falls back to name only when the attribute is absent. name_it=""
                    // stays empty; desc_it behaves the same way.
                    ch.VarNameIT = c.HasAttribute("name_it") ? c.GetAttribute("name_it") : ch.VarNameEN;
                    string desc = c.GetAttribute("desc");
                    string descIT = c.HasAttribute("desc_it") ? c.GetAttribute("desc_it") : desc;
                    ch.VarName = language == language_t.italian ? ch.VarNameIT : ch.VarNameEN;
                    ch.Desc = language == language_t.italian ? descIT : desc;
                    ch.Unit = c.GetAttribute("unit");
                    ch.Notes = c.GetAttribute("notes");
                    ch.FactoryName = c.GetAttribute("factory");
                    // In address mode the address is required; in static-table mode it may be
                    // absent and becomes uint.MaxValue. Conversely, tabindex is required only in
                    // static-table mode and defaults to 0, and its absence reports the
                    // invalid-index message.
                    ch.Address = Num(c, "address", m_statictable ? null : strings.txtErrDbAddrMissing, strings.txtErrDbAddrInv) ?? uint.MaxValue;
                    ch.TabAdr = Num(c, "tabindex", m_statictable ? strings.txtErrDbTblIndexInv : null, strings.txtErrDbTblIndexInv) ?? 0;
                    // size is required and must be 1, 2 or 4; "3" parses as a number but is still
                    // rejected.
                    ch.NByte = Num(c, "size", chinv, chinv).Value;
                    if (ch.NByte != 1 && ch.NByte != 2 && ch.NByte != 4)
                        throw new ApplicationException(chinv);
                    ch.Type = Flag(c, "signed", null, chinv) ? channeltype_t.decimalsigned : channeltype_t.decimalunsigned;
                    // gain1 and offset1 default to 1 and 0, and gain2 and offset2 to 0 and 1.
                    ch.scalingG1 = Real(c, "gain1", 1f, chinv);
                    ch.scalingO1 = Real(c, "offset1", 0f, chinv);
                    ch.scalingG2 = Real(c, "gain2", 0f, chinv);
                    ch.scalingO2 = Real(c, "offset2", 1f, chinv);
                    ch.LoggerMaxPer = Num(c, "period", chinv, chinv).Value;
                    // min and max pass no default, so they are required. When absent, GetAttribute
                    // yields text that fails the parse and raises chinv.
                    ch.Min = Real(c, "min", null, chinv);
                    ch.Max = Real(c, "max", null, chinv);
                    ch.OffsetCorrectable = Flag(c, "offsetcorrectable", null, chinv);
                    m_channels.Add(ch);
                    trace.WriteLine(string.Format("channel {0}: addr 0x{1:x8}, index {2}, {3} bytes {4}, {5} ms, ({6}*x+{7})/({8}*x+{9}) {10}, {11}..{12}{13}",
                        ch.VarName, ch.Address, ch.TabAdr, ch.NByte, ch.Type, ch.LoggerMaxPer, ch.scalingG1, ch.scalingO1,
                        ch.scalingG2, ch.scalingO2, ch.Unit, ch.Min, ch.Max, ch.OffsetCorrectable ? ", offset correctable" : ""));
                }
            }
            trace.WriteLine(string.Format("device database: {0} channels", m_channels.Count));
            // m_all and the other views stay null until UpdateViews runs, so this must happen
            // before any filtered accessor is used.
            m_sorted = new List<Channel_t>(m_channels);
            UpdateViews();
        }

        private static XmlElement Section(XmlElement root, string name, string errMissing)
        {
            XmlElement e = root[name];
            if (e == null)
                throw new ApplicationException(errMissing);
            return e;
        }

        // errMissing null: the attribute is optional and absent gives null
        private static uint? Num(XmlElement e, string name, string errMissing, string errInvalid)
        {
            if (!e.HasAttribute(name))
            {
                if (errMissing != null)
                    throw new ApplicationException(errMissing);
                return null;
            }
            // The text is trimmed, then read as hex after a 0x or 0X prefix, otherwise as plain
            // decimal digits. No sign, separator or exponent is allowed, and values beyond the
            // uint range fail. For example, " 0x1F " gives 31, "42" gives 42, and "-1", "0x" or
            // "4294967296" throw errInvalid.
            string s = e.GetAttribute(name).Trim();
            uint v;
            bool ok = s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? uint.TryParse(s.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out v)
                : uint.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out v);
            if (!ok)
                throw new ApplicationException(errInvalid);
            return v;
        }

        /// <summary>
        /// Num plus a signed range check: "0x80000000" parses as a uint but exceeds int.MaxValue
        /// and throws errInvalid.
        /// </summary>
        private static int Int(XmlElement e, string name, string errMissing, string errInvalid)
        {
            uint v = Num(e, name, errMissing, errInvalid).Value;
            if (v > int.MaxValue)
                throw new ApplicationException(errInvalid);
            return (int)v;
        }

        /// <summary>
        /// XmlConvert.ToBoolean accepts the xsd:boolean forms "true", "false", "1" and "0",
        /// case-sensitively, so "True" throws errInvalid. A null errMissing makes an absent flag
        /// read as false.
        /// </summary>
        private static bool Flag(XmlElement e, string name, string errMissing, string errInvalid)
        {
            if (!e.HasAttribute(name))
            {
                if (errMissing != null)
                    throw new ApplicationException(errMissing);
                return false;
            }
            try
            {
                return XmlConvert.ToBoolean(e.GetAttribute(name));
            }
            catch (FormatException)
            {
                throw new ApplicationException(errInvalid);
            }
        }

        /// <summary>
        /// A null default makes the attribute required. A default applies only when the attribute
        /// is absent; a present but empty value fails. Parsing is culture-invariant, so "0.5" works
        /// and "0,5" throws errInvalid.
        /// </summary>
        private static float Real(XmlElement e, string name, float? def, string errInvalid)
        {
            float v;
            if (!e.HasAttribute(name) && def != null)
                return def.Value;
            if (!float.TryParse(e.GetAttribute(name), NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                throw new ApplicationException(errInvalid);
            return v;
        }

        private static CMainForm.ecutype_t EcuType(string name)
        {
            CMainForm.ecutype_t t;
            // Enum.TryParse also accepts numeric text such as "7" and matches names
            // case-sensitively. IsDefined then rejects numbers that name no member.
            if (!Enum.TryParse(name, out t) || !Enum.IsDefined(typeof(CMainForm.ecutype_t), t))
                throw new ApplicationException(strings.txtErrDbProgSettingsInv);
            return t;
        }

        public int getCANIDPcToEcu() { return m_canidtoecu; }
        public int getCANIDEcuToPc() { return m_canidfromecu; }
        public int getDeviceBitRate() { return m_bitrate; }
        public bool isCANIDExtended() { return m_extended; }
        public bool isMicrochipLittleEndian() { return m_littleendian; }
        public bool isStaticTableBased() { return m_statictable; }
        public bool isStaticTableAddrForcedBigEndian() { return m_tableaddrbigendian; }
        public int getDataloggerMemorySize() { return m_memorysize; }
        public int getDataloggerPageSize() { return m_pagesize; }
        public int getDataloggerMaxChannels() { return m_maxchannels; }
        public int getDataloggerDownloadBlockSize() { return m_blocksize; }
        public int getDataloggerClearTimeout() { return m_cleartimeout; }
        public uint getDataloggerAddrHeaderBegin() { return m_header; }
        public uint getDataloggerAddrSetupBegin() { return m_setup; }
        public uint getDataloggerAddrChannelInfoBegin() { return m_chinfo; }
        public uint? getDataloggerAddrChannelInfoSize() { return m_chinfosize; }
        public uint getDataloggerAddrDataBegin() { return m_databegin; }
        public uint getDataloggerAddrDataEnd() { return m_dataend; }
        public uint getDataloggerAddrLoggerStopCmd() { return m_stopcmd; }
        public uint getDataloggerAddrLoggerRunState() { return m_runstate; }
        public uint getDataloggerAddrLoggerClearCmd() { return m_clearcmd; }
        public uint? getAddrEraseFeedback() { return m_erasefeedback; }
        public uint? getAddrFirmwareName() { return m_firmwarename; }
        public string getElfName() { return m_elfname; }
        public CMainForm.ecutype_t GetDatabaseEcuType() { return m_ecutype; }

        /// <summary>
        /// Ordinal, case-sensitive prefix test where the first rule in document order wins. With
        /// rules "EURO" then "EURO5", a firmware "EURO5_x" gets the EURO type, so the longer prefix
        /// must come first. No match gives unknown.
        /// </summary>
        public CMainForm.ecutype_t CheckEcutype(string firmwareName)
        {
            foreach (var rule in m_ecutyperules)
            {
                if (firmwareName.StartsWith(rule.prefix, StringComparison.Ordinal))
                    return rule.type;
            }
            return CMainForm.ecutype_t.unknown;
        }

        /// <summary>
        /// Unfiltered indexes follow file order whatever the sort or filter. The other accessors
        /// index views that are rebuilt on every sort or filter change, so an index held across
        /// such a call may refer to a different channel.
        /// </summary>
        public int GetNrOfUnfilteredChannels() { return m_channels.Count; }
        public Channel_t GetUnfilteredChannel(int index) { return m_channels[index]; }
        public int GetNrOfChannels() { return m_all.Count; }
        public Channel_t GetChannel(int index) { return m_all[index]; }
        public int GetNrOfLoggerChannels() { return m_logger.Count; }
        public Channel_t GetLoggerChannel(int index) { return m_logger[index]; }
        public int GetNrOfOffsetCorrectableChannels() { return m_offset.Count; }
        public Channel_t GetOffsetCorrectableChannel(int index) { return m_offset[index]; }

        // search box fragments: the name contains start, then middle, then end, in this order (case-insensitive)
        public void SetChannelFilters(string start, string middle, string end)
        {
            // All three fragments are replaced together before the views are rebuilt; passing
            // nulls clears the filter.
            m_filterstart = start;
            m_filtermiddle = middle;
            m_filterend = end;
            UpdateViews();
        }

        private bool Matches(string name)
        {
            // Each search starts after the end of the previous match, so fragments must appear in
            // order and without overlap. For "EngineSpeed" with "eng", "spe": "eng" is found at 0,
            // the search resumes at 3, and "spe" is found at 6, so it matches. With "spe", "eng"
            // it fails, because no "eng" appears after position 9.
            int pos = 0;
            foreach (string f in new[] { m_filterstart, m_filtermiddle, m_filterend })
            {
                if (string.IsNullOrEmpty(f))
                    continue;
                int i = name.IndexOf(f, pos, StringComparison.OrdinalIgnoreCase);
                if (i < 0)
                    return false;
                pos = i + f.Length;
            }
            return true;
        }

        // logger channels are the ones that are not offset correctable
        private void UpdateViews()
        {
            // The filter tests VarName, the name in the chosen language, and keeps m_sorted's
            // order.
            m_all = m_sorted.Where(c => Matches(c.VarName)).ToList();
            m_logger = m_all.Where(c => !c.OffsetCorrectable).ToList();
            m_offset = m_all.Where(c => c.OffsetCorrectable).ToList();
        }

        private void Sort<T>(Func<Channel_t, T> key, SortOrder order, IComparer<T> comparer)
        {
            // OrderBy is stable, so equal keys keep file order. A null comparer means the default
            // comparer for T. Any order other than ascending or descending restores file order,
            // and UpdateViews reapplies the current filter.
            if (order == SortOrder.Ascending)
                m_sorted = m_channels.OrderBy(key, comparer).ToList();
            else if (order == SortOrder.Descending)
                m_sorted = m_channels.OrderByDescending(key, comparer).ToList();
            else
                m_sorted = new List<Channel_t>(m_channels);
            UpdateViews();
        }

        public void SortChannelsByName(SortOrder order) { Sort(c => c.VarName, order, StringComparer.CurrentCultureIgnoreCase); }
        public void SortChannelsByUnit(SortOrder order) { Sort(c => c.Unit, order, StringComparer.CurrentCultureIgnoreCase); }
        public void SortChannelsByDesc(SortOrder order) { Sort(c => c.Desc, order, StringComparer.CurrentCultureIgnoreCase); }
        /// <summary>
        /// Sorts by the numeric period with the default uint comparison, not by text.
        /// </summary>
        public void SortChannelsBySpeed(SortOrder order) { Sort(c => c.LoggerMaxPer, order, null); }
    }
}
