/*
 * Runs one pass of the periodic ECU polling job on a BackgroundWorker thread, then applies its
 * result on the UI thread. Each DoWork pass moves a step-by-step discovery forward. First it finds
 * the ECU type from the firmware name. Then it reads channel and logger addresses from the ECU's
 * static table, where uint.MaxValue marks an address not yet known so that a later pass fills it
 * in. Once the addresses are known, the same pass reads zero values for the offset-correctable
 * channels, debounces the clear-logger and run-state bytes, and works out the used logger memory.
 * DoWork packs three flags into an int result, and RunWorkerCompleted unpacks it to refresh the
 * logging-speed display and the offset-constant column.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using System.Xml.Schema;
using ECULogger.Properties;
using Timer = System.Windows.Forms.Timer;

namespace ECULogger
{
    public partial class CMainForm : Form
    {
        /// <summary>
        /// Does a single polling pass. The discovered addresses, the debounce buffers, the frame
        /// info and logger_usedmemory are fields that persist between passes, so discovery is
        /// completed by repeated calls, not by one.
        /// </summary>
        private void ecuJobPeriodic_DoWork(object sender, DoWorkEventArgs e)
        {
            int result;
            bool DoShowConnStatus = false;
            // Seeded from the worker argument so the caller can force the offset-constant column
            // to refresh even when no zero constant changes in this pass; below it is only ever
            // set to true, never cleared.
            bool newzeroconst = (bool)e.Argument;
            // Set only in the ApplicationException handler and becomes the lowest bit of the
            // packed result.
            bool valid_pc_app_chan_addr_config = false;
            // DataStart and DataEnd stay 0 unless their addresses are already known and are read
            // in this pass, which makes the used-memory step at the end report -1.
            uint DataStart = 0;
            uint DataEnd = 0;
            // Half the channel limit: from the database when it reports a positive maximum,
            // otherwise from the ECU configuration constant. For example, a database maximum of 32
            // gives 16, and 33 also gives 16 by integer division.
            uint maxChannelsPerSpeed = database_maxchannels > 0 ? (uint)(database_maxchannels / 2) : (uint)(CECUConfiguration.ECUCONFIG_MAX_CHANNELS / 2);
            byte tableChSize;

            try
            {
                // uint.MaxValue is the marker for an unknown static table address; throwing here
                // skips every ECU access and goes straight to the ApplicationException handler.
                if (statictable_address == uint.MaxValue)
                {

                    throw new ApplicationException("no active connection with ECU");
                }

                // Type detection takes two passes: the first resolves the firmware name address
                // from the static table, the next reads and classifies the name. Nothing else in
                // the try block runs while the type is still null.
                if (device_ecutype == null) // determine type of ECU, one time at the start
                {
                    string fw;

                    // first, get firmware name (to determine ecu type)
                    if (firmwarename_address == uint.MaxValue)
                    {
                        // A null index means the database has no firmware name entry, so the type
                        // becomes unknown at once, and later passes take the final branch that
                        // re-queries the static table address.
                        uint? tableIndex = m_devicedatabase.getAddrFirmwareName();
                        // Big-endian table addressing is requested unless the microcontroller is
                        // little endian and big-endian table addresses are not forced; every
                        // static table lookup below passes the same flag.
                        if (tableIndex != null)
                        {
                            (firmwarename_address, tableChSize, result) = m_ecbclient.GetStaticTableChannelInfo(database_canaddr_transmit, statictable_address, (uint)tableIndex, !m_devicedatabase.isMicrochipLittleEndian() || m_devicedatabase.isStaticTableAddrForcedBigEndian());
                            // result holds the retry count of the table read, and only a positive
                            // count is appended to the debug message; every static table lookup
                            // below logs the same way.
                            logDebugMsg(string.Format("ECU periodic static table read - firmware name: 0x{0:x8} (table index: {1}) {2} bytes", firmwarename_address, tableIndex, tableChSize) + (result > 0 ? string.Format(" ({0} retries)", result) : ""));
                        }
                        else
                        {
                            device_ecutype = ecutype_t.unknown;
                        }
                    }
                    // firmware name found, get it from ECU firmware name data address and determine ECU type
                    else
                    {
                        // The firmware name is read as a fixed-length block of DataFreq6Hz bytes
                        // from the address resolved on an earlier pass.
                        byte[] Buffer = new byte[DataFreq6Hz];
                        fw = "";
                        result = m_ecbclient.readECUMemory(database_canaddr_transmit, ref Buffer, 0, firmwarename_address, DataFreq6Hz);
                        try
                        {
                            // Trim('\0') strips NUL padding at both ends before the name is
                            // matched. If the decoder throws on the bytes, the type falls back to
                            // unknown instead of ending the pass.
                            fw = encoding.GetString(Buffer).Trim('\0');
                            device_ecutype = m_devicedatabase.CheckEcutype(fw);
                        }
                        catch (DecoderFallbackException)
                        {
                            device_ecutype = ecutype_t.unknown;
                        }
                        logDebugMsg(string.Format("ECU type: {0} (using firmware name: \"{1}\")", device_ecutype, fw));
                    }
                }
                else if (device_ecutype != ecutype_t.unknown && device_ecutype == database_ecutype)
                {
                    // Only channels still holding the marker address are looked up, so a channel
                    // resolved once is not read from the table again.
                    int channelcount = m_configfile.GetNrOfChannels();
                    // get channel addresses from static table
                    for (int i = 0; i < channelcount; i++)
                    {
                        // get channel address from static table
                        CConfigurationFile.channelinfo_t currchannel = m_configfile.GetChannel(i);
                        if (currchannel.channelAddress == uint.MaxValue) // not found yet
                        {
                            uint address;
                            (address, tableChSize, result) = m_ecbclient.GetStaticTableChannelInfo(database_canaddr_transmit, statictable_address, currchannel.databaseIndex, !m_devicedatabase.isMicrochipLittleEndian() || m_devicedatabase.isStaticTableAddrForcedBigEndian());
                            logDebugMsg(string.Format("ECU periodic static table read - channel {0}, addr: 0x{1:x8} {2} bytes", currchannel.channelName, address, tableChSize) + (result > 0 ? string.Format(" ({0} retries)", result) : ""));
                            // Sizes at or above USHORT_BYTES are stored as USHORT_BYTES, so a
                            // wider table entry is handled as ushort-sized; smaller sizes are
                            // passed through as read.
                            if (tableChSize >= USHORT_BYTES)
                            {
                                // A true return from UpdateChannelAddress raises the 65536 bit of
                                // the result, which makes the completed handler refresh the
                                // logging-speed display.
                                if (m_configfile.UpdateChannelAddress(i, address, USHORT_BYTES, maxChannelsPerSpeed))
                                {
                                    DoShowConnStatus = true;
                                }
                            }
                            else
                            {
                                // Same update as above, but with the smaller size taken directly
                                // from the table entry.
                                if (m_configfile.UpdateChannelAddress(i, address, tableChSize, maxChannelsPerSpeed))
                                {
                                    DoShowConnStatus = true;
                                }
                            }
                        }
                    }
                    // retrieve offset correctable channels from ECU and calculate intermediate value (at zero)
                    CConfigurationFile.channelinfo_t offsetCorrChannel;
                    channelcount = m_configfile.GetNrOfOffsetCorrChannels(); // this must match with number of channels in lstViewOffsetCorrChannels
                    for (int i = 0; i < channelcount; i++)
                    {
                        UInt32 zeroAddress;
                        UInt32 uvalueZero;
                        Int32 svalueZero;
                        float intermInitial;

                        offsetCorrChannel = m_configfile.GetOffsetCorrectableChannel(i);
                        // Channels whose address is still the marker are skipped and get no zero
                        // value in this pass; they are picked up once the channel loop above has
                        // resolved them.
                        if (offsetCorrChannel.channelAddress != uint.MaxValue) // address known
                        {
                            zeroAddress = offsetCorrChannel.channelAddress;
                            // The read width uses the same USHORT_BYTES threshold as the address
                            // step, and the channel type decides between a signed and an unsigned
                            // read.
                            if (offsetCorrChannel.channelSize >= USHORT_BYTES)
                            {
                                if (offsetCorrChannel.channelType == channeltype_t.decimalsigned)
                                {
                                    (svalueZero, result) = m_ecbclient.readSHORTFromECU(database_canaddr_transmit, zeroAddress, !m_devicedatabase.isMicrochipLittleEndian());
                                    // The intermediate value is (gain1 * v + offset1) / (gain2 * v
                                    // + offset2), where v is the raw zero reading. For example, v
                                    // = 10, gain1 = 2, offset1 = 5, gain2 = 0 and offset2 = 5
                                    // gives 25 / 5 = 5.
                                    intermInitial = (offsetCorrChannel.gain1 * svalueZero + offsetCorrChannel.offset1)
                                        / (offsetCorrChannel.gain2 * svalueZero + offsetCorrChannel.offset2);
                                }
                                else // decimal unsigned/bin, hex, dec binary
                                {
                                    (uvalueZero, result) = m_ecbclient.readUSHORTFromECU(database_canaddr_transmit, zeroAddress, !m_devicedatabase.isMicrochipLittleEndian());
                                    intermInitial = (offsetCorrChannel.gain1 * uvalueZero + offsetCorrChannel.offset1)
                                        / (offsetCorrChannel.gain2 * uvalueZero + offsetCorrChannel.offset2);
                                }
                            }
                            else
                            {
                                if (offsetCorrChannel.channelType == channeltype_t.decimalsigned)
                                {
                                    sbyte sbyteZero;
                                    (sbyteZero, result) = m_ecbclient.readSBYTEFromECU(database_canaddr_transmit, zeroAddress);  // 1 byte signed
                                    // Widening the sbyte to Int32 keeps its sign, so a raw byte of
                                    // 0xFF becomes -1 before it is scaled.
                                    svalueZero = sbyteZero;
                                    intermInitial = (offsetCorrChannel.gain1 * svalueZero + offsetCorrChannel.offset1)
                                        / (offsetCorrChannel.gain2 * svalueZero + offsetCorrChannel.offset2);
                                }
                                else // decimal unsigned/bin, hex, dec binary
                                {
                                    byte byteZero;
                                    (byteZero, result) = m_ecbclient.readBYTEFromECU(database_canaddr_transmit, zeroAddress);  // 1 byte unsigned
                                    // The unsigned byte widens without sign, so 0xFF stays 255.
                                    uvalueZero = byteZero;
                                    intermInitial = (offsetCorrChannel.gain1 * uvalueZero + offsetCorrChannel.offset1)
                                        / (offsetCorrChannel.gain2 * uvalueZero + offsetCorrChannel.offset2);
                                }
                            }

                            // A true return raises the 256 bit, which tells the completed handler
                            // to rewrite the offset-constant column.
                            if (m_configfile.UpdateOffsetCorrChannelZeroConst(i, intermInitial))
                            {
                                newzeroconst = true;
                            }
                        } // address known
                    }
                    UInt32 clearloggerIndex;
                    byte clearloggerSize;
                    // The pass that first reaches this point only resolves the clear-logger
                    // address; polling of its byte starts on the next pass.
                    if (clearlogger_address == uint.MaxValue) // not found yet
                    {
                        clearloggerIndex = m_devicedatabase.getDataloggerAddrLoggerClearCmd();
                        (clearlogger_address, clearloggerSize, result) = m_ecbclient.GetStaticTableChannelInfo(database_canaddr_transmit, statictable_address, clearloggerIndex, !m_devicedatabase.isMicrochipLittleEndian() || m_devicedatabase.isStaticTableAddrForcedBigEndian());
                        logDebugMsg(string.Format("ECU periodic static table read - clear logger data cmd: 0x{0:x8} (table index: {1}) {2} bytes", clearlogger_address, clearloggerIndex, clearloggerSize) + (result > 0 ? string.Format(" ({0} retries)", result) : ""));
                    }
                    else // already found
                    {
                        (clearlogger_states[clearlogger_states_index], result) = m_ecbclient.readBYTEFromECU(database_canaddr_transmit, clearlogger_address);

                        // 2020/09/28: if a base with erase feedback is used, check the erase status at this address
                        if (erasefeedback_address != uint.MaxValue)
                        {
                            byte erase_status;
                            (erase_status, result) = m_ecbclient.readBYTEFromECU(database_canaddr_transmit, erasefeedback_address);
                            // Scales the 0 to 0xFF status byte to whole percent with integer
                            // division. For example, 128 gives 12800 / 255 = 50, and 0xFF gives
                            // 100.
                            percentage_erased = (erase_status * 100) / 0xFF;
                        }
                        else
                        {
                            // -1 in both fields means no erase feedback address is known, so no
                            // erase progress can be shown.
                            percentage_erased = -1;
                            prev_percentage_erased = -1;
                        }

                        // debouncing (5 equal periodic samples)
                        if (clearlogger_states_index < 4)
                        {
                            // The index walks from 0 to 4 and then wraps, so after five passes the
                            // buffer holds the latest five samples.
                            clearlogger_states_index++;
                        }
                        else
                        {
                            clearlogger_states_index = 0;
                        }

                        // The filtered value changes only when all five stored samples agree. For
                        // example, the buffer 1,1,1,1,2 gives -1 until four more passes also read
                        // 2.
                        if (clearlogger_states[0] == clearlogger_states[1] &&
                            clearlogger_states[1] == clearlogger_states[2] &&
                            clearlogger_states[2] == clearlogger_states[3] &&
                            clearlogger_states[3] == clearlogger_states[4])
                        {
                            clearlogger_filtered = clearlogger_states[0];
                            // A stable start command is acknowledged by writing NOACTION back to
                            // the same clear-logger address.
                            if (clearlogger_filtered == (int)dataproc_actions.DATAPROC_CLEARLOGGER_START)
                            {
                                m_ecbclient.writeBYTEToECU(database_canaddr_transmit, clearlogger_address, (byte)dataproc_actions.DATAPROC_CLEARLOGGER_NOACTION);
                            }
                            else if (clearlogger_filtered == (int)dataproc_actions.DATAPROC_CLEARLOGGER_NOACTION && m_ecustate == ecustate_t.ECU_ERASING)
                            {
                                // end erase indication rised
                                // reset logger stop status
                                int result2 = m_ecbclient.writeBYTEToECU(m_devicedatabase.getCANIDPcToEcu(), stoplogger_address, (byte)dataproc_actions.DATAPROC_STOPLOGGER_NOACTION);
                                // A stable NOACTION while the ECU state is erasing resets the
                                // stop-logger byte through the database's PC-to-ECU CAN ID. The
                                // write is sent on each pass in which both conditions hold.
                                logDebugMsg("request to reset logger stop status after erase" + (result2 > 0 ? string.Format(" ({0} write retries)", result2) : ""));
                            }
                        }
                        else // (clearlogger_states[0] != clearlogger_states[1])
                        {
                            // filtering: new value, wait for next sample (causing clearlogger_filtered value to become obsolete)
                            clearlogger_filtered = -1;
                        }
                    } // already found

                    // Same two-step pattern as the clear logger: resolve the address on one pass,
                    // then poll and debounce on later ones. The initial size of 1 is overwritten
                    // by the table read.
                    if (runstate_address == uint.MaxValue) // not found yet
                    {
                        byte runstateSize = 1;
                        UInt32 runstateIndex = m_devicedatabase.getDataloggerAddrLoggerRunState();
                        (runstate_address, runstateSize, result) = m_ecbclient.GetStaticTableChannelInfo(database_canaddr_transmit, statictable_address, runstateIndex, !m_devicedatabase.isMicrochipLittleEndian() || m_devicedatabase.isStaticTableAddrForcedBigEndian());
                        logDebugMsg(string.Format("ECU periodic static table read - run logger state: 0x{0:x8} (table index: {1}) {2} bytes", runstate_address, runstateIndex, runstateSize) + (result > 0 ? string.Format(" ({0} retries)", result) : ""));
                    }
                    else
                    {
                        (runlogger_states[runlogger_states_index], result) = m_ecbclient.readBYTEFromECU(database_canaddr_transmit, runstate_address);

                        // debouncing (5 equal periodic samples)
                        if (runlogger_states_index < 4)
                        {
                            runlogger_states_index++;
                        }
                        else
                        {
                            runlogger_states_index = 0;
                        }

                        if (runlogger_states[0] == runlogger_states[1] &&
                            runlogger_states[1] == runlogger_states[2] &&
                            runlogger_states[2] == runlogger_states[3] &&
                            runlogger_states[3] == runlogger_states[4]
                        )
                        {
                            // runlogger_filtered holds a state byte only once five buffered
                            // samples agree; while they differ it is -1.
                            runlogger_filtered = runlogger_states[0];
                        }
                        else // (runlogger_states[0] != runlogger_states[1])
                        {
                            // filtering: new value, wait for next sample (causing runlogger_filtered value to become obsolete)
                            runlogger_filtered = -1;
                        }
                    }

                    // The setup and channel-info addresses are only resolved here, never polled.
                    // The frame-info step below uses them as base addresses, which is why these
                    // lookups come before it.
                    if (configsetup_address == uint.MaxValue) // not found yet
                    {
                        byte configSetupSize = 1;
                        UInt32 configSetupIndex = m_devicedatabase.getDataloggerAddrSetupBegin();
                        (configsetup_address, configSetupSize, result) = m_ecbclient.GetStaticTableChannelInfo(database_canaddr_transmit, statictable_address, configSetupIndex, !m_devicedatabase.isMicrochipLittleEndian() || m_devicedatabase.isStaticTableAddrForcedBigEndian());
                        logDebugMsg(string.Format("ECU periodic static table read - start logger config setup: 0x{0:x8} (table index: {1}) {2} bytes", configsetup_address, configSetupIndex, configSetupSize) + (result > 0 ? string.Format(" ({0} retries)", result) : ""));
                    }

                    if (channelinfo_address == uint.MaxValue) // not found yet
                    {
                        byte channelinfoSize = 1;
                        UInt32 channelinfoIndex = m_devicedatabase.getDataloggerAddrChannelInfoBegin();
                        (channelinfo_address, channelinfoSize, result) = m_ecbclient.GetStaticTableChannelInfo(database_canaddr_transmit, statictable_address, channelinfoIndex, !m_devicedatabase.isMicrochipLittleEndian() || m_devicedatabase.isStaticTableAddrForcedBigEndian());
                        logDebugMsg(string.Format("ECU periodic static table read - start logger config channel info: 0x{0:x8} (table index: {1}) {2} bytes", channelinfo_address, channelinfoIndex, channelinfoSize) + (result > 0 ? string.Format(" ({0} retries)", result) : ""));
                    }

                    // Once known, the data start and end positions are read as uint values on each
                    // pass and feed the used-memory figure at the end.
                    if (datastart_address == uint.MaxValue) // not found yet
                    {
                        byte datastartSize = 1;
                        UInt32 datastartIndex = m_devicedatabase.getDataloggerAddrDataBegin();
                        (datastart_address, datastartSize, result) = m_ecbclient.GetStaticTableChannelInfo(database_canaddr_transmit, statictable_address, datastartIndex, !m_devicedatabase.isMicrochipLittleEndian() || m_devicedatabase.isStaticTableAddrForcedBigEndian());
                        logDebugMsg(string.Format("ECU periodic static table read - start logger data: 0x{0:x8} (table index: {1}) {2} bytes", datastart_address, datastartIndex, datastartSize) + (result > 0 ? string.Format(" ({0} retries)", result) : ""));
                    }
                    else // already found
                    {
                        (DataStart, result) = m_ecbclient.readUINTFromECU(m_devicedatabase.getCANIDPcToEcu(), datastart_address, !m_devicedatabase.isMicrochipLittleEndian());
                    }

                    if (dataend_address == uint.MaxValue) // not found yet
                    {
                        byte dataendSize = 1;
                        UInt32 dataendIndex = m_devicedatabase.getDataloggerAddrDataEnd();
                        (dataend_address, dataendSize, result) = m_ecbclient.GetStaticTableChannelInfo(database_canaddr_transmit, statictable_address, dataendIndex, !m_devicedatabase.isMicrochipLittleEndian() || m_devicedatabase.isStaticTableAddrForcedBigEndian());
                        logDebugMsg(string.Format("ECU periodic static table read - end logger data: 0x{0:x8} (table index: {1}) {2} bytes", dataend_address, dataendIndex, dataendSize) + (result > 0 ? string.Format(" ({0} retries)", result) : ""));
                    }
                    else // already found
                    {
                        (DataEnd, result) = m_ecbclient.readUINTFromECU(m_devicedatabase.getCANIDPcToEcu(), dataend_address, !m_devicedatabase.isMicrochipLittleEndian());
                    }

                    // 2020/09/28: get erase feedback address for if a base with erase feedback is used
                    if (erasefeedback_address == uint.MaxValue) // not found yet
                    {
                        byte erasefeedbackSize = 1;
                        // A null index means the database has no erase-feedback entry, so the
                        // address keeps the marker and the clear-logger step keeps
                        // percentage_erased at -1.
                        uint? tableIndex = m_devicedatabase.getAddrEraseFeedback();

                        if (tableIndex != null)
                        {
                            (erasefeedback_address, erasefeedbackSize, result) = m_ecbclient.GetStaticTableChannelInfo(database_canaddr_transmit, statictable_address, (uint)tableIndex, !m_devicedatabase.isMicrochipLittleEndian() || m_devicedatabase.isStaticTableAddrForcedBigEndian());
                            logDebugMsg(string.Format("ECU periodic static table read - erase feedback: 0x{0:x8} (table index: {1}) {2} bytes", erasefeedback_address, tableIndex, erasefeedbackSize) + (result > 0 ? string.Format(" ({0} retries)", result) : ""));
                        }
                    }

                    // 2021/06/17: get real-time logging frame info for if PC logger .conf does not have [Frame] info (and von PC logger GUI in editable HEX format)
                    if (logger_framesize == -1 || logger_frametime == -1)
                    {
                        // Frame info is built over several passes. First the frequency counters
                        // are read, then on a later pass the per-channel sizes if they are still
                        // invalid, and finally the frame size and time are computed. Each pass
                        // does at most one of these steps, and none runs once both frame values
                        // are set.
                        if (m_ecuconfigfile.isInValidRealTimeFreqCounters()) // real-time logging supported (EEPROM moved to offset 16) and not yet read
                        {
                            byte[] Buffer = new byte[CECUConfiguration.ECUCONFIG_FREQCHCNT_NR];
                            // The counter block lies at ECUCONFIG_FREQCHCNT_OFFSET past the setup
                            // address and is ECUCONFIG_FREQCHCNT_NR bytes long.
                            result = m_ecbclient.readECUMemory(m_devicedatabase.getCANIDPcToEcu(), ref Buffer, 0, configsetup_address + CECUConfiguration.ECUCONFIG_FREQCHCNT_OFFSET, CECUConfiguration.ECUCONFIG_FREQCHCNT_NR);
                            logDebugMsg(string.Format("read frequency counters ({0} bytes) from ECU mem addr 0x{1:x8}", CECUConfiguration.ECUCONFIG_FREQCHCNT_NR, configsetup_address + CECUConfiguration.ECUCONFIG_FREQCHCNT_OFFSET) + (result > 0 ? string.Format(" ({0} retries)", result) : ""));
                            m_ecuconfigfile.LoadRealTimeFreqCounters(Buffer);
                        }
                        else if (m_ecuconfigfile.isInValidRealTimeChSizes()) // from old format, channel sizes are in channel info structure (and initial read was buggy due to wrong based addresses before)
                        {
                            byte[] chSizes = new byte[CECUConfiguration.ECUCONFIG_MAX_CHANNELS];
                            channelcount = m_ecuconfigfile.GetRealTimeChannelCount();
                            // get channel sizes from channel info structure
                            for (int i = 0; i < channelcount; i++)
                            {
                                byte[] Buffer = new byte[1];
                                // The size byte of channel i lies at channelinfo_address +
                                // ECUCONFIG_FREQCHSIZE_OFFSET + i * ECUCONFIG_FREQCHSIZE_NEXT; for
                                // example, channel 2 is at base + offset + 2 * NEXT. One byte is
                                // read per call, and the log numbers channels from 1.
                                result = m_ecbclient.readECUMemory(m_devicedatabase.getCANIDPcToEcu(), ref Buffer, 0, channelinfo_address + CECUConfiguration.ECUCONFIG_FREQCHSIZE_OFFSET + (uint)(i * CECUConfiguration.ECUCONFIG_FREQCHSIZE_NEXT), 1);
                                chSizes[i] = Buffer[0];
                                logDebugMsg(string.Format("read channel {0} size of {1} bytes (1 byte data) from ECU mem addr 0x{2:x8}", i + 1, chSizes[i], channelinfo_address + CECUConfiguration.ECUCONFIG_FREQCHSIZE_OFFSET + (uint)(i * CECUConfiguration.ECUCONFIG_FREQCHSIZE_NEXT)) + (result > 0 ? string.Format(" ({0} retries)", result) : ""));
                            }
                            for (int i = channelcount; i < CECUConfiguration.ECUCONFIG_MAX_CHANNELS; i++)
                            {
                                chSizes[i] = 0;
                            }
                            // The array always spans ECUCONFIG_MAX_CHANNELS entries, with zeros
                            // past the channel count, so the loader gets a fixed-length table.
                            m_ecuconfigfile.LoadRealTimeChSizes(chSizes);
                        }
                        else if (m_ecuconfigfile.GetRealTimeChannelCount() > 0) // calculate sizes from EEPROM
                        {
                            (logger_framesize, logger_frametime) = m_ecuconfigfile.GetRealTimeLogFrameInfo();
                        }
                    }

                    // Used memory is end minus start when end is not below start and start is
                    // non-zero; for example, 0x1000 to 0x1800 gives 2048. Otherwise it is -1,
                    // which also covers a start or end address that is still unresolved, since its
                    // local stays 0.
                    if (DataEnd >= DataStart)
                    {
                        if (DataStart > 0)
                        {
                            logger_usedmemory = (int)(DataEnd - DataStart);
                        }
                        else // no start location found to set logger_usedmemory
                        {
                            logger_usedmemory = -1;
                        }
                    }
                    else
                    {
                        logger_usedmemory = -1;
                    }
                }
                else
                { // check now where the static table is located
                    // get address of static table
                    (statictable_address, result) = m_ecbclient.GetStaticTableAddress(database_canaddr_transmit);// returns before (keeps current value) in case of an error
                    // Reached when the detected type is unknown or differs from the database type.
                    // A zero table address is turned into the marker, so the next pass stops at
                    // the opening check.
                    if (statictable_address == 0)
                    { // no valid table address
                        statictable_address = uint.MaxValue;
                    }
                }
            }
            catch (ApplicationException)
            {
                // Any ApplicationException, whether the one thrown at the start or one raised by
                // the calls above, sets the lowest result bit and resets the table address to the
                // marker. While the marker remains, later passes stop at the opening check; other
                // exception types are not caught here.
                valid_pc_app_chan_addr_config = true;
                statictable_address = uint.MaxValue;
            }

            // Packs the three flags as the bits 65536, 256 and 1. For example, a changed channel
            // address plus a new zero constant gives 65536 | 256 = 65792.
            int returnvalue = (DoShowConnStatus ? 65536 : 0) | (newzeroconst ? 256 : 0) | (valid_pc_app_chan_addr_config ? 1 : 0);
            e.Result = returnvalue;
        }

        /// <summary>
        /// Runs on the UI thread after DoWork finishes; it reads e.Result as the int packed there
        /// and acts on the 65536 and 256 bits.
        /// </summary>
        private void ecuJobPeriodic_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            int returnvalue = (int)e.Result;
            bool DoUpdateOffsetConstColumn = (returnvalue & 256) != 0;

            if ((returnvalue & 65536) != 0)
            {
                // Called with false whenever any channel address changed during the pass.
                UpdateGUIloggingSpeed(false);
            }
            if (true == DoUpdateOffsetConstColumn)
            {
                float intermInitial;
                int offsetCorrnChCount = m_configfile.GetNrOfOffsetCorrChannels(); // this must match with number of channels in lstViewOffsetCorrChannels

                for (int i = 0; i < offsetCorrnChCount; i++)
                {
                    CConfigurationFile.channelinfo_t offsetCorrChannel = m_configfile.GetOffsetCorrectableChannel(i);

                    // Recomputes each row from the stored zeroconst using the same formula as
                    // DoWork; for signed channels, zeroconst is cast through Int32 before it is
                    // scaled.
                    if (offsetCorrChannel.channelType == channeltype_t.decimalsigned)
                    {
                        intermInitial = (offsetCorrChannel.gain1 * (Int32)(offsetCorrChannel.zeroconst) + offsetCorrChannel.offset1)
                            / (offsetCorrChannel.gain2 * (Int32)(offsetCorrChannel.zeroconst) + offsetCorrChannel.offset2);
                    }
                    else
                    {
                        intermInitial = (offsetCorrChannel.gain1 * offsetCorrChannel.zeroconst + offsetCorrChannel.offset1)
                            / (offsetCorrChannel.gain2 * offsetCorrChannel.zeroconst + offsetCorrChannel.offset2);
                    }
                    // Writes to column index 2 of row i, so the row order must follow the index
                    // order of the offset-correctable channels.
                    lstViewOffsetCorrChannels.Items[i].SubItems[2].Text = string.Format("{0}", intermInitial);
                }
            }
        }
    }
}
