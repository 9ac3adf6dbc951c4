/*
 * Holds a logger channel configuration in memory, reads and writes it as a big-endian binary file,
 * and keeps per-interval bookkeeping used to size log frames. LoadConfigurationFile parses into a
 * fresh configfile_t, collecting every error, and commits the result and the bucket counters only
 * when none occurred; SaveConfigurationFile writes the same layout back. Each channel sits in one
 * of eight sampling-interval buckets from 5 to 640 ms, and after loading the class changes a
 * channel's size or interval only by taking it out with RemoveChannelSelectedSpeed and placing it
 * again with AddChannelSelectedSpeed. Many accessors index the non-zeroflag ("selected") or
 * zeroflag ("offset-correctable") subset rather than table positions.
 */
using System;
using System.IO;
using System.Buffers.Binary;
using System.Windows.Forms;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace ECULogger
{
    /// <summary>
    /// Instances are created with a trace writer and then filled by LoadConfigurationFile, by
    /// AddChannel or by the setters, and read back through index-based getters. Most methods that
    /// change persisted content set m_bModified, which a successful load, a save and
    /// SetAsUnmodified clear again.
    /// </summary>
    internal class CConfigurationFile
    {
        /// <summary>
        /// One logged value: where to read it (databaseIndex, or a RAM address for ELF devices),
        /// how many bytes it has, how often it is sampled and how its raw integer becomes a
        /// physical value. The scaling used throughout the class is scaled = (gain1*raw + offset1)
        /// / (gain2*raw + offset2); for example gain1 0.1, offset1 0, gain2 0, offset2 1 turns raw
        /// 250 into 25.0.
        /// </summary>
        internal class channelinfo_t
        {
            public UInt32 databaseIndex;	// index in metric_wp_channels_t
            public UInt32 channelSize;  //1,2,4 bytes
            /// <summary>
            /// Loaded from the file only for ELF devices; for other device types
            /// LoadConfigurationFile sets UInt32.MaxValue and SaveConfigurationFile writes
            /// databaseIndex into this slot instead. AddChannel uses it together with factoryName
            /// as the duplicate key for ELF devices.
            /// </summary>
            public UInt32 channelAddress;  //ELF only: raw RAM address
            /// <summary>
            /// Raised to at least 5 ms on load; within this class it is only stored and saved,
            /// because bucket placement relies on selectedSpeed alone.
            /// </summary>
            public UInt32 typicalSpeed;	// msec
            /// <summary>
            /// After LoadConfigurationFile or any of the class's update methods it is one of 5, 10,
            /// 20, 40, 80, 160, 320 or 640, because those paths round it to a bucket value; the
            /// thresholds 7, 15, 30, 60, 120, 240 and 480 used for bucket lookup lie between these
            /// values.
            /// </summary>
            public UInt32 selectedSpeed; // msec
            /// <summary>
            /// Decides the raw range used for min, max and thresholds: decimalsigned values are
            /// treated as two's-complement integers, any other type as unsigned. In the file the
            /// type occupies bits 8 to 15 of a 32-bit word.
            /// </summary>
            public channeltype_t channelType;
            public float gain1;  // scaling: gain1
            public float offset1;  // scaling: offset1
            public float gain2;  // scaling: gain2
            public float offset2;  // scaling: offset2
            /// <summary>
            /// Set means the channel is offset-correctable; such channels form the subset addressed
            /// by the OffsetCorr methods, all others form the selected subset.
            /// configfile_t.nrOfOffsetCorrChannels counts the set flags.
            /// </summary>
            public bool zeroflag;
            /// <summary>
            /// Raw unscaled zero point, written by UpdateOffsetCorrChannelZeroConst through the
            /// inverse scaling formula and reset to 0 when the channel moves back to the selected
            /// subset.
            /// </summary>
            public UInt32 zeroconst;
            /// <summary>
            /// Compared with the same field of existing channels in AddChannel to reject
            /// duplicates; saved as a length-prefixed UTF-16 big-endian string.
            /// </summary>
            public String factoryName;
            public String unit;
            /// <summary>
            /// Also the first part of the tag channelName_databaseIndex that links the trigger
            /// channel to the file header, so renaming a channel or changing its databaseIndex
            /// changes the tag that is saved.
            /// </summary>
            public String channelName;
            public String channelDescription;
            /// <summary>
            /// Computed once on load from the raw limits of the channel's type and size; a 2-byte
            /// decimalsigned channel with gain1 0.1, offset1 0, gain2 0, offset2 1 gets min -3276.8
            /// and max 3276.7. Neither value is saved, and the update methods in this class do not
            /// recompute them.
            /// </summary>
            public float min;   // scaled
            public float max;  // scaled
            public String channelNotes;  // user notes

            /// <summary>
            /// For a decimalsigned channel this holds the two's-complement bit pattern of the raw
            /// value, so -32768 is stored as 0xFFFF8000 and readers cast it back to Int32.
            /// UpdateTriggerChannel copies this value into the header threshold when the channel
            /// becomes the trigger.
            /// </summary>
            public UInt32 thresholdlow;  // raw unscaled value
            public UInt32 thresholdhigh;  // raw unscaled value
            /// <summary>
            /// LoadConfigurationFile and UpdateTriggerChannel set it on at most one channel; the
            /// sort and remove methods rebuild triggerIndex by searching for this flag, because
            /// list positions change under them.
            /// </summary>
            public bool isTrigger;  // trigger flag
        }
        /// <summary>
        /// Everything persisted in the configuration file, plus triggerIndex and
        /// nrOfOffsetCorrChannels, which are derived from the channels on load and kept in step by
        /// the editing methods.
        /// </summary>
        internal class configfile_t
        {
            /// <summary>
            /// Selects the file layout: only elf adds the ELF name to the header and keeps
            /// per-channel addresses on load.
            /// </summary>
            public configfile_device_t deviceType;
            public String elfName;
            /// <summary>
            /// Stored as one byte; LoadConfigurationFile rejects values not defined in
            /// triggermode_t, and removing the trigger channel resets it to continous.
            /// </summary>
            public triggermode_t triggerMode;
            public byte stopLoggingDelay; // in steps of 0.1 s
            public UInt32 triggerThresholdLow; // raw unscaled value
            public UInt32 triggerThresholdHigh; // raw unscaled value
            /// <summary>
            /// The initial capacity of 64 matches the channel limit enforced by
            /// LoadConfigurationFile and AddChannel. The sort methods replace this list with a new
            /// one built by ToList, so a reference to the old list no longer reflects the
            /// configuration after sorting.
            /// </summary>
            public List<channelinfo_t> channeltable;
            public Int32 triggerIndex; // <0 wenn kein Trigger ausgewählt wurde
            /// <summary>
            /// Number of channels with zeroflag set; GetNrOfSelectedChannels subtracts it from the
            /// table count, so it has to change together with every zeroflag change, add and
            /// remove.
            /// </summary>
            public Int32 nrOfOffsetCorrChannels;

            /// <summary>
            /// Defaults are an ELF device with an empty name, trigger disabled, a stop delay of 5
            /// steps (0.5 s), zero thresholds, an empty channel list and no trigger channel.
            /// </summary>
            public configfile_t()
            {
                this.deviceType = configfile_device_t.elf;
                this.elfName = "";
                this.triggerMode = triggermode_t.disabled;
                this.stopLoggingDelay = 5;
                this.triggerThresholdLow = 0;
                this.triggerThresholdHigh = 0;
                this.channeltable = new List<CConfigurationFile.channelinfo_t>(64);
                this.triggerIndex = -1;
                this.nrOfOffsetCorrChannels = 0;
            }
        }

        /// <summary>
        /// Current committed configuration; LoadConfigurationFile replaces it only after a parse
        /// without errors.
        /// </summary>
        private configfile_t m_configdata;
        /// <summary>
        /// Set by edits and cleared by setDefaults, a successful load, a save and SetAsUnmodified.
        /// </summary>
        private bool m_bModified;
        /// <summary>
        /// Per-bucket channel counts named by rate: 200Hz holds 5 ms channels, 100Hz 10 ms, 50Hz 20
        /// ms, 25Hz 40 ms, 12Hz 80 ms, 6Hz 160 ms, 3Hz 320 ms and 1Hz 640 ms. Each must equal the
        /// number of channels whose selectedSpeed falls in that bucket, or the frame calculations
        /// below go wrong.
        /// </summary>
        private int m_cnt200Hz;
        private int m_cnt100Hz;
        private int m_cnt50Hz;
        private int m_cnt25Hz;
        private int m_cnt12Hz;
        private int m_cnt6Hz;
        private int m_cnt3Hz;
        private int m_cnt1Hz;
        /// <summary>
        /// Per-bucket sums of channelSize in bytes, kept in step with the counts;
        /// AddChannelSelectedSpeed and IsConfigurationValid compare them with a size limit, and
        /// GetLogFrameSize weights them into a frame size.
        /// </summary>
        private UInt32 m_size200Hz;
        private UInt32 m_size100Hz;
        private UInt32 m_size50Hz;
        private UInt32 m_size25Hz;
        private UInt32 m_size12Hz;
        private UInt32 m_size6Hz;
        private UInt32 m_size3Hz;
        private UInt32 m_size1Hz;
        /// <summary>
        /// Jagged table set and read by the caller; only its total element count is derived here,
        /// and it is neither loaded nor saved by this class.
        /// </summary>
        private UInt32[][] laptable;
        /// <summary>
        /// Set and read by the caller only; it is not part of the saved file.
        /// </summary>
        private String firmwarename;
        /// <summary>
        /// Writer used by logDebugMsg; load and the two remove methods log through it, so it has to
        /// be non-null before they run or WriteLine throws.
        /// </summary>
        private StreamWriter m_trace;

        /// <summary>
        /// Writes one line to the trace writer given to the constructor, with no buffering or
        /// filtering of its own.
        /// </summary>
        private void logDebugMsg(string msg)
        {
            m_trace.WriteLine(msg);
        }

        /// <summary>
        /// Resetting first needs no tracing, so it can run before the writer is stored.
        /// </summary>
        public CConfigurationFile(StreamWriter tracefile)
        {
            setDefaults();
            m_trace = tracefile;
        }


        /// <summary>
        /// Replaces the configuration with a fresh configfile_t, empties every bucket counter and
        /// the lap table, and clears the modified flag. LoadConfigurationFile calls it first, so a
        /// failed load leaves this default state rather than the previous configuration.
        /// </summary>
        public void setDefaults()
        {
            this.m_configdata = new configfile_t();
            this.m_bModified = false;
            this.m_cnt200Hz = 0;
            this.m_size200Hz = 0;
            this.m_cnt100Hz = 0;
            this.m_size100Hz = 0;
            this.m_cnt50Hz = 0;
            this.m_size50Hz = 0;
            this.m_cnt25Hz = 0;
            this.m_size25Hz = 0;
            this.m_cnt12Hz = 0;
            this.m_size12Hz = 0;
            this.m_cnt6Hz = 0;
            this.m_size6Hz = 0;
            this.m_cnt3Hz = 0;
            this.m_size3Hz = 0;
            this.m_cnt1Hz = 0;
            this.m_size1Hz = 0;
            this.laptable = new UInt32[0][];
        }


        /// <summary>
        /// Parses the whole file into local state and commits it only when no error was found. Each
        /// field is checked against the file length before it is read; a missing or invalid field
        /// appends an error message, yet the read position still moves by the field's size, so
        /// later fields keep their expected offsets and one pass can report every problem. On any
        /// error all messages go to the trace and the first is thrown as ApplicationException.
        /// </summary>
        public void LoadConfigurationFile(String configfile)
        {
            int flength;
            configfile_t loadedconfig = new configfile_t();
            List<String> errors = new List<String>();
            Int32 lentmp;
            String chstr;
            String tagstr;
            int nrok = 0;
            // Bucket counters built up while parsing and copied to the members only when the whole
            // file is valid, so a failed load never leaves partial counts.
            int cnt200Hz = 0;
            UInt32 size200Hz = 0;
            int cnt100Hz = 0;
            UInt32 size100Hz = 0;
            int cnt50Hz = 0;
            UInt32 size50Hz = 0;
            int cnt25Hz = 0;
            UInt32 size25Hz = 0;
            int cnt12Hz = 0;
            UInt32 size12Hz = 0;
            int cnt6Hz = 0;
            UInt32 size6Hz = 0;
            int cnt3Hz = 0;
            UInt32 size3Hz = 0;
            int cnt1Hz = 0;
            UInt32 size1Hz = 0;
            // Read position in filedata; it advances even when a field fails validation.
            int fileindex = 0;

            // Resetting before the file is opened means any exception below, including one from
            // File.OpenRead, leaves the object in its default state.
            setDefaults();
            using FileStream fconfig = File.OpenRead(configfile);
            // An empty file cannot hold even the device type byte, so it is rejected at once with
            // an exception instead of a collected error.
            if (fconfig.Length < 1)
            {
                this.logDebugMsg(string.Format("error size of {0} bytes from the config file: {1}", fconfig.Length, configfile));
                throw new System.ApplicationException(strings.txtErrCfgFileEmpty);
            }
            flength = (int)fconfig.Length;

            // The file is read into memory with a single Read call and the parser then works only
            // on this array.
            byte[] filedata = new byte[flength];
            nrok = fconfig.Read(filedata, 0, flength);
            // A short read is thrown immediately rather than retried or collected with the other
            // errors.
            if (nrok != fconfig.Length)
            {
                this.logDebugMsg(string.Format("error read only {0} out of {1} bytes of data from the config file: {2}", nrok, flength, configfile));
                throw new System.ApplicationException(String.Format("{0} {1}/{2} bytes", strings.txtErrCfgFileLen, nrok, flength));
            }
            else
            {
                this.logDebugMsg(string.Format("successfully read {0} bytes of data from the config file: {1}", nrok, configfile));
            }
            fconfig.Close();

            // Header byte 0 is the device type. Enum.IsDefined rejects bytes that match no
            // configfile_device_t member, and in that case the constructor default elf stays in
            // loadedconfig.
            if ((fileindex + 1) > flength)
            {
                errors.Add(strings.txtErrCfgFileDevTypeLen);
            }
            else if (!Enum.IsDefined(typeof(configfile_device_t), (int)filedata[fileindex]))
            {
                errors.Add(string.Format("{0} {1}", strings.txtErrCfgFileDevTypeInvalid, filedata[fileindex]));
            }
            else
            {
                // The cast runs only after Enum.IsDefined succeeded, so deviceType never holds an
                // undefined value here.
                loadedconfig.deviceType = (configfile_device_t)filedata[fileindex];
                this.logDebugMsg(string.Format("    device type: {0}", loadedconfig.deviceType));
            }
            // The byte is consumed whether or not it was valid, keeping every later offset fixed.
            fileindex++;

            // Only ELF files carry a name here: a 4-byte big-endian byte count followed by that
            // many bytes of UTF-16 big-endian text, so a count of 10 holds a 5-character name. A
            // rejected device type keeps the elf default and so this field is still expected.
            if (loadedconfig.deviceType == configfile_device_t.elf)
            {
                if ((fileindex + 4) > flength)
                {
                    errors.Add(strings.txtErrCfgFileElfNameSizeLen);
                    // Skipping the 4 missing length bytes keeps fileindex consistent; every later
                    // length check then fails as well and adds its own error.
                    fileindex += 4;
                }
                else
                {
                    // The count is read as signed and compared with the bytes that remain before
                    // any text is decoded.
                    lentmp = BinaryPrimitives.ReadInt32BigEndian(new ReadOnlySpan<byte>(filedata, fileindex, 4));
                    fileindex += 4;
                    if ((fileindex + lentmp) > flength)
                    {
                        errors.Add(strings.txtErrCfgFileElfNameLen);
                    }
                    else
                    {

                        // Decodes UTF-16 big-endian; the result length is compared with lentmp /
                        // 2, two bytes per character, to detect a decode whose length does not
                        // match the byte count.
                        loadedconfig.elfName = Encoding.BigEndianUnicode.GetString(filedata, fileindex, lentmp);
                        if (loadedconfig.elfName == null)
                        {
                            errors.Add(strings.txtErrCfgFileElfNameFormat);
                        }
                        else if (loadedconfig.elfName.Length != (lentmp / 2))
                        {
                            errors.Add(strings.txtErrCfgFileElfNameTransl);
                        }
                        else
                        {
                            this.logDebugMsg("    elf name: " + loadedconfig.elfName);
                        }
                    }
                    // Advances past the name bytes even when they did not fit, so a bad length
                    // pushes the later reads past the end and those fields report missing data.
                    fileindex += lentmp;
                }
            }
            else
            {
                // Non-ELF devices have no name field in the file, so nothing is consumed here.
                loadedconfig.elfName = "";
            }



            // Trigger mode byte, validated against triggermode_t in the same way as the device
            // type.
            if ((fileindex + 1) > flength)
            {
                errors.Add(strings.txtErrCfgFileTriggerModeLen);
            }
            else if (!Enum.IsDefined(typeof(triggermode_t), (int)filedata[fileindex]))
            {
                errors.Add(string.Format("{0} {1}", strings.txtErrCfgTriggerModeInvalid, filedata[fileindex]));
            }
            else
            {
                loadedconfig.triggerMode = (triggermode_t)filedata[fileindex];
                this.logDebugMsg(string.Format("    trigger mode: {0}", loadedconfig.triggerMode));
            }
            fileindex++;

            // Stop-logging delay byte in tenths of a second; any value 0 to 255 is accepted, and 5
            // is traced as 0.50 sec.
            if ((fileindex + 1) > flength)
            {
                errors.Add(strings.txtErrCfgFileDelayLen);
            }
            else
            {
                loadedconfig.stopLoggingDelay = (filedata[fileindex]);
                this.logDebugMsg(string.Format("    start/stop delay: {0:0.00} sec", loadedconfig.stopLoggingDelay / 10.0));
            }
            fileindex++;

            // Trigger tag: the channelName_databaseIndex string of the trigger channel, or empty
            // when none was saved. It is matched against each channel's tag below to rebuild
            // triggerIndex; when it cannot be read it stays empty.
            if ((fileindex + 4) > flength)
            {
                errors.Add(strings.txtErrCfgFileTriggerTagSizeLen);
                tagstr = "";
                fileindex += 4;
            }
            else
            {
                lentmp = BinaryPrimitives.ReadInt32BigEndian(new ReadOnlySpan<byte>(filedata, fileindex, 4));
                fileindex += 4;
                if ((fileindex + lentmp) > flength)
                {
                    errors.Add(strings.txtErrCfgFileTriggerTagLen);
                    tagstr = "";
                }
                else
                {
                    tagstr = Encoding.BigEndianUnicode.GetString(filedata, fileindex, lentmp);
                    if (tagstr == null)
                    {
                        tagstr = "";
                        errors.Add(strings.txtErrCfgFileTriggerTagFormat);
                    }
                    else if (tagstr.Length != (lentmp / 2))
                    {
                        errors.Add(strings.txtErrCfgFileTriggerTagTransl);
                    }
                    else
                    {
                        this.logDebugMsg("    channel tag: " + tagstr);
                    }
                }
                fileindex += lentmp;
            }



            // Raw thresholds are unsigned 32-bit words; for a signed trigger channel they hold
            // two's-complement patterns that the getters cast back to Int32.
            if ((fileindex + 4) > flength)
            {
                errors.Add(strings.txtErrCfgThresLowLen);
            }
            else
            {
                loadedconfig.triggerThresholdLow = BinaryPrimitives.ReadUInt32BigEndian(new ReadOnlySpan<byte>(filedata, fileindex, 4));
                this.logDebugMsg(string.Format("    triggerThresholdLow(unscaled): {0}", loadedconfig.triggerThresholdLow));
            }
            fileindex += 4;


            if ((fileindex + 4) > flength)
            {
                errors.Add(strings.txtErrCfgThresHighLen);
            }
            else
            {
                loadedconfig.triggerThresholdHigh = BinaryPrimitives.ReadUInt32BigEndian(new ReadOnlySpan<byte>(filedata, fileindex, 4));
                this.logDebugMsg(string.Format("    triggerThresholdHigh(unscaled): {0}", loadedconfig.triggerThresholdHigh));
            }
            fileindex += 4;



            // Channel count. More than 64 is reported and clamped so the loop stays bounded, which
            // still fails the load; a missing count leaves nr at 0, and since the loop compares a
            // UInt32 with an Int32 as long values a negative count also reads no channels.
            Int32 nr = 0;
            if ((fileindex + 4) > flength)
            {
                errors.Add(strings.txtErrCfgNrChannelsLen);
            }
            else
            {
                nr = BinaryPrimitives.ReadInt32BigEndian(new ReadOnlySpan<byte>(filedata, fileindex, 4));
                if (nr > 64)
                {
                    errors.Add(strings.txtErrCfgNrChannelsInvalid);
                    nr = 64;
                }
                this.logDebugMsg(string.Format("    nrOfChannels: {0}", nr));
            }
            fileindex += 4;

            // Recounted from the channels' zero flags below.
            loadedconfig.nrOfOffsetCorrChannels = 0;
            // Each record has this order: database index, size, address, typical interval,
            // selected interval, type word, gain1, offset1, gain2, offset2 (each a 4-byte
            // big-endian word), a zero flag byte, the zero constant word, one byte that is
            // skipped, then the length-prefixed strings factory name, unit, name, description and
            // tag.
            for (UInt32 i = 0; i < nr; i++)
            {
                channelinfo_t loadedchannel = new channelinfo_t();
                loadedchannel.channelNotes = "";

                // Collects a one-line trace summary of the record, where XXX marks a field that
                // could not be read.
                string strdescr = string.Format("    ch{0}", i + 1);


                if ((fileindex + 4) > flength)
                {
                    errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgDbIndexLen));
                    strdescr += ", TabIndex: XXX";
                }
                else
                {
                    loadedchannel.databaseIndex = BinaryPrimitives.ReadUInt32BigEndian(new ReadOnlySpan<byte>(filedata, fileindex, 4));
                    strdescr += string.Format(", TabIndex: {0}", loadedchannel.databaseIndex);
                }
                fileindex += 4;

                if ((fileindex + 4) > flength)
                {
                    errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgSizeLen));
                    strdescr += ", Ch size: XXX bytes";
                }
                else
                {
                    loadedchannel.channelSize = BinaryPrimitives.ReadUInt32BigEndian(new ReadOnlySpan<byte>(filedata, fileindex, 4));
                    strdescr += string.Format(", Ch size: {0} bytes", loadedchannel.channelSize);
                }
                fileindex += 4;

                if ((fileindex + 4) > flength)
                {
                    errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgAddrLen));
                    strdescr += ", addr: XXX";
                }
                else
                {
                    // Only ELF channels keep the stored address; for other devices the word is
                    // still consumed but replaced by UInt32.MaxValue.
                    if (loadedconfig.deviceType == configfile_device_t.elf)
                    {
                        loadedchannel.channelAddress = BinaryPrimitives.ReadUInt32BigEndian(new ReadOnlySpan<byte>(filedata, fileindex, 4));
                    }
                    else
                    {
                        loadedchannel.channelAddress = UInt32.MaxValue;
                    }
                    strdescr += string.Format(", addr: 0x{0:x8}", loadedchannel.channelAddress);
                }
                fileindex += 4;

                if ((fileindex + 4) > flength)
                {
                    errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgTypSpeedLen));
                    strdescr += ", Typ Interval: XXX msec";
                }
                else
                {
                    loadedchannel.typicalSpeed = BinaryPrimitives.ReadUInt32BigEndian(new ReadOnlySpan<byte>(filedata, fileindex, 4));
                    // Typical intervals below 5 ms are raised to 5, the fastest interval this
                    // class uses.
                    if (loadedchannel.typicalSpeed < 5)
                    {
                        loadedchannel.typicalSpeed = 5;
                    }
                    strdescr += string.Format(", Typ Interval: {0} msec", loadedchannel.typicalSpeed);
                }
                fileindex += 4;

                if ((fileindex + 4) > flength)
                {
                    errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgSpeedLen));
                    strdescr += ", Sel Interval: XXX msec";
                }
                else
                {
                    // The stored interval is rounded into one of eight buckets and counted with
                    // the size read above; 12 ms is below 15 and becomes 10 ms in the 100Hz
                    // bucket, while 700 ms reaches the last branch and becomes 640 ms.
                    // RemoveChannelSelectedSpeed, AddChannelSelectedSpeed and the Get*HzChannel
                    // methods use the same thresholds, so all of them must stay identical.
                    loadedchannel.selectedSpeed = BinaryPrimitives.ReadUInt32BigEndian(new ReadOnlySpan<byte>(filedata, fileindex, 4));
                    if (loadedchannel.selectedSpeed < 7)
                    {
                        loadedchannel.selectedSpeed = 5;
                        cnt200Hz++;
                        size200Hz += loadedchannel.channelSize;
                    }
                    else if (loadedchannel.selectedSpeed < 15)
                    {
                        loadedchannel.selectedSpeed = 10;
                        cnt100Hz++;
                        size100Hz += loadedchannel.channelSize;
                    }
                    else if (loadedchannel.selectedSpeed < 30)
                    {
                        loadedchannel.selectedSpeed = 20;
                        cnt50Hz++;
                        size50Hz += loadedchannel.channelSize;
                    }
                    else if (loadedchannel.selectedSpeed < 60)
                    {
                        loadedchannel.selectedSpeed = 40;
                        cnt25Hz++;
                        size25Hz += loadedchannel.channelSize;
                    }
                    else if (loadedchannel.selectedSpeed < 120)
                    {
                        loadedchannel.selectedSpeed = 80;
                        cnt12Hz++;
                        size12Hz += loadedchannel.channelSize;
                    }
                    else if (loadedchannel.selectedSpeed < 240)
                    {
                        loadedchannel.selectedSpeed = 160;
                        cnt6Hz++;
                        size6Hz += loadedchannel.channelSize;
                    }
                    else if (loadedchannel.selectedSpeed < 480)
                    {
                        loadedchannel.selectedSpeed = 320;
                        cnt3Hz++;
                        size3Hz += loadedchannel.channelSize;
                    }
                    else
                    {
                        loadedchannel.selectedSpeed = 640;
                        cnt1Hz++;
                        size1Hz += loadedchannel.channelSize;
                    }
                    strdescr += string.Format(", Sel Interval: {0} msec", loadedchannel.selectedSpeed);
                }
                fileindex += 4;

                if ((fileindex + 4) > flength)
                {
                    errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgChTypeLen));
                    strdescr += ", Ch type: XXX";
                }
                else
                {
                    // The type sits in the second-lowest byte of the word: a stored 0x00000300
                    // gives (0x300 >> 8) & 0xff = 3. SaveConfigurationFile writes the type back
                    // shifted left by 8.
                    UInt32 chtyptmp = (BinaryPrimitives.ReadUInt32BigEndian(new ReadOnlySpan<byte>(filedata, fileindex, 4)) >> 8) & 0xff;
                    if (!Enum.IsDefined(typeof(channeltype_t), (int)chtyptmp))
                    {
                        errors.Add(String.Format("{0} {1}, {2} {3}", strings.txtCh, i + 1, strings.txtErrCfgFileChTypeInvalid, chtyptmp));
                        strdescr += ", Ch type: XXX";
                    }
                    else
                    {
                        loadedchannel.channelType = (channeltype_t)chtyptmp;
                        strdescr += string.Format(", Ch type: {0}", loadedchannel.channelType);
                    }
                }
                fileindex += 4;

                if ((fileindex + 4) > flength)
                {
                    errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgGain1Len));
                    strdescr += ", G1: XXX";
                }
                else
                {
                    UInt32 intnum;
                    intnum = BinaryPrimitives.ReadUInt32BigEndian(new ReadOnlySpan<byte>(filedata, fileindex, 4));
                    // The big-endian word is the IEEE-754 bit pattern of the float; GetBytes and
                    // ToSingle both use machine byte order, so together they reinterpret the bits
                    // without any numeric conversion. The offset and second gain below are read
                    // the same way, and SaveConfigurationFile does the reverse.
                    loadedchannel.gain1 = BitConverter.ToSingle(BitConverter.GetBytes(intnum), 0);
                    strdescr += string.Format(", G1: {0}", loadedchannel.gain1);
                }
                fileindex += 4;


                if ((fileindex + 4) > flength)
                {
                    errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgOffset1Len));
                    strdescr += ", O1: XXX";
                }
                else
                {
                    UInt32 intnum;
                    intnum = BinaryPrimitives.ReadUInt32BigEndian(new ReadOnlySpan<byte>(filedata, fileindex, 4));
                    loadedchannel.offset1 = BitConverter.ToSingle(BitConverter.GetBytes(intnum), 0);
                    strdescr += string.Format(", O1: {0}", loadedchannel.offset1);
                }
                fileindex += 4;


                if ((fileindex + 4) > flength)
                {
                    errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgGain2Len));
                    strdescr += ", G2: XXX";
                }
                else
                {
                    UInt32 intnum;
                    intnum = BinaryPrimitives.ReadUInt32BigEndian(new ReadOnlySpan<byte>(filedata, fileindex, 4));
                    loadedchannel.gain2 = BitConverter.ToSingle(BitConverter.GetBytes(intnum), 0);
                    strdescr += string.Format(", G2: {0}", loadedchannel.gain2);
                }
                fileindex += 4;


                if ((fileindex + 4) > flength)
                {
                    errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgOffset2Len));
                    strdescr += ", O2: XXX";
                }
                else
                {
                    UInt32 intnum;
                    intnum = BinaryPrimitives.ReadUInt32BigEndian(new ReadOnlySpan<byte>(filedata, fileindex, 4));
                    loadedchannel.offset2 = BitConverter.ToSingle(BitConverter.GetBytes(intnum), 0);
                    strdescr += string.Format(", O2: {0}", loadedchannel.offset2);
                }
                fileindex += 4;


                if ((fileindex + 1) > flength)
                {
                    errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgZeroFlgLen));
                    strdescr += ", zero: XXX";
                }
                else
                {
                    // Only the byte value 1 sets the zero flag; any other value means the channel
                    // is not offset-correctable.
                    if (filedata[fileindex] == 1)
                    {
                        loadedchannel.zeroflag = true;
                        loadedconfig.nrOfOffsetCorrChannels++;
                        strdescr += ", zero: yes";
                    }
                    else
                    {
                        loadedchannel.zeroflag = false;
                        strdescr += ", zero: no";
                    }
                }
                fileindex++;


                if ((fileindex + 4) > flength)
                {
                    errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgZeroConstLen));
                    strdescr += "    zeroconst(unscaled) : XXX";
                }
                else
                {
                    // The raw zero constant is kept whatever the zero flag says.
                    loadedchannel.zeroconst = BinaryPrimitives.ReadUInt32BigEndian(new ReadOnlySpan<byte>(filedata, fileindex, 4));
                    strdescr += string.Format("    zeroconst(unscaled) : {0}", loadedchannel.zeroconst);
                }
                fileindex += 4;

                // One byte after the zero constant is skipped without being read;
                // SaveConfigurationFile writes the value 1 there.
                fileindex++;

                // Factory name, with the same length-prefix checks as the ELF name. If the prefix
                // itself is missing lentmp is zeroed and the 4 prefix bytes are still skipped; if
                // the text does not fit the name is left empty.
                if ((fileindex + 4) > flength)
                {
                    errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgFileFactorySizeLen));
                    strdescr += ", factoryName: XXX";
                    lentmp = 0;
                    fileindex += 4;
                }
                else
                {
                    lentmp = BinaryPrimitives.ReadInt32BigEndian(new ReadOnlySpan<byte>(filedata, fileindex, 4));
                    fileindex += 4;
                    if ((fileindex + lentmp) > flength)
                    {
                        errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgFileFactoryLen));
                        loadedchannel.factoryName = "";
                        strdescr += ", factoryName: XXX";
                    }
                    else
                    {

                        loadedchannel.factoryName = Encoding.BigEndianUnicode.GetString(filedata, fileindex, lentmp);
                        if (loadedchannel.factoryName == null)
                        {
                            errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgFileFactoryFormat));
                            loadedchannel.factoryName = "";
                            strdescr += ", factoryName: XXX";
                        }
                        else if (loadedchannel.factoryName.Length != (lentmp / 2))
                        {
                            errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgFileFactoryTransl));
                            strdescr += ", factoryName: XXX";
                        }
                        else
                        {
                            strdescr += ", factoryName: " + loadedchannel.factoryName;
                        }
                    }
                    fileindex += lentmp;
                }

                // Unit string, read with the same length-prefix pattern as the factory name.
                if ((fileindex + 4) > flength)
                {
                    errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgFileUnitSizeLen));
                    strdescr += ", unit: XXX";
                    lentmp = 0;
                    fileindex += 4;
                }
                else
                {
                    lentmp = BinaryPrimitives.ReadInt32BigEndian(new ReadOnlySpan<byte>(filedata, fileindex, 4));
                    fileindex += 4;
                    if ((fileindex + lentmp) > flength)
                    {
                        errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgFileUnitLen));
                        loadedchannel.unit = "";
                        strdescr += ", unit: XXX";
                    }
                    else
                    {
                        loadedchannel.unit = Encoding.BigEndianUnicode.GetString(filedata, fileindex, lentmp);
                        if (loadedchannel.unit == null)
                        {
                            errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgFileUnitFormat));
                            loadedchannel.unit = "";
                            strdescr += ", unit: XXX";
                        }
                        else if (loadedchannel.unit.Length != (lentmp / 2))
                        {
                            errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgFileUnitTransl));
                            strdescr += ", unit: XXX";
                        }
                        else
                        {
                            strdescr += ", unit: " + loadedchannel.unit;
                        }
                    }
                    fileindex += lentmp;
                }

                // Channel name, read with the same pattern; it is also part of the tag that
                // SaveConfigurationFile rebuilds.
                if ((fileindex + 4) > flength)
                {
                    errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgFileNameSizeLen));
                    strdescr += ", name: XXX";
                    lentmp = 0;
                    fileindex += 4;
                }
                else
                {
                    lentmp = BinaryPrimitives.ReadInt32BigEndian(new ReadOnlySpan<byte>(filedata, fileindex, 4));
                    fileindex += 4;
                    if ((fileindex + lentmp) > flength)
                    {
                        errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgFileNameLen));
                        loadedchannel.channelName = "";
                        strdescr += ", name: XXX";
                    }
                    else
                    {
                        loadedchannel.channelName = Encoding.BigEndianUnicode.GetString(filedata, fileindex, lentmp);
                        if (loadedchannel.channelName == null)
                        {
                            errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgFileNameFormat));
                            loadedchannel.channelName = "";
                            strdescr += ", name: XXX";
                        }
                        else if (loadedchannel.channelName.Length != (lentmp / 2))
                        {
                            errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgFileNameTransl));
                            strdescr += ", name: XXX";
                        }
                        else
                        {
                            strdescr += ", name: " + loadedchannel.channelName;
                        }
                    }
                    fileindex += lentmp;
                }

                // Channel description, read with the same pattern.
                if ((fileindex + 4) > flength)
                {
                    errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgFileDescSizeLen));
                    strdescr += ", desc: XXX";
                    lentmp = 0;
                    fileindex += 4;
                }
                else
                {
                    lentmp = BinaryPrimitives.ReadInt32BigEndian(new ReadOnlySpan<byte>(filedata, fileindex, 4));
                    fileindex += 4;
                    if ((fileindex + lentmp) > flength)
                    {
                        errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgFileDescLen));
                        loadedchannel.channelDescription = "";
                        strdescr += ", desc: XXX";
                    }
                    else
                    {
                        loadedchannel.channelDescription = Encoding.BigEndianUnicode.GetString(filedata, fileindex, lentmp);
                        if (loadedchannel.channelDescription == null)
                        {
                            errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgFileDescFormat));
                            loadedchannel.channelDescription = "";
                            strdescr += ", desc: XXX";
                        }
                        else if (loadedchannel.channelDescription.Length != (lentmp / 2))
                        {
                            errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgFileDescTransl));
                            strdescr += ", desc: XXX";
                        }
                        else
                        {
                            strdescr += ", desc: " + loadedchannel.channelDescription;
                        }
                    }
                    fileindex += lentmp;
                }

                // The per-channel tag is kept only in chstr for matching against the header tag;
                // it is not stored on the channel, because SaveConfigurationFile rebuilds it from
                // channelName and databaseIndex.
                if ((fileindex + 4) > flength)
                {
                    errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgFileTagSizeLen));
                    chstr = "";
                    strdescr += ", tag: XXX";
                    fileindex += 4;
                }
                else
                {
                    lentmp = BinaryPrimitives.ReadInt32BigEndian(new ReadOnlySpan<byte>(filedata, fileindex, 4));
                    fileindex += 4;
                    if ((fileindex + lentmp) > flength)
                    {
                        errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgFileTagLen));
                        chstr = "";
                        strdescr += ", tag: XXX";
                    }
                    else
                    {
                        chstr = Encoding.BigEndianUnicode.GetString(filedata, fileindex, lentmp);
                        if (chstr == null)
                        {
                            chstr = "";
                            errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgFileTagFormat));
                            strdescr += ", tag: XXX";
                        }
                        else if (chstr.Length != (lentmp / 2))
                        {
                            errors.Add(String.Format("{0} {1}, {2}", strings.txtCh, i + 1, strings.txtErrCfgFileTagTransl));
                            strdescr += ", tag: XXX";
                        }
                        else
                        {

                            strdescr += ", tag: " + chstr;
                        }
                    }
                    fileindex += lentmp;
                }

                // The first channel whose tag equals the header tag becomes the trigger; later
                // matches are ignored because triggerIndex is no longer negative. Header tag
                // rpm_12, for instance, matches the channel named rpm with databaseIndex 12.
                if (tagstr.Equals(chstr) && (loadedconfig.triggerIndex<0))
                {
                    loadedchannel.isTrigger = true;
                    loadedconfig.triggerIndex = (int)i;
                }
                // The trigger channel takes the header thresholds, any other channel gets the full
                // raw range of its type, so it has usable values if UpdateTriggerChannel later
                // makes it the trigger. min and max are the scaled values at the raw limits.
                if (loadedchannel.channelType == channeltype_t.decimalsigned)
                {
                    if (loadedconfig.triggerIndex == i)
                    {
                        loadedchannel.thresholdlow = loadedconfig.triggerThresholdLow;
                    }
                    else
                    {
                        // The signed lower limit -32768 (2- or 4-byte channels) or -128 (other
                        // sizes) is stored as its two's-complement bit pattern, 0xFFFF8000 for
                        // -32768.
                        loadedchannel.thresholdlow = (UInt32)((loadedchannel.channelSize == 4 || loadedchannel.channelSize == 2) ? -32768 : -128);
                    }
                    float lowlimit = (loadedchannel.channelSize == 4 || loadedchannel.channelSize == 2) ? -32768 : -128;
                    // With gain1 0.1, offset1 0, gain2 0, offset2 1 on a 2-byte channel: min =
                    // (0.1 × -32768 + 0) / (0 × -32768 + 1) = -3276.8.
                    loadedchannel.min = (loadedchannel.gain1 * lowlimit + loadedchannel.offset1) / (loadedchannel.gain2 * lowlimit + loadedchannel.offset2);
                }
                else
                {
                    if (loadedconfig.triggerIndex == i)
                    {
                        loadedchannel.thresholdlow = loadedconfig.triggerThresholdLow;
                    }
                    else
                    {
                        loadedchannel.thresholdlow = 0;
                    }
                    // Unsigned channels start at raw 0, so the scaling formula reduces to offset1
                    // / offset2.
                    loadedchannel.min = loadedchannel.offset1 / loadedchannel.offset2;
                }
                if (loadedchannel.channelType == channeltype_t.decimalsigned)
                {
                    if (loadedconfig.triggerIndex == i)
                    {
                        loadedchannel.thresholdhigh = loadedconfig.triggerThresholdHigh;
                    }
                    else
                    {
                        // 2- and 4-byte signed channels both use the 16-bit upper limit 32767; any
                        // other size uses 127.
                        loadedchannel.thresholdhigh = (UInt32)((loadedchannel.channelSize == 4 || loadedchannel.channelSize == 2) ? 32767 : 127);
                    }
                    float highlimit = (loadedchannel.channelSize == 4 || loadedchannel.channelSize == 2) ? 32767 : 127;
                    loadedchannel.max = (loadedchannel.gain1 * highlimit + loadedchannel.offset1) / (loadedchannel.gain2 * highlimit + loadedchannel.offset2);
                }
                else
                {
                    if (loadedconfig.triggerIndex == i)
                    {
                        loadedchannel.thresholdhigh = loadedconfig.triggerThresholdHigh;
                    }
                    else
                    {
                        // Unsigned channels use the same upper raw limit as signed ones, 32767 for
                        // 2- or 4-byte channels and 127 otherwise; an unsigned 1-byte channel with
                        // gain1 2, offset1 0, gain2 0, offset2 1 therefore gets max 254.
                        loadedchannel.thresholdhigh = (UInt32)((loadedchannel.channelSize == 4 || loadedchannel.channelSize == 2) ? 32767 : 127);
                    }
                    float highlimit = (loadedchannel.channelSize == 4 || loadedchannel.channelSize == 2) ? 32767 : 127;
                    loadedchannel.max = (loadedchannel.gain1 * highlimit + loadedchannel.offset1) / (loadedchannel.gain2 * highlimit + loadedchannel.offset2);
                }

                // The channel is added even when some of its fields failed, but the errors
                // collected for it keep the result from being committed.
                loadedconfig.channeltable.Add(loadedchannel);
                
                this.logDebugMsg(strdescr);
            }

            // All errors go to the trace, while only the first one reaches the caller in the
            // exception message.
            if (errors.Count > 0)
            {
                this.logDebugMsg("config errors:");
                foreach (String er in errors)
                {
                    this.logDebugMsg("    " + er);
                }
                throw new System.ApplicationException(errors[0]);
            }
            else
            {
                // Commit point: the parsed configuration and bucket counters replace the defaults
                // set at the start, and the freshly loaded state counts as unmodified.
                this.m_configdata = loadedconfig;
                this.m_cnt200Hz = cnt200Hz;
                this.m_size200Hz = size200Hz;
                this.m_cnt100Hz = cnt100Hz;
                this.m_size100Hz = size100Hz;
                this.m_cnt50Hz = cnt50Hz;
                this.m_size50Hz = size50Hz;
                this.m_cnt25Hz = cnt25Hz;
                this.m_size25Hz = size25Hz;
                this.m_cnt12Hz = cnt12Hz;
                this.m_size12Hz = size12Hz;
                this.m_cnt6Hz = cnt6Hz;
                this.m_size6Hz = size6Hz;
                this.m_cnt3Hz = cnt3Hz;
                this.m_size3Hz = size3Hz;
                this.m_cnt1Hz = cnt1Hz;
                this.m_size1Hz = size1Hz;

                this.m_bModified = false;
            }
        }

        /// <summary>
        /// Writes the configuration in the layout LoadConfigurationFile reads: multi-byte integers
        /// big-endian, strings as a 4-byte byte count followed by UTF-16 big-endian text, and the
        /// trigger and channel tags rebuilt from channelName and databaseIndex. The modified flag
        /// is cleared after the last write.
        /// </summary>
        public void SaveConfigurationFile(String configfile)
        {

            // Scratch buffer reused for every field; single-byte fields use only its first
            // element.
            byte[] word32 = new byte[4];
            channelinfo_t channel;
            using FileStream fconfig = File.OpenWrite(configfile);
            
            word32[0] = (byte)this.m_configdata.deviceType;
            fconfig.Write(word32, 0, 1);
            // The name is written only for ELF devices, matching the reader; its byte count is two
            // per character, so a name of 8 characters is prefixed with 16.
            if (this.m_configdata.deviceType == configfile_device_t.elf)
            {
                BinaryPrimitives.WriteInt32BigEndian(word32, this.m_configdata.elfName.Length * 2);
                fconfig.Write(word32, 0, 4);
                fconfig.Write(Encoding.BigEndianUnicode.GetBytes(this.m_configdata.elfName), 0, this.m_configdata.elfName.Length * 2);
            }

            word32[0] = (byte)this.m_configdata.triggerMode;
            fconfig.Write(word32, 0, 1);
            word32[0] = this.m_configdata.stopLoggingDelay;
            fconfig.Write(word32, 0, 1);

            // The trigger tag is rebuilt rather than stored, so channel rpm with databaseIndex 12
            // gives rpm_12; an empty tag is written when triggerIndex is negative.
            String chtag;
            if (this.m_configdata.triggerIndex < 0)
            {
                chtag = "";
            }
            else
            {
                channel = this.m_configdata.channeltable[this.m_configdata.triggerIndex];
                chtag = channel.channelName + "_" + channel.databaseIndex;
            }
            BinaryPrimitives.WriteInt32BigEndian(word32, chtag.Length * 2);
            fconfig.Write(word32, 0, 4);
            fconfig.Write(Encoding.BigEndianUnicode.GetBytes(chtag), 0, chtag.Length * 2);

            BinaryPrimitives.WriteUInt32BigEndian(word32, this.m_configdata.triggerThresholdLow);
            fconfig.Write(word32, 0, 4);
            BinaryPrimitives.WriteUInt32BigEndian(word32, this.m_configdata.triggerThresholdHigh);
            fconfig.Write(word32, 0, 4);

            // The count is the current table size; the loader rejects counts above 64.
            BinaryPrimitives.WriteInt32BigEndian(word32, this.m_configdata.channeltable.Count);
            fconfig.Write(word32, 0, 4);
            

            foreach (channelinfo_t chan in this.m_configdata.channeltable)
            {
                BinaryPrimitives.WriteUInt32BigEndian(word32, chan.databaseIndex);
                fconfig.Write(word32, 0, 4);

                BinaryPrimitives.WriteUInt32BigEndian(word32, chan.channelSize);
                fconfig.Write(word32, 0, 4);

                // For non-ELF devices the address slot holds databaseIndex; the loader ignores the
                // word for those devices and substitutes UInt32.MaxValue.
                if (this.m_configdata.deviceType == configfile_device_t.elf)
                {
                    BinaryPrimitives.WriteUInt32BigEndian(word32, chan.channelAddress);
                }
                else
                {
                    BinaryPrimitives.WriteUInt32BigEndian(word32, chan.databaseIndex);
                }
                fconfig.Write(word32, 0, 4);

                BinaryPrimitives.WriteUInt32BigEndian(word32, chan.typicalSpeed);
                fconfig.Write(word32, 0, 4);

                BinaryPrimitives.WriteUInt32BigEndian(word32, chan.selectedSpeed);
                fconfig.Write(word32, 0, 4);

                // The type goes into bits 8 to 15, where LoadConfigurationFile extracts it.
                BinaryPrimitives.WriteUInt32BigEndian(word32, ((UInt32)chan.channelType) << 8);
                fconfig.Write(word32, 0, 4);

                // Each float is written as its IEEE-754 bit pattern in big-endian order, the
                // reverse of the reinterpretation on load.
                BinaryPrimitives.WriteUInt32BigEndian(word32, BitConverter.ToUInt32(BitConverter.GetBytes(chan.gain1), 0));
                fconfig.Write(word32, 0, 4);

                BinaryPrimitives.WriteUInt32BigEndian(word32, BitConverter.ToUInt32(BitConverter.GetBytes(chan.offset1), 0));
                fconfig.Write(word32, 0, 4);

                BinaryPrimitives.WriteUInt32BigEndian(word32, BitConverter.ToUInt32(BitConverter.GetBytes(chan.gain2), 0));
                fconfig.Write(word32, 0, 4);

                BinaryPrimitives.WriteUInt32BigEndian(word32, BitConverter.ToUInt32(BitConverter.GetBytes(chan.offset2), 0));
                fconfig.Write(word32, 0, 4);

                word32[0] = (byte)(chan.zeroflag ? 1 : 0);
                fconfig.Write(word32, 0, 1);

                BinaryPrimitives.WriteUInt32BigEndian(word32, chan.zeroconst);
                fconfig.Write(word32, 0, 4);

                // Fills the byte that LoadConfigurationFile skips after the zero constant.
                word32[0] = 1;
                fconfig.Write(word32, 0, 1);

                BinaryPrimitives.WriteInt32BigEndian(word32, chan.factoryName.Length * 2);
                fconfig.Write(word32, 0, 4);
                fconfig.Write(Encoding.BigEndianUnicode.GetBytes(chan.factoryName), 0, chan.factoryName.Length * 2);

                BinaryPrimitives.WriteInt32BigEndian(word32, chan.unit.Length * 2);
                fconfig.Write(word32, 0, 4);
                fconfig.Write(Encoding.BigEndianUnicode.GetBytes(chan.unit), 0, chan.unit.Length * 2);

                BinaryPrimitives.WriteInt32BigEndian(word32, chan.channelName.Length * 2);
                fconfig.Write(word32, 0, 4);
                fconfig.Write(Encoding.BigEndianUnicode.GetBytes(chan.channelName), 0, chan.channelName.Length * 2);

                BinaryPrimitives.WriteInt32BigEndian(word32, chan.channelDescription.Length * 2);
                fconfig.Write(word32, 0, 4);
                fconfig.Write(Encoding.BigEndianUnicode.GetBytes(chan.channelDescription), 0, chan.channelDescription.Length * 2);

                // Per-channel tag in the same channelName_databaseIndex form as the trigger tag,
                // so the loader can find the trigger channel again.
                String sstr = chan.channelName + "_" + chan.databaseIndex;
                BinaryPrimitives.WriteInt32BigEndian(word32, sstr.Length * 2);
                fconfig.Write(word32, 0, 4);
                fconfig.Write(Encoding.BigEndianUnicode.GetBytes(sstr), 0, sstr.Length * 2);
            }
            fconfig.Close();
            this.m_bModified = false;
        }

        public configfile_device_t GetDeviceType()
        {
            return this.m_configdata.deviceType;
        }

        /// <summary>
        /// Switching to elf stores the given name or an empty one, and switching to any other type
        /// stores statictable and clears the name. With the type unchanged, a non-null name
        /// replaces the stored one if it differs, while null clears any stored name. The modified
        /// flag is set only when something actually changes, so calling it with statictable on an
        /// unnamed statictable configuration does nothing.
        /// </summary>
        public void SetDeviceType(configfile_device_t type, String elfname = null)
        {
            if (!this.m_configdata.deviceType.Equals(type))
            {
                if (type == configfile_device_t.elf)
                {
                    this.m_configdata.deviceType = configfile_device_t.elf;
                    // A null name becomes empty so that later Equals and Length calls on elfName
                    // have a string to work on.
                    this.m_configdata.elfName = elfname ?? "";
                }
                else
                {
                    this.m_configdata.deviceType = configfile_device_t.statictable;
                    this.m_configdata.elfName = "";
                }
                this.m_bModified = true;
            }
            else if (elfname != null)
            {
                if(!this.m_configdata.elfName.Equals(elfname))
                {
                    this.m_configdata.elfName = elfname;
                    this.m_bModified = true;
                }
            }
            else if(this.m_configdata.elfName.Length != 0)
            {
                // Same type and no name given: a stored name is cleared, which makes null the way
                // to remove it.
                this.m_configdata.elfName = "";
                this.m_bModified = true;
            }
        }

        public String GetElfName()
        {
            return this.m_configdata.elfName;
        }

        public triggermode_t GetTriggerMode()
        {
            return this.m_configdata.triggerMode;
        }

        public void SetTriggerMode(triggermode_t mode)
        {
            // Only a different mode marks the configuration modified.
            if (!this.m_configdata.triggerMode.Equals(mode))
            {
                this.m_configdata.triggerMode = mode;
                this.m_bModified = true;
            }
        }


        /// <summary>
        /// Converts the stored tenths back to seconds, so 12 gives 1.2.
        /// </summary>
        public float GetStopLoggerDelay()
        {
            return (this.m_configdata.stopLoggingDelay / 10.0f);
        }

        /// <summary>
        /// Rounds seconds to the nearest tenth by adding 0.05 before scaling and truncating: 1.23 s
        /// gives (1.28 × 10) = 12.8, stored as 12. Values above 25.5 s clamp to 255 and values
        /// below -0.05 s clamp to 0; true is returned only when clamping happened.
        /// </summary>
        public bool SetStopLoggerDelay(float delay)
        {
            byte del;
            float delf;
            bool res = false;

            delf = (delay + 0.05f) * 10.0f;
            if (delf > 255.0f)
            {
                res = true;
                del = 255;
            }
            else if (delf < 0.0f)
            {
                res = true;
                del = 0;
            }
            else
            {
                del = (byte)delf;
            }

            if (!this.m_configdata.stopLoggingDelay.Equals(del))
            {
                this.m_configdata.stopLoggingDelay = del;
                this.m_bModified = true;
            }
            return res;
        }

        public UInt32[][] GetLapTable()
        {
            // Returns the stored array itself, so changes the caller makes to it change this
            // table.
            return this.laptable;
        }

        /// <summary>
        /// Adds up the lengths of all rows, so rows of 3 and 5 entries give 8.
        /// </summary>
        public UInt32 GetTotalLaps()
        {
            UInt32 c = 0;
            for (UInt32 i = 0; i < this.laptable.Count(); i++)
            {
                c += (UInt32)this.laptable[i].Count();
            }
            return c;
        }

        public void SetLapTable(UInt32[][] table)
        {
            // Keeps the caller's array by reference; setDefaults replaces it with an empty table.
            this.laptable = table;
        }

        public void SetFirmwareName(String name)
        {
            this.firmwarename = name;
        }

        public String GetFirmwareName()
        {
            return this.firmwarename;
        }

        /// <summary>
        /// With no trigger channel the raw header value is returned unchanged. Otherwise it is
        /// scaled with the trigger channel's gains and offsets; for decimalsigned channels the
        /// UInt32 is first reinterpreted as Int32, so a stored 0xFFFF8000 scales as -32768.
        /// </summary>
        public float GetTriggerThresholdLow()
        {
            if (this.m_configdata.triggerIndex < 0)
            {
                return this.m_configdata.triggerThresholdLow;
            }
            else
            {
                channelinfo_t chan = this.m_configdata.channeltable[this.m_configdata.triggerIndex];
                if (chan.channelType == channeltype_t.decimalsigned)
                {
                    return ((chan.gain1*(Int32)this.m_configdata.triggerThresholdLow)+chan.offset1)/((chan.gain2*(Int32)this.m_configdata.triggerThresholdLow)+chan.offset2);
                }
                else
                {
                    return ((chan.gain1 * this.m_configdata.triggerThresholdLow) + chan.offset1) / ((chan.gain2 * this.m_configdata.triggerThresholdLow) + chan.offset2);
                }
            }
        }

        /// <summary>
        /// Turns a scaled threshold into a raw value by solving y = (g1*x + o1) / (g2*x + o2) for
        /// x, which gives x = (y*o2 - o1) / (g1 - y*g2), then adds 0.5 before truncation. With g1
        /// 0.5, o1 0, g2 0, o2 1 a threshold of 100 gives 200.5, stored as 200. Signed results
        /// clamp to -32768..32767, unsigned ones to 0..32767, and true is returned only when
        /// clamping happened.
        /// </summary>
        public bool SetTriggerThresholdLow(float threshold)
        {
            UInt32 tresint;
            float tresfloat;
            bool res = false;

            if (this.m_configdata.triggerIndex < 0)
            {
                // With no trigger channel there is no scaling to invert, so the value is truncated
                // straight to a raw number.
                tresint = (UInt32)threshold;
            }
            else
            {
                channelinfo_t chan = this.m_configdata.channeltable[this.m_configdata.triggerIndex];
                // For negative results the later cast truncates toward zero, so -3.7 + 0.5 = -3.2
                // becomes -3.
                tresfloat = (threshold * chan.offset2 - chan.offset1) / (chan.gain1 - threshold * chan.gain2) + 0.5f;
                if (chan.channelType == channeltype_t.decimalsigned)
                {
                    // These signed bounds apply to every size of decimalsigned channel.
                    if (tresfloat > 32767.0f)
                    {
                        res = true;
                        tresint = 32767;
                    }
                    else if (tresfloat < -32768.0f)
                    {
                        res = true;
                        // The lower bound is stored as the two's-complement pattern 0xFFFF8000,
                        // which GetTriggerThresholdLow reads back as -32768.
                        tresint = unchecked((UInt32)(-32768));
                    }
                    else
                    {
                        // Going through Int32 keeps a negative result as its bit pattern instead
                        // of converting the float directly to an unsigned value.
                        tresint = (UInt32)((Int32)tresfloat);
                    }
                }
                else
                {
                    // Unsigned channels clamp to 0..32767 whatever their byte size.
                    if (tresfloat > 32767.0f)
                    {
                        res = true;
                        tresint = 32767;
                    }
                    else if (tresfloat < 0.0f)
                    {
                        res = true;
                        tresint = 0;
                    }
                    else
                    {
                        tresint = (UInt32)tresfloat;
                    }
                }
                // The trigger channel's own threshold is updated too, so UpdateTriggerChannel can
                // restore it after another channel was chosen in between.
                this.m_configdata.channeltable[this.m_configdata.triggerIndex].thresholdlow = tresint;
            }

            // The modified flag is set only when the raw header value actually changes.
            if (!this.m_configdata.triggerThresholdLow.Equals(tresint))
            {
                this.m_configdata.triggerThresholdLow = tresint;
                this.m_bModified = true;
            }

            return res;
        }

        /// <summary>
        /// Same scaling as GetTriggerThresholdLow, applied to the high threshold.
        /// </summary>
        public float GetTriggerThresholdHigh()
        {
            if (this.m_configdata.triggerIndex < 0)
            {
                return this.m_configdata.triggerThresholdHigh;
            }
            else
            {
                channelinfo_t chan = this.m_configdata.channeltable[this.m_configdata.triggerIndex];
                if (chan.channelType == channeltype_t.decimalsigned)
                {
                    return ((chan.gain1 * (Int32)this.m_configdata.triggerThresholdHigh) + chan.offset1) / ((chan.gain2 * (Int32)this.m_configdata.triggerThresholdHigh) + chan.offset2);
                }
                else
                {
                    return ((chan.gain1 * this.m_configdata.triggerThresholdHigh) + chan.offset1) / ((chan.gain2 * this.m_configdata.triggerThresholdHigh) + chan.offset2);
                }
            }
        }

        /// <summary>
        /// Same inverse formula, rounding, clamping and return value as SetTriggerThresholdLow,
        /// applied to the high header threshold and the trigger channel's thresholdhigh.
        /// </summary>
        public bool SetTriggerThresholdHigh(float threshold)
        {
            UInt32 tresint;
            float tresfloat;
            bool res = false;

            if (this.m_configdata.triggerIndex < 0)
            {
                tresint = (UInt32)threshold;
            }
            else
            {
                channelinfo_t chan = this.m_configdata.channeltable[this.m_configdata.triggerIndex];
                tresfloat = (threshold * chan.offset2 - chan.offset1) / (chan.gain1 - threshold * chan.gain2) + 0.5f;
                if (chan.channelType == channeltype_t.decimalsigned)
                {
                    if (tresfloat > 32767.0f)
                    {
                        res = true;
                        tresint = 32767;
                    }
                    else if (tresfloat < -32768.0f)
                    {
                        res = true;
                        tresint = unchecked((UInt32)(-32768));
                    }
                    else
                    {
                        tresint = (UInt32)((Int32)tresfloat);
                    }
                }
                else
                {
                    if (tresfloat > 32767.0f)
                    {
                        res = true;
                        tresint = 32767;
                    }
                    else if (tresfloat < 0.0f)
                    {
                        res = true;
                        tresint = 0;
                    }
                    else
                    {
                        tresint = (UInt32)tresfloat;
                    }
                }
                this.m_configdata.channeltable[this.m_configdata.triggerIndex].thresholdhigh = tresint;
            }
            if (!this.m_configdata.triggerThresholdHigh.Equals(tresint))
            {
                this.m_configdata.triggerThresholdHigh = tresint;
                this.m_bModified = true;
            }

            return res;
        }

        /// <summary>
        /// Returns the trigger channel's databaseIndex, not its channelAddress, even for ELF
        /// devices; -1 when no trigger is set.
        /// </summary>
        public Int32 GetTriggerChannelAddress()
        {
            if (this.m_configdata.triggerIndex < 0)
            {
                return -1;
            }
            return (int)this.m_configdata.channeltable[this.m_configdata.triggerIndex].databaseIndex;
        }

        /// <summary>
        /// Empty string when no trigger is set.
        /// </summary>
        public String GetTriggerUnit()
        {
            if (this.m_configdata.triggerIndex < 0)
            {
                return "";
            }
            return this.m_configdata.channeltable[this.m_configdata.triggerIndex].unit;
        }

        /// <summary>
        /// Takes a table position, not a subset index. A valid position clears every flag, marks
        /// only that channel and copies its stored raw thresholds into the header, which brings
        /// back the thresholds last set for it or the type defaults assigned on load. Any other
        /// value removes the trigger: mode falls back to continous and both thresholds become 0.
        /// </summary>
        public void UpdateTriggerChannel(int index)
        {
            // invalid index, remove current trigger
            if (index < 0 || index >= this.m_configdata.channeltable.Count)
            {
                foreach (channelinfo_t chan2 in this.m_configdata.channeltable)
                {
                    chan2.isTrigger = false;
                }
                this.m_configdata.triggerIndex = -1;
                this.m_configdata.triggerMode = triggermode_t.continous;
                this.m_configdata.triggerThresholdLow = 0;
                this.m_configdata.triggerThresholdHigh = 0;
            }
            else 
            {
                foreach (channelinfo_t chan2 in this.m_configdata.channeltable)
                {
                    chan2.isTrigger = false;
                }
                this.m_configdata.triggerIndex = index;
                channelinfo_t chan = this.m_configdata.channeltable[index];
                chan.isTrigger = true;
                this.m_configdata.triggerThresholdLow = chan.thresholdlow;
                this.m_configdata.triggerThresholdHigh = chan.thresholdhigh;
            }
        }

        /// <summary>
        /// Search order used by AddChannelSelectedSpeed: closest tries the requested bucket, then
        /// each faster bucket from nearest to fastest, then each slower one; upward tries faster
        /// buckets and then wraps to the slowest and climbs again; downward tries slower buckets
        /// and then wraps to the fastest.
        /// </summary>
        private enum speedstrategy_t
        {
            closest,
            upward,
            downward
        }

        /// <summary>
        /// Takes a table position and subtracts the channel from the bucket its current
        /// selectedSpeed falls in, using its current channelSize. It must run before selectedSpeed
        /// or channelSize changes and be followed by AddChannelSelectedSpeed, otherwise the
        /// counters drift away from the table.
        /// </summary>
        private void RemoveChannelSelectedSpeed(int index)
        {
            if (this.m_configdata.channeltable[index].selectedSpeed < 7)
            {
                this.m_cnt200Hz--;
                this.m_size200Hz -= this.m_configdata.channeltable[index].channelSize;
            }
            else if (this.m_configdata.channeltable[index].selectedSpeed < 15)
            {
                this.m_cnt100Hz--;
                this.m_size100Hz -= this.m_configdata.channeltable[index].channelSize;
            }
            else if (this.m_configdata.channeltable[index].selectedSpeed < 30)
            {
                this.m_cnt50Hz--;
                this.m_size50Hz -= this.m_configdata.channeltable[index].channelSize;
            }
            else if (this.m_configdata.channeltable[index].selectedSpeed < 60)
            {
                this.m_cnt25Hz--;
                this.m_size25Hz -= this.m_configdata.channeltable[index].channelSize;
            }
            else if (this.m_configdata.channeltable[index].selectedSpeed < 120)
            {
                this.m_cnt12Hz--;
                this.m_size12Hz -= this.m_configdata.channeltable[index].channelSize;
            }
            else if (this.m_configdata.channeltable[index].selectedSpeed < 240)
            {
                this.m_cnt6Hz--;
                this.m_size6Hz -= this.m_configdata.channeltable[index].channelSize;
            }
            else if (this.m_configdata.channeltable[index].selectedSpeed < 480)
            {
                this.m_cnt3Hz--;
                this.m_size3Hz -= this.m_configdata.channeltable[index].channelSize;
            }
            else
            {
                this.m_cnt1Hz--;
                this.m_size1Hz -= this.m_configdata.channeltable[index].channelSize;
            }
        }

        /// <summary>
        /// Places the channel at a table position in a bucket and returns the interval in ms that
        /// the caller must store in selectedSpeed. target picks the starting bucket with the load
        /// thresholds, so 12 starts at 10 ms; a bucket is accepted when its byte total plus this
        /// channel's size stays within limit, in the order set by strategy. The last bucket of each
        /// order is taken without that check, so a channel is always placed even when every bucket
        /// is full.
        /// </summary>
        private UInt32 AddChannelSelectedSpeed(int index, UInt32 target, UInt32 limit, speedstrategy_t strategy)
        {
            // The size is read from the table entry, so a caller changing channelSize must store
            // the new size before this call.
            UInt32 size = this.m_configdata.channeltable[index].channelSize;
            if (target < 7)
            {
                if (strategy == speedstrategy_t.upward)
                {
                    // Requested 5 ms, upward: there is nothing faster, so it wraps to 640 ms and
                    // climbs 320, 160, 80, 40, 20, and finally takes 10 ms unchecked.
                    if ((this.m_size200Hz + size) <= limit)
                    {
                        this.m_cnt200Hz++;
                        this.m_size200Hz += size;
                        return 5;
                    }
                    else if ((this.m_size1Hz + size) <= limit)
                    {
                        this.m_cnt1Hz++;
                        this.m_size1Hz += size;
                        return 640;
                    }
                    else if ((this.m_size3Hz + size) <= limit)
                    {
                        this.m_cnt3Hz++;
                        this.m_size3Hz += size;
                        return 320;
                    }
                    else if ((this.m_size6Hz + size) <= limit)
                    {
                        this.m_cnt6Hz++;
                        this.m_size6Hz += size;
                        return 160;
                    }
                    else if ((this.m_size12Hz + size) <= limit)
                    {
                        this.m_cnt12Hz++;
                        this.m_size12Hz += size;
                        return 80;
                    }
                    else if ((this.m_size25Hz + size) <= limit)
                    {
                        this.m_cnt25Hz++;
                        this.m_size25Hz += size;
                        return 40;
                    }
                    else if ((this.m_size50Hz + size) <= limit)
                    {
                        this.m_cnt50Hz++;
                        this.m_size50Hz += size;
                        return 20;
                    }
                    else
                    {
                        this.m_cnt100Hz++;
                        this.m_size100Hz += size;
                        return 10;
                    }
                }
                else if (strategy == speedstrategy_t.downward)
                {
                    // Requested 5 ms, downward: tries 5, 10, 20, 40, 80, 160, 320 and finally
                    // takes 640 unchecked.
                    if ((this.m_size200Hz + size) <= limit)
                    {
                        this.m_cnt200Hz++;
                        this.m_size200Hz += size;
                        return 5;
                    }
                    else if ((this.m_size100Hz + size) <= limit)
                    {
                        this.m_cnt100Hz++;
                        this.m_size100Hz += size;
                        return 10;
                    }
                    else if ((this.m_size50Hz + size) <= limit)
                    {
                        this.m_cnt50Hz++;
                        this.m_size50Hz += size;
                        return 20;
                    }
                    else if ((this.m_size25Hz + size) <= limit)
                    {
                        this.m_cnt25Hz++;
                        this.m_size25Hz += size;
                        return 40;
                    }
                    else if ((this.m_size12Hz + size) <= limit)
                    {
                        this.m_cnt12Hz++;
                        this.m_size12Hz += size;
                        return 80;
                    }
                    else if ((this.m_size6Hz + size) <= limit)
                    {
                        this.m_cnt6Hz++;
                        this.m_size6Hz += size;
                        return 160;
                    }
                    else if ((this.m_size3Hz + size) <= limit)
                    {
                        this.m_cnt3Hz++;
                        this.m_size3Hz += size;
                        return 320;
                    }
                    else
                    {
                        this.m_cnt1Hz++;
                        this.m_size1Hz += size;
                        return 640;
                    }
                }
                else
                {
                    // Requested 5 ms, closest: no bucket is faster than 5 ms, so the order matches
                    // downward. With limit 16, a 5 ms total of 14 and a 4-byte channel, 18 exceeds
                    // the limit and the 10 ms bucket is tried next.
                    if ((this.m_size200Hz + size) <= limit)
                    {
                        this.m_cnt200Hz++;
                        this.m_size200Hz += size;
                        return 5;
                    }
                    else if ((this.m_size100Hz + size) <= limit)
                    {
                        this.m_cnt100Hz++;
                        this.m_size100Hz += size;
                        return 10;
                    }
                    else if ((this.m_size50Hz + size) <= limit)
                    {
                        this.m_cnt50Hz++;
                        this.m_size50Hz += size;
                        return 20;
                    }
                    else if ((this.m_size25Hz + size) <= limit)
                    {
                        this.m_cnt25Hz++;
                        this.m_size25Hz += size;
                        return 40;
                    }
                    else if ((this.m_size12Hz + size) <= limit)
                    {
                        this.m_cnt12Hz++;
                        this.m_size12Hz += size;
                        return 80;
                    }
                    else if ((this.m_size6Hz + size) <= limit)
                    {
                        this.m_cnt6Hz++;
                        this.m_size6Hz += size;
                        return 160;
                    }
                    else if ((this.m_size3Hz + size) <= limit)
                    {
                        this.m_cnt3Hz++;
                        this.m_size3Hz += size;
                        return 320;
                    }
                    else
                    {
                        this.m_cnt1Hz++;
                        this.m_size1Hz += size;
                        return 640;
                    }
                }
            }
            else if (target < 15)
            {
                if (strategy == speedstrategy_t.upward)
                {
                    // Requested 10 ms, for example target 12, upward: tries 10, then 5, wraps to
                    // 640, 320, 160, 80, 40, and finally takes 20 unchecked.
                    if ((this.m_size100Hz + size) <= limit)
                    {
                        this.m_cnt100Hz++;
                        this.m_size100Hz += size;
                        return 10;
                    }
                    else if ((this.m_size200Hz + size) <= limit)
                    {
                        this.m_cnt200Hz++;
                        this.m_size200Hz += size;
                        return 5;
                    }
                    else if ((this.m_size1Hz + size) <= limit)
                    {
                        this.m_cnt1Hz++;
                        this.m_size1Hz += size;
                        return 640;
                    }
                    else if ((this.m_size3Hz + size) <= limit)
                    {
                        this.m_cnt3Hz++;
                        this.m_size3Hz += size;
                        return 320;
                    }
                    else if ((this.m_size6Hz + size) <= limit)
                    {
                        this.m_cnt6Hz++;
                        this.m_size6Hz += size;
                        return 160;
                    }
                    else if ((this.m_size12Hz + size) <= limit)
                    {
                        this.m_cnt12Hz++;
                        this.m_size12Hz += size;
                        return 80;
                    }
                    else if ((this.m_size25Hz + size) <= limit)
                    {
                        this.m_cnt25Hz++;
                        this.m_size25Hz += size;
                        return 40;
                    }
                    else
                    {
                        this.m_cnt50Hz++;
                        this.m_size50Hz += size;
                        return 20;
                    }
                }
                else if (strategy == speedstrategy_t.downward)
                {
                    // Requested 10 ms, downward: tries 10, 20, 40, 80, 160, 320, 640 and finally
                    // takes 5 unchecked.
                    if ((this.m_size100Hz + size) <= limit)
                    {
                        this.m_cnt100Hz++;
                        this.m_size100Hz += size;
                        return 10;
                    }
                    else if ((this.m_size50Hz + size) <= limit)
                    {
                        this.m_cnt50Hz++;
                        this.m_size50Hz += size;
                        return 20;
                    }
                    else if ((this.m_size25Hz + size) <= limit)
                    {
                        this.m_cnt25Hz++;
                        this.m_size25Hz += size;
                        return 40;
                    }
                    else if ((this.m_size12Hz + size) <= limit)
                    {
                        this.m_cnt12Hz++;
                        this.m_size12Hz += size;
                        return 80;
                    }
                    else if ((this.m_size6Hz + size) <= limit)
                    {
                        this.m_cnt6Hz++;
                        this.m_size6Hz += size;
                        return 160;
                    }
                    else if ((this.m_size3Hz + size) <= limit)
                    {
                        this.m_cnt3Hz++;
                        this.m_size3Hz += size;
                        return 320;
                    }
                    else if ((this.m_size1Hz + size) <= limit)
                    {
                        this.m_cnt1Hz++;
                        this.m_size1Hz += size;
                        return 640;
                    }
                    else
                    {
                        this.m_cnt200Hz++;
                        this.m_size200Hz += size;
                        return 5;
                    }
                }
                else
                {
                    // Requested 10 ms, closest: tries 10, then the faster 5, then 20 through 320,
                    // and finally takes 640 unchecked.
                    if ((this.m_size100Hz + size) <= limit)
                    {
                        this.m_cnt100Hz++;
                        this.m_size100Hz += size;
                        return 10;
                    }
                    else if ((this.m_size200Hz + size) <= limit)
                    {
                        this.m_cnt200Hz++;
                        this.m_size200Hz += size;
                        return 5;
                    }
                    else if ((this.m_size50Hz + size) <= limit)
                    {
                        this.m_cnt50Hz++;
                        this.m_size50Hz += size;
                        return 20;
                    }
                    else if ((this.m_size25Hz + size) <= limit)
                    {
                        this.m_cnt25Hz++;
                        this.m_size25Hz += size;
                        return 40;
                    }
                    else if ((this.m_size12Hz + size) <= limit)
                    {
                        this.m_cnt12Hz++;
                        this.m_size12Hz += size;
                        return 80;
                    }
                    else if ((this.m_size6Hz + size) <= limit)
                    {
                        this.m_cnt6Hz++;
                        this.m_size6Hz += size;
                        return 160;
                    }
                    else if ((this.m_size3Hz + size) <= limit)
                    {
                        this.m_cnt3Hz++;
                        this.m_size3Hz += size;
                        return 320;
                    }
                    else
                    {
                        this.m_cnt1Hz++;
                        this.m_size1Hz += size;
                        return 640;
                    }
                }
            }
            else if (target < 30)
            {
                if (strategy == speedstrategy_t.upward)
                {
                    // Requested 20 ms, upward: tries 20, 10, 5, 640, 320, 160, 80 and finally
                    // takes 40 unchecked.
                    if ((this.m_size50Hz + size) <= limit)
                    {
                        this.m_cnt50Hz++;
                        this.m_size50Hz += size;
                        return 20;
                    }
                    else if ((this.m_size100Hz + size) <= limit)
                    {
                        this.m_cnt100Hz++;
                        this.m_size100Hz += size;
                        return 10;
                    }
                    else if ((this.m_size200Hz + size) <= limit)
                    {
                        this.m_cnt200Hz++;
                        this.m_size200Hz += size;
                        return 5;
                    }
                    else if ((this.m_size1Hz + size) <= limit)
                    {
                        this.m_cnt1Hz++;
                        this.m_size1Hz += size;
                        return 640;
                    }
                    else if ((this.m_size3Hz + size) <= limit)
                    {
                        this.m_cnt3Hz++;
                        this.m_size3Hz += size;
                        return 320;
                    }
                    else if ((this.m_size6Hz + size) <= limit)
                    {
                        this.m_cnt6Hz++;
                        this.m_size6Hz += size;
                        return 160;
                    }
                    else if ((this.m_size12Hz + size) <= limit)
                    {
                        this.m_cnt12Hz++;
                        this.m_size12Hz += size;
                        return 80;
                    }
                    else
                    {
                        this.m_cnt25Hz++;
                        this.m_size25Hz += size;
                        return 40;
                    }
                }
                else if (strategy == speedstrategy_t.downward)
                {
                    // Requested 20 ms, downward: tries 20, 40, 80, 160, 320, 640, 5 and finally
                    // takes 10 unchecked.
                    if ((this.m_size50Hz + size) <= limit)
                    {
                        this.m_cnt50Hz++;
                        this.m_size50Hz += size;
                        return 20;
                    }
                    else if ((this.m_size25Hz + size) <= limit)
                    {
                        this.m_cnt25Hz++;
                        this.m_size25Hz += size;
                        return 40;
                    }
                    else if ((this.m_size12Hz + size) <= limit)
                    {
                        this.m_cnt12Hz++;
                        this.m_size12Hz += size;
                        return 80;
                    }
                    else if ((this.m_size6Hz + size) <= limit)
                    {
                        this.m_cnt6Hz++;
                        this.m_size6Hz += size;
                        return 160;
                    }
                    else if ((this.m_size3Hz + size) <= limit)
                    {
                        this.m_cnt3Hz++;
                        this.m_size3Hz += size;
                        return 320;
                    }
                    else if ((this.m_size1Hz + size) <= limit)
                    {
                        this.m_cnt1Hz++;
                        this.m_size1Hz += size;
                        return 640;
                    }
                    else if ((this.m_size200Hz + size) <= limit)
                    {
                        this.m_cnt200Hz++;
                        this.m_size200Hz += size;
                        return 5;
                    }
                    else
                    {
                        this.m_cnt100Hz++;
                        this.m_size100Hz += size;
                        return 10;
                    }
                }
                else
                {
                    // Requested 20 ms, closest: tries 20, 10, 5, then 40, 80, 160, 320, and
                    // finally takes 640 unchecked.
                    if ((this.m_size50Hz + size) <= limit)
                    {
                        this.m_cnt50Hz++;
                        this.m_size50Hz += size;
                        return 20;
                    }
                    else if ((this.m_size100Hz + size) <= limit)
                    {
                        this.m_cnt100Hz++;
                        this.m_size100Hz += size;
                        return 10;
                    }
                    else if ((this.m_size200Hz + size) <= limit)
                    {
                        this.m_cnt200Hz++;
                        this.m_size200Hz += size;
                        return 5;
                    }
                    else if ((this.m_size25Hz + size) <= limit)
                    {
                        this.m_cnt25Hz++;
                        this.m_size25Hz += size;
                        return 40;
                    }
                    else if ((this.m_size12Hz + size) <= limit)
                    {
                        this.m_cnt12Hz++;
                        this.m_size12Hz += size;
                        return 80;
                    }
                    else if ((this.m_size6Hz + size) <= limit)
                    {
                        this.m_cnt6Hz++;
                        this.m_size6Hz += size;
                        return 160;
                    }
                    else if ((this.m_size3Hz + size) <= limit)
                    {
                        this.m_cnt3Hz++;
                        this.m_size3Hz += size;
                        return 320;
                    }
                    else
                    {
                        this.m_cnt1Hz++;
                        this.m_size1Hz += size;
                        return 640;
                    }
                }
            }
            else if (target < 60)
            {
                if (strategy == speedstrategy_t.upward)
                {
                    // Requested 40 ms, upward: tries 40, 20, 10, 5, 640, 320, 160 and finally
                    // takes 80 unchecked.
                    if ((this.m_size25Hz + size) <= limit)
                    {
                        this.m_cnt25Hz++;
                        this.m_size25Hz += size;
                        return 40;
                    }
                    else if ((this.m_size50Hz + size) <= limit)
                    {
                        this.m_cnt50Hz++;
                        this.m_size50Hz += size;
                        return 20;
                    }
                    else if ((this.m_size100Hz + size) <= limit)
                    {
                        this.m_cnt100Hz++;
                        this.m_size100Hz += size;
                        return 10;
                    }
                    else if ((this.m_size200Hz + size) <= limit)
                    {
                        this.m_cnt200Hz++;
                        this.m_size200Hz += size;
                        return 5;
                    }
                    else if ((this.m_size1Hz + size) <= limit)
                    {
                        this.m_cnt1Hz++;
                        this.m_size1Hz += size;
                        return 640;
                    }
                    else if ((this.m_size3Hz + size) <= limit)
                    {
                        this.m_cnt3Hz++;
                        this.m_size3Hz += size;
                        return 320;
                    }
                    else if ((this.m_size6Hz + size) <= limit)
                    {
                        this.m_cnt6Hz++;
                        this.m_size6Hz += size;
                        return 160;
                    }
                    else
                    {
                        this.m_cnt12Hz++;
                        this.m_size12Hz += size;
                        return 80;
                    }
                }
                else if (strategy == speedstrategy_t.downward)
                {
                    // Requested 40 ms, downward: tries 40, 80, 160, 320, 640, 5, 10 and finally
                    // takes 20 unchecked.
                    if ((this.m_size25Hz + size) <= limit)
                    {
                        this.m_cnt25Hz++;
                        this.m_size25Hz += size;
                        return 40;
                    }
                    else if ((this.m_size12Hz + size) <= limit)
                    {
                        this.m_cnt12Hz++;
                        this.m_size12Hz += size;
                        return 80;
                    }
                    else if ((this.m_size6Hz + size) <= limit)
                    {
                        this.m_cnt6Hz++;
                        this.m_size6Hz += size;
                        return 160;
                    }
                    else if ((this.m_size3Hz + size) <= limit)
                    {
                        this.m_cnt3Hz++;
                        this.m_size3Hz += size;
                        return 320;
                    }
                    else if ((this.m_size1Hz + size) <= limit)
                    {
                        this.m_cnt1Hz++;
                        this.m_size1Hz += size;
                        return 640;
                    }
                    else if ((this.m_size200Hz + size) <= limit)
                    {
                        this.m_cnt200Hz++;
                        this.m_size200Hz += size;
                        return 5;
                    }
                    else if ((this.m_size100Hz + size) <= limit)
                    {
                        this.m_cnt100Hz++;
                        this.m_size100Hz += size;
                        return 10;
                    }
                    else
                    {
                        this.m_cnt50Hz++;
                        this.m_size50Hz += size;
                        return 20;
                    }
                }
                else
                {
                    // Requested 40 ms, closest: tries 40, 20, 10, 5, then 80, 160, 320, and
                    // finally takes 640 unchecked.
                    if ((this.m_size25Hz + size) <= limit)
                    {
                        this.m_cnt25Hz++;
                        this.m_size25Hz += size;
                        return 40;
                    }
                    else if ((this.m_size50Hz + size) <= limit)
                    {
                        this.m_cnt50Hz++;
                        this.m_size50Hz += size;
                        return 20;
                    }
                    else if ((this.m_size100Hz + size) <= limit)
                    {
                        this.m_cnt100Hz++;
                        this.m_size100Hz += size;
                        return 10;
                    }
                    else if ((this.m_size200Hz + size) <= limit)
                    {
                        this.m_cnt200Hz++;
                        this.m_size200Hz += size;
                        return 5;
                    }
                    else if ((this.m_size12Hz + size) <= limit)
                    {
                        this.m_cnt12Hz++;
                        this.m_size12Hz += size;
                        return 80;
                    }
                    else if ((this.m_size6Hz + size) <= limit)
                    {
                        this.m_cnt6Hz++;
                        this.m_size6Hz += size;
                        return 160;
                    }
                    else if ((this.m_size3Hz + size) <= limit)
                    {
                        this.m_cnt3Hz++;
                        this.m_size3Hz += size;
                        return 320;
                    }
                    else
                    {
                        this.m_cnt1Hz++;
                        this.m_size1Hz += size;
                        return 640;
                    }
                }
            }
            else if (target < 120)
            {
                if (strategy == speedstrategy_t.upward)
                {
                    // Requested 80 ms, upward: tries 80, 40, 20, 10, 5, 640, 320 and finally takes
                    // 160 unchecked.
                    if ((this.m_size12Hz + size) <= limit)
                    {
                        this.m_cnt12Hz++;
                        this.m_size12Hz += size;
                        return 80;
                    }
                    else if ((this.m_size25Hz + size) <= limit)
                    {
                        this.m_cnt25Hz++;
                        this.m_size25Hz += size;
                        return 40;
                    }
                    else if ((this.m_size50Hz + size) <= limit)
                    {
                        this.m_cnt50Hz++;
                        this.m_size50Hz += size;
                        return 20;
                    }
                    else if ((this.m_size100Hz + size) <= limit)
                    {
                        this.m_cnt100Hz++;
                        this.m_size100Hz += size;
                        return 10;
                    }
                    else if ((this.m_size200Hz + size) <= limit)
                    {
                        this.m_cnt200Hz++;
                        this.m_size200Hz += size;
                        return 5;
                    }
                    else if ((this.m_size1Hz + size) <= limit)
                    {
                        this.m_cnt1Hz++;
                        this.m_size1Hz += size;
                        return 640;
                    }
                    else if ((this.m_size3Hz + size) <= limit)
                    {
                        this.m_cnt3Hz++;
                        this.m_size3Hz += size;
                        return 320;
                    }
                    else
                    {
                        this.m_cnt6Hz++;
                        this.m_size6Hz += size;
                        return 160;
                    }
                }
                else if (strategy == speedstrategy_t.downward)
                {
                    // Requested 80 ms, downward: tries 80, 160, 320, 640, 5, 10, 20 and finally
                    // takes 40 unchecked.
                    if ((this.m_size12Hz + size) <= limit)
                    {
                        this.m_cnt12Hz++;
                        this.m_size12Hz += size;
                        return 80;
                    }
                    else if ((this.m_size6Hz + size) <= limit)
                    {
                        this.m_cnt6Hz++;
                        this.m_size6Hz += size;
                        return 160;
                    }
                    else if ((this.m_size3Hz + size) <= limit)
                    {
                        this.m_cnt3Hz++;
                        this.m_size3Hz += size;
                        return 320;
                    }
                    else if ((this.m_size1Hz + size) <= limit)
                    {
                        this.m_cnt1Hz++;
                        this.m_size1Hz += size;
                        return 640;
                    }
                    else if ((this.m_size200Hz + size) <= limit)
                    {
                        this.m_cnt200Hz++;
                        this.m_size200Hz += size;
                        return 5;
                    }
                    else if ((this.m_size100Hz + size) <= limit)
                    {
                        this.m_cnt100Hz++;
                        this.m_size100Hz += size;
                        return 10;
                    }
                    else if ((this.m_size50Hz + size) <= limit)
                    {
                        this.m_cnt50Hz++;
                        this.m_size50Hz += size;
                        return 20;
                    }
                    else
                    {
                        this.m_cnt25Hz++;
                        this.m_size25Hz += size;
                        return 40;
                    }
                }
                else
                {
                    // Requested 80 ms, closest: tries 80, 40, 20, 10, 5, then 160, 320, and
                    // finally takes 640 unchecked.
                    if ((this.m_size12Hz + size) <= limit)
                    {
                        this.m_cnt12Hz++;
                        this.m_size12Hz += size;
                        return 80;
                    }
                    else if ((this.m_size25Hz + size) <= limit)
                    {
                        this.m_cnt25Hz++;
                        this.m_size25Hz += size;
                        return 40;
                    }
                    else if ((this.m_size50Hz + size) <= limit)
                    {
                        this.m_cnt50Hz++;
                        this.m_size50Hz += size;
                        return 20;
                    }
                    else if ((this.m_size100Hz + size) <= limit)
                    {
                        this.m_cnt100Hz++;
                        this.m_size100Hz += size;
                        return 10;
                    }
                    else if ((this.m_size200Hz + size) <= limit)
                    {
                        this.m_cnt200Hz++;
                        this.m_size200Hz += size;
                        return 5;
                    }
                    else if ((this.m_size6Hz + size) <= limit)
                    {
                        this.m_cnt6Hz++;
                        this.m_size6Hz += size;
                        return 160;
                    }
                    else if ((this.m_size3Hz + size) <= limit)
                    {
                        this.m_cnt3Hz++;
                        this.m_size3Hz += size;
                        return 320;
                    }
                    else
                    {
                        this.m_cnt1Hz++;
                        this.m_size1Hz += size;
                        return 640;
                    }
                }
            }
            else if (target < 240)
            {
                if (strategy == speedstrategy_t.upward)
                {
                    // Requested 160 ms, upward: tries 160, 80, 40, 20, 10, 5, 640 and finally
                    // takes 320 unchecked.
                    if ((this.m_size6Hz + size) <= limit)
                    {
                        this.m_cnt6Hz++;
                        this.m_size6Hz += size;
                        return 160;
                    }
                    else if ((this.m_size12Hz + size) <= limit)
                    {
                        this.m_cnt12Hz++;
                        this.m_size12Hz += size;
                        return 80;
                    }
                    else if ((this.m_size25Hz + size) <= limit)
                    {
                        this.m_cnt25Hz++;
                        this.m_size25Hz += size;
                        return 40;
                    }
                    else if ((this.m_size50Hz + size) <= limit)
                    {
                        this.m_cnt50Hz++;
                        this.m_size50Hz += size;
                        return 20;
                    }
                    else if ((this.m_size100Hz + size) <= limit)
                    {
                        this.m_cnt100Hz++;
                        this.m_size100Hz += size;
                        return 10;
                    }
                    else if ((this.m_size200Hz + size) <= limit)
                    {
                        this.m_cnt200Hz++;
                        this.m_size200Hz += size;
                        return 5;
                    }
                    else if ((this.m_size1Hz + size) <= limit)
                    {
                        this.m_cnt1Hz++;
                        this.m_size1Hz += size;
                        return 640;
                    }
                    else
                    {
                        this.m_cnt3Hz++;
                        this.m_size3Hz += size;
                        return 320;
                    }
                }
                else if (strategy == speedstrategy_t.downward)
                {
                    // Requested 160 ms, downward: tries 160, 320, 640, 5, 10, 20, 40 and finally
                    // takes 80 unchecked.
                    if ((this.m_size6Hz + size) <= limit)
                    {
                        this.m_cnt6Hz++;
                        this.m_size6Hz += size;
                        return 160;
                    }
                    else if ((this.m_size3Hz + size) <= limit)
                    {
                        this.m_cnt3Hz++;
                        this.m_size3Hz += size;
                        return 320;
                    }
                    else if ((this.m_size1Hz + size) <= limit)
                    {
                        this.m_cnt1Hz++;
                        this.m_size1Hz += size;
                        return 640;
                    }
                    else if ((this.m_size200Hz + size) <= limit)
                    {
                        this.m_cnt200Hz++;
                        this.m_size200Hz += size;
                        return 5;
                    }
                    else if ((this.m_size100Hz + size) <= limit)
                    {
                        this.m_cnt100Hz++;
                        this.m_size100Hz += size;
                        return 10;
                    }
                    else if ((this.m_size50Hz + size) <= limit)
                    {
                        this.m_cnt50Hz++;
                        this.m_size50Hz += size;
                        return 20;
                    }
                    else if ((this.m_size25Hz + size) <= limit)
                    {
                        this.m_cnt25Hz++;
                        this.m_size25Hz += size;
                        return 40;
                    }
                    else
                    {
                        this.m_cnt12Hz++;
                        this.m_size12Hz += size;
                        return 80;
                    }
                }
                else
                {
                    // Requested 160 ms, closest: tries 160, 80, 40, 20, 10, 5, then 320, and
                    // finally takes 640 unchecked.
                    if ((this.m_size6Hz + size) <= limit)
                    {
                        this.m_cnt6Hz++;
                        this.m_size6Hz += size;
                        return 160;
                    }
                    else if ((this.m_size12Hz + size) <= limit)
                    {
                        this.m_cnt12Hz++;
                        this.m_size12Hz += size;
                        return 80;
                    }
                    else if ((this.m_size25Hz + size) <= limit)
                    {
                        this.m_cnt25Hz++;
                        this.m_size25Hz += size;
                        return 40;
                    }
                    else if ((this.m_size50Hz + size) <= limit)
                    {
                        this.m_cnt50Hz++;
                        this.m_size50Hz += size;
                        return 20;
                    }
                    else if ((this.m_size100Hz + size) <= limit)
                    {
                        this.m_cnt100Hz++;
                        this.m_size100Hz += size;
                        return 10;
                    }
                    else if ((this.m_size200Hz + size) <= limit)
                    {
                        this.m_cnt200Hz++;
                        this.m_size200Hz += size;
                        return 5;
                    }
                    else if ((this.m_size3Hz + size) <= limit)
                    {
                        this.m_cnt3Hz++;
                        this.m_size3Hz += size;
                        return 320;
                    }
                    else
                    {
                        this.m_cnt1Hz++;
                        this.m_size1Hz += size;
                        return 640;
                    }
                }
            }
            else if (target < 480)
            {
                if (strategy == speedstrategy_t.upward)
                {
                    // Requested 320 ms, upward: tries 320, 160, 80, 40, 20, 10, 5 and finally
                    // takes 640 unchecked.
                    if ((this.m_size3Hz + size) <= limit)
                    {
                        this.m_cnt3Hz++;
                        this.m_size3Hz += size;
                        return 320;
                    }
                    else if ((this.m_size6Hz + size) <= limit)
                    {
                        this.m_cnt6Hz++;
                        this.m_size6Hz += size;
                        return 160;
                    }
                    else if ((this.m_size12Hz + size) <= limit)
                    {
                        this.m_cnt12Hz++;
                        this.m_size12Hz += size;
                        return 80;
                    }
                    else if ((this.m_size25Hz + size) <= limit)
                    {
                        this.m_cnt25Hz++;
                        this.m_size25Hz += size;
                        return 40;
                    }
                    else if ((this.m_size50Hz + size) <= limit)
                    {
                        this.m_cnt50Hz++;
                        this.m_size50Hz += size;
                        return 20;
                    }
                    else if ((this.m_size100Hz + size) <= limit)
                    {
                        this.m_cnt100Hz++;
                        this.m_size100Hz += size;
                        return 10;
                    }
                    else if ((this.m_size200Hz + size) <= limit)
                    {
                        this.m_cnt200Hz++;
                        this.m_size200Hz += size;
                        return 5;
                    }
                    else
                    {
                        this.m_cnt1Hz++;
                        this.m_size1Hz += size;
                        return 640;
                    }
                }
                else if (strategy == speedstrategy_t.downward)
                {
                    // Requested 320 ms, downward: tries 320, 640, then wraps to 5, 10, 20, 40, 80,
                    // and finally takes 160 unchecked.
                    if ((this.m_size3Hz + size) <= limit)
                    {
                        this.m_cnt3Hz++;
                        this.m_size3Hz += size;
                        return 320;
                    }
                    else if ((this.m_size1Hz + size) <= limit)
                    {
                        this.m_cnt1Hz++;
                        this.m_size1Hz += size;
                        return 640;
                    }
                    else if ((this.m_size200Hz + size) <= limit)
                    {
                        this.m_cnt200Hz++;
                        this.m_size200Hz += size;
                        return 5;
                    }
                    else if ((this.m_size100Hz + size) <= limit)
                    {
                        this.m_cnt100Hz++;
                        this.m_size100Hz += size;
                        return 10;
                    }
                    else if ((this.m_size50Hz + size) <= limit)
                    {
                        this.m_cnt50Hz++;
                        this.m_size50Hz += size;
                        return 20;
                    }
                    else if ((this.m_size25Hz + size) <= limit)
                    {
                        this.m_cnt25Hz++;
                        this.m_size25Hz += size;
                        return 40;
                    }
                    else if ((this.m_size12Hz + size) <= limit)
                    {
                        this.m_cnt12Hz++;
                        this.m_size12Hz += size;
                        return 80;
                    }
                    else
                    {
                        this.m_cnt6Hz++;
                        this.m_size6Hz += size;
                        return 160;
                    }
                }
                else
                {
                    // Requested 320 ms, closest: tries 320, 160, 80, 40, 20, 10, 5 and finally
                    // takes 640 unchecked.
                    if ((this.m_size3Hz + size) <= limit)
                    {
                        this.m_cnt3Hz++;
                        this.m_size3Hz += size;
                        return 320;
                    }
                    else if ((this.m_size6Hz + size) <= limit)
                    {
                        this.m_cnt6Hz++;
                        this.m_size6Hz += size;
                        return 160;
                    }
                    else if ((this.m_size12Hz + size) <= limit)
                    {
                        this.m_cnt12Hz++;
                        this.m_size12Hz += size;
                        return 80;
                    }
                    else if ((this.m_size25Hz + size) <= limit)
                    {
                        this.m_cnt25Hz++;
                        this.m_size25Hz += size;
                        return 40;
                    }
                    else if ((this.m_size50Hz + size) <= limit)
                    {
                        this.m_cnt50Hz++;
                        this.m_size50Hz += size;
                        return 20;
                    }
                    else if ((this.m_size100Hz + size) <= limit)
                    {
                        this.m_cnt100Hz++;
                        this.m_size100Hz += size;
                        return 10;
                    }
                    else if ((this.m_size200Hz + size) <= limit)
                    {
                        this.m_cnt200Hz++;
                        this.m_size200Hz += size;
                        return 5;
                    }
                    else
                    {
                        this.m_cnt1Hz++;
                        this.m_size1Hz += size;
                        return 640;
                    }
                }
            }
            else
            {
                if (strategy == speedstrategy_t.upward)
                {
                    // Requested 640 ms (any target of 480 or more), upward: tries 640 down to 10
                    // and finally takes 5 unchecked.
                    if ((this.m_size1Hz + size) <= limit)
                    {
                        this.m_cnt1Hz++;
                        this.m_size1Hz += size;
                        return 640;
                    }
                    else if ((this.m_size3Hz + size) <= limit)
                    {
                        this.m_cnt3Hz++;
                        this.m_size3Hz += size;
                        return 320;
                    }
                    else if ((this.m_size6Hz + size) <= limit)
                    {
                        this.m_cnt6Hz++;
                        this.m_size6Hz += size;
                        return 160;
                    }
                    else if ((this.m_size12Hz + size) <= limit)
                    {
                        this.m_cnt12Hz++;
                        this.m_size12Hz += size;
                        return 80;
                    }
                    else if ((this.m_size25Hz + size) <= limit)
                    {
                        this.m_cnt25Hz++;
                        this.m_size25Hz += size;
                        return 40;
                    }
                    else if ((this.m_size50Hz + size) <= limit)
                    {
                        this.m_cnt50Hz++;
                        this.m_size50Hz += size;
                        return 20;
                    }
                    else if ((this.m_size100Hz + size) <= limit)
                    {
                        this.m_cnt100Hz++;
                        this.m_size100Hz += size;
                        return 10;
                    }
                    else
                    {
                        this.m_cnt200Hz++;
                        this.m_size200Hz += size;
                        return 5;
                    }
                }
                else if (strategy == speedstrategy_t.downward)
                {
                    // Requested 640 ms, downward: nothing is slower, so it wraps to 5, 10, 20, 40,
                    // 80, 160, and finally takes 320 unchecked.
                    if ((this.m_size1Hz + size) <= limit)
                    {
                        this.m_cnt1Hz++;
                        this.m_size1Hz += size;
                        return 640;
                    }
                    else if ((this.m_size200Hz + size) <= limit)
                    {
                        this.m_cnt200Hz++;
                        this.m_size200Hz += size;
                        return 5;
                    }
                    else if ((this.m_size100Hz + size) <= limit)
                    {
                        this.m_cnt100Hz++;
                        this.m_size100Hz += size;
                        return 10;
                    }
                    else if ((this.m_size50Hz + size) <= limit)
                    {
                        this.m_cnt50Hz++;
                        this.m_size50Hz += size;
                        return 20;
                    }
                    else if ((this.m_size25Hz + size) <= limit)
                    {
                        this.m_cnt25Hz++;
                        this.m_size25Hz += size;
                        return 40;
                    }
                    else if ((this.m_size12Hz + size) <= limit)
                    {
                        this.m_cnt12Hz++;
                        this.m_size12Hz += size;
                        return 80;
                    }
                    else if ((this.m_size6Hz + size) <= limit)
                    {
                        this.m_cnt6Hz++;
                        this.m_size6Hz += size;
                        return 160;
                    }
                    else
                    {
                        this.m_cnt3Hz++;
                        this.m_size3Hz += size;
                        return 320;
                    }
                }
                else
                {
                    // Requested 640 ms, closest: tries 640 through 10 and finally takes 5
                    // unchecked.
                    if ((this.m_size1Hz + size) <= limit)
                    {
                        this.m_cnt1Hz++;
                        this.m_size1Hz += size;
                        return 640;
                    }
                    else if ((this.m_size3Hz + size) <= limit)
                    {
                        this.m_cnt3Hz++;
                        this.m_size3Hz += size;
                        return 320;
                    }
                    else if ((this.m_size6Hz + size) <= limit)
                    {
                        this.m_cnt6Hz++;
                        this.m_size6Hz += size;
                        return 160;
                    }
                    else if ((this.m_size12Hz + size) <= limit)
                    {
                        this.m_cnt12Hz++;
                        this.m_size12Hz += size;
                        return 80;
                    }
                    else if ((this.m_size25Hz + size) <= limit)
                    {
                        this.m_cnt25Hz++;
                        this.m_size25Hz += size;
                        return 40;
                    }
                    else if ((this.m_size50Hz + size) <= limit)
                    {
                        this.m_cnt50Hz++;
                        this.m_size50Hz += size;
                        return 20;
                    }
                    else if ((this.m_size100Hz + size) <= limit)
                    {
                        this.m_cnt100Hz++;
                        this.m_size100Hz += size;
                        return 10;
                    }
                    else
                    {
                        this.m_cnt200Hz++;
                        this.m_size200Hz += size;
                        return 5;
                    }
                }
            }
        }

        /// <summary>
        /// index counts only channels without zeroflag and the loop maps it to table position j:
        /// with zero flags set, clear, set, clear, selected index 1 is table entry 3. The channel
        /// leaves its bucket and is placed again at the requested interval with the closest
        /// strategy under maxsize. An index past the subset changes nothing.
        /// </summary>
        public void UpdateSelectedChannelLoggingSpeed(int index, UInt32 interval, UInt32 maxsize)
        {
            int i = 0;
            for (int j = 0; j < this.m_configdata.channeltable.Count; j++)
            {
                if (!this.m_configdata.channeltable[j].zeroflag)
                {
                    if (i == index)
                    {
                        this.RemoveChannelSelectedSpeed(j);
                        // Closest keeps the requested interval if that bucket still has room for
                        // this channel, otherwise a faster bucket is tried before a slower one.
                        this.m_configdata.channeltable[j].selectedSpeed = this.AddChannelSelectedSpeed(j, interval, maxsize, speedstrategy_t.closest);
                        this.m_bModified = true;
                        break;
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Same as UpdateSelectedChannelLoggingSpeed, except that index counts the channels with
        /// zeroflag set.
        /// </summary>
        public void UpdateOffsetCorrChannelLoggingSpeed(int index, UInt32 interval, UInt32 maxsize)
        {
            int i = 0;
            for (int j = 0; j < this.m_configdata.channeltable.Count; j++)
            {
                if (this.m_configdata.channeltable[j].zeroflag)
                {
                    if (i == index)
                    {
                        this.RemoveChannelSelectedSpeed(j);
                        this.m_configdata.channeltable[j].selectedSpeed = this.AddChannelSelectedSpeed(j, interval, maxsize, speedstrategy_t.closest);
                        this.m_bModified = true;
                        break;
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Moves a selected channel one bucket faster by aiming at half its interval, so 40 ms aims
        /// at 20 ms, while a channel already at 5 ms wraps to 640 ms. When the target bucket
        /// exceeds maxsize the upward strategy keeps moving faster and then wraps to the slowest
        /// buckets.
        /// </summary>
        public void UpdateSelectedChannelLoggingSpeedUp(int index, UInt32 maxsize)
        {
            int i = 0;
            for (int j = 0; j < this.m_configdata.channeltable.Count; j++)
            {
                if (!this.m_configdata.channeltable[j].zeroflag)
                {
                    if (i == index)
                    {
                        // The halving below reads selectedSpeed before it is reassigned, so it
                        // still sees the old interval that RemoveChannelSelectedSpeed used.
                        if (this.m_configdata.channeltable[j].selectedSpeed < 7)
                        {
                            this.RemoveChannelSelectedSpeed(j);
                            this.m_configdata.channeltable[j].selectedSpeed = this.AddChannelSelectedSpeed(j, 640, maxsize, speedstrategy_t.upward);
                        }
                        else
                        {
                            this.RemoveChannelSelectedSpeed(j);
                            this.m_configdata.channeltable[j].selectedSpeed = this.AddChannelSelectedSpeed(j, this.m_configdata.channeltable[j].selectedSpeed / 2, maxsize, speedstrategy_t.upward);
                        }
                        this.m_bModified = true;
                        break;
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Moves a selected channel one bucket slower by aiming at twice its interval, so 40 ms
        /// aims at 80 ms and 320 ms aims at 640 ms; a channel at 640 ms, the only value above 480,
        /// wraps to 5 ms. Full buckets make the downward strategy keep moving slower and then wrap
        /// to the fastest.
        /// </summary>
        public void UpdateSelectedChannelLoggingSpeedDown(int index, UInt32 maxsize)
        {
            int i = 0;
            for (int j = 0; j < this.m_configdata.channeltable.Count; j++)
            {
                if (!this.m_configdata.channeltable[j].zeroflag)
                {
                    if (i == index)
                    {
                        if (this.m_configdata.channeltable[j].selectedSpeed > 480)
                        {
                            this.RemoveChannelSelectedSpeed(j);
                            this.m_configdata.channeltable[j].selectedSpeed = this.AddChannelSelectedSpeed(j, 5, maxsize, speedstrategy_t.downward);
                        }
                        else
                        {
                            this.RemoveChannelSelectedSpeed(j);
                            this.m_configdata.channeltable[j].selectedSpeed = this.AddChannelSelectedSpeed(j, this.m_configdata.channeltable[j].selectedSpeed * 2, maxsize, speedstrategy_t.downward);
                        }
                        this.m_bModified = true;
                        break;
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Same as UpdateSelectedChannelLoggingSpeedUp for the offset-correctable subset.
        /// </summary>
        public void UpdateOffsetCorrChannelLoggingSpeedUp(int index, UInt32 maxsize)
        {
            int i = 0;
            for (int j = 0; j < this.m_configdata.channeltable.Count; j++)
            {
                if (this.m_configdata.channeltable[j].zeroflag)
                {
                    if (i == index)
                    {
                        if (this.m_configdata.channeltable[j].selectedSpeed < 7)
                        {
                            this.RemoveChannelSelectedSpeed(j);
                            this.m_configdata.channeltable[j].selectedSpeed = this.AddChannelSelectedSpeed(j, 640, maxsize, speedstrategy_t.upward);
                        }
                        else
                        {
                            this.RemoveChannelSelectedSpeed(j);
                            this.m_configdata.channeltable[j].selectedSpeed = this.AddChannelSelectedSpeed(j, this.m_configdata.channeltable[j].selectedSpeed / 2, maxsize, speedstrategy_t.upward);
                        }
                        this.m_bModified = true;
                        break;
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Same as UpdateSelectedChannelLoggingSpeedDown for the offset-correctable subset.
        /// </summary>
        public void UpdateOffsetCorrChannelLoggingSpeedDown(int index, UInt32 maxsize)
        {
            int i = 0;
            for (int j = 0; j < this.m_configdata.channeltable.Count; j++)
            {
                if (this.m_configdata.channeltable[j].zeroflag)
                {
                    if (i == index)
                    {
                        if (this.m_configdata.channeltable[j].selectedSpeed > 480)
                        {
                            this.RemoveChannelSelectedSpeed(j);
                            this.m_configdata.channeltable[j].selectedSpeed = this.AddChannelSelectedSpeed(j, 5, maxsize, speedstrategy_t.downward);
                        }
                        else
                        {
                            this.RemoveChannelSelectedSpeed(j);
                            this.m_configdata.channeltable[j].selectedSpeed = this.AddChannelSelectedSpeed(j, this.m_configdata.channeltable[j].selectedSpeed * 2, maxsize, speedstrategy_t.downward);
                        }
                        this.m_bModified = true;
                        break;
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Takes a table position. The address is always replaced, but the channel is re-bucketed
        /// only when the new byte size differs, since only the size affects the bucket totals; the
        /// old size is removed before the new one is stored, and closest keeps the current interval
        /// if it still fits. Returns true only when the size changed; an index at or past the count
        /// changes nothing.
        /// </summary>
        public bool UpdateChannelAddress(int index, UInt32 address, byte size, UInt32 maxsize)
        {
            bool change = false;
            if (index < this.m_configdata.channeltable.Count)
            {
                this.m_configdata.channeltable[index].channelAddress = address;
                if (!this.m_configdata.channeltable[index].channelSize.Equals(size))
                {
                    this.RemoveChannelSelectedSpeed(index);
                    change = true;
                    this.m_configdata.channeltable[index].channelSize = size;
                    this.m_configdata.channeltable[index].selectedSpeed = this.AddChannelSelectedSpeed(index, this.m_configdata.channeltable[index].selectedSpeed,  maxsize, speedstrategy_t.closest);
                }
            }
            return change;
        }


        /// <summary>
        /// Moves the n-th selected channel into the offset-correctable subset by setting zeroflag;
        /// its bucket stays the same because buckets do not depend on the flag. Subset indices of
        /// later channels shift as a result.
        /// </summary>
        public void UpdateSelectedChannelToOffsetCorr(int index)
        {
            int i = 0;
            for (int j = 0; j < this.m_configdata.channeltable.Count; j++)
            {
                if (!this.m_configdata.channeltable[j].zeroflag)
                {
                    if (i == index)
                    {
                        this.m_configdata.channeltable[j].zeroflag = true;
                        this.m_configdata.nrOfOffsetCorrChannels++;
                        this.m_bModified = true;
                        break;
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Moves the n-th offset-correctable channel back to the selected subset and resets its
        /// zero constant to 0.
        /// </summary>
        public void UpdateOffsetCorrChannelToSelected(int index)
        {
            int i = 0;
            for (int j = 0; j < this.m_configdata.channeltable.Count; j++)
            {
                if (this.m_configdata.channeltable[j].zeroflag)
                {
                    if (i == index)
                    {
                        this.m_configdata.channeltable[j].zeroflag = false;
                        this.m_configdata.channeltable[j].zeroconst = 0;
                        this.m_configdata.nrOfOffsetCorrChannels--;
                        this.m_bModified = true;
                        break;
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Converts a scaled zero value to raw with the same inverse formula and 0.5 rounding as
        /// the threshold setters, but without clamping. Returns true only when the stored constant
        /// changed; false also when index is past the offset-correctable subset.
        /// </summary>
        public bool UpdateOffsetCorrChannelZeroConst(int index, float value)
        {
            int i = 0;
            for (int j = 0; j < this.m_configdata.channeltable.Count; j++)
            {
                channelinfo_t chan = this.m_configdata.channeltable[j];
                if (this.m_configdata.channeltable[j].zeroflag)
                {
                    if (i == index)
                    {
                        UInt32 newzero;
                        if(chan.channelType == channeltype_t.decimalsigned)
                        {
                            // Passing through Int32 keeps negatives as their bit pattern: gain1
                            // 0.1, offset1 0, gain2 0, offset2 1 and value -2.0 give -20 + 0.5 =
                            // -19.5, truncated to -19 and stored as 0xFFFFFFED.
                            newzero = (UInt32)((Int32)((value * chan.offset2 - chan.offset1) / (chan.gain1 - value * chan.gain2) + 0.5f));
                        }
                        else
                        {
                            newzero = (UInt32)((value * chan.offset2 - chan.offset1) / (chan.gain1 - value * chan.gain2) + 0.5f);
                        }
                        if (!this.m_configdata.channeltable[j].zeroconst.Equals(newzero))
                        {
                            this.m_configdata.channeltable[j].zeroconst = newzero;
                            this.m_bModified = true;
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    i++;
                }
            }
            return false;
        }

        public bool IsModified()
        {
            return this.m_bModified;
        }

        /// <summary>
        /// Clears the modified flag without writing anything.
        /// </summary>
        public void SetAsUnmodified()
        {
            this.m_bModified = false;
        }

        /// <summary>
        /// index is a table position; the second condition keeps index -1 from matching when no
        /// trigger is set.
        /// </summary>
        public bool IsTriggerChannel(int index)
        {
            return (index == this.m_configdata.triggerIndex) && (this.m_configdata.triggerIndex > -1);
        }

        /// <summary>
        /// Maps a selected-subset index to its table position and compares it with triggerIndex;
        /// false also when index is past the subset.
        /// </summary>
        public bool IsTriggerSelectedChannel(int index)
        {
            int i = 0;
            for (int j = 0; j < this.m_configdata.channeltable.Count; j++)
            {
                if (!this.m_configdata.channeltable[j].zeroflag)
                {
                    if (i == index)
                    {
                        if (j != this.m_configdata.triggerIndex)
                        {
                            break;
                        }
                        else
                        {
                            return true;
                        }
                    }
                    i++;
                }
            }
            return false;
        }

        /// <summary>
        /// Same mapping over the offset-correctable subset.
        /// </summary>
        public bool IsTriggerOffsetCorrectableChannel(int index)
        {
            int i = 0;
            for (int j = 0; j < this.m_configdata.channeltable.Count; j++)
            {
                if (this.m_configdata.channeltable[j].zeroflag)
                {
                    if (i == index)
                    {
                        if (j != this.m_configdata.triggerIndex)
                        {
                            break;
                        }
                        else
                        {
                            return true;
                        }
                    }
                    i++;
                }
            }
            return false;
        }

        public int GetNrOfChannels()
        {
            return this.m_configdata.channeltable.Count;
        }

        /// <summary>
        /// Derived by subtraction, so it is correct only while nrOfOffsetCorrChannels matches the
        /// zero flags.
        /// </summary>
        public int GetNrOfSelectedChannels()
        {
            return this.m_configdata.channeltable.Count - this.m_configdata.nrOfOffsetCorrChannels;
        }

        public int GetNrOfOffsetCorrChannels()
        {
            return this.m_configdata.nrOfOffsetCorrChannels;
        }


        /// <summary>
        /// Takes a table position; null for a position at or past the count.
        /// </summary>
        public channelinfo_t GetChannel(int index)
        {
            if (index < this.m_configdata.channeltable.Count)
            {
                return this.m_configdata.channeltable[index];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the channel object itself; changing selectedSpeed or channelSize on it directly
        /// would bypass the bucket counters, which the update methods keep in step.
        /// </summary>
        public channelinfo_t GetSelectedChannel(int index)
        {
            int i = 0;
            for (int j = 0; j < this.m_configdata.channeltable.Count; j++)
            {
                if (!this.m_configdata.channeltable[j].zeroflag)
                {
                    if (i == index)
                    {
                        return this.m_configdata.channeltable[j];
                    }
                    i++;
                }
            }
            return null;
        }

        /// <summary>
        /// Same walk over the zeroflag subset; null when index is past its end.
        /// </summary>
        public channelinfo_t GetOffsetCorrectableChannel(int index)
        {
            int i = 0;
            for (int j = 0; j < this.m_configdata.channeltable.Count; j++)
            {
                if (this.m_configdata.channeltable[j].zeroflag)
                {
                    if (i == index)
                    {
                        return this.m_configdata.channeltable[j];
                    }
                    i++;
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the list ordered by channel name, with LINQ's stable ordering keeping equal
        /// names in their previous order, then finds the trigger again by its isTrigger flag
        /// because its position may have moved. With no flagged channel triggerIndex stays -1. Any
        /// order other than Descending, including None, sorts ascending.
        /// </summary>
        public void SortChannelsByName(System.Windows.Forms.SortOrder order)
        {
            if (order == System.Windows.Forms.SortOrder.Descending)
            {
                this.m_configdata.channeltable = this.m_configdata.channeltable.OrderByDescending(x => x.channelName).ToList();
            }
            else
            {
                this.m_configdata.channeltable = this.m_configdata.channeltable.OrderBy(x => x.channelName).ToList();
            }
            this.m_configdata.triggerIndex = -1;
            // update trigger index
            for (int i = 0; i < this.m_configdata.channeltable.Count; i++)
            {
                if (this.m_configdata.channeltable[i].isTrigger)
                {
                    this.m_configdata.triggerIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Same as SortChannelsByName keyed on selectedSpeed, so ascending order lists the 5 ms
        /// channels first.
        /// </summary>
        public void SortChannelsBySpeed(System.Windows.Forms.SortOrder order)
        {
            if (order == System.Windows.Forms.SortOrder.Descending)
            {
                this.m_configdata.channeltable = this.m_configdata.channeltable.OrderByDescending(channel => channel.selectedSpeed).ToList();
            }
            else
            {
                this.m_configdata.channeltable = this.m_configdata.channeltable.OrderBy(channel => channel.selectedSpeed).ToList();
            }
            this.m_configdata.triggerIndex = -1;
            // update trigger index
            for (int i = 0; i < this.m_configdata.channeltable.Count; i++)
            {
                if (this.m_configdata.channeltable[i].isTrigger)
                {
                    this.m_configdata.triggerIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Same as SortChannelsByName keyed on channelDescription.
        /// </summary>
        public void SortChannelsByDesc(System.Windows.Forms.SortOrder order)
        {
            if (order == System.Windows.Forms.SortOrder.Descending)
            {
                this.m_configdata.channeltable = this.m_configdata.channeltable.OrderByDescending(channel => channel.channelDescription).ToList();
            }
            else
            {
                this.m_configdata.channeltable = this.m_configdata.channeltable.OrderBy(channel => channel.channelDescription).ToList();
            }
            this.m_configdata.triggerIndex = -1;
            // update trigger index
            for (int i = 0; i < this.m_configdata.channeltable.Count; i++)
            {
                if (this.m_configdata.channeltable[i].isTrigger)
                {
                    this.m_configdata.triggerIndex = i;
                    break;
                }
            }
        }


        /// <summary>
        /// Same as SortChannelsByName keyed on unit.
        /// </summary>
        public void SortChannelsByUnit(System.Windows.Forms.SortOrder order)
        {
            if (order == System.Windows.Forms.SortOrder.Descending)
            {
                this.m_configdata.channeltable = this.m_configdata.channeltable.OrderByDescending(channel => channel.unit).ToList();
            }
            else
            {
                this.m_configdata.channeltable = this.m_configdata.channeltable.OrderBy(channel => channel.unit).ToList();
            }
            this.m_configdata.triggerIndex = -1;
            // update trigger index
            for (int i = 0; i < this.m_configdata.channeltable.Count; i++)
            {
                if (this.m_configdata.channeltable[i].isTrigger)
                {
                    this.m_configdata.triggerIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the index-th channel, in table order, whose interval lies in the 5 ms bucket
        /// (below 7); null when there are fewer.
        /// </summary>
        public channelinfo_t Get200HzChannel(int index)
        {
            int c = 0;
            for (int j = 0; j < this.m_configdata.channeltable.Count; j++)
            {
                if (this.m_configdata.channeltable[j].selectedSpeed < 7)
                {
                    if (c == index)
                    {
                        return this.m_configdata.channeltable[j];
                    }
                    c++;
                }
            }
            return null;
        }

        /// <summary>
        /// Same walk for the 10 ms bucket, intervals 7 to 14.
        /// </summary>
        public channelinfo_t Get100HzChannel(int index)
        {
            int c = 0;
            for (int j = 0; j < this.m_configdata.channeltable.Count; j++)
            {
                if (this.m_configdata.channeltable[j].selectedSpeed > 6 && this.m_configdata.channeltable[j].selectedSpeed < 15)
                {
                    if (c == index)
                    {
                        return this.m_configdata.channeltable[j];
                    }
                    c++;
                }
            }
            return null;
        }

        /// <summary>
        /// Same walk for the 20 ms bucket, intervals 15 to 29.
        /// </summary>
        public channelinfo_t Get50HzChannel(int index)
        {
            int c = 0;
            for (int j = 0; j < this.m_configdata.channeltable.Count; j++)
            {
                if (this.m_configdata.channeltable[j].selectedSpeed > 14 && this.m_configdata.channeltable[j].selectedSpeed < 30)
                {
                    if (c == index)
                    {
                        return this.m_configdata.channeltable[j];
                    }
                    c++;
                }
            }
            return null;
        }

        /// <summary>
        /// Same walk for the 40 ms bucket, intervals 30 to 59.
        /// </summary>
        public channelinfo_t Get25HzChannel(int index)
        {
            int c = 0;
            for (int j = 0; j < this.m_configdata.channeltable.Count; j++)
            {
                if (this.m_configdata.channeltable[j].selectedSpeed > 29 && this.m_configdata.channeltable[j].selectedSpeed < 60)
                {
                    if (c == index)
                    {
                        return this.m_configdata.channeltable[j];
                    }
                    c++;
                }
            }
            return null;
        }

        /// <summary>
        /// Same walk for the 80 ms bucket, intervals 60 to 119.
        /// </summary>
        public channelinfo_t Get12HzChannel(int index)
        {
            int c = 0;
            for (int j = 0; j < this.m_configdata.channeltable.Count; j++)
            {
                if (this.m_configdata.channeltable[j].selectedSpeed > 59 && this.m_configdata.channeltable[j].selectedSpeed < 120)
                {
                    if (c == index)
                    {
                        return this.m_configdata.channeltable[j];
                    }
                    c++;
                }
            }
            return null;
        }

        /// <summary>
        /// Same walk for the 160 ms bucket, intervals 120 to 239.
        /// </summary>
        public channelinfo_t Get6HzChannel(int index)
        {
            int c = 0;
            for (int j = 0; j < this.m_configdata.channeltable.Count; j++)
            {
                if (this.m_configdata.channeltable[j].selectedSpeed > 119 && this.m_configdata.channeltable[j].selectedSpeed < 240)
                {
                    if (c == index)
                    {
                        return this.m_configdata.channeltable[j];
                    }
                    c++;
                }
            }
            return null;
        }

        /// <summary>
        /// Same walk for the 320 ms bucket, intervals 240 to 479.
        /// </summary>
        public channelinfo_t Get3HzChannel(int index)
        {
            int c = 0;
            for (int j = 0; j < this.m_configdata.channeltable.Count; j++)
            {
                if (this.m_configdata.channeltable[j].selectedSpeed > 239 && this.m_configdata.channeltable[j].selectedSpeed < 480)
                {
                    if (c == index)
                    {
                        return this.m_configdata.channeltable[j];
                    }
                    c++;
                }
            }
            return null;
        }

        /// <summary>
        /// Same walk for the 640 ms bucket, intervals of 480 and more.
        /// </summary>
        public channelinfo_t Get1HzChannel(int index)
        {
            int c = 0;
            for (int j = 0; j < this.m_configdata.channeltable.Count; j++)
            {
                if (this.m_configdata.channeltable[j].selectedSpeed > 479)
                {
                    if (c == index)
                    {
                        return this.m_configdata.channeltable[j];
                    }
                    c++;
                }
            }
            return null;
        }

        /// <summary>
        /// Rejects a channel as a duplicate when an existing one has the same factoryName and the
        /// same channelAddress (ELF devices) or the same databaseIndex (other devices). The object
        /// itself is stored, placed in a bucket with its own selectedSpeed as target and maxsize as
        /// limit, and counted as offset-correctable if its zeroflag is set. Returns false when the
        /// table is full or the channel is a duplicate.
        /// </summary>
        public bool AddChannel(channelinfo_t channel, UInt32 maxsize)
        {
            // Count <= 63 lets the new channel be at most the 64th, the same limit
            // LoadConfigurationFile enforces.
            if (this.m_configdata.channeltable.Count <= 63)
            {
                for (int i = 0; i < this.m_configdata.channeltable.Count; i++)
                {
                    channelinfo_t tchan = this.m_configdata.channeltable[i];
                    if (this.m_configdata.deviceType == configfile_device_t.elf)
                    {
                        if ((tchan.factoryName == channel.factoryName)  && (tchan.channelAddress.Equals(channel.channelAddress)))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if ((tchan.factoryName == channel.factoryName) && (tchan.databaseIndex.Equals(channel.databaseIndex)))
                        {
                            return false;
                        }
                    }
                }
                this.m_configdata.channeltable.Add(channel);
                // Last() is the channel just added, so position Count - 1 refers to it inside
                // AddChannelSelectedSpeed.
                this.m_configdata.channeltable.Last<channelinfo_t>().selectedSpeed = this.AddChannelSelectedSpeed(this.m_configdata.channeltable.Count - 1, channel.selectedSpeed, maxsize, speedstrategy_t.closest);
                if (channel.zeroflag)
                {
                    this.m_configdata.nrOfOffsetCorrChannels++;
                }
                this.m_bModified = true;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Removes the n-th selected channel. Its bucket totals are taken off before the entry is
        /// removed, because RemoveChannelSelectedSpeed reads the entry. Removing the trigger clears
        /// the trigger completely, while removing any other channel recomputes triggerIndex from
        /// the flags, since every entry after j moved down by one.
        /// </summary>
        public bool RemoveSelectedChannel(int index)
        {
            int i = 0;
            for (int j = 0; j < this.m_configdata.channeltable.Count; j++)
            {
                if (!this.m_configdata.channeltable[j].zeroflag)
                {
                    if (i == index)
                    {
                        this.RemoveChannelSelectedSpeed(j);
                        this.logDebugMsg("delete channel: " + this.m_configdata.channeltable[j].channelName);
                        // RemoveAt shifts every later entry down by one position.
                        this.m_configdata.channeltable.RemoveAt(j);
                        this.m_bModified = true;
                        // triggerIndex still holds the position from before the removal, so
                        // equality with j means the trigger channel itself was removed.
                        if (this.m_configdata.triggerIndex == j)
                        {
                            foreach (channelinfo_t chan2 in this.m_configdata.channeltable)
                            {
                                chan2.isTrigger = false;
                            }
                            this.m_configdata.triggerIndex = -1;
                            this.m_configdata.triggerMode = triggermode_t.continous;
                            this.m_configdata.triggerThresholdLow = 0;
                            this.m_configdata.triggerThresholdHigh = 0;
                        }
                        else
                        {
                            // update trigger index
                            this.m_configdata.triggerIndex = -1;
                            for (int k = 0; k < this.m_configdata.channeltable.Count; k++)
                            {
                                if (this.m_configdata.channeltable[k].isTrigger)
                                {
                                    this.m_configdata.triggerIndex = k;
                                    break;
                                }
                            }
                        }
                        return true;
                    }
                    i++;
                }
            }
            return false;
        }

        /// <summary>
        /// Same as RemoveSelectedChannel for the offset-correctable subset, and also decrements
        /// nrOfOffsetCorrChannels.
        /// </summary>
        public bool RemoveOffsetCorrectableChannel(int index)
        {
            int i = 0;
            for (int j = 0; j < this.m_configdata.channeltable.Count; j++)
            {
                if (this.m_configdata.channeltable[j].zeroflag)
                {
                    if (i == index)
                    {
                        this.RemoveChannelSelectedSpeed(j);
                        this.m_configdata.nrOfOffsetCorrChannels--;
                        this.logDebugMsg("delete channel: " + this.m_configdata.channeltable[j].channelName);
                        this.m_configdata.channeltable.RemoveAt(j);
                        this.m_bModified = true;
                        if (this.m_configdata.triggerIndex == j)
                        {
                            foreach (channelinfo_t chan2 in this.m_configdata.channeltable)
                            {
                                chan2.isTrigger = false;
                            }
                            this.m_configdata.triggerIndex = -1;
                            this.m_configdata.triggerMode = triggermode_t.continous;
                            this.m_configdata.triggerThresholdLow = 0;
                            this.m_configdata.triggerThresholdHigh = 0;
                        }
                        else
                        {
                            // update trigger index
                            this.m_configdata.triggerIndex = -1;
                            for (int k = 0; k < this.m_configdata.channeltable.Count; k++)
                            {
                                if (this.m_configdata.channeltable[k].isTrigger)
                                {
                                    this.m_configdata.triggerIndex = k;
                                    break;
                                }
                            }
                        }
                        return true;
                    }
                    i++;
                }
            }
            return false;
        }

        /// <summary>
        /// Bucket counts as kept by loading and the update methods; the other count getters follow
        /// the same pattern.
        /// </summary>
        public int Get200HzCount()
        {
            return this.m_cnt200Hz;
        }

        public int Get100HzCount()
        {
            return this.m_cnt100Hz;
        }

        public int Get50HzCount()
        {
            return this.m_cnt50Hz;
        }

        public int Get25HzCount()
        {
            return this.m_cnt25Hz;
        }

        public int Get12HzCount()
        {
            return this.m_cnt12Hz;
        }

        public int Get6HzCount()
        {
            return this.m_cnt6Hz;
        }

        public int Get3HzCount()
        {
            return this.m_cnt3Hz;
        }

        public int Get1HzCount()
        {
            return this.m_cnt1Hz;
        }

        /// <summary>
        /// Bucket byte totals cast to int; the other size getters follow the same pattern.
        /// </summary>
        public int Get200HzSize()
        {
            return (int)this.m_size200Hz;
        }

        public int Get100HzSize()
        {
            return (int)this.m_size100Hz;
        }

        public int Get50HzSize()
        {
            return (int)this.m_size50Hz;
        }

        public int Get25HzSize()
        {
            return (int)this.m_size25Hz;
        }

        public int Get12HzSize()
        {
            return (int)this.m_size12Hz;
        }

        public int Get6HzSize()
        {
            return (int)this.m_size6Hz;
        }

        public int Get3HzSize()
        {
            return (int)this.m_size3Hz;
        }

        public int Get1HzSize()
        {
            return (int)this.m_size1Hz;
        }

        /// <summary>
        /// A frame spans the interval of the slowest non-empty bucket, and each faster bucket adds
        /// its byte total once per sample it takes in that time, a factor that doubles per step.
        /// With 2 bytes at 20 ms, 4 bytes at 5 ms and nothing slower the result is 2 + 4 × 4 = 18
        /// bytes every 20 ms. Returns (0, 0) when every bucket is empty.
        /// </summary>
        public (UInt32 size, UInt32 interval) GetLogFrameSize()
        {
            if (this.m_cnt1Hz > 0) // 1Hz+3Hz+6Hz+12Hz+25Hz+50Hz+100Hz+200Hz
            {
                return (this.m_size1Hz + 2 * this.m_size3Hz + 4 * this.m_size6Hz + 8 * this.m_size12Hz + 16 * this.m_size25Hz + 32 * this.m_size50Hz + 64 * this.m_size100Hz + 128 * this.m_size200Hz, 640);
            }
            else if (this.m_cnt3Hz > 0)
            {
                return (this.m_size3Hz + 2 * this.m_size6Hz + 4 * this.m_size12Hz + 8 * this.m_size25Hz + 16 * this.m_size50Hz + 32 * this.m_size100Hz + 64 * this.m_size200Hz, 320);
            }
            else if (this.m_cnt6Hz > 0)
            {
                return (this.m_size6Hz + 2 * this.m_size12Hz + 4 * this.m_size25Hz + 8 * this.m_size50Hz + 16 * this.m_size100Hz + 32 * this.m_size200Hz, 160);
            }
            else if (this.m_cnt12Hz > 0)
            {
                return (this.m_size12Hz + 2 * this.m_size25Hz + 4 * this.m_size50Hz + 8 * this.m_size100Hz + 16 * this.m_size200Hz, 80);
            }
            else if (this.m_cnt25Hz > 0)
            {
                return (this.m_size25Hz + 2 * this.m_size50Hz + 4 * this.m_size100Hz + 8 * this.m_size200Hz, 40);
            }
            else if (this.m_cnt50Hz > 0)
            {
                return (this.m_size50Hz + 2 * this.m_size100Hz + 4 * this.m_size200Hz, 20);
            }
            else if (this.m_cnt100Hz > 0)
            {
                return (this.m_size100Hz + 2 * this.m_size200Hz, 10);
            }
            else if (this.m_cnt200Hz > 0)
            {
                return (this.m_size200Hz, 5);
            }
            else
            {
                return (0, 0);
            }
        }

        /// <summary>
        /// Number of 5 ms samples per frame: 128 when a 640 ms channel exists, halving for each
        /// faster slowest bucket, and 0 when the 5 ms bucket is empty. The values equal the weights
        /// used in GetLogFrameSize.
        /// </summary>
        public UInt32 GetLogFrame200HzSamples()
        {
            if (this.m_cnt200Hz > 0)
            {
                if (this.m_cnt1Hz > 0)
                {
                    return 128;
                }
                else if (this.m_cnt3Hz > 0)
                {
                    return 64;
                }
                else if (this.m_cnt6Hz > 0)
                {
                    return 32;
                }
                else if (this.m_cnt12Hz > 0)
                {
                    return 16;
                }
                else if (this.m_cnt25Hz > 0)
                {
                    return 8;
                }
                else if (this.m_cnt50Hz > 0)
                {
                    return 4;
                }
                else if (this.m_cnt100Hz > 0)
                {
                    return 2;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 10 ms samples per frame: 64 with a 640 ms channel, halving for each faster slowest
        /// bucket, 0 when the bucket is empty.
        /// </summary>
        public UInt32 GetLogFrame100HzSamples()
        {
            if (this.m_cnt100Hz > 0)
            {
                if (this.m_cnt1Hz > 0)
                {
                    return 64;
                }
                else if (this.m_cnt3Hz > 0)
                {
                    return 32;
                }
                else if (this.m_cnt6Hz > 0)
                {
                    return 16;
                }
                else if (this.m_cnt12Hz > 0)
                {
                    return 8;
                }
                else if (this.m_cnt25Hz > 0)
                {
                    return 4;
                }
                else if (this.m_cnt50Hz > 0)
                {
                    return 2;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// 20 ms samples per frame: 32 with a 640 ms channel down to 1 when 20 ms is the slowest
        /// bucket.
        /// </summary>
        public UInt32 GetLogFrame50HzSamples ()
        {
            if (this.m_cnt50Hz > 0)
            {
                if (this.m_cnt1Hz > 0)
                {
                    return 32;
                }
                else if (this.m_cnt3Hz > 0)
                {
                    return 16;
                }
                else if (this.m_cnt6Hz > 0)
                {
                    return 8;
                }
                else if (this.m_cnt12Hz > 0)
                {
                    return 4;
                }
                else if (this.m_cnt25Hz > 0)
                {
                    return 2;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 40 ms samples per frame, from 16 down to 1.
        /// </summary>
        public UInt32 GetLogFrame25HzSamples()
        {
            if (this.m_cnt25Hz > 0)
            {
                if (this.m_cnt1Hz > 0)
                {
                    return 16;
                }
                else if (this.m_cnt3Hz > 0)
                {
                    return 8;
                }
                else if (this.m_cnt6Hz > 0)
                {
                    return 4;
                }
                else if (this.m_cnt12Hz > 0)
                {
                    return 2;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 80 ms samples per frame, from 8 down to 1.
        /// </summary>
        public UInt32 GetLogFrame12HzSamples()
        {
            if (this.m_cnt12Hz > 0)
            {
                if (this.m_cnt1Hz > 0)
                {
                    return 8;
                }
                else if (this.m_cnt3Hz > 0)
                {
                    return 4;
                }
                else if (this.m_cnt6Hz > 0)
                {
                    return 2;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 160 ms samples per frame, from 4 down to 1.
        /// </summary>
        public UInt32 GetLogFrame6HzSamples()
        {
            if (this.m_cnt6Hz > 0)
            {
                if (this.m_cnt1Hz > 0)
                {
                    return 4;
                }
                else if (this.m_cnt3Hz > 0)
                {
                    return 2;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 320 ms samples per frame: 2 when a 640 ms channel exists, otherwise 1.
        /// </summary>
        public UInt32 GetLogFrame3HzSamples()
        {
            if (this.m_cnt3Hz > 0)
            {
                if (this.m_cnt1Hz > 0)
                {
                    return 2;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// The 640 ms bucket is always the slowest, so it contributes one sample per frame when it
        /// has channels.
        /// </summary>
        public UInt32 GetLogFrame1HzSamples()
        {
            if (this.m_cnt1Hz > 0)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }


        /// <summary>
        /// True when the table holds between 1 and maxchannels channels and no bucket's byte total
        /// exceeds maxsize, the limit the speed methods pass to AddChannelSelectedSpeed. Because
        /// the last fallback of AddChannelSelectedSpeed ignores that limit, a bucket can exceed it,
        /// and this check reports such a configuration as invalid.
        /// </summary>
        public bool IsConfigurationValid(UInt32 maxchannels, UInt32 maxsize)
        {
            return (this.m_configdata.channeltable.Count > 0 &&
                    this.m_configdata.channeltable.Count <= maxchannels &&
                    this.m_size200Hz <= maxsize &&
                    this.m_size100Hz <= maxsize &&
                    this.m_size50Hz <= maxsize &&
                    this.m_size25Hz <= maxsize &&
                    this.m_size12Hz <= maxsize &&
                    this.m_size6Hz <= maxsize &&
                    this.m_size3Hz <= maxsize &&
                    this.m_size1Hz <= maxsize);
        }
    }
}
