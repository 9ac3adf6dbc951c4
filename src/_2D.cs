/*
 * Exports a logged session as a folder of files that share one base name. The constructor writes a
 * text header (.HED), a binary channel table (.LDF) and opens one data file per channel (.A000,
 * .A001, …) plus a marker file (.LAP). Channels are numbered in one running order: by frequency
 * group, then by channel within the group. writeRecord relies on that order to find the right data
 * file for each value. The expected call order is the constructor, then writeRecord for each
 * record, then writeTriggers once (it finishes and closes .HED and .LAP), then close to release
 * the per-channel files.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using System.Text;


namespace ECULogger
{
    class _2D
    {
        /// <summary>
        /// One open stream per data channel, indexed by the running channel number used for the
        /// .Axxx file names and the .LDF entries.
        /// </summary>
        FileStream[] mFilesAxxx;
        /// <summary>
        /// Holds the marker file; writeTriggers closes it and sets it to null, so close() has to
        /// check for null.
        /// </summary>
        FileStream mFileLAP;
        /// <summary>
        /// Stays open after the constructor so that writeTriggers can append the [LAPTIMES]
        /// section; writeTriggers closes it.
        /// </summary>
        FileStream mFileHED;
        /// <summary>
        /// Copy of the group configurations; writeRecord uses it to decode records and to work out
        /// each channel's file index.
        /// </summary>
        MDF.freqgroupconfig_t[] m_FreqGroups;

        /// <summary>
        /// Static, so constructing any instance replaces the encoding that every instance uses for
        /// its text.
        /// </summary>
        protected static Encoding mEncoding;

        /// <summary>
        /// Creates the folder and all output files. It fully writes and closes .LDF, writes .HED up
        /// to its comment section, and leaves .LAP and every .Axxx stream open and empty. Only the
        /// outer length of laptimes is used (as the run count).
        /// </summary>
        public _2D(Encoding encoding, string file, int baserate, string date, string time, string ecuinfo, string filecomment, uint[][] laptimes, MDF.freqgroupconfig_t[] freqgroups)
        {
            int datachannelCount;
            byte[] temp;
            byte[] int16 = new byte[2];
            byte[] int32 = new byte[4];
            byte[] int64 = new byte[8];

            mEncoding = encoding;
            m_FreqGroups = new MDF.freqgroupconfig_t[freqgroups.Length];

            // Create output directory
            Directory.CreateDirectory(file);

            string filestub = Path.GetFileNameWithoutExtension(file);

            // write AIM session data
            int totallaps = 0;
            int runcount = laptimes.Count();
            for (int r = 0; r < runcount; r++)
            {
                totallaps += laptimes[r].Count();
            }

            // Total channel count across all groups. It is later written into .LDF as a 16-bit
            // value.
            datachannelCount = 0;
            foreach (MDF.freqgroupconfig_t freqgroup in freqgroups)
                datachannelCount += freqgroup.datachannels.Length;

            string filenameHED = Path.Combine(file, Path.GetFileName(filestub) + ".HED");
            try
            {
                // OpenWrite keeps any existing content, so SetLength(0) truncates a file left over
                // from an earlier export.
                mFileHED = File.OpenWrite(filenameHED);
                mFileHED.SetLength(0);
            }
            catch (UnauthorizedAccessException)
            {
                // Access failures become an ApplicationException that carries the path. Each later
                // open also closes the streams that are already open before it throws.
                throw new ApplicationException(ECULogger.strings.txtErrFileAccess + " " + filenameHED);
            }

            temp = mEncoding.GetBytes("[DOWNLOAD]\n");
            mFileHED.Write(temp, 0, temp.Length);

            temp = mEncoding.GetBytes(string.Format("Basic samplingrate = {0} [Hz]\n", baserate));
            mFileHED.Write(temp, 0, temp.Length);
            temp = mEncoding.GetBytes("Date = " + date + "\n");
            mFileHED.Write(temp, 0, temp.Length);
            temp = mEncoding.GetBytes("Time = " + time + "\n");
            mFileHED.Write(temp, 0, temp.Length);
            temp = mEncoding.GetBytes("ECUInfo = " + ecuinfo + "\n");
            mFileHED.Write(temp, 0, temp.Length);
            temp = mEncoding.GetBytes(string.Format("LoggerRuns = {0}\n\n", runcount));
            mFileHED.Write(temp, 0, temp.Length);
            temp = mEncoding.GetBytes("[CHANNELS]\n");
            mFileHED.Write(temp, 0, temp.Length);
            // Channel lines in .HED are numbered from 1, while the .LDF indices and .Axxx names
            // start at 0.
            int chan_cnt = 1;
            for (int fg = 0; fg < freqgroups.Length; fg++)
            {
                MDF.freqgroupconfig_t freqgroup = freqgroups[fg];
                for (int dc = 0; dc < freqgroup.datachannels.Length; dc++)
                {
                    MDF.datachannelconfig_t datachn = freqgroup.datachannels[dc];
                    // For example, a channel "RPM" with unit "1/min" in a 50 Hz group, as the
                    // third channel overall, gives the line "D3 = RPM [1/min] 50 [Hz]".
                    temp = mEncoding.GetBytes(string.Format("D{0} = {1} [{2}] {3} [Hz]\n", chan_cnt, datachn.displayname, datachn.unit, freqgroup.frequency));
                    mFileHED.Write(temp, 0, temp.Length);
                    chan_cnt++;
                }
            }
            temp = mEncoding.GetBytes("\n");
            mFileHED.Write(temp, 0, temp.Length);
            temp = mEncoding.GetBytes("[Comment]\n");
            mFileHED.Write(temp, 0, temp.Length);
            // The comment ends with a blank line; writeTriggers appends the [LAPTIMES] section
            // after it.
            temp = mEncoding.GetBytes("0=" + filecomment + "\n\n");
            mFileHED.Write(temp, 0, temp.Length);

            // open laptimes output file
            string filenameLAP = Path.Combine(file, Path.GetFileName(filestub) + ".LAP");
            try
            {
                mFileLAP = File.OpenWrite(filenameLAP);
                mFileLAP.SetLength(0);
            }
            catch (UnauthorizedAccessException)
            {
                mFileHED.Close();
                throw new ApplicationException(ECULogger.strings.txtErrFileAccess + " " + filenameLAP);
            }

            // open session output file
            // same name as the session folder, but with extension LDF
            string filenameLDF = Path.Combine(file, Path.GetFileName(filestub) + ".LDF");
            FileStream fileLDF;
            try
            {
                fileLDF = System.IO.File.OpenWrite(filenameLDF);
                fileLDF.SetLength(0);
            }
            catch (UnauthorizedAccessException)
            {
                mFileHED.Close();
                mFileLAP.Close();
                throw new ApplicationException(ECULogger.strings.txtErrFileAccess + " " + filenameLDF);
            }
            // 0 bis 10 [Align 2]: miscellaneous information
            BinaryPrimitives.WriteInt32LittleEndian(int32, 0x40);
            fileLDF.Write(int32, 0, 4);
            BinaryPrimitives.WriteInt32LittleEndian(int32, 100);
            fileLDF.Write(int32, 0, 4);
            temp = mEncoding.GetBytes("2D");
            fileLDF.Write(temp, 0, temp.Length);
            for (int i = temp.Length; i < 16; i++)
                fileLDF.WriteByte(0);
            BinaryPrimitives.WriteInt64LittleEndian(int64, 0);
            fileLDF.Write(int64, 0, 8);
            for (int i = 0; i < 16; i++)
                fileLDF.WriteByte(0);
            temp = mEncoding.GetBytes("EFI");
            fileLDF.Write(temp, 0, temp.Length);
            for (int i = temp.Length; i < 16; i++)
                fileLDF.WriteByte(0);
            BinaryPrimitives.WriteInt32LittleEndian(int32, 0x48);
            fileLDF.Write(int32, 0, 4);
            BinaryPrimitives.WriteInt32LittleEndian(int32, 0x100);
            fileLDF.Write(int32, 0, 4);
            temp = mEncoding.GetBytes("Channels");
            fileLDF.Write(temp, 0, temp.Length);
            for (int i = temp.Length; i < 16; i++)
                fileLDF.WriteByte(0);
            BinaryPrimitives.WriteInt16LittleEndian(int16, (short)datachannelCount);
            fileLDF.Write(int16, 0, 2);
            BinaryPrimitives.WriteInt32LittleEndian(int32, 106);
            fileLDF.Write(int32, 0, 4);
            BinaryPrimitives.WriteInt16LittleEndian(int16, 10);
            fileLDF.Write(int16, 0, 2);
            BinaryPrimitives.WriteInt32LittleEndian(int32, 24);
            fileLDF.Write(int32, 0, 4);
            BinaryPrimitives.WriteInt32LittleEndian(int32, 2);
            fileLDF.Write(int32, 0, 4);
            BinaryPrimitives.WriteInt32LittleEndian(int32, 8);
            fileLDF.Write(int32, 0, 4);
            BinaryPrimitives.WriteInt32LittleEndian(int32, 32);
            fileLDF.Write(int32, 0, 4);
            BinaryPrimitives.WriteInt32LittleEndian(int32, 4);
            fileLDF.Write(int32, 0, 4);
            BinaryPrimitives.WriteInt32LittleEndian(int32, 4);
            fileLDF.Write(int32, 0, 4);
            BinaryPrimitives.WriteInt32LittleEndian(int32, 4);
            fileLDF.Write(int32, 0, 4);
            BinaryPrimitives.WriteInt32LittleEndian(int32, 4);
            fileLDF.Write(int32, 0, 4);
            BinaryPrimitives.WriteInt32LittleEndian(int32, 8);
            fileLDF.Write(int32, 0, 4);
            BinaryPrimitives.WriteInt32LittleEndian(int32, 16);
            fileLDF.Write(int32, 0, 4);
            // Restarts at 0 because the .LDF indices and .Axxx names are zero-based, unlike the
            // .HED numbering.
            chan_cnt = 0;
            m_FreqGroups = new MDF.freqgroupconfig_t[freqgroups.Length];
            for (int fg = 0; fg < freqgroups.Length; fg++)
            {
                MDF.freqgroupconfig_t freqgroup = freqgroups[fg];
                m_FreqGroups[fg] = freqgroup;
                for (int dc = 0; dc < freqgroup.datachannels.Length; dc++)
                {
                    MDF.datachannelconfig_t datachn = freqgroup.datachannels[dc];
                    BinaryPrimitives.WriteInt32LittleEndian(int32, 106);
                    fileLDF.Write(int32, 0, 4);
                    BinaryPrimitives.WriteInt32LittleEndian(int32, 0x100);
                    fileLDF.Write(int32, 0, 4);
                    // A name longer than 16 bytes is cut to 16 bytes, and its last kept byte is
                    // replaced by '~' (0x7e) to mark the cut. A name of exactly 16 bytes fills the
                    // field with no padding. Units are handled the same way below, with an 8-byte
                    // field.
                    temp = mEncoding.GetBytes(datachn.displayname);
                    if (temp.Length > 16)
                    {
                        temp[15] = 0x7e;
                        fileLDF.Write(temp, 0, 16);
                    }
                    else
                    {
                        fileLDF.Write(temp, 0, temp.Length);
                        for (int i = temp.Length; i < 16; i++)
                            fileLDF.WriteByte(0);
                    }
                    BinaryPrimitives.WriteInt16LittleEndian(int16, (short)chan_cnt);
                    fileLDF.Write(int16, 0, 2);
                    temp = mEncoding.GetBytes(datachn.unit);
                    if (temp.Length > 8)
                    {
                        temp[7] = 0x7e;
                        fileLDF.Write(temp, 0, 8);
                    }
                    else
                    {
                        fileLDF.Write(temp, 0, temp.Length);
                        for (int i = temp.Length; i < 8; i++)
                            fileLDF.WriteByte(0);
                    }
                    // GetBytes and ToUInt64 both use the host byte order, so the pair yields the
                    // raw IEEE bits of the double. The bits are then written little-endian
                    // whatever the host is.
                    BinaryPrimitives.WriteUInt64LittleEndian(int64, BitConverter.ToUInt64(BitConverter.GetBytes(datachn.gain1), 0));
                    fileLDF.Write(int64, 0, 8);
                    // writeRecord stores signed values shifted up by 32768. Subtracting 32768 ×
                    // gain here makes stored × gain + written offset equal original × gain +
                    // offset. Example: raw −1 is stored as 32767, and 32767·g + (o − 32768·g) = −g
                    // + o.
                    BinaryPrimitives.WriteUInt64LittleEndian(int64, BitConverter.ToUInt64(BitConverter.GetBytes(datachn.datatype == MDF.datatype_t.signedtype ? datachn.offset1 - 32768.0 * datachn.gain1 : datachn.offset1), 0));
                    fileLDF.Write(int64, 0, 8);
                    BinaryPrimitives.WriteUInt64LittleEndian(int64, BitConverter.ToUInt64(BitConverter.GetBytes(datachn.gain2), 0));
                    fileLDF.Write(int64, 0, 8);
                    BinaryPrimitives.WriteUInt64LittleEndian(int64, BitConverter.ToUInt64(BitConverter.GetBytes(datachn.datatype == MDF.datatype_t.signedtype ? datachn.offset2 - 32768.0 * datachn.gain2 : datachn.offset2), 0));
                    fileLDF.Write(int64, 0, 8);
                    // The group frequency is narrowed to a 32-bit float and written by the same
                    // bit-copy method.
                    BinaryPrimitives.WriteUInt32LittleEndian(int32, BitConverter.ToUInt32(BitConverter.GetBytes((float)freqgroup.frequency), 0));
                    fileLDF.Write(int32, 0, 4);
                    BinaryPrimitives.WriteInt32LittleEndian(int32, 2);
                    fileLDF.Write(int32, 0, 4);
                    temp = mEncoding.GetBytes("U");
                    fileLDF.Write(temp, 0, temp.Length);
                    for (int i = temp.Length; i < 4; i++)
                        fileLDF.WriteByte(0);
                    BinaryPrimitives.WriteInt32LittleEndian(int32, 16);
                    fileLDF.Write(int32, 0, 4);
                    // The name written here matches the data file opened below, for example
                    // channel 7 gives "A007" and the file "<base>.A007".
                    temp = mEncoding.GetBytes(string.Format("A{0:000}", chan_cnt));
                    fileLDF.Write(temp, 0, temp.Length);
                    for (int i = temp.Length; i < 8; i++)
                        fileLDF.WriteByte(0);
                    for (int i = 0; i < 16; i++)
                        fileLDF.WriteByte(0);
                    chan_cnt++;
                }
            }
            // chan_cnt now holds the total channel count, so there is one slot per channel.
            mFilesAxxx = new FileStream[chan_cnt];
            // .LDF is complete at this point and is not kept open.
            fileLDF.Close();

            // open AXXX files for each channel
            chan_cnt = 0;
            for (int fg = 0; fg < freqgroups.Length; fg++)
            {
                MDF.freqgroupconfig_t freqgroup = freqgroups[fg];
                for (int dc = 0; dc < freqgroup.datachannels.Length; dc++)
                {
                    MDF.datachannelconfig_t datachn = freqgroup.datachannels[dc];
                    string filenameAXXX = Path.Combine(file, Path.GetFileName(filestub) + string.Format(".A{0:000}", chan_cnt));
                    try
                    {
                        mFilesAxxx[chan_cnt] = File.OpenWrite(filenameAXXX);
                        mFilesAxxx[chan_cnt].SetLength(0);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // Slots not yet opened are still null; close() skips them with ?. and also
                        // closes .LAP and .HED.
                        close();
                        throw new ApplicationException(ECULogger.strings.txtErrFileAccess + " " + filenameAXXX);
                    }
                    chan_cnt++;
                }
            }
        }

        /// <summary>
        /// Decodes one record of the given frequency group and appends one 16-bit little-endian
        /// sample per channel, in configuration order, to that channel's .Axxx file. Byte channels
        /// use 1 byte of the record, integer channels use 4 and all others use 2, packed with no
        /// gaps. isBigEndian selects the byte order of the record.
        /// </summary>
        public void writeRecord(int freqgroup, byte[] record, bool isBigEndian)
        {
            byte[] int2 = new byte[2];

            if (freqgroup >= m_FreqGroups.Length)
                throw new ApplicationException(string.Format("{0}: {1}", ECULogger.strings.txtErrExpFreqGroup, freqgroup));

            try
            {
                int datachannelstart = 0;
                // Adds up the channel counts of the earlier groups to get the global index of this
                // group's first channel. Example: with groups of 3 and 2 channels, group 1 starts
                // at index 3, so its first channel goes to .A003.
                for (int fg = 0; fg < freqgroup; fg++)
                    datachannelstart += m_FreqGroups[fg].datachannels.Length;
                MDF.freqgroupconfig_t group = m_FreqGroups[freqgroup];
                int recordindex = 0;
                for (int dc = 0; dc < group.datachannels.Length; dc++)
                {
                    MDF.datachannelconfig_t datachn = group.datachannels[dc];
                    int datasize = datachn.datasize == MDF.datasize_t.bytesize ? 1 : datachn.datasize == MDF.datasize_t.integersize ? 4 : 2;
                    // Checked before any byte of the channel is read. If it throws, the channels
                    // before it in the same record have already been appended to their files.
                    if (recordindex + datasize > record.Length)
                        throw new ApplicationException(string.Format("{0} {1} ({2}: {3})", ECULogger.strings.txtErrExpRecOutOfRange, recordindex, ECULogger.strings.txtRecordLen, record.Length));
                    if (isBigEndian)
                    {
                        if (datachn.datasize == MDF.datasize_t.shortsize)
                        {
                            if (datachn.datatype == MDF.datatype_t.signedtype)
                            {
                                // Combines the bytes high-first and sign-extends through short.
                                // Adding 32768 maps −32768..32767 onto 0..65535, so 0x8000
                                // (−32768) is stored as 0.
                                int val = (short)((record[recordindex] << 8) | record[recordindex + 1]);
                                BinaryPrimitives.WriteUInt16LittleEndian(int2, (ushort)(val + 32768));
                                mFilesAxxx[datachannelstart].Write(int2, 0, 2);
                            }
                            else
                            {
                                // Writing the low byte and then the high byte turns the big-endian
                                // value into the little-endian layout of the output.
                                mFilesAxxx[datachannelstart].Write(record, recordindex + 1, 1);
                                mFilesAxxx[datachannelstart].Write(record, recordindex, 1);
                            }
                            recordindex += 2;
                        }
                        else if (datachn.datasize == MDF.datasize_t.integersize)
                        {
                            if (datachn.datatype == MDF.datatype_t.signedtype)
                            {
                                int val = (record[recordindex] << 24) | (record[recordindex + 1] << 16) | (record[recordindex + 2] << 8) | record[recordindex + 3];
                                // Signed 32-bit values are clamped to the 16-bit range before the
                                // shift. For example, 40000 becomes 32767 and is stored as 65535,
                                // and −70000 becomes −32768 and is stored as 0.
                                int range = (val > 32767) ? (32767) : ((val < -32768) ? (-32768) : (val));
                                BinaryPrimitives.WriteUInt16LittleEndian(int2, (ushort)(range + 32768));
                                mFilesAxxx[datachannelstart].Write(int2, 0, 2);
                            }
                            else
                            {
                                // Unsigned 32-bit values above 65535 are saturated to 65535.
                                uint val = (uint)((record[recordindex] << 24) | (record[recordindex + 1] << 16) | (record[recordindex + 2] << 8) | record[recordindex + 3]);
                                uint range = (val > 65535) ? (65535) : (val);
                                BinaryPrimitives.WriteUInt16LittleEndian(int2, (ushort)range);
                                mFilesAxxx[datachannelstart].Write(int2, 0, 2);
                            }
                            recordindex += 4;
                        }
                        else
                        {
                            if (datachn.datatype == MDF.datatype_t.signedtype)
                            {
                                // A signed byte is sign-extended and shifted like a short. For
                                // example, 0xFF is −1 and is stored as 32767.
                                int val = (sbyte)(record[recordindex]);
                                BinaryPrimitives.WriteUInt16LittleEndian(int2, (ushort)(val + 32768));
                                mFilesAxxx[datachannelstart].Write(int2, 0, 2);
                            }
                            else
                            {
                                // An unsigned byte is zero-extended to 16 bits with no offset, so
                                // 200 is stored as 200.
                                BinaryPrimitives.WriteUInt16LittleEndian(int2, record[recordindex]);
                                mFilesAxxx[datachannelstart].Write(int2, 0, 2);
                            }
                            recordindex++;
                        }
                    }
                    else
                    {
                        if (datachn.datasize == MDF.datasize_t.shortsize)
                        {
                            if (datachn.datatype == MDF.datatype_t.signedtype)
                            {
                                int val = (short)((record[recordindex + 1] << 8) | record[recordindex]);
                                BinaryPrimitives.WriteUInt16LittleEndian(int2, (ushort)(val + 32768));
                                mFilesAxxx[datachannelstart].Write(int2, 0, 2);
                            }
                            else
                            {
                                // The input is already little-endian unsigned, so the two bytes
                                // are copied unchanged.
                                mFilesAxxx[datachannelstart].Write(record, recordindex, 2);
                            }
                            recordindex += 2;
                        }
                        else if (datachn.datasize == MDF.datasize_t.integersize)
                        {
                            if (datachn.datatype == MDF.datatype_t.signedtype)
                            {
                                int val = (record[recordindex + 3] << 24) | (record[recordindex + 2] << 16) | (record[recordindex + 1] << 8) | record[recordindex];
                                int range = (val > 32767) ? (32767) : ((val < -32768) ? (-32768) : (val));
                                BinaryPrimitives.WriteUInt16LittleEndian(int2, (ushort)(range + 32768));
                                mFilesAxxx[datachannelstart].Write(int2, 0, 2);
                            }
                            else
                            {
                                uint val = (uint)((record[recordindex + 3] << 24) | (record[recordindex + 2] << 16) | (record[recordindex + 1] << 8) | record[recordindex]);
                                uint range = (val > 65535) ? (65535) : (val);
                                BinaryPrimitives.WriteUInt16LittleEndian(int2, (ushort)range);
                                mFilesAxxx[datachannelstart].Write(int2, 0, 2);
                            }
                            recordindex += 4;
                        }
                        else
                        {
                            if (datachn.datatype == MDF.datatype_t.signedtype)
                            {
                                int val = (sbyte)(record[recordindex]);
                                BinaryPrimitives.WriteUInt16LittleEndian(int2, (ushort)(val + 32768));
                                mFilesAxxx[datachannelstart].Write(int2, 0, 2);
                            }
                            else
                            {
                                BinaryPrimitives.WriteUInt16LittleEndian(int2, record[recordindex]);
                                mFilesAxxx[datachannelstart].Write(int2, 0, 2);
                            }
                            recordindex++;
                        }
                    }
                    // Moves to the next channel's file; this counts up in step with dc.
                    datachannelstart++;
                }
            }
            catch (IOException)
            {
                // Write failures are reported with the frequency of the group being written.
                throw new ApplicationException(string.Format("{0} {1:0.0}Hz ", ECULogger.strings.txtErrExpWriteRecordFreq, m_FreqGroups[freqgroup].frequency));
            }
        }

        /// <summary>
        /// Writes the marker file and appends the lap table to .HED, then closes both. It should be
        /// called once, after all records. markers are cumulative times in milliseconds and are
        /// expected in ascending order, because the lap times are unsigned differences. total is
        /// the end time of the session.
        /// </summary>
        public void writeTriggers(uint[] markers, uint total)
        {
            byte[] bytes;
            byte[] int4 = new byte[4];

            // write markers file
            try
            {
                // .LAP layout: the marker count, the constants 1000 and 0, then each marker as a
                // little-endian uint32.
                BinaryPrimitives.WriteInt32LittleEndian(int4, markers.Length);
                mFileLAP.Write(int4, 0, 4);
                BinaryPrimitives.WriteInt32LittleEndian(int4, 1000);
                mFileLAP.Write(int4, 0, 4);
                BinaryPrimitives.WriteInt32LittleEndian(int4, 0);
                mFileLAP.Write(int4, 0, 4);
                foreach (uint marker in markers)
                {
                    BinaryPrimitives.WriteUInt32LittleEndian(int4, marker);
                    mFileLAP.Write(int4, 0, 4);
                }

                bytes = mEncoding.GetBytes("[LAPTIMES]\n");
                mFileHED.Write(bytes, 0, bytes.Length);
                // With no markers, .HED gets only the [LAPTIMES] heading.
                if (markers.Length > 0)
                {
                    // With two or more markers, the fastest lap is the smallest gap between
                    // consecutive markers; the first segment from zero and the segment after the
                    // last marker are not included. With exactly one marker, the marker value
                    // itself is used.
                    uint fastest = markers.Length > 1 ? markers[1] - markers[0] : markers[0];
                    for (uint i = 1; i < markers.Length; i++)
                    {
                        if (markers[i] - markers[i - 1] < fastest)
                            fastest = markers[i] - markers[i - 1];
                    }
                    // Splits milliseconds into hours, minutes and milliseconds. The hours part
                    // appears only when it is nonzero, and minutes are not zero-padded. Example:
                    // 83456 gives "1:23.456", and 3723456 gives "1:2:03.456".
                    uint fastestHours = fastest / 3600000;
                    uint fastestMinutes = (fastest - fastestHours * 3600000) / 60000;
                    uint fastestMilliseconds = fastest - fastestHours * 3600000 - fastestMinutes * 60000;
                    bytes = mEncoding.GetBytes(string.Format("Fastest lap={0}{1}:{2:00.000}\n", fastestHours > 0 ? string.Format("{0}:", fastestHours) : "", fastestMinutes, fastestMilliseconds / 1000.0));
                    mFileHED.Write(bytes, 0, bytes.Length);

                    // Lap 0 is the time from the start of the session to the first marker.
                    uint hours = markers[0] / 3600000;
                    uint minutes = (markers[0] - hours * 3600000) / 60000;
                    uint milliseconds = markers[0] - hours * 3600000 - minutes * 60000;
                    bytes = mEncoding.GetBytes(string.Format("0={0}{1}:{2:00.000}\n", hours > 0 ? string.Format("{0}:", hours) : "", minutes, milliseconds / 1000.0));
                    mFileHED.Write(bytes, 0, bytes.Length);
                    for (uint i = 1; i < markers.Length; i++)
                    {
                        // Lap i is the gap between marker i−1 and marker i.
                        uint laptime = markers[i] - markers[i - 1];
                        hours = laptime / 3600000;
                        minutes = (laptime - hours * 3600000) / 60000;
                        milliseconds = laptime - hours * 3600000 - minutes * 60000;
                        bytes = mEncoding.GetBytes(string.Format("{0}={1}{2}:{3:00.000}\n", i, hours > 0 ? string.Format("{0}:", hours) : "", minutes, milliseconds / 1000.0));
                        mFileHED.Write(bytes, 0, bytes.Length);
                    }
                    // The last lap, numbered markers.Length, runs from the last marker to total.
                    // This gives markers.Length + 1 lap lines in all.
                    uint lasttime = total - markers[markers.Length - 1];
                    hours = lasttime / 3600000;
                    minutes = (lasttime - hours * 3600000) / 60000;
                    milliseconds = lasttime - hours * 3600000 - minutes * 60000;
                    bytes = mEncoding.GetBytes(string.Format("{0}={1}{2}:{3:00.000}\n", markers.Length, hours > 0 ? string.Format("{0}:", hours) : "", minutes, milliseconds / 1000.0));
                    mFileHED.Write(bytes, 0, bytes.Length);
                }

                // .HED is closed here. If an IOException occurs before this point, both .HED and
                // .LAP stay open for close() to release.
                mFileHED.Close();
            }
            catch (IOException)
            {
                throw new ApplicationException(ECULogger.strings.txtErrExpWriteTriggerBlk);
            }

            // Setting the field to null tells close() that .LAP is already closed.
            mFileLAP.Close();
            mFileLAP = null;
        }
        /// <summary>
        /// Closes every channel file, skipping null slots left by a failed constructor. It also
        /// closes .LAP if writeTriggers has not already done so, and closes .HED. Calling Close
        /// again on an already closed .HED has no effect.
        /// </summary>
        public void close()
        {
            foreach (System.IO.FileStream fs in mFilesAxxx)
                fs?.Close();
            if (mFileLAP != null)
                mFileLAP.Close();
            mFileHED.Close();
        }
    }
}
