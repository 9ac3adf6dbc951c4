/*
 * Holds one logger setup in memory and converts it to and from the byte layouts the unit
 * exchanges: a 38-byte header, a 24-byte setup block plus two bytes per channel address, an
 * 832-byte lap block, 55-byte channel records, and a dump layout that packs all of these with its
 * own field order and byte order. The Load methods parse byte arrays into one shared ecuconfig_t
 * and append problems to an error list. The Save methods rebuild byte arrays from it and compute
 * the checksums the loaders verify. A separate set of static counters and sizes describes the live
 * data stream and yields the live frame size.
 */
using System;
using System.IO;
using System.Buffers.Binary;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace ECULogger
{
    /// <summary>
    /// Instance state is one ecuconfig_t plus its error list, but the realtime fields below are
    /// static, so every instance reads and changes the same live-stream layout.
    /// </summary>
    internal class CECUConfiguration
    {
        /// <summary>
        /// Byte length of the header read by LoadECUConfigHeader: 32 bytes of name text followed by
        /// a 6-byte time stamp.
        /// </summary>
        public const int ECUCONFIG_HEADER_SIZE = 38;
        /// <summary>
        /// Fixed part of the register setup block: 1 trigger mode byte, 1 delay byte, three 2-byte
        /// trigger fields, 8 spare bytes and 8 group counts make 24; two bytes per channel address
        /// follow.
        /// </summary>
        public const int ECUCONFIG_SETUP_SIZE = 24;
        /// <summary>
        /// Lap block: four single-byte lap fields followed by the 4-byte lap times.
        /// </summary>
        public const int ECUCONFIG_LAPS_SIZE = 832;
        /// <summary>
        /// Size of one channel record in both the register layout and the dump layout; the field
        /// widths summed in ECUCONFIG_FREQCHSIZE_NEXT also come to 55.
        /// </summary>
        public const int ECUCONFIG_CHANNELINFO_SIZE = 55;
        /// <summary>
        /// Upper bound for every per-channel array here and for the sum of the eight group counts.
        /// </summary>
        public const int ECUCONFIG_MAX_CHANNELS = 64;
        /// <summary>
        /// Dump bytes between the lap table and the checksummed region: flashEnd 4, flashBegin 4,
        /// stopLoggerReq 1 and 5 spare bytes.
        /// </summary>
        public const int ECUCONFIG_DUMP_FLASHSIZE = 14;
        /// <summary>
        /// Equals 20 + 64 × (4 + 1): the 20 checksummed trigger and count bytes, then a 4-byte
        /// address and a 1-byte size for each of 64 channels.
        /// </summary>
        public const int ECUCONFIG_DUMP_SETUPSIZE = 340;
        /// <summary>
        /// (832 − 4) / 4 = 207 lap-time slots after the four single-byte lap fields.
        /// </summary>
        public const int ECUCONFIG_MAX_LAPS = ((ECUCONFIG_LAPS_SIZE - 4) / 4);
        /// <summary>
        /// Offset of the eight group counts in the register setup block.
        /// </summary>
        public const int ECUCONFIG_FREQCHCNT_OFFSET = 16;
        /// <summary>
        /// Number of group counts there, one byte for each logging speed.
        /// </summary>
        public const int ECUCONFIG_FREQCHCNT_NR = 8;
        /// <summary>
        /// 24 = 16 + 8, the name and unit widths that come before the size byte in a register
        /// channel record.
        /// </summary>
        public const int ECUCONFIG_FREQCHSIZE_OFFSET = 24;
        /// <summary>
        /// Sums the register channel record's field widths in their order, giving 55.
        /// </summary>
        public const int ECUCONFIG_FREQCHSIZE_NEXT = 16 + 8 + 1 + 1 + 1 + 4 + 4 + 4 + 4 + 1 + 1 + 4 + 2 + 2 + 2;

        /// <summary>
        /// The single configuration that every Load, Save, Get and Set method reads and writes.
        /// </summary>
        private ecuconfig_t m_ecuconfig;
        /// <summary>
        /// Messages gathered by the loaders; only the constructor clears it, so errors from earlier
        /// calls stay in the list and make LoadECUConfigDump throw when it finishes.
        /// </summary>
        private List<string> m_txtConfigurationErrors = new List<string>();
        /// <summary>
        /// Code page for every fixed-width text field, so a name read and written back uses the
        /// same byte mapping.
        /// </summary>
        private Encoding m_encoding;

        /// <summary>
        /// Every load, AddChannel and trace call writes here, so the writer must stay open for the
        /// life of the instance.
        /// </summary>
        private StreamWriter m_trace;
        /// <summary>
        /// Writes one line to the trace writer; with a null writer this throws
        /// NullReferenceException.
        /// </summary>
        private void logDebugMsg(string msg)
        {
            m_trace.WriteLine(msg);
        }        

        // the log parameters filled during program execution
        internal class datainfo_t
        {
            public string name;
            public string unit;
            /// <summary>
            /// Byte width of the channel's raw sample; the dump layout also writes it to the
            /// per-channel size table.
            /// </summary>
            public byte size;
            public bool complement2;
            public channeltype_t channelType;
            /// <summary>
            /// A raw value r maps to the physical value (gain1·r + offset1) / (gain2·r + offset2);
            /// SetTrigger inverts this formula and the threshold getters apply it.
            /// </summary>
            public float gain1;
            public float offset1;
            public float gain2;
            public float offset2;
            public byte decimals;
            /// <summary>
            /// zeroconst is a raw value; the loaders trace its physical value using the scaling
            /// formula above.
            /// </summary>
            public bool zeroflag;
            public uint zeroconst;
            /// <summary>
            /// Signed 16 bits; loaders report negative values as errors, and the dump layout stores
            /// it in 4 bytes, of which only the low 16 bits are kept on load.
            /// </summary>
            public Int16 addr;
            /// <summary>
            /// Sampling periods on the scale used by AddChannel's thresholds, 5 for the 200 Hz
            /// group up to 320 for 3 Hz; loaders raise values below 5 to 5.
            /// </summary>
            public UInt16 selPeriodSampling;
            public UInt16 maxPeriodSampling;
        }
        /// <summary>
        /// Live-stream group counts, -1 until LoadRealTimeFreqCounters runs; being static, they are
        /// shared by all instances.
        /// </summary>
        private static int realtimef200ChNum = -1;
        private static int realtimef100ChNum = -1;
        private static int realtimef50ChNum = -1;
        private static int realtimef25ChNum = -1;
        private static int realtimef12ChNum = -1;
        private static int realtimef6ChNum = -1;
        private static int realtimef3ChNum = -1;
        private static int realtimef1ChNum = -1;
        /// <summary>
        /// Live byte size of each of the 64 channel slots, -1 until LoadRealTimeChSizes runs.
        /// </summary>
        private static int[] realtimeChSizes = new[] {-1, -1, -1, -1, -1, -1, -1, -1, -1, -1,
                                                      -1, -1, -1, -1, -1, -1, -1, -1, -1, -1,
                                                      -1, -1, -1, -1, -1, -1, -1, -1, -1, -1,
                                                      -1, -1, -1, -1, -1, -1, -1, -1, -1, -1,
                                                      -1, -1, -1, -1, -1, -1, -1, -1, -1, -1,
                                                      -1, -1, -1, -1, -1, -1, -1, -1, -1, -1,
                                                      -1, -1, -1, -1 };
        /// <summary>
        /// Mirror of the logger setup; its arrays are always sized for 64 channels and 207 laps,
        /// whatever maxchannels the unit reports.
        /// </summary>
        internal class ecuconfig_t
        {
            public string logRelSw;
            /// <summary>
            /// Seconds since the Unix epoch, assembled from a 6-byte little-endian field.
            /// </summary>
            public Int64 dateTime;
            /// <summary>
            /// pagesize and maxchannels are set only from the dump file header.
            /// </summary>
            public UInt32 pagesize;
            public UInt32 maxchannels;
            public triggermode_t triggerMode;
            public byte delayLogTime;
            public Int16 triggerAddrIndex;
            public Int16 triggerLow;
            public Int16 triggerHigh;
            public UInt16 spareLog1;
            public UInt16 spareLog2;
            public UInt16 spareLog3;
            public UInt16 spareLog4;
            /// <summary>
            /// Channel counts per sampling group; channels sit in dataInfo and chList in group
            /// order, fastest group first, so these counts define contiguous index ranges.
            /// </summary>
            public byte f200ChNum;
            public byte f100ChNum;
            public byte f50ChNum;
            public byte f25ChNum;
            public byte f12ChNum;
            public byte f6ChNum;
            public byte f3ChNum;
            public byte f1ChNum;
            /// <summary>
            /// Channel addresses by slot; LoadECUConfigSetup zeroes the entries past maxchannels,
            /// and all 64 entries enter the register checksum.
            /// </summary>
            public Int16[] chList = new Int16[CECUConfiguration.ECUCONFIG_MAX_CHANNELS];
            public byte lap;
            public byte absoluteLap;
            public byte absoluteRun;
            public byte spareLap;
            /// <summary>
            /// 207 lap-time slots; the loaders trace each value divided by 200, and
            /// GetLoggerLapTable multiplies them by 5.
            /// </summary>
            public UInt32[] lapTimes = new UInt32[CECUConfiguration.ECUCONFIG_MAX_LAPS];
            public UInt16 checksum;
            /// <summary>
            /// Entries past the loaded channel count are null after LoadECUConfigChannelInfo.
            /// </summary>
            public datainfo_t[] dataInfo = new datainfo_t[CECUConfiguration.ECUCONFIG_MAX_CHANNELS];
            public uint flashEnd;
            public uint flashBegin;
            public byte stopLoggerReq;

            /// <summary>
            /// Slot index whose chList address equals triggerAddrIndex, or -1; the threshold
            /// getters use it to find the scaling to apply.
            /// </summary>
            public Int32 triggerIndex;
            /// <summary>
            /// True when the dump's log memory was written from its end toward its start.
            /// </summary>
            public bool reverseread;
        }

        /// <summary>
        /// tracefile is stored and written by every load and by AddChannel; codepage decodes and
        /// encodes all text fields. triggerIndex starts at -1, so the threshold getters return 0
        /// until a loader or SetTrigger finds the trigger channel.
        /// </summary>
        public CECUConfiguration(StreamWriter tracefile, Encoding codepage)
        {
            m_ecuconfig = new ecuconfig_t();
            m_txtConfigurationErrors.Clear();
            m_encoding = codepage;

            m_ecuconfig.spareLog1 = 0;
            m_ecuconfig.spareLog2 = 0;
            m_ecuconfig.spareLog3 = 0;
            m_ecuconfig.spareLog4 = 0;
            m_ecuconfig.f200ChNum = 0;
            m_ecuconfig.f100ChNum = 0;
            m_ecuconfig.f50ChNum = 0;
            m_ecuconfig.f25ChNum = 0;
            m_ecuconfig.f12ChNum = 0;
            m_ecuconfig.f6ChNum = 0;
            m_ecuconfig.f3ChNum = 0;
            m_ecuconfig.f1ChNum = 0;
            m_ecuconfig.triggerIndex = -1;
            m_ecuconfig.triggerAddrIndex = 0;
            m_ecuconfig.triggerLow = 0;
            m_ecuconfig.triggerHigh = 0;
            m_ecuconfig.reverseread = false;

            m_trace = tracefile;
        }

        /// <summary>
        /// Puts every static live-stream value back to -1, so both isInValid checks report true
        /// until new data is loaded; because the fields are static this affects every instance.
        /// </summary>
        public void resetRealTimeData()
        {
            realtimef200ChNum = -1;
            realtimef100ChNum = -1;
            realtimef50ChNum = -1;
            realtimef25ChNum = -1;
            realtimef12ChNum = -1;
            realtimef6ChNum = -1;
            realtimef3ChNum = -1;
            realtimef1ChNum = -1;
            for (Int32 i = 0; i < CECUConfiguration.ECUCONFIG_MAX_CHANNELS; i++)
            {
                realtimeChSizes[i] = -1;
            }
        }

        /// <summary>
        /// True while any group count is still -1, that is, until LoadRealTimeFreqCounters has run
        /// since the last reset.
        /// </summary>
        public bool isInValidRealTimeFreqCounters()
        {
            return ((realtimef200ChNum == -1) ||
                    (realtimef100ChNum == -1) ||
                    (realtimef50ChNum == -1) ||
                    (realtimef25ChNum == -1) ||
                    (realtimef12ChNum == -1) ||
                    (realtimef6ChNum == -1) ||
                    (realtimef3ChNum == -1) ||
                    (realtimef1ChNum == -1));
        }

        /// <summary>
        /// True while any of the 64 slots still holds -1; LoadRealTimeChSizes fills all 64 at once,
        /// so after it this is false.
        /// </summary>
        public bool isInValidRealTimeChSizes()
        {
            for (Int32 i = 0; i < CECUConfiguration.ECUCONFIG_MAX_CHANNELS; i++)
            {
                if (realtimeChSizes[i] == -1)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Reads eight bytes, one count per group from 200 Hz down to 1 Hz, so configdata needs at
        /// least 8 bytes. If the counts add up to more than 64, all of them are set to 0; for
        /// example eight counts of 10 give 80, and the live frame info then becomes (0, 0).
        /// </summary>
        public void LoadRealTimeFreqCounters(byte[] configdata)
        {

            Int32 pos = 0; // register frame offset

            string s = "channel table:\n";

            // Byte 0 is the 200 Hz count and byte 7 the 1 Hz count, the same order as in the setup
            // block.
            realtimef200ChNum = configdata[pos];
            pos++;
            realtimef100ChNum = configdata[pos];
            pos++;
            realtimef50ChNum = configdata[pos];
            pos++;
            realtimef25ChNum = configdata[pos];
            pos++;
            realtimef12ChNum = configdata[pos];
            pos++;
            realtimef6ChNum = configdata[pos];
            pos++;
            realtimef3ChNum = configdata[pos];
            pos++;
            realtimef1ChNum = configdata[pos];
            pos++;

            s += string.Format("    200 Hz: {0} realtime channels\n", realtimef200ChNum);
            s += string.Format("    100 Hz: {0} realtime channels\n", realtimef100ChNum);
            s += string.Format("     50 Hz: {0} realtime channels\n", realtimef50ChNum);
            s += string.Format("     25 Hz: {0} realtime channels\n", realtimef25ChNum);
            s += string.Format("     12 Hz: {0} realtime channels\n", realtimef12ChNum);
            s += string.Format("      6 Hz: {0} realtime channels\n", realtimef6ChNum);
            s += string.Format("      3 Hz: {0} realtime channels\n", realtimef3ChNum);
            s += string.Format("      1 Hz: {0} realtime channels\n", realtimef1ChNum);

            int ncfg = realtimef200ChNum + realtimef100ChNum + realtimef50ChNum + realtimef25ChNum +
                       realtimef12ChNum + realtimef6ChNum + realtimef3ChNum + realtimef1ChNum;

            // The counts are zeroed rather than set back to -1, so isInValidRealTimeFreqCounters
            // then reports them as loaded.
            if(ncfg > ECUCONFIG_MAX_CHANNELS)
            {
                logDebugMsg(string.Format("invalid total realtime channel count: {0} channels", ncfg));
                realtimef200ChNum = 0;
                realtimef100ChNum = 0;
                realtimef50ChNum = 0;
                realtimef25ChNum = 0;
                realtimef12ChNum = 0;
                realtimef6ChNum = 0;
                realtimef3ChNum = 0;
                realtimef1ChNum = 0;
            }

            logDebugMsg(s);
        }

        /// <summary>
        /// Takes the first 64 bytes as the byte size of each live channel slot in group order;
        /// configdata must hold at least 64 bytes, and slots of size 0 are left out of the trace.
        /// </summary>
        public void LoadRealTimeChSizes(byte[] configdata)
        {
            string s = "channel sizes:\n";

            for (Int32 i = 0; i < ECUCONFIG_MAX_CHANNELS; i++)
            {
                realtimeChSizes[i] = configdata[i]; // get sizes

                if(realtimeChSizes[i] > 0)
                {
                    s += string.Format("ch {0}: {1} bytes\n", (i + 1), realtimeChSizes[i]);
                }
            }

            logDebugMsg(s);
        }

        /// <summary>
        /// Sum of the live group counts; it is -8 while all counts are still unset.
        /// </summary>
        public int GetRealTimeChannelCount()
        {
            return realtimef200ChNum + realtimef100ChNum + realtimef50ChNum + realtimef25ChNum +
                   realtimef12ChNum + realtimef6ChNum + realtimef3ChNum + realtimef1ChNum;
        }

        /// <summary>
        /// Adds the sizes of each group's slots, relying on slots ordered fastest group first, then
        /// sizes a frame spanning one period of the slowest populated group: periods double from 5
        /// (200 Hz) to 640, and each faster group adds its size times its repeats in that span.
        /// Example: two 200 Hz slots of 2 bytes and one 25 Hz slot of 4 bytes give size200 = 4 and
        /// size25 = 4, so the 25 Hz branch returns (4 + 8 × 4, 40) = (36, 40).
        /// </summary>
        public (int logframesize, int sampleperiod) GetRealTimeLogFrameInfo()
        {
            int size1 = 0;
            int size3 = 0;
            int size6 = 0;
            int size12 = 0;
            int size25 = 0;
            int size50 = 0;
            int size100 = 0;
            int size200 = 0;

            // Slot i falls in the first group whose running total of counts exceeds i; slots past
            // the total count match no branch and add nothing.
            for (Int32 i = 0; i < ECUCONFIG_MAX_CHANNELS; i++)
            {
                if (i < realtimef200ChNum)
                {
                    size200 += realtimeChSizes[i];
                    continue;
                }

                if (i < (realtimef200ChNum + realtimef100ChNum))
                {
                    size100 += realtimeChSizes[i];
                    continue;
                }

                if (i < (realtimef200ChNum + realtimef100ChNum + realtimef50ChNum))
                {
                    size50 += realtimeChSizes[i];
                    continue;
                }

                if (i < (realtimef200ChNum + realtimef100ChNum + realtimef50ChNum + realtimef25ChNum))
                {
                    size25 += realtimeChSizes[i];
                    continue;
                }

                if (i < (realtimef200ChNum + realtimef100ChNum + realtimef50ChNum + realtimef25ChNum +
                        realtimef12ChNum))
                {
                    size12 += realtimeChSizes[i];
                    continue;
                }

                if (i < (realtimef200ChNum + realtimef100ChNum + realtimef50ChNum + realtimef25ChNum +
                        realtimef12ChNum + realtimef6ChNum))
                {
                    size6 += realtimeChSizes[i];
                    continue;
                }

                if (i < (realtimef200ChNum + realtimef100ChNum + realtimef50ChNum + realtimef25ChNum +
                        realtimef12ChNum + realtimef6ChNum + realtimef3ChNum))
                {
                    size3 += realtimeChSizes[i];
                    continue;
                }

                if (i < (realtimef200ChNum + realtimef100ChNum + realtimef50ChNum + realtimef25ChNum +
                        realtimef12ChNum + realtimef6ChNum + realtimef3ChNum + realtimef1ChNum))
                {
                    size1 += realtimeChSizes[i];
                    continue;
                }
            }

            if (realtimef1ChNum > 0)
            {
                return (size1 +
                        2 * size3 + 4 * size6 + 8 * size12 + 16 * size25 + 32 * size50 +
                        64 * size100 + 128 * size200,
                        640);
            }

            if (realtimef3ChNum > 0)
            {
                return (size3 +
                        2 * size6 + 4 * size12 + 8 * size25 + 16 * size50 + 32 * size100 +
                        64 * size200,
                        320);
            }

            if (realtimef6ChNum > 0)
            {
                return (size6 +
                        2 * size12 + 4 * size25 + 8 * size50 + 16 * size100 + 32 * size200,
                        160);
            }

            if (realtimef12ChNum > 0)
            {
                return ( size12 +
                         2 * size25 + 4 * size50 + 8 * size100 + 16 * size200,
                         80);
            }

            if (realtimef25ChNum > 0)
            {
                return ( size25 +
                         2 * size50 + 4 * size100 + 8 * size200,
                        40);
            }

            if (realtimef50ChNum > 0)
            {
                return ( size50 +
                         2 * size100 + 4 * size200,
                         20);
            }

            if (realtimef100ChNum > 0)
            {
                return ( size100 +
                        2 * size200,
                         10);
            }

            if (realtimef200ChNum > 0)
            {
                return (size200, 5);
            }

            // Reached only when every count is 0 or negative, for example after an over-limit
            // load.
            return (0, 0);
        }

        /// <summary>
        /// Reads the 38-byte header: the name text trimmed of NUL padding, then a 6-byte
        /// little-endian seconds count.
        /// </summary>
        public void LoadECUConfigHeader(byte[] configdata)
        {
            Int32 pos = 0; // register frame offset

            m_ecuconfig.logRelSw = m_encoding.GetString(configdata, pos, 32).Trim('\0');
            logDebugMsg("release software name: " + m_ecuconfig.logRelSw);
            pos += 32;

            Int64 dateTime = 0;
            for (Int32 i = 0; i < 6; i++)
            {
                // Byte i is shifted left by 8·i, so the bytes 0x10 0x0E 0 0 0 0 give 0x0E10 =
                // 3600.
                dateTime = dateTime | ((Int64)configdata[pos] << (i * 8));
                pos++;
            }
            // A zero stamp is replaced by the current UTC second count, so the stored value is
            // never 0 after this method.
            if(dateTime == 0)
            {
                // use current time instead
                dateTime = (Int64)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
            }
            m_ecuconfig.dateTime = dateTime;

            // 48 bits can hold counts past the largest DateTime, in which case AddSeconds throws
            // and the trace shows dashes; the raw value is still kept.
            try
            {
                DateTime dt = (new DateTime(1970, 1, 1, 0, 0, 0)).AddSeconds(m_ecuconfig.dateTime);
                logDebugMsg(String.Format("date and time: {0:0000}/{1:00}/{2:00} {3:00}:{4:00}:{5:00}",
                    dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second));
            }
            catch (ArgumentOutOfRangeException)
            {
                logDebugMsg("date and time: ----/--/-- --:--:--");
            }
        }

        /// <summary>
        /// Parses the register setup block in the layout SaveECUConfigSetup writes, all multi-byte
        /// values big-endian; configdata must hold 24 + 2·maxchannels bytes, and maxchannels above
        /// 64 runs past chList and throws. Problems are appended to the error list, not thrown.
        /// This must run before LoadECUConfigChannelInfo, whose checksum reads the fields and
        /// chList set here.
        /// </summary>
        public void LoadECUConfigSetup(byte[] configdata, int maxchannels)
        {
            Int32 pos = 0; // register frame offset

            // An undefined mode is reported and triggerMode keeps its previous value.
            if (!Enum.IsDefined(typeof(triggermode_t), (int)configdata[pos]))
            {
                m_txtConfigurationErrors.Add(string.Format("{0}: {1}", strings.txtErrCfgTriggerModeInvalid, configdata[pos]));
            }
            else
            {
                m_ecuconfig.triggerMode = (triggermode_t)configdata[pos];
                logDebugMsg(string.Format("trigger mode: {0}", m_ecuconfig.triggerMode));
            }
            pos++;

            m_ecuconfig.delayLogTime = configdata[pos];
            // delayLogTime is in tenths, so a byte of 25 is traced as 2.5.
            logDebugMsg(string.Format("delay stop logger: {0:0.0}", m_ecuconfig.delayLogTime / 10.0));
            pos++;

            m_ecuconfig.triggerAddrIndex = BinaryPrimitives.ReadInt16BigEndian(new ReadOnlySpan<byte>(configdata, pos, 2));
            // A negative address is rejected only in channel trigger mode.
            if ((m_ecuconfig.triggerMode == triggermode_t.channel) && (m_ecuconfig.triggerAddrIndex < 0))
            {
                m_txtConfigurationErrors.Add(string.Format("{0}: {1}", strings.txtErrCfgEcuTriggerChannelAddr, m_ecuconfig.triggerAddrIndex));
            }

            logDebugMsg(string.Format("trigger channel address: 0x{0:x4}", m_ecuconfig.triggerAddrIndex));
            pos += 2;

            m_ecuconfig.triggerLow = BinaryPrimitives.ReadInt16BigEndian(new ReadOnlySpan<byte>(configdata, pos, 2));
            logDebugMsg(string.Format("trigger channel threshold low: {0}", m_ecuconfig.triggerLow));
            pos += 2;

            m_ecuconfig.triggerHigh = BinaryPrimitives.ReadInt16BigEndian(new ReadOnlySpan<byte>(configdata, pos, 2));
            logDebugMsg(string.Format("trigger channel threshold high: {0}", m_ecuconfig.triggerHigh));
            pos += 2;

            // no code loader support for these at the moment
            pos += 8;

            string s = "channel table:\n";

            // The group counts follow the 8 skipped bytes; spareLog1 to spareLog4 keep their
            // current values, which still enter the checksum.
            m_ecuconfig.f200ChNum = configdata[pos];
            pos++;
            m_ecuconfig.f100ChNum = configdata[pos];
            pos++;
            m_ecuconfig.f50ChNum = configdata[pos];
            pos++;
            m_ecuconfig.f25ChNum = configdata[pos];
            pos++;
            m_ecuconfig.f12ChNum = configdata[pos];
            pos++;
            m_ecuconfig.f6ChNum = configdata[pos];
            pos++;
            m_ecuconfig.f3ChNum = configdata[pos];
            pos++;
            m_ecuconfig.f1ChNum = configdata[pos];
            pos++;

            s += string.Format("    200 Hz: {0} channels\n", m_ecuconfig.f200ChNum);
            s += string.Format("    100 Hz: {0} channels\n", m_ecuconfig.f100ChNum);
            s += string.Format("     50 Hz: {0} channels\n", m_ecuconfig.f50ChNum);
            s += string.Format("     25 Hz: {0} channels\n", m_ecuconfig.f25ChNum);
            s += string.Format("     12 Hz: {0} channels\n", m_ecuconfig.f12ChNum);
            s += string.Format("      6 Hz: {0} channels\n", m_ecuconfig.f6ChNum);
            s += string.Format("      3 Hz: {0} channels\n", m_ecuconfig.f3ChNum);
            s += string.Format("      1 Hz: {0} channels\n", m_ecuconfig.f1ChNum);

            int ncfg = m_ecuconfig.f200ChNum + m_ecuconfig.f100ChNum + m_ecuconfig.f50ChNum +
                       m_ecuconfig.f25ChNum + m_ecuconfig.f12ChNum + m_ecuconfig.f6ChNum +
                       m_ecuconfig.f3ChNum + m_ecuconfig.f1ChNum;

            // An excess is only reported; the address table is still read for maxchannels slots.
            if (ncfg > maxchannels)
            {
                m_txtConfigurationErrors.Add(string.Format("{0}: {1} {2}", strings.txtErrCfgNrChannelsInvalid, ncfg, strings.txtCh));
            }

            logDebugMsg(s);

            s = "channel address table:\n";

            // Reads maxchannels 2-byte addresses; triggerIndex ends at the last slot whose address
            // equals triggerAddrIndex and is left unchanged when none matches.
            for (Int32 i = 0; i < maxchannels; i++)
            {
                m_ecuconfig.chList[i] = BinaryPrimitives.ReadInt16BigEndian(new ReadOnlySpan<byte>(configdata, pos, 2));
                s += string.Format("    ch {0}: {1}\n", i + 1, m_ecuconfig.chList[i]);
                if (m_ecuconfig.chList[i] < 0)
                {
                    m_txtConfigurationErrors.Add(string.Format("{0} {1} {2}: {3}", strings.txtErrCfgEcuAddrTableChInvalid, i + 1, strings.txtInvalidAddress, m_ecuconfig.chList[i]));
                }
                pos += 2;
                if (m_ecuconfig.chList[i] == m_ecuconfig.triggerAddrIndex)
                {
                    m_ecuconfig.triggerIndex = i;
                }
            }
            logDebugMsg(s);

            // Unused slots become 0, so they add nothing to the checksum, which sums all 64
            // entries.
            for (Int32 i = maxchannels; i < ECUCONFIG_MAX_CHANNELS; i++)
            {
                m_ecuconfig.chList[i] = 0;
            }
        }

        /// <summary>
        /// Reads four single bytes and then 207 big-endian 4-byte lap times, 832 bytes in all.
        /// </summary>
        public void LoadECUConfigLaps(byte[] configdata)
        {
            Int32 pos = 0; // register frame offset            

            m_ecuconfig.lap = configdata[pos];
            logDebugMsg(string.Format("lap: {0}", m_ecuconfig.lap));
            pos++;

            m_ecuconfig.absoluteLap = configdata[pos];
            logDebugMsg(string.Format("absolute lap: {0}", m_ecuconfig.absoluteLap));
            pos++;

            m_ecuconfig.absoluteRun = configdata[pos];
            logDebugMsg(string.Format("absolute run: {0}", m_ecuconfig.absoluteRun));
            pos++;

            m_ecuconfig.spareLap = configdata[pos];
            logDebugMsg(string.Format("spare lap: {0}", m_ecuconfig.spareLap));
            pos++;

            string s = "lap time table:\n";

            for (Int32 i = 0; i < CECUConfiguration.ECUCONFIG_MAX_LAPS; i++)
            {
                m_ecuconfig.lapTimes[i] = BinaryPrimitives.ReadUInt32BigEndian(new ReadOnlySpan<byte>(configdata, pos, 4));
                // Lap times are traced divided by 200, so 18000 appears as 90.0 sec.
                s += string.Format("    lap {0}: {1:0.0} sec\n", i + 1, (float)m_ecuconfig.lapTimes[i] / 200.0);
                pos += 4;
            }
            logDebugMsg(s);
        }

        /// <summary>
        /// Parses maxchannels 55-byte register channel records followed by a 2-byte big-endian
        /// checksum at the very end of configdata. Text is decoded with m_encoding and trimmed of
        /// NULs, floats are read as little-endian bit patterns, and faults are appended to the
        /// error list rather than thrown.
        /// </summary>
        public void LoadECUConfigChannelInfo(byte[] configdata, int maxchannels)
        {
            Int32 pos = 0; // register frame offset

            uint channel_word;

            logDebugMsg("data info table:");

            for (uint i = 0; i < maxchannels; i++)
            {
                m_ecuconfig.dataInfo[i] = new datainfo_t();

                // Name and unit are 16 and 8 bytes wide.
                m_ecuconfig.dataInfo[i].name = m_encoding.GetString(configdata, pos, 16).Trim('\0');
                pos += 16;
                m_ecuconfig.dataInfo[i].unit = m_encoding.GetString(configdata, pos, 8).Trim('\0');
                pos += 8;
                m_ecuconfig.dataInfo[i].size = configdata[pos];
                pos++;
                m_ecuconfig.dataInfo[i].complement2 = configdata[pos] != 0;
                pos++;
                // An undefined type is reported, but the byte is still cast and stored.
                if(!Enum.IsDefined(typeof(channeltype_t), (int)configdata[pos]))
                {
                    m_txtConfigurationErrors.Add(string.Format("{0} {1} {2}: {3}", strings.txtCh, i + 1, strings.txtErrCfgEcuInvalidChType, configdata[pos]));
                }
                m_ecuconfig.dataInfo[i].channelType = (channeltype_t)configdata[pos];
                pos++;

                // The little-endian word is turned back into bytes in host order and read as a
                // float, which keeps its exact bit pattern.
                channel_word = BinaryPrimitives.ReadUInt32LittleEndian(new ReadOnlySpan<byte>(configdata, pos, 4));
                m_ecuconfig.dataInfo[i].gain1 = BitConverter.ToSingle(BitConverter.GetBytes(channel_word), 0);
                pos += 4;

                channel_word = BinaryPrimitives.ReadUInt32LittleEndian(new ReadOnlySpan<byte>(configdata, pos, 4));
                m_ecuconfig.dataInfo[i].offset1 = BitConverter.ToSingle(BitConverter.GetBytes(channel_word), 0);
                pos += 4;

                channel_word = BinaryPrimitives.ReadUInt32LittleEndian(new ReadOnlySpan<byte>(configdata, pos, 4));
                m_ecuconfig.dataInfo[i].gain2 = BitConverter.ToSingle(BitConverter.GetBytes(channel_word), 0);
                pos += 4;

                channel_word = BinaryPrimitives.ReadUInt32LittleEndian(new ReadOnlySpan<byte>(configdata, pos, 4));
                m_ecuconfig.dataInfo[i].offset2 = BitConverter.ToSingle(BitConverter.GetBytes(channel_word), 0);
                pos += 4;

                m_ecuconfig.dataInfo[i].decimals = configdata[pos];
                pos++;
                m_ecuconfig.dataInfo[i].zeroflag = configdata[pos] != 0;
                pos++;

                m_ecuconfig.dataInfo[i].zeroconst = BinaryPrimitives.ReadUInt32LittleEndian(new ReadOnlySpan<byte>(configdata, pos, 4));
                pos += 4;
                m_ecuconfig.dataInfo[i].addr = BinaryPrimitives.ReadInt16LittleEndian(new ReadOnlySpan<byte>(configdata, pos, 2));
                pos += 2;

                if(m_ecuconfig.dataInfo[i].addr < 0)
                {
                    m_txtConfigurationErrors.Add(string.Format("{0} {1} {2}: {3}", strings.txtCh, i + 1, strings.txtErrCfgEcuInvalidChAddr, m_ecuconfig.dataInfo[i].addr));
                }

                m_ecuconfig.dataInfo[i].selPeriodSampling = BinaryPrimitives.ReadUInt16LittleEndian(new ReadOnlySpan<byte>(configdata, pos, 2));
                pos += 2;
                // Periods below 5 are raised to 5, so 0 becomes 5; 5 is also the fastest group
                // threshold in AddChannel.
                if (m_ecuconfig.dataInfo[i].selPeriodSampling < 5)
                {
                    m_ecuconfig.dataInfo[i].selPeriodSampling = 5;
                }

                m_ecuconfig.dataInfo[i].maxPeriodSampling = BinaryPrimitives.ReadUInt16LittleEndian(new ReadOnlySpan<byte>(configdata, pos, 2));
                pos += 2;
                // at firmware start automatically adjusted to channel max. sampling frequency
                // but still invalid values could be in dump file
                if (m_ecuconfig.dataInfo[i].maxPeriodSampling < 5)
                {
                    m_ecuconfig.dataInfo[i].maxPeriodSampling = 5;
                }

                // calculate the translation to logged values to physical values
                float calc_0 = (m_ecuconfig.dataInfo[i].zeroconst * m_ecuconfig.dataInfo[i].gain1 + m_ecuconfig.dataInfo[i].offset1) /
                               (m_ecuconfig.dataInfo[i].zeroconst * m_ecuconfig.dataInfo[i].gain2 + m_ecuconfig.dataInfo[i].offset2);
                // calc_0 is the physical value of zeroconst: with zeroconst 100, gain1 0.5,
                // offset1 0, gain2 0 and offset2 1 it is 50. A zero divisor yields an infinite or
                // NaN float in the trace, not an exception.
                logDebugMsg(string.Format("    ch {0}: {1}, {2}, addr: {3}, bytes:{4}, ", i + 1,
                                                                                          m_ecuconfig.dataInfo[i].name,
                                                                                          m_ecuconfig.dataInfo[i].unit,
                                                                                          m_ecuconfig.dataInfo[i].addr,
                                                                                          m_ecuconfig.dataInfo[i].size) +
                            string.Format("comp2: {0}, conv: {1}, ", m_ecuconfig.dataInfo[i].complement2,
                                                                     m_ecuconfig.dataInfo[i].channelType) +
                            string.Format("scaling ({0:0.00} {1:0.00} {2:0.00} {3:0.00}), ", m_ecuconfig.dataInfo[i].gain1,
                                                                                             m_ecuconfig.dataInfo[i].offset1,
                                                                                             m_ecuconfig.dataInfo[i].gain2,
                                                                                             m_ecuconfig.dataInfo[i].offset2) +
                            string.Format("dec: {0}, zero ({1} {2:0.00}), period ({3} {4})", m_ecuconfig.dataInfo[i].decimals,
                                                                                             m_ecuconfig.dataInfo[i].zeroflag,
                                                                                             calc_0,
                                                                                             m_ecuconfig.dataInfo[i].selPeriodSampling,
                                                                                             m_ecuconfig.dataInfo[i].maxPeriodSampling));
            }

            // Slots past maxchannels are set to null, so GetChannelInfo returns null for them.
            for (Int32 i = maxchannels; i < ECUCONFIG_MAX_CHANNELS; i++)
            {
                m_ecuconfig.dataInfo[i] = null;
            }

            // The stored checksum is always taken from the last two bytes of configdata, whatever
            // pos has reached.
            m_ecuconfig.checksum = BinaryPrimitives.ReadUInt16BigEndian(new ReadOnlySpan<byte>(configdata, configdata.Length - 2, 2));
            logDebugMsg(string.Format("checksum: 0x{0:x4}", m_ecuconfig.checksum));
            pos += 2;

            // calculate checksum
            UInt16 chksum = 0;

            // Sum of the setup fields, each cast to 16 bits so negatives wrap (−1 adds 0xFFFF),
            // plus all 64 chList entries and every configdata byte except the checksum, modulo
            // 65536. Example: mode 1, delay 10 and two 1 Hz channels at addresses 3 and 4, other
            // fields 0, give 1 + 10 + 2 + 3 + 4 = 20 before the record bytes.
            // SaveECUConfigChannelInfo builds the same sum.
            chksum += (UInt16)m_ecuconfig.triggerMode;
            chksum += m_ecuconfig.delayLogTime;
            chksum += (UInt16)m_ecuconfig.triggerAddrIndex;
            chksum += (UInt16)m_ecuconfig.triggerLow;
            chksum += (UInt16)m_ecuconfig.triggerHigh;
            chksum += m_ecuconfig.spareLog1;
            chksum += m_ecuconfig.spareLog2;
            chksum += m_ecuconfig.spareLog3;
            chksum += m_ecuconfig.spareLog4;
            chksum += m_ecuconfig.f200ChNum;
            chksum += m_ecuconfig.f100ChNum;
            chksum += m_ecuconfig.f50ChNum;
            chksum += m_ecuconfig.f25ChNum;
            chksum += m_ecuconfig.f12ChNum;
            chksum += m_ecuconfig.f6ChNum;
            chksum += m_ecuconfig.f3ChNum;
            chksum += m_ecuconfig.f1ChNum;
            for (Int32 i = 0; i < ECUCONFIG_MAX_CHANNELS; i++)
                chksum += (UInt16)m_ecuconfig.chList[i];
			for (Int32 i = 0; i < (configdata.Length - 2); i++)
                chksum += configdata[i];

            // A mismatch is traced and recorded, but the parsed values are kept.
            if (chksum != m_ecuconfig.checksum)
            {
                logDebugMsg(string.Format("checksum incorrect: 0x{0:x4} (calculated: 0x{1:x4})", m_ecuconfig.checksum, chksum));
                m_txtConfigurationErrors.Add(string.Format("{0}: 0x{1:x4} ({2}: 0x{3:x4})", strings.txtErrCfgEcuChkSum, m_ecuconfig.checksum, strings.txtCalculated, chksum));
            }
        }

        /// <summary>
        /// Sets the flash range as given, without checks; SaveECUConfigDump writes both values
        /// back.
        /// </summary>
        public void LoadFlashPointers(uint start, uint end)
        {
            m_ecuconfig.flashBegin = start;
            m_ecuconfig.flashEnd = end;
        }

        /// <summary>
        /// Stores the byte as given; SaveECUConfigDump writes it after the flash pointers.
        /// </summary>
        public void LoadStopLoggerState(byte state)
        {
            m_ecuconfig.stopLoggerReq = state;
        }

        /// <summary>
        /// Reads a dump file: a 32-byte header, a setup block of the header's stated size, a 4-byte
        /// big-endian log length and the log bytes. Returns the log in a buffer with the start and
        /// end index of valid data, the read direction and the logging start time. Size faults
        /// throw at once; content errors are collected and the first is thrown at the end.
        /// File-not-found and other I/O faults are rethrown as ApplicationException naming the
        /// file.
        /// </summary>
        public (byte[] dumpdata, int datastart, int dataend, bool reverseread, DateTime dumpStart) LoadECUConfigDump(string dumpfile)
        {
            // Stays at the local current time when the stamp in the file cannot be converted.
            DateTime dumpStart = DateTime.Now;

            try
            {
                using FileStream inStream = File.OpenRead(dumpfile);

                // A file shorter than the header fails before anything is parsed.
                if (inStream.Length < 32)
                {
                    m_txtConfigurationErrors.Add(strings.txtErrEcuDumpHdrMissing);
                    throw new ApplicationException(m_txtConfigurationErrors[0]);
                }

                // get header 32 bytes
                // check version
                byte[] dumpheader = new byte[32];
                inStream.Read(dumpheader, 0, 32);
                // Bytes 0–5 must match the encoded signature text and bytes 6–7 must be 0 and 1; a
                // mismatch is recorded, parsing goes on, and the method throws at the end.
                if (!dumpheader.AsSpan(0, 6).SequenceEqual(m_encoding.GetBytes(@"EFITLD")) ||
                    (dumpheader[6] != 0) || dumpheader[7] != 1)
                {
                    m_txtConfigurationErrors.Add(strings.txtErrEcuDumpHdrVersion);
                }
                else
                {
                    logDebugMsg(string.Format("dumpfile version {0}.{1}", dumpheader[6], dumpheader[7]));
                }

                // 0x00010000 == log memory end to start
                // 0x00000000 == log memory start to end
                m_ecuconfig.reverseread = (BinaryPrimitives.ReadUInt32BigEndian(new ReadOnlySpan<byte>(dumpheader, 12, 4)) == 65536);
                logDebugMsg("dumpfile read direction: " + (m_ecuconfig.reverseread ? "reverse(end to start)" : "normal(start to end)"));

                // get page size and channel max for backward compatibility <H1.02,<H2.12
                m_ecuconfig.pagesize = BinaryPrimitives.ReadUInt32BigEndian(new ReadOnlySpan<byte>(dumpheader, 16, 4));
                // maxchannels sets the size of every per-channel table in the setup block and may
                // differ from 64.
                m_ecuconfig.maxchannels = BinaryPrimitives.ReadUInt32BigEndian(new ReadOnlySpan<byte>(dumpheader, 20, 4));
                logDebugMsg(string.Format("dumpfile maximum channels supported: {0}, page alignment size is {1} bytes", m_ecuconfig.maxchannels, m_ecuconfig.pagesize));

                // setup
                Int32 memoryend = BinaryPrimitives.ReadInt32BigEndian(new ReadOnlySpan<byte>(dumpheader, 24, 4));
                Int32 setupsize = BinaryPrimitives.ReadInt32BigEndian(new ReadOnlySpan<byte>(dumpheader, 28, 4));

                // The block must fit in the file with the 4-byte log length after it, and must be
                // at least 38 + 832 + 14 + 20 + maxchannels × (4 + 1 + 55) + 2 bytes; for 64
                // channels that is 4746. The long casts keep a large maxchannels from overflowing
                // the product.
                if ((setupsize < 0) || (inStream.Length < (32L + setupsize + 4)) ||
                    (setupsize < (long)ECUCONFIG_HEADER_SIZE + ECUCONFIG_LAPS_SIZE + ECUCONFIG_DUMP_FLASHSIZE + 20 +
                                 (long)m_ecuconfig.maxchannels * (4 + 1 + ECUCONFIG_CHANNELINFO_SIZE) + 2))
                {
                    m_txtConfigurationErrors.Add(strings.txtErrEcuDumpCfgSize);
                    throw new ApplicationException(m_txtConfigurationErrors.Last());
                }

                // get ECU setup block
                Int32 pos = 0; // ecu setup offset, start from 32 for full dump
                // pos counts from the start of the setup block, which the stream has reached after
                // reading the 32-byte header.
                byte[] ecusetup = new byte[setupsize];
                inStream.Read(ecusetup, 0, setupsize);

                // get header 32 bytes
                m_ecuconfig.logRelSw = m_encoding.GetString(ecusetup, pos, 32).Trim('\0');
                logDebugMsg("release software name: " + m_ecuconfig.logRelSw);
                pos += 32;

                // Same 6-byte little-endian stamp as the header, but a zero is kept here rather
                // than replaced by the current time.
                Int64 dateTime = 0;
                for (Int32 i = 0; i < 6; i++)
                {
                    dateTime = dateTime | ((Int64)ecusetup[pos] << (i * 8));
                    pos++;
                }
                m_ecuconfig.dateTime = dateTime;

                try
                {
                    dumpStart = (new DateTime(1970, 1, 1, 0, 0, 0)).AddSeconds(m_ecuconfig.dateTime);
                    logDebugMsg(String.Format("date and time: {0:0000}/{1:00}/{2:00} {3:00}:{4:00}:{5:00}",
                        dumpStart.Year, dumpStart.Month, dumpStart.Day,
                        dumpStart.Hour, dumpStart.Minute, dumpStart.Second));
                }
                catch (ArgumentOutOfRangeException)
                {
                    // An unconvertible stamp is an error for a dump, unlike in
                    // LoadECUConfigHeader.
                    m_txtConfigurationErrors.Add(strings.txtEcuDumpDateTime);
                    logDebugMsg("date and time: ----/--/-- --:--:--");
                }

                m_ecuconfig.lap = ecusetup[pos];
                logDebugMsg(string.Format("lap: {0}", m_ecuconfig.lap));
                pos++;

                m_ecuconfig.absoluteLap = ecusetup[pos];
                logDebugMsg(string.Format("absolute lap: {0}", m_ecuconfig.absoluteLap));
                pos++;

                m_ecuconfig.absoluteRun = ecusetup[pos];
                logDebugMsg(string.Format("absolute run: {0}", m_ecuconfig.absoluteRun));
                pos++;

                m_ecuconfig.spareLap = ecusetup[pos];
                logDebugMsg(string.Format("spare lap: {0}", m_ecuconfig.spareLap));
                pos++;

                // Only the first min(absoluteLap, 207) times are read; the rest are set to 0 while
                // pos still skips their bytes, so the lap table keeps its fixed span. Dump lap
                // times are little-endian, unlike those in LoadECUConfigLaps.
                int laptimes = m_ecuconfig.absoluteLap < ECUCONFIG_MAX_LAPS ? m_ecuconfig.absoluteLap : ECUCONFIG_MAX_LAPS;
                string s = "lap time table:\n";
                for (Int32 i = 0; i < laptimes; i++)
                {
                    m_ecuconfig.lapTimes[i] = BinaryPrimitives.ReadUInt32LittleEndian(new ReadOnlySpan<byte>(ecusetup, pos, 4));
                    s += string.Format("    lap {0}: {1:0.0} sec\n", i + 1, (float)m_ecuconfig.lapTimes[i] / 200.0);
                    pos += 4;
                }
                for (Int32 i = laptimes; i < ECUCONFIG_MAX_LAPS; i++)
                {
                    m_ecuconfig.lapTimes[i] = 0;
                    pos += 4;
                }
                logDebugMsg(s);

                // flashEnd comes before flashBegin in this layout, the same order
                // SaveECUConfigDump writes.
                m_ecuconfig.flashEnd = BinaryPrimitives.ReadUInt32LittleEndian(new ReadOnlySpan<byte>(ecusetup, pos, 4));
                pos += 4;
                m_ecuconfig.flashBegin = BinaryPrimitives.ReadUInt32LittleEndian(new ReadOnlySpan<byte>(ecusetup, pos, 4));
                pos += 4;
                m_ecuconfig.stopLoggerReq = ecusetup[pos];
                pos++;

                pos += 5; // skip spare

                // chksum is calculated from here
                int chkstart = pos;

                // get the ECU configuration information
                if (!Enum.IsDefined(typeof(triggermode_t), (int)ecusetup[pos]))
                {
                    m_txtConfigurationErrors.Add(string.Format("{0}: {1}", strings.txtErrCfgTriggerModeInvalid, ecusetup[pos]));
                }
                else
                {
                    m_ecuconfig.triggerMode = (triggermode_t)ecusetup[pos];
                    logDebugMsg(string.Format("trigger mode: {0}", m_ecuconfig.triggerMode));
                }
                pos++;

                m_ecuconfig.delayLogTime = ecusetup[pos];
                logDebugMsg(string.Format("delay stop logger: {0:0.0} sec", m_ecuconfig.delayLogTime / 10.0));
                pos++;

                // The trigger address is 2 bytes little-endian here and each threshold 4 bytes,
                // cut to 16 bits by the short cast; 0x00012345 becomes 0x2345.
                m_ecuconfig.triggerAddrIndex = BinaryPrimitives.ReadInt16LittleEndian(new ReadOnlySpan<byte>(ecusetup, pos, 2));
                if((m_ecuconfig.triggerMode == triggermode_t.channel) && (m_ecuconfig.triggerAddrIndex < 0))
                {
                    m_txtConfigurationErrors.Add(string.Format("{0}: {1}", strings.txtErrCfgEcuTriggerChannelAddr, m_ecuconfig.triggerAddrIndex));
                }
                logDebugMsg(string.Format("trigger channel address: {0}", m_ecuconfig.triggerAddrIndex));
                pos += 2;

                m_ecuconfig.triggerLow = (short)BinaryPrimitives.ReadInt32LittleEndian(new ReadOnlySpan<byte>(ecusetup, pos, 4));
                logDebugMsg(string.Format("trigger channel threshold low: {0}", m_ecuconfig.triggerLow));
                pos += 4;

                m_ecuconfig.triggerHigh = (short)BinaryPrimitives.ReadInt32LittleEndian(new ReadOnlySpan<byte>(ecusetup, pos, 4));
                logDebugMsg(string.Format("trigger channel threshold high: {0}", m_ecuconfig.triggerHigh));
                pos += 4;

                s = "channel table:\n";

                m_ecuconfig.f200ChNum = ecusetup[pos];
                pos++;
                m_ecuconfig.f100ChNum = ecusetup[pos];
                pos++;
                m_ecuconfig.f50ChNum = ecusetup[pos];
                pos++;
                m_ecuconfig.f25ChNum = ecusetup[pos];
                pos++;
                m_ecuconfig.f12ChNum = ecusetup[pos];
                pos++;
                m_ecuconfig.f6ChNum = ecusetup[pos];
                pos++;
                m_ecuconfig.f3ChNum = ecusetup[pos];
                pos++;
                m_ecuconfig.f1ChNum = ecusetup[pos];
                pos++;

                s += string.Format("    200 Hz: {0} channels\n", m_ecuconfig.f200ChNum);
                s += string.Format("    100 Hz: {0} channels\n", m_ecuconfig.f100ChNum);
                s += string.Format("     50 Hz: {0} channels\n", m_ecuconfig.f50ChNum);
                s += string.Format("     25 Hz: {0} channels\n", m_ecuconfig.f25ChNum);
                s += string.Format("     12 Hz: {0} channels\n", m_ecuconfig.f12ChNum);
                s += string.Format("      6 Hz: {0} channels\n", m_ecuconfig.f6ChNum);
                s += string.Format("      3 Hz: {0} channels\n", m_ecuconfig.f3ChNum);
                s += string.Format("      1 Hz: {0} channels\n", m_ecuconfig.f1ChNum);

                int ncfg = m_ecuconfig.f200ChNum + m_ecuconfig.f100ChNum + m_ecuconfig.f50ChNum +
                           m_ecuconfig.f25ChNum + m_ecuconfig.f12ChNum + m_ecuconfig.f6ChNum +
                           m_ecuconfig.f3ChNum + m_ecuconfig.f1ChNum;

                // Too many channels stops the load at once, because the tables below are walked
                // with ncfg and indexed into 64-slot arrays.
                if ((ncfg > m_ecuconfig.maxchannels) || (ncfg > ECUCONFIG_MAX_CHANNELS))
                {
                    m_txtConfigurationErrors.Add(string.Format("{0}: {1} {2}", strings.txtErrCfgNrChannelsInvalid, ncfg, strings.txtCh));
                    throw new ApplicationException(m_txtConfigurationErrors.Last());
                }

                logDebugMsg(s);

                s = "channel address table:\n";

                // Each address occupies 4 big-endian bytes and the cast keeps the low 16 bits;
                // triggerIndex follows the same last-match rule as in LoadECUConfigSetup.
                for (Int32 i = 0; i < ncfg; i++)
                {
                    // WTF: dataInfo addr in setup section is 32-bit unsigned????
                    m_ecuconfig.chList[i] = (short)BinaryPrimitives.ReadUInt32BigEndian(new ReadOnlySpan<byte>(ecusetup, pos, 4));
                    s += string.Format("    ch {0}: {1}\n", i + 1, m_ecuconfig.chList[i]);
                    if (m_ecuconfig.chList[i] < 0)
                    {
                        m_txtConfigurationErrors.Add(string.Format("{0} {1} {2}: {3}", strings.txtErrCfgEcuAddrTableChInvalid, i + 1, strings.txtInvalidAddress, m_ecuconfig.chList[i]));
                    }
                    pos += 4;
                    if (m_ecuconfig.chList[i] == m_ecuconfig.triggerAddrIndex)
                    {
                        m_ecuconfig.triggerIndex = i;
                    }
                }

                // Unused address slots up to maxchannels are skipped, 4 bytes each.
                for (Int32 i = ncfg; i < m_ecuconfig.maxchannels; i++)
                {
                    pos += 4;
                }

                logDebugMsg(s);

                s = "channel size table:\n";

                // The size table is only traced; dataInfo.size is taken from the channel record
                // further on.
                for (Int32 i = 0; i < ncfg; i++)
                {
                    s += string.Format("    ch {0}: {1}\n", i + 1, ecusetup[pos]);
                    pos++;
                }

                for (Int32 i = ncfg; i < m_ecuconfig.maxchannels; i++)
                {
                    pos++;
                }

                logDebugMsg(s);

                logDebugMsg("data info table:");

                // Dump channel records differ from register ones in order and packing: two
                // periods, a flag byte and a pad byte, zeroconst, four floats, name, unit, a
                // 4-byte address and the size. channelType is absent, so it keeps the default
                // value of a new datainfo_t.
                for (Int32 i = 0; i < ncfg; i++)
                {
                    m_ecuconfig.dataInfo[i] = new datainfo_t();

                    m_ecuconfig.dataInfo[i].maxPeriodSampling = BinaryPrimitives.ReadUInt16LittleEndian(new ReadOnlySpan<byte>(ecusetup, pos, 2));
                    pos += 2;
                    // at firmware start automatically adjusted to channel max. sampling frequency
                    // but still invalid values can be in dump file
                    if (m_ecuconfig.dataInfo[i].maxPeriodSampling < 5)
                    {
                        m_ecuconfig.dataInfo[i].maxPeriodSampling = 5;
                    }

                    m_ecuconfig.dataInfo[i].selPeriodSampling = BinaryPrimitives.ReadUInt16LittleEndian(new ReadOnlySpan<byte>(ecusetup, pos, 2));
                    pos += 2;
                    if (m_ecuconfig.dataInfo[i].selPeriodSampling < 5)
                    {
                        m_ecuconfig.dataInfo[i].selPeriodSampling = 5;
                    }

                    // The low four bits are decimals, 0x10 is complement2 and 0x20 zeroflag, so
                    // 0x32 gives decimals 2 with both flags set; the following pad byte is
                    // skipped.
                    m_ecuconfig.dataInfo[i].decimals = (byte)(ecusetup[pos] & 0x0f);
                    m_ecuconfig.dataInfo[i].complement2 = (ecusetup[pos] & 0x10) != 0;
                    m_ecuconfig.dataInfo[i].zeroflag = (ecusetup[pos] & 0x20) != 0;
                    pos += 2;

                    m_ecuconfig.dataInfo[i].zeroconst = BinaryPrimitives.ReadUInt32LittleEndian(new ReadOnlySpan<byte>(ecusetup, pos, 4));
                    pos += 4;

                    uint channel_word;
                    channel_word = BinaryPrimitives.ReadUInt32LittleEndian(new ReadOnlySpan<byte>(ecusetup, pos, 4));
                    m_ecuconfig.dataInfo[i].gain1 = BitConverter.ToSingle(BitConverter.GetBytes(channel_word), 0);
                    pos += 4;

                    channel_word = BinaryPrimitives.ReadUInt32LittleEndian(new ReadOnlySpan<byte>(ecusetup, pos, 4));
                    m_ecuconfig.dataInfo[i].offset1 = BitConverter.ToSingle(BitConverter.GetBytes(channel_word), 0);
                    pos += 4;

                    channel_word = BinaryPrimitives.ReadUInt32LittleEndian(new ReadOnlySpan<byte>(ecusetup, pos, 4));
                    m_ecuconfig.dataInfo[i].gain2 = BitConverter.ToSingle(BitConverter.GetBytes(channel_word), 0);
                    pos += 4;

                    channel_word = BinaryPrimitives.ReadUInt32LittleEndian(new ReadOnlySpan<byte>(ecusetup, pos, 4));
                    m_ecuconfig.dataInfo[i].offset2 = BitConverter.ToSingle(BitConverter.GetBytes(channel_word), 0);
                    pos += 4;

                    m_ecuconfig.dataInfo[i].name = m_encoding.GetString(ecusetup, pos, 16).Trim('\0');
                    pos += 16;
                    m_ecuconfig.dataInfo[i].unit = m_encoding.GetString(ecusetup, pos, 8).Trim('\0');
                    pos += 8;

                    // WTF: 32-bit for address
                    m_ecuconfig.dataInfo[i].addr = (short)BinaryPrimitives.ReadUInt32LittleEndian(new ReadOnlySpan<byte>(ecusetup, pos, 4));
                    pos += 4;

                    m_ecuconfig.dataInfo[i].size = ecusetup[pos];
                    pos += 1;

                    // calculate the translation to logged values to physical values
                    float calc_0 = (m_ecuconfig.dataInfo[i].zeroconst * m_ecuconfig.dataInfo[i].gain1 + m_ecuconfig.dataInfo[i].offset1) /
                                   (m_ecuconfig.dataInfo[i].zeroconst * m_ecuconfig.dataInfo[i].gain2 + m_ecuconfig.dataInfo[i].offset2);
                    logDebugMsg(string.Format("    ch {0}: {1}, {2}, addr: {3}, bytes:{4}, ", i + 1,
                                                                                              m_ecuconfig.dataInfo[i].name,
                                                                                              m_ecuconfig.dataInfo[i].unit,
                                                                                              m_ecuconfig.dataInfo[i].addr,
                                                                                              m_ecuconfig.dataInfo[i].size) +
                                string.Format("comp2: {0}, conv: {1}, ", m_ecuconfig.dataInfo[i].complement2,
                                                                         m_ecuconfig.dataInfo[i].channelType) +
                                string.Format("scaling ({0:0.00} {1:0.00} {2:0.00} {3:0.00}), ", m_ecuconfig.dataInfo[i].gain1,
                                                                                                 m_ecuconfig.dataInfo[i].offset1,
                                                                                                 m_ecuconfig.dataInfo[i].gain2,
                                                                                                 m_ecuconfig.dataInfo[i].offset2) +
                                string.Format("dec: {0}, zero ({1} {2:0.00}), period ({3} {4})", m_ecuconfig.dataInfo[i].decimals,
                                                                                                 m_ecuconfig.dataInfo[i].zeroflag,
                                                                                                 calc_0,
                                                                                                 m_ecuconfig.dataInfo[i].selPeriodSampling,
                                                                                                 m_ecuconfig.dataInfo[i].maxPeriodSampling));
                }

                // Skips the 55-byte records of unused slots, so pos lands on the checksum.
                for (Int32 i = ncfg; i < m_ecuconfig.maxchannels; i++)
                {
                    pos += ECUCONFIG_CHANNELINFO_SIZE;
                }

                // Little-endian here, unlike the big-endian register checksum.
                m_ecuconfig.checksum = BinaryPrimitives.ReadUInt16LittleEndian(new ReadOnlySpan<byte>(ecusetup, pos, 2));
                logDebugMsg(string.Format("checksum: 0x{0:x4}", m_ecuconfig.checksum));

                // Plain byte sum from the trigger mode byte up to the checksum, modulo 65536;
                // SaveECUConfigDump writes the same sum.
                UInt16 chksum = 0;
                for (Int32 i = chkstart; i < pos; i++)
                {
                    chksum += ecusetup[i];
                }
                if (chksum != m_ecuconfig.checksum)
                {
                    logDebugMsg(string.Format("checksum incorrect: 0x{0:x4} (calculated: 0x{1:x4})", m_ecuconfig.checksum, chksum));
                    m_txtConfigurationErrors.Add(string.Format("{0}: 0x{1:x4} ({2}: 0x{3:x4})", strings.txtErrCfgEcuChkSum, m_ecuconfig.checksum, strings.txtCalculated, chksum));
                }

                // The log length follows the setup block directly in the file.
                byte[] logheader = new byte[4];
                inStream.Read(logheader, 0, 4);
                int logsize = BinaryPrimitives.ReadInt32BigEndian(logheader);

                // A length above the memory size is clamped and the order forced to normal, so the
                // whole memory is read from offset 0.
                if (logsize > memoryend)
                {
                    // invalid length written in dump file, use rest of available log memory
                    logsize = memoryend;
                    pos = 0;
                    memoryend = logsize; // no end padding at reverse read loggings
                    m_ecuconfig.reverseread = false; // no start padding at reverse read loggings
                }
                else
                {
                    // end position to length
                    pos = m_ecuconfig.reverseread ? memoryend - logsize : 0;
                    // Reverse logs get a buffer of the full memory size with the data at its end;
                    // normal logs get a buffer exactly as long as the data. Example: memoryend
                    // 1000 and logsize 300 give start 700 and end 1000 when reversed, start 0 and
                    // end 300 otherwise.
                    memoryend = m_ecuconfig.reverseread ? memoryend : logsize;
                }

                // The log must fit in the file after the header, the setup block and the length
                // field.
                if ((logsize < 0) || (inStream.Length < (32L + setupsize + 4 + logsize)) || (pos < 0))
                {
                    m_txtConfigurationErrors.Add(strings.txtErrCfgInvalidLoggedSize);
                    throw new ApplicationException(m_txtConfigurationErrors.Last());
                }

                // logdata spans memoryend bytes; the bytes before the start index stay zero.
                byte[] logdata = new byte[memoryend];
                inStream.Read(logdata, pos, logsize);

                inStream.Close();

                // Any error recorded so far, including ones from earlier calls on this instance,
                // makes the load fail with the first message.
                if(m_txtConfigurationErrors.Count > 0)
                {
                    throw new ApplicationException(m_txtConfigurationErrors.First());
                }

                return (dumpdata: logdata,
                        datastart: pos,
                        dataend: memoryend,
                        reverseread: m_ecuconfig.reverseread,
                        dumpStart: dumpStart);
            }
            catch (FileNotFoundException fnf)
            {
                // ApplicationExceptions thrown above are not caught by these handlers and reach
                // the caller unchanged.
                logDebugMsg("dump file " + dumpfile + " not found\n\n " + fnf.Message);
                throw new ApplicationException(strings.txtErrCfgDumpFileNotFound + " \"" + dumpfile + "\": " + fnf.Message);
            }
            catch (IOException ex)
            {
                logDebugMsg("failed to get access to dump file " + dumpfile + ": " + ex.Message);
                throw new ApplicationException(strings.txtErrFileAccess + " " + dumpfile + "\n\n " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the register setup block that LoadECUConfigSetup parses: 24 fixed bytes, then
        /// maxchannels big-endian addresses, with the spare words written into the 8 bytes the
        /// loader skips. maxchannels above 64 runs past chList and throws.
        /// </summary>
        public byte[] SaveECUConfigSetup(int maxchannels)
        {
            byte[] setupbuffer = new byte[ECUCONFIG_SETUP_SIZE + 2 * maxchannels];

            Int32 pos = 0; // register frame offset

            setupbuffer[pos] = (byte)m_ecuconfig.triggerMode;
            pos++;
            setupbuffer[pos] = m_ecuconfig.delayLogTime;
            pos++;

            BinaryPrimitives.WriteInt16BigEndian(setupbuffer.AsSpan(pos, 2), m_ecuconfig.triggerAddrIndex);
            pos += 2;
            BinaryPrimitives.WriteInt16BigEndian(setupbuffer.AsSpan(pos, 2), m_ecuconfig.triggerLow);
            pos += 2;
            BinaryPrimitives.WriteInt16BigEndian(setupbuffer.AsSpan(pos, 2), m_ecuconfig.triggerHigh);
            pos += 2;

            BinaryPrimitives.WriteUInt16BigEndian(setupbuffer.AsSpan(pos, 2), m_ecuconfig.spareLog1);
            pos += 2;
            BinaryPrimitives.WriteUInt16BigEndian(setupbuffer.AsSpan(pos, 2), m_ecuconfig.spareLog2);
            pos += 2;
            BinaryPrimitives.WriteUInt16BigEndian(setupbuffer.AsSpan(pos, 2), m_ecuconfig.spareLog3);
            pos += 2;
            BinaryPrimitives.WriteUInt16BigEndian(setupbuffer.AsSpan(pos, 2), m_ecuconfig.spareLog4);
            pos += 2;

            setupbuffer[pos] = m_ecuconfig.f200ChNum;
            pos++;
            setupbuffer[pos] = m_ecuconfig.f100ChNum;
            pos++;
            setupbuffer[pos] = m_ecuconfig.f50ChNum;
            pos++;
            setupbuffer[pos] = m_ecuconfig.f25ChNum;
            pos++;
            setupbuffer[pos] = m_ecuconfig.f12ChNum;
            pos++;
            setupbuffer[pos] = m_ecuconfig.f6ChNum;
            pos++;
            setupbuffer[pos] = m_ecuconfig.f3ChNum;
            pos++;
            setupbuffer[pos] = m_ecuconfig.f1ChNum;
            pos++;

            for (int i = 0; i < maxchannels; i++)
            {
                BinaryPrimitives.WriteInt16BigEndian(setupbuffer.AsSpan(pos, 2), m_ecuconfig.chList[i]);
                pos += 2;
            }

            return setupbuffer;
        }

        /// <summary>
        /// Builds the register channel table of size bytes plus a 2-byte big-endian checksum, the
        /// layout LoadECUConfigChannelInfo reads. size must be at least GetChannelCount() × 55, and
        /// dataInfo must hold a record for every counted channel.
        /// </summary>
        public byte[] SaveECUConfigChannelInfo(int size, int maxchannels)
        {
            byte[] i_str;

            byte[] infobuffer = new byte[size + 2];

            int pos = 0;

            UInt32 channel_word;

            for (uint i = 0; i < GetChannelCount(); i++)
            {
                i_str = m_encoding.GetBytes(m_ecuconfig.dataInfo[i].name);
                // A name longer than 16 bytes keeps its first 15 and ends in '~', so a 20-byte
                // name becomes 15 bytes plus '~'; a name of exactly 16 bytes is copied with no
                // NUL.
                if (i_str.Length > 16)
                {
                    for (int j = 0; j < 15; j++)
                    {
                        infobuffer[pos] = i_str[j];
                        pos++;
                    }
                    infobuffer[pos] = (byte)'~';
                    pos++;
                }
                else
                {
                    for (int j = 0; j < i_str.Length; j++)
                    {
                        infobuffer[pos] = i_str[j];
                        pos++;
                    }
                    for (int j = i_str.Length; j < 16; j++)
                    {
                        infobuffer[pos] = 0;
                        pos++;
                    }
                }

                i_str = m_encoding.GetBytes(m_ecuconfig.dataInfo[i].unit);
                // Units follow the same rule with an 8-byte width, so a 9-byte unit keeps 7 bytes
                // and '~'.
                if (i_str.Length > 8)
                {
                    for (int j = 0; j < 7; j++)
                    {
                        infobuffer[pos] = i_str[j];
                        pos++;
                    }
                    infobuffer[pos] = (byte)'~';
                    pos++;
                }
                else
                {
                    for (int j = 0; j < i_str.Length; j++)
                    {
                        infobuffer[pos] = i_str[j];
                        pos++;
                    }
                    for (int j = i_str.Length; j < 8; j++)
                    {
                        infobuffer[pos] = 0;
                        pos++;
                    }
                }

                infobuffer[pos] = m_ecuconfig.dataInfo[i].size;
                pos++;
                infobuffer[pos] = (byte)(m_ecuconfig.dataInfo[i].complement2 == true ? 1 : 0);
                pos++;
                infobuffer[pos] = (byte)m_ecuconfig.dataInfo[i].channelType;
                pos++;

                // The float's bits are taken unchanged as a 32-bit word and written little-endian,
                // the reverse of the loader.
                channel_word = BitConverter.ToUInt32(BitConverter.GetBytes(m_ecuconfig.dataInfo[i].gain1), 0);
                BinaryPrimitives.WriteUInt32LittleEndian(infobuffer.AsSpan(pos, 4), channel_word);
                pos += 4;
                channel_word = BitConverter.ToUInt32(BitConverter.GetBytes(m_ecuconfig.dataInfo[i].offset1), 0);
                BinaryPrimitives.WriteUInt32LittleEndian(infobuffer.AsSpan(pos, 4), channel_word);
                pos += 4;
                channel_word = BitConverter.ToUInt32(BitConverter.GetBytes(m_ecuconfig.dataInfo[i].gain2), 0);
                BinaryPrimitives.WriteUInt32LittleEndian(infobuffer.AsSpan(pos, 4), channel_word);
                pos += 4;
                channel_word = BitConverter.ToUInt32(BitConverter.GetBytes(m_ecuconfig.dataInfo[i].offset2), 0);
                BinaryPrimitives.WriteUInt32LittleEndian(infobuffer.AsSpan(pos, 4), channel_word);
                pos += 4;

                infobuffer[pos] = m_ecuconfig.dataInfo[i].decimals;
                pos++;
                infobuffer[pos] = (byte)(m_ecuconfig.dataInfo[i].zeroflag == true ? 1 : 0);
                pos++;
                BinaryPrimitives.WriteUInt32LittleEndian(infobuffer.AsSpan(pos, 4), m_ecuconfig.dataInfo[i].zeroconst);
                pos += 4;

                BinaryPrimitives.WriteInt16LittleEndian(infobuffer.AsSpan(pos, 2), m_ecuconfig.dataInfo[i].addr);
                pos += 2;
                BinaryPrimitives.WriteUInt16LittleEndian(infobuffer.AsSpan(pos, 2), m_ecuconfig.dataInfo[i].selPeriodSampling);
                pos += 2;
                BinaryPrimitives.WriteUInt16LittleEndian(infobuffer.AsSpan(pos, 2), m_ecuconfig.dataInfo[i].maxPeriodSampling);
                pos += 2;
            }

            // The new array is already zero; this loop only advances pos to size.
            for (; pos < size; pos++)
            {
                infobuffer[pos] = 0;
            }

            // calculate checksum
            UInt16 chksum = 0;

            // Same sum as the check in LoadECUConfigChannelInfo, over the setup fields,
            // maxchannels chList entries and the size bytes of the table, so a block built here
            // passes that check while chList entries past maxchannels are 0. The result is also
            // kept in m_ecuconfig.checksum.
            chksum += (UInt16)m_ecuconfig.triggerMode;
            chksum += m_ecuconfig.delayLogTime;
            chksum += (UInt16)m_ecuconfig.triggerAddrIndex;
            chksum += (UInt16)m_ecuconfig.triggerLow;
            chksum += (UInt16)m_ecuconfig.triggerHigh;
            chksum += m_ecuconfig.spareLog1;
            chksum += m_ecuconfig.spareLog2;
            chksum += m_ecuconfig.spareLog3;
            chksum += m_ecuconfig.spareLog4;
            chksum += m_ecuconfig.f200ChNum;
            chksum += m_ecuconfig.f100ChNum;
            chksum += m_ecuconfig.f50ChNum;
            chksum += m_ecuconfig.f25ChNum;
            chksum += m_ecuconfig.f12ChNum;
            chksum += m_ecuconfig.f6ChNum;
            chksum += m_ecuconfig.f3ChNum;
            chksum += m_ecuconfig.f1ChNum;
            for (int i = 0; i < maxchannels; i++)
                chksum += (UInt16)m_ecuconfig.chList[i];
            for (int i = 0; i < size; i++)
                chksum += infobuffer[i];

            m_ecuconfig.checksum = chksum;
            BinaryPrimitives.WriteUInt16BigEndian(infobuffer.AsSpan(size, 2), m_ecuconfig.checksum);

            return infobuffer;
        }

        /// <summary>
        /// Builds the dump's setup block, the part LoadECUConfigDump reads after the 32-byte file
        /// header, with the same field order and little-endian checksum. The buffer uses the
        /// 340-byte region sized for 64 channels, so with fewer channels the tables end earlier and
        /// the bytes after the checksum stay zero.
        /// </summary>
        public byte[] SaveECUConfigDump(int maxchannels)
        {
            var ecubuffer = new byte[ECUCONFIG_HEADER_SIZE + ECUCONFIG_LAPS_SIZE + ECUCONFIG_DUMP_FLASHSIZE + ECUCONFIG_DUMP_SETUPSIZE +
                                     maxchannels * ECUCONFIG_CHANNELINFO_SIZE + 2];
            byte[] i_str;
            UInt32 i;

            int pos = 0;

            i_str = m_encoding.GetBytes(m_ecuconfig.logRelSw);
            for (int j = 0; j < i_str.Length; j++)
            {
                ecubuffer[pos] = i_str[j];
                pos++;
            }
            for (int j = i_str.Length; j < 32; j++)
            {
                ecubuffer[pos] = 0;
                pos++;
            }
            // The stamp written is the current UTC second count, not the loaded dateTime, in 6
            // little-endian bytes.
            var dateTime = (Int64)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
            for (int j = 0; j < 6; j++)
            {
                ecubuffer[pos] = (byte)((dateTime >> (j * 8)) & 0xffL);
                pos++;
            }

            ecubuffer[pos] = m_ecuconfig.lap;
            pos++;
            ecubuffer[pos] = m_ecuconfig.absoluteLap;
            pos++;
            ecubuffer[pos] = m_ecuconfig.absoluteRun;
            pos++;
            ecubuffer[pos] = m_ecuconfig.spareLap;
            pos++;
            // Only min(absoluteLap, 207) times are written; the remaining slots are zero, so the
            // lap table keeps its full 207 slots.
            int laptimes = m_ecuconfig.absoluteLap < ECUCONFIG_MAX_LAPS ? m_ecuconfig.absoluteLap : ECUCONFIG_MAX_LAPS;
            for (int j = 0; j < laptimes; j++)
            {
                BinaryPrimitives.WriteUInt32LittleEndian(ecubuffer.AsSpan(pos, 4), m_ecuconfig.lapTimes[j]);
                pos += 4;
            }
            for (int j = laptimes; j < ECUCONFIG_MAX_LAPS; j++)
            {
                BinaryPrimitives.WriteUInt32LittleEndian(ecubuffer.AsSpan(pos, 4), 0);
                pos += 4;
            }

            BinaryPrimitives.WriteUInt32LittleEndian(ecubuffer.AsSpan(pos, 4), m_ecuconfig.flashEnd);
            pos += 4;
            BinaryPrimitives.WriteUInt32LittleEndian(ecubuffer.AsSpan(pos, 4), m_ecuconfig.flashBegin);
            pos += 4;
            ecubuffer[pos] = m_ecuconfig.stopLoggerReq;
            pos++;

            // spare
            for (int j = 0; j < 5; j++)
            {
                ecubuffer[pos] = 0;
                pos++;
            }

            // calculate checksum from here
            int chkstart = pos;

            // From here every byte up to the checksum is summed, matching chkstart in the loader.
            ecubuffer[pos] = (byte)m_ecuconfig.triggerMode;
            pos++;
            ecubuffer[pos] = m_ecuconfig.delayLogTime;
            pos++;
            BinaryPrimitives.WriteInt16LittleEndian(ecubuffer.AsSpan(pos, 2), m_ecuconfig.triggerAddrIndex);
            pos += 2;
            // Thresholds are widened to 4 signed bytes; the loader cuts them back to 16 bits.
            BinaryPrimitives.WriteInt32LittleEndian(ecubuffer.AsSpan(pos, 4), m_ecuconfig.triggerLow);
            pos += 4;
            BinaryPrimitives.WriteInt32LittleEndian(ecubuffer.AsSpan(pos, 4), m_ecuconfig.triggerHigh);
            pos += 4;

            ecubuffer[pos] = m_ecuconfig.f200ChNum;
            pos++;
            ecubuffer[pos] = m_ecuconfig.f100ChNum;
            pos++;
            ecubuffer[pos] = m_ecuconfig.f50ChNum;
            pos++;
            ecubuffer[pos] = m_ecuconfig.f25ChNum;
            pos++;
            ecubuffer[pos] = m_ecuconfig.f12ChNum;
            pos++;
            ecubuffer[pos] = m_ecuconfig.f6ChNum;
            pos++;
            ecubuffer[pos] = m_ecuconfig.f3ChNum;
            pos++;
            ecubuffer[pos] = m_ecuconfig.f1ChNum;
            pos++;

            // Addresses go out as 4 big-endian bytes, sign-extended by the cast, so −1 becomes
            // 0xFFFFFFFF; unused slots up to maxchannels are written as 0.
            for (i = 0; i < GetChannelCount(); i++)
            {
                // WTF: there's place for 32-bit channel address
                BinaryPrimitives.WriteUInt32BigEndian(ecubuffer.AsSpan(pos, 4), (UInt32)m_ecuconfig.chList[i]);
                pos += 4;
            }
            for (i = (uint)GetChannelCount(); i < maxchannels; i++)
            {
                BinaryPrimitives.WriteUInt32BigEndian(ecubuffer.AsSpan(pos, 4), 0);
                pos += 4;
            }

            // Size table, one byte per slot; the loader only traces it.
            for (i = 0; i < GetChannelCount(); i++)
            {
                ecubuffer[pos] = m_ecuconfig.dataInfo[i].size;
                pos++;
            }
            for (i = (uint)GetChannelCount(); i < maxchannels; i++)
            {
                ecubuffer[pos] = 0;
                pos++;
            }

            for (i = 0; i < GetChannelCount(); i++)
            {
                BinaryPrimitives.WriteUInt16LittleEndian(ecubuffer.AsSpan(pos, 2), m_ecuconfig.dataInfo[i].maxPeriodSampling);
                pos += 2;
                BinaryPrimitives.WriteUInt16LittleEndian(ecubuffer.AsSpan(pos, 2), m_ecuconfig.dataInfo[i].selPeriodSampling);
                pos += 2;

                // Packs decimals into the low 4 bits with complement2 as 0x10 and zeroflag as
                // 0x20, then a zero pad byte; decimals 2 with both flags gives 0x32.
                ecubuffer[pos] = (byte)((m_ecuconfig.dataInfo[i].decimals & 0x0f) |
                                       (m_ecuconfig.dataInfo[i].complement2 ? 0x10 : 0x00) |
                                       (m_ecuconfig.dataInfo[i].zeroflag ? 0x20 : 0x00));
                pos++;
                ecubuffer[pos] = 0;
                pos++;

                BinaryPrimitives.WriteUInt32LittleEndian(ecubuffer.AsSpan(pos, 4), m_ecuconfig.dataInfo[i].zeroconst);
                pos += 4;
                BinaryPrimitives.WriteUInt32LittleEndian(ecubuffer.AsSpan(pos, 4), BitConverter.ToUInt32(BitConverter.GetBytes(m_ecuconfig.dataInfo[i].gain1), 0));
                pos += 4;
                BinaryPrimitives.WriteUInt32LittleEndian(ecubuffer.AsSpan(pos, 4), BitConverter.ToUInt32(BitConverter.GetBytes(m_ecuconfig.dataInfo[i].offset1), 0));
                pos += 4;
                BinaryPrimitives.WriteUInt32LittleEndian(ecubuffer.AsSpan(pos, 4), BitConverter.ToUInt32(BitConverter.GetBytes(m_ecuconfig.dataInfo[i].gain2), 0));
                pos += 4;
                BinaryPrimitives.WriteUInt32LittleEndian(ecubuffer.AsSpan(pos, 4), BitConverter.ToUInt32(BitConverter.GetBytes(m_ecuconfig.dataInfo[i].offset2), 0));
                pos += 4;

                // Names and units are cut or zero-padded to 16 and 8 bytes.
                i_str = m_encoding.GetBytes(m_ecuconfig.dataInfo[i].name);
                for (int j = 0; j < i_str.Length && j < 16; j++)
                {
                    ecubuffer[pos] = i_str[j];
                    pos++;
                }
                for (int j = i_str.Length; j < 16; j++)
                {
                    ecubuffer[pos] = 0;
                    pos++;
                }

                i_str = m_encoding.GetBytes(m_ecuconfig.dataInfo[i].unit);
                for (int j = 0; j < i_str.Length && j < 8; j++)
                {
                    ecubuffer[pos] = i_str[j];
                    pos++;
                }
                for (int j = i_str.Length; j < 8; j++)
                {
                    ecubuffer[pos] = 0x00;
                    pos++;
                }

                // WTF: 32-bit for address
                BinaryPrimitives.WriteUInt32LittleEndian(ecubuffer.AsSpan(pos, 4), (UInt32)m_ecuconfig.dataInfo[i].addr);
                pos += 4;

                ecubuffer[pos] = m_ecuconfig.dataInfo[i].size;
                pos += 1;
            }
            // Unused slots get 55 zero bytes each, so pos reaches the checksum position the loader
            // expects.
            for (i = (uint)GetChannelCount(); i < maxchannels; i++)
            {
                for (int j = 0; j < ECUCONFIG_CHANNELINFO_SIZE; j++)
                {
                    ecubuffer[pos] = 0;
                    pos++;
                }
            }

            // Byte sum modulo 65536 over the checksummed region, written little-endian.
            UInt16 chksum = 0;
            for (int j = chkstart; j < pos; j++)
            {
                chksum += ecubuffer[j];
            }
            BinaryPrimitives.WriteUInt16LittleEndian(ecubuffer.AsSpan(pos, 2), chksum);
            pos += 2;

            return ecubuffer;
        }

        public string GetFirmwareName()
        {
            return m_ecuconfig.logRelSw;
        }

        /// <summary>
        /// Returns the live list itself, so callers see later additions and can clear it.
        /// </summary>
        public List<string> GetConfigurationErrors()
        {
            return m_txtConfigurationErrors;
        }

        /// <summary>
        /// Sum of the eight group counts; it is also the number of leading slots in dataInfo and
        /// chList that hold channels.
        /// </summary>
        public int GetChannelCount()
        {
            return m_ecuconfig.f200ChNum + m_ecuconfig.f100ChNum + m_ecuconfig.f50ChNum +
                    m_ecuconfig.f25ChNum + m_ecuconfig.f12ChNum + m_ecuconfig.f6ChNum +
                    m_ecuconfig.f3ChNum + m_ecuconfig.f1ChNum;
        }

        /// <summary>
        /// No range check: channel must be 0 to 63 or the array access throws.
        /// </summary>
        public Int16 GetChannelAddress(int channel)
        {
            return m_ecuconfig.chList[channel];
        }

        /// <summary>
        /// Changes address and size of an existing record only; chList is not updated, and the slot
        /// must not be null.
        /// </summary>
        public void SetDataInfoTableChannel(int channel, short address, byte size)
        {
            m_ecuconfig.dataInfo[channel].addr = address;
            m_ecuconfig.dataInfo[channel].size = size;
        }

        /// <summary>
        /// Indexes of 64 or more give null; lower ones may also be null or hold records past the
        /// channel count.
        /// </summary>
        public datainfo_t GetChannelInfo(int index)
        {
            return index < ECUCONFIG_MAX_CHANNELS ? m_ecuconfig.dataInfo[index] : null;
        }

        /// <summary>
        /// Inserts the channel at the end of its group, chosen by selPeriodSampling: up to 5 goes
        /// to 200 Hz, then limits 10, 20, 40, 80, 160 and 320 pick the next groups, and larger
        /// values go to 1 Hz. Later entries shift up one slot in both dataInfo and chList. Returns
        /// false when 64 channels exist. The object itself is stored, so later changes to it show
        /// in the table.
        /// </summary>
        public bool AddChannel(datainfo_t channel)
        {
            if (GetChannelCount() >= CECUConfiguration.ECUCONFIG_MAX_CHANNELS)
            {
                return false;
            }

            int pos = GetChannelCount();

            if (channel.selPeriodSampling <= 5)
            {
                // Example: with f200ChNum 2 and f100ChNum 1, pos starts at 3; the slot at 2 moves
                // to 3, the new channel lands at 2 and f200ChNum becomes 3.
                for (; pos > m_ecuconfig.f200ChNum; pos--)
                {
                    m_ecuconfig.dataInfo[pos] = m_ecuconfig.dataInfo[pos - 1];
                    m_ecuconfig.chList[pos] = m_ecuconfig.chList[pos - 1];
                }
                m_ecuconfig.dataInfo[pos] = channel;
                m_ecuconfig.chList[pos] = channel.addr;
                m_ecuconfig.f200ChNum++;
            }
            else if (channel.selPeriodSampling <= 10)
            {
                // The lower bound is the end of the 100 Hz group; with the counts above, a period
                // of 8 lands at slot 3 and moves nothing.
                for (; pos > (m_ecuconfig.f100ChNum + m_ecuconfig.f200ChNum); pos--)
                {
                    m_ecuconfig.dataInfo[pos] = m_ecuconfig.dataInfo[pos - 1];
                    m_ecuconfig.chList[pos] = m_ecuconfig.chList[pos - 1];
                }
                m_ecuconfig.dataInfo[pos] = channel;
                m_ecuconfig.chList[pos] = channel.addr;
                m_ecuconfig.f100ChNum++;
            }
            else if (channel.selPeriodSampling <= 20)
            {
                for (; pos > (m_ecuconfig.f50ChNum + m_ecuconfig.f100ChNum + m_ecuconfig.f200ChNum); pos--)
                {
                    m_ecuconfig.dataInfo[pos] = m_ecuconfig.dataInfo[pos - 1];
                    m_ecuconfig.chList[pos] = m_ecuconfig.chList[pos - 1];
                }
                m_ecuconfig.dataInfo[pos] = channel;
                m_ecuconfig.chList[pos] = channel.addr;
                m_ecuconfig.f50ChNum++;
            }
            else if (channel.selPeriodSampling <= 40)
            {
                for (; pos > (m_ecuconfig.f25ChNum + m_ecuconfig.f50ChNum + m_ecuconfig.f100ChNum + m_ecuconfig.f200ChNum); pos--)
                {
                    m_ecuconfig.dataInfo[pos] = m_ecuconfig.dataInfo[pos - 1];
                    m_ecuconfig.chList[pos] = m_ecuconfig.chList[pos - 1];
                }
                m_ecuconfig.dataInfo[pos] = channel;
                m_ecuconfig.chList[pos] = channel.addr;
                m_ecuconfig.f25ChNum++;
            }
            else if (channel.selPeriodSampling <= 80)
            {
                for (; pos > (m_ecuconfig.f12ChNum + m_ecuconfig.f25ChNum + m_ecuconfig.f50ChNum + m_ecuconfig.f100ChNum + m_ecuconfig.f200ChNum); pos--)
                {
                    m_ecuconfig.dataInfo[pos] = m_ecuconfig.dataInfo[pos - 1];
                    m_ecuconfig.chList[pos] = m_ecuconfig.chList[pos - 1];
                }
                m_ecuconfig.dataInfo[pos] = channel;
                m_ecuconfig.chList[pos] = channel.addr;
                m_ecuconfig.f12ChNum++;
            }
            else if (channel.selPeriodSampling <= 160)
            {
                for (; pos > (m_ecuconfig.f6ChNum + m_ecuconfig.f12ChNum + m_ecuconfig.f25ChNum + m_ecuconfig.f50ChNum + m_ecuconfig.f100ChNum + m_ecuconfig.f200ChNum); pos--)
                {
                    m_ecuconfig.dataInfo[pos] = m_ecuconfig.dataInfo[pos - 1];
                    m_ecuconfig.chList[pos] = m_ecuconfig.chList[pos - 1];
                }
                m_ecuconfig.dataInfo[pos] = channel;
                m_ecuconfig.chList[pos] = channel.addr;
                m_ecuconfig.f6ChNum++;
            }
            else if (channel.selPeriodSampling <= 320)
            {
                for (; pos > (m_ecuconfig.f3ChNum + m_ecuconfig.f6ChNum + m_ecuconfig.f12ChNum + m_ecuconfig.f25ChNum + m_ecuconfig.f50ChNum + m_ecuconfig.f100ChNum + m_ecuconfig.f200ChNum); pos--)
                {
                    m_ecuconfig.dataInfo[pos] = m_ecuconfig.dataInfo[pos - 1];
                    m_ecuconfig.chList[pos] = m_ecuconfig.chList[pos - 1];
                }
                m_ecuconfig.dataInfo[pos] = channel;
                m_ecuconfig.chList[pos] = channel.addr;
                m_ecuconfig.f3ChNum++;
            }
            else
            {
                for (; pos > (m_ecuconfig.f1ChNum + m_ecuconfig.f3ChNum + m_ecuconfig.f6ChNum + m_ecuconfig.f12ChNum + m_ecuconfig.f25ChNum + m_ecuconfig.f50ChNum + m_ecuconfig.f100ChNum + m_ecuconfig.f200ChNum); pos--)
                {
                    m_ecuconfig.dataInfo[pos] = m_ecuconfig.dataInfo[pos - 1];
                    m_ecuconfig.chList[pos] = m_ecuconfig.chList[pos - 1];
                }
                m_ecuconfig.dataInfo[pos] = channel;
                m_ecuconfig.chList[pos] = channel.addr;
                m_ecuconfig.f1ChNum++;
            }

            logDebugMsg(string.Format("{0} (200Hz) {1} (100Hz) {2} (50Hz) {3} (25Hz) {4} (12Hz) {5} (6Hz) {6} (3Hz) {7} (1Hz)", m_ecuconfig.f200ChNum, m_ecuconfig.f100ChNum,
                                                                                                                               m_ecuconfig.f50ChNum, m_ecuconfig.f25ChNum,
                                                                                                                               m_ecuconfig.f12ChNum, m_ecuconfig.f6ChNum,
                                                                                                                               m_ecuconfig.f3ChNum, m_ecuconfig.f1ChNum));
            logDebugMsg("channel table:");
            for (pos = 0; pos < GetChannelCount(); pos++)
            {
                logDebugMsg(string.Format("pos {0}: name: {1} addr: {2}, size: {3}", pos, m_ecuconfig.dataInfo[pos].name, m_ecuconfig.dataInfo[pos].addr, m_ecuconfig.dataInfo[pos].size));
            }
            return true;
        }

        /// <summary>
        /// In channel mode the thresholds are turned into raw values by inverting the channel
        /// scaling: raw = (v·offset2 − offset1) / (gain1 − v·gain2), plus 0.5 and truncated by the
        /// short cast. With gain1 0.5, offset1 0, gain2 0 and offset2 1, a threshold of 20.3 gives
        /// 40.6 + 0.5, stored as 41. Any other mode clears the address and thresholds.
        /// </summary>
        public void SetTrigger(triggermode_t mode, int channelAddress = 0, float lowThreshold = 0.0f, float highThreshold = 0.0f)
        {
            if (mode == triggermode_t.channel)
            {
                // The address is stored even when no channel matches; mode, thresholds and
                // triggerIndex then keep their old values.
                m_ecuconfig.triggerAddrIndex = (short)channelAddress;
                // convert volts to raws
                for (int i = 0; i < GetChannelCount(); i++)
                {
                    if (m_ecuconfig.dataInfo[i].addr == m_ecuconfig.triggerAddrIndex)
                    {
                        datainfo_t chinfo = m_ecuconfig.dataInfo[i];

                        m_ecuconfig.triggerMode = triggermode_t.channel;
                        m_ecuconfig.triggerIndex = i;
                        m_ecuconfig.triggerLow = (short)((lowThreshold * chinfo.offset2 - chinfo.offset1) /
                                                         (chinfo.gain1 - lowThreshold * chinfo.gain2) + 0.5f);
                        m_ecuconfig.triggerHigh = (short)((highThreshold * chinfo.offset2 - chinfo.offset1) /
                                                          (chinfo.gain1 - highThreshold * chinfo.gain2) + 0.5f);

                        break;
                    }
                }
            }
            else
            {
                m_ecuconfig.triggerMode = mode;
                m_ecuconfig.triggerIndex = -1;
                m_ecuconfig.triggerAddrIndex = 0;
                m_ecuconfig.triggerLow = 0;
                m_ecuconfig.triggerHigh = 0;
            }
        }

        public triggermode_t GetTriggerMode()
        {
            return m_ecuconfig.triggerMode;
        }

        /// <summary>
        /// Applies the channel scaling to the raw low threshold: raw 40 with gain1 0.5, offset1 0,
        /// gain2 0 and offset2 1 returns 20. Returns 0 while no trigger slot is found.
        /// </summary>
        public float GetTriggerLowThreshold()
        {
            if (m_ecuconfig.triggerIndex == -1)
                return 0.0f;

            datainfo_t ch = m_ecuconfig.dataInfo[m_ecuconfig.triggerIndex];

            return (ch.gain1 * m_ecuconfig.triggerLow + ch.offset1) /
                   (ch.gain2 * m_ecuconfig.triggerLow + ch.offset2);
        }

        /// <summary>
        /// Same formula applied to the raw high threshold.
        /// </summary>
        public float GetTriggerHighThreshold()
        {
            if (m_ecuconfig.triggerIndex == -1)
                return 0.0f;

            datainfo_t ch = m_ecuconfig.dataInfo[m_ecuconfig.triggerIndex];

            return (ch.gain1 * m_ecuconfig.triggerHigh + ch.offset1) /
                   (ch.gain2 * m_ecuconfig.triggerHigh + ch.offset2);
        }

        public Int16 GetTriggerChannelAddress()
        {
            return m_ecuconfig.triggerAddrIndex;
        }

        /// <summary>
        /// Stored in tenths as the loaders trace it, so 25 is shown as 2.5.
        /// </summary>
        public void SetLoggerStopDelay(byte delay)
        {
            m_ecuconfig.delayLogTime = delay;
        }

        public byte GetLoggerStopDelay()
        {
            return m_ecuconfig.delayLogTime;
        }

        /// <summary>
        /// Splits the lap times into runs: a run is a block of non-zero times closed by a zero,
        /// looking only at slots below min(absoluteLap, 207). Each entry is startTime + lapTime × 5 (200 / 40
        /// in integer math), where startTime is the last entry of the previous run. Example:
        /// absoluteLap 5 and times 100, 200, 0, 50, 0 give [[500, 1000], [1250]]. A run with no
        /// zero after it below absoluteLap is not returned.
        /// </summary>
        public uint[][] GetLoggerLapTable()
        {
            // get the number of laps (not including lap 1)
            UInt32 nrofRuns = 0;
            for (int i = 1; i < m_ecuconfig.absoluteLap && i < ECUCONFIG_MAX_LAPS; i++)
            {
                // A run is counted wherever a non-zero time is followed by a zero, which sizes the
                // outer array.
                if ((m_ecuconfig.lapTimes[i - 1] != 0) && (m_ecuconfig.lapTimes[i] == 0))
                {
                    nrofRuns++;
                }
            }

            // now get the individual lap times
            UInt32[][] s = new UInt32[nrofRuns][];

            var lapTable = new uint[nrofRuns][];

            uint sCnt = 0;
            // Slot 0 is counted here because the loop below starts at 1.
            uint lapInRun = (uint)(m_ecuconfig.lapTimes[0] != 0 ? 1 : 0);
            uint startTime = 0;

            // calculate start times in samples: 200 Hz = 5 ms intervals
            for (UInt32 i = 1; i < m_ecuconfig.absoluteLap && i < ECUCONFIG_MAX_LAPS; i++)
            {
                if (m_ecuconfig.lapTimes[i] != 0)
                {
                    lapInRun++;
                }
                else if (lapInRun > 0)
                {
                    s[sCnt] = new UInt32[lapInRun];
                    for (UInt32 j = 0; j < lapInRun; j++)
                    {
                        // i − lapInRun is the run's first slot, so j walks the run in order.
                        s[sCnt][j] = startTime + m_ecuconfig.lapTimes[i - lapInRun + j] * (200 / 40);
                    }

                    startTime = s[sCnt][lapInRun - 1];

                    lapTable[sCnt] = s[sCnt];

                    sCnt++;
                    lapInRun = 0;
                }
            }

            return lapTable;
        }

    }
}
