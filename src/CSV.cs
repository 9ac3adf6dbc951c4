/*
 * Buffers decoded samples for each frequency group and writes them as rows of a comma-separated
 * file whose time column follows group 0. The constructor opens and truncates the file and writes
 * the header. writeRecord decodes one raw record into scaled values, and whenever the last group
 * holds a sample that group 0 has reached in time, it emits one row per group 0 sample and empties every buffer. close writes
 * whatever is still buffered and closes the file. Groups must be ordered from shortest to longest
 * sample interval, because each buffer spans one period of the last group and slower groups are
 * linearly interpolated onto group 0's rows.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Globalization;

namespace ECULogger
{
    class CSV
    {
        /// <summary>
        /// Static, so it is shared by all instances: each new CSV replaces the encoding and culture
        /// used by every other one.
        /// </summary>
        protected static Encoding mEncoding;
        protected static CultureInfo mCulture;
        private FileStream mCsvFile;
        private MDF.freqgroupconfig_t[] mFreqGroups;
        /// <summary>
        /// Indexed [group][channel][sample]; each sample array holds one period of the last group,
        /// and only the first mDataRecordIndices[group] entries are valid.
        /// </summary>
        private double[][][] mDataRecord;
        /// <summary>
        /// Last value actually written per group and channel, used as the left end of
        /// interpolation; NaN until a group's first sample is written, and kept across flushes so
        /// the next block interpolates from the previous one.
        /// </summary>
        private double[][] mDataRecordPrev;
        /// <summary>
        /// Number of samples buffered per group since the last flush, which is also the next write
        /// position.
        /// </summary>
        private int[] mDataRecordIndices;
        /// <summary>
        /// Raw timestamps in milliseconds, kept parallel to the sample index of mDataRecord; rows
        /// divide them by 1000 to get seconds.
        /// </summary>
        private uint[][] mTimestamps;
        /// <summary>
        /// Throws ApplicationException when access to the file is denied; freqgroups must be
        /// non-empty, since Last() is taken on it.
        /// </summary>
        public CSV(Encoding encoding, CultureInfo culture, string file, MDF.freqgroupconfig_t[] freqgroups)
        {
            mEncoding = encoding;
            mCulture = culture;
            mFreqGroups = new MDF.freqgroupconfig_t[freqgroups.Length];
            mDataRecord = new double[freqgroups.Length][][];
            mDataRecordPrev = new double[freqgroups.Length][];
            mDataRecordIndices = new int[freqgroups.Length];
            mTimestamps = new uint[freqgroups.Length][];
            try
            {
                // OpenWrite keeps an existing file's bytes, so SetLength(0) is needed to drop the
                // tail of a longer old file.
                mCsvFile = File.OpenWrite(file);
                mCsvFile.SetLength(0);
            }
            catch (UnauthorizedAccessException)
            {
                // Only access denial is turned into this message; other open failures propagate
                // unchanged.
                throw new ApplicationException(strings.txtErrFileAccess + " " + file);
            }
            byte[] buffer = mEncoding.GetBytes("Time(sec)");
            mCsvFile.Write(buffer, 0, buffer.Length);
            // The last group's interval sets the span of every buffer, so it must be the longest;
            // samplerate acts as an interval here, because dividing by it yields a sample count.
            double maxtime = freqgroups.Last().timechannel.samplerate;
            for (int n = 0; n < freqgroups.Length; n++)
            {
                MDF.freqgroupconfig_t freq = freqgroups[n];
                mFreqGroups[n] = freq;
                mDataRecord[n] = new double[freq.datachannels.Length][];
                mDataRecordIndices[n] = 0;
                mDataRecordPrev[n] = new double[freq.datachannels.Length];
                // The 0.002 margin absorbs floating-point error: 0.3 / 0.1 evaluates to
                // 2.9999999999999996 and would truncate to 2, while (0.3 + 0.002) / 0.1 gives 3.
                // The last group always gets exactly one slot.
                mTimestamps[n] = new uint[(int)((maxtime + 0.002) / freq.timechannel.samplerate)];
                for (int i = 0; i < freq.datachannels.Length; i++)
                {
                    MDF.datachannelconfig_t chan = freq.datachannels[i];
                    mDataRecord[n][i] = new double[(int)((maxtime + 0.002) / freq.timechannel.samplerate)];
                    // Header columns follow group order, then channel order, which is the same
                    // order used when writing each row.
                    buffer = mEncoding.GetBytes(string.Format(",{0}({1}Hz)", chan.displayname, freq.frequency));
                    mCsvFile.Write(buffer, 0, buffer.Length);
                    mDataRecordPrev[n][i] = double.NaN;
                }

            }
            buffer = mEncoding.GetBytes("\r\n");
            mCsvFile.Write(buffer, 0, buffer.Length);
        }
        /// <summary>
        /// record must hold the group's channels back to back in configuration order, and
        /// isBigEndian selects the byte order of multi-byte channels. A record for the last group
        /// flushes all buffered groups.
        /// </summary>
        public void writeRecord(int freqgroup, uint timestamp, byte[] record, bool isBigEndian)
        {
            if (freqgroup >= mFreqGroups.Length) throw new ApplicationException(strings.txtErrExpFreqGroup);
            // data that starts mid-frame, ahead of group 0, is left out; a period that a run left unfinished is written out first
            if (freqgroup > 0 && mDataRecordIndices[0] == 0) return;
            if (mDataRecordIndices[freqgroup] == mTimestamps[freqgroup].Length) close(true);

            try
            {
                byte[] buffer;
                int index = 0;
                MDF.freqgroupconfig_t freqgroup_obj = mFreqGroups[freqgroup];
                // The fill index advances only after every channel decodes, so a record that
                // throws midway leaves its slot to be overwritten by the next one.
                mTimestamps[freqgroup][mDataRecordIndices[freqgroup]] = timestamp;
                for (int i = 0; i < freqgroup_obj.datachannels.Length; i++)
                {
                    MDF.datachannelconfig_t chan = freqgroup_obj.datachannels[i];
                    // Bytes take 1, integers take 4 and every other size takes 2; a record too
                    // short for the next channel is rejected.
                    if (index + (chan.datasize == MDF.datasize_t.bytesize ? 1 : chan.datasize == MDF.datasize_t.integersize ? 4 : 2) > record.Length)
                        throw new ApplicationException(string.Format("{0} {1} ({2}: {3})", strings.txtErrExpRecOutOfRange, index, strings.txtRecordLen, record.Length));

                    if (chan.datasize == MDF.datasize_t.shortsize)
                    {
                        int data_int;
                        if (isBigEndian)
                        {
                            // The short cast sign-extends, so bytes FF FE give -2, whereas the
                            // ushort cast gives 65534.
                            if (chan.datatype == MDF.datatype_t.signedtype)
                                data_int = (short)((record[index] << 8) | record[index + 1]);
                            else
                                data_int = (ushort)((record[index] << 8) | record[index + 1]);
                        }
                        else
                        {
                            if (chan.datatype == MDF.datatype_t.signedtype)
                                data_int = (short)((record[index + 1] << 8) | record[index]);
                            else
                                data_int = (ushort)((record[index + 1] << 8) | record[index]);
                        }
                        // The physical value is the ratio (raw*gain1+offset1)/(raw*gain2+offset2);
                        // with gain2 0 and offset2 1 this is a linear scale, e.g. raw 200, gain1
                        // 0.5 and offset1 -40 give 60.
                        mDataRecord[freqgroup][i][mDataRecordIndices[freqgroup]] = (data_int * chan.gain1 + chan.offset1) / (data_int * chan.gain2 + chan.offset2);
                        index += 2;
                    }
                    else if (chan.datasize == MDF.datasize_t.integersize)
                    {
                        long data_int;
                        if (isBigEndian)
                        {
                            // The signed branch keeps the sign-extended int result in long; the
                            // unsigned branch casts to uint first, so values above 2147483647 stay
                            // positive.
                            if (chan.datatype == MDF.datatype_t.signedtype)
                                data_int = (record[index] << 24) | (record[index + 1] << 16) | (record[index + 2] << 8) | record[index + 3];
                            else
                                data_int = (uint)((record[index] << 24) | (record[index + 1] << 16) | (record[index + 2] << 8) | record[index + 3]);
                        }
                        else
                        {
                            if (chan.datatype == MDF.datatype_t.signedtype)
                                data_int = (record[index + 3] << 24) | (record[index + 2] << 16) | (record[index + 1] << 8) | record[index];
                            else
                                data_int = (uint)((record[index + 3] << 24) | (record[index + 2] << 16) | (record[index + 1] << 8) | record[index]);
                        }
                        mDataRecord[freqgroup][i][mDataRecordIndices[freqgroup]] = (data_int * chan.gain1 + chan.offset1) / (data_int * chan.gain2 + chan.offset2);
                        index += 4;
                    }
                    else
                    {
                        int data_int;
                        // The sbyte cast maps 0x80 to 0xFF onto -128 to -1.
                        if (chan.datatype == MDF.datatype_t.signedtype)
                            data_int = (sbyte)record[index];
                        else
                            data_int = record[index];
                        mDataRecord[freqgroup][i][mDataRecordIndices[freqgroup]] = (data_int * chan.gain1 + chan.offset1) / (data_int * chan.gain2 + chan.offset2);
                        index++;
                    }
                }
                mDataRecordIndices[freqgroup]++;
                // A sample in the last, slowest group closes a period once group 0 has reached its
                // time, and everything buffered is written out, so the faster groups' records for
                // that period must already have arrived.
                if (mDataRecordIndices.Last() > 0 && mTimestamps.First()[mDataRecordIndices.First() - 1] >= mTimestamps.Last()[0])
                {
                    int[] indices = new int[mFreqGroups.Length];
                    for (int i = 0; i < mFreqGroups.Length; i++)
                        indices[i] = 0;
                    // Rows continue until the last group's single buffered sample has been
                    // written; each row takes its time from group 0.
                    while (indices.Last() < mDataRecordIndices.Last())
                    {
                        uint smallest_timestamp = mTimestamps.First()[indices.First()];
                        // A timestamp of 12345 milliseconds is shown as 12.345 seconds.
                        string stringbuf = string.Format(mCulture, "{0:0.000}", smallest_timestamp / 1000.0);
                        for (int n = 0; n < mFreqGroups.Length; n++)
                        {
                            int numchan = mFreqGroups[n].datachannels.Length;
                            // A group whose next sample is no later than the row time contributes
                            // real values and advances; otherwise that sample lies ahead and is
                            // interpolated.
                            if (smallest_timestamp >= mTimestamps[n][indices[n]])
                            {
                                for (int i = 0; i < numchan; i++)
                                {
                                    mDataRecordPrev[n][i] = mDataRecord[n][i][indices[n]];
                                    stringbuf += string.Format(mCulture, ",{0:0.00}", mDataRecordPrev[n][i]);
                                }
                                indices[n]++;
                            }
                            else
                            {
                                for (int i = 0; i < numchan; i++)
                                {
                                    // With no earlier written value there is nothing to
                                    // interpolate from, so the next sample is written as it is.
                                    if (double.IsNaN(mDataRecordPrev[n][i]))
                                    {
                                        stringbuf += string.Format(mCulture, ",{0:0.00}", mDataRecord[n][i][indices[n]]);
                                    }
                                    else
                                    {
                                        double diff = mDataRecord[n][i][indices[n]] - mDataRecordPrev[n][i];
                                        int ratio, offset;
                                        // ratio is how many group 0 samples span one sample of
                                        // this group, taken from the buffer lengths, and offset
                                        // counts the group 0 steps left until that sample. With
                                        // ratio 10 and indices[0] 3, offset is 7 and the value is
                                        // next - 0.7*diff, which lies 30% of the way from the
                                        // previous value to the next.
                                        ratio = mDataRecord.First().First().Length / mDataRecord[n][i].Length;
                                        offset = ratio - indices.First() % ratio;
                                        stringbuf += string.Format(mCulture, ",{0:0.00}", mDataRecord[n][i][indices[n]] - diff * offset / ratio);
                                    }
                                }
                            }

                        }
                        buffer = mEncoding.GetBytes(stringbuf + "\r\n");
                        mCsvFile.Write(buffer, 0, buffer.Length);
                    }
                    // Clearing the fill counts starts a new period, while mDataRecordPrev keeps
                    // the last written values for interpolation.
                    for (int i = 0; i < mFreqGroups.Length; i++)
                        mDataRecordIndices[i] = 0;
                }
            }
            catch (IOException)
            {
                throw new ApplicationException(strings.txtErrExpWriteRecord);
            }
        }
        /// <summary>
        /// Call once at the end of a run to write the samples buffered since the last flush; this
        /// partial block is driven by group 0's count rather than the last group's. keepOpen leaves the
        /// file open for further records.
        /// </summary>
        public void close(bool keepOpen = false)
        {
            try
            {
                if (mDataRecordIndices.First() > 0)
                {
                    byte[] buffer;
                    int[] indices = new int[mFreqGroups.Length];
                    for (int i = 0; i < mFreqGroups.Length; i++)
                        indices[i] = 0;
                    while (indices.First() < mDataRecordIndices.First())
                    {
                        uint smallest_timestamp = mTimestamps.First()[indices.First()];
                        string stringbuf = string.Format(mCulture, "{0:0.000}", smallest_timestamp / 1000.0);
                        for (int n = 0; n < mFreqGroups.Length; n++)
                        {
                            int numchan = mFreqGroups[n].datachannels.Length;
                            // Groups that still have buffered samples are handled the same way as
                            // in writeRecord.
                            if (indices[n] < mDataRecordIndices[n])
                            {
                                if (smallest_timestamp >= mTimestamps[n][indices[n]])
                                {
                                    for (int i = 0; i < numchan; i++)
                                    {
                                        mDataRecordPrev[n][i] = mDataRecord[n][i][indices[n]];
                                        stringbuf += string.Format(mCulture, ",{0:0.00}", mDataRecord[n][i][indices[n]]);
                                    }
                                    indices[n]++;
                                }
                                else
                                {
                                    for (int i = 0; i < numchan; i++)
                                    {
                                        if (double.IsNaN(mDataRecordPrev[n][i]))
                                        {
                                            stringbuf += string.Format(mCulture, ",{0:0.00}", mDataRecord[n][i][indices[n]]);
                                        }
                                        else
                                        {
                                            double diff = mDataRecord[n][i][indices[n]] - mDataRecordPrev[n][i];
                                            int ratio, offset;
                                            ratio = mDataRecord.First().First().Length / mDataRecord[n][i].Length;
                                            offset = ratio - indices.First() % ratio;
                                            stringbuf += string.Format(mCulture, ",{0:0.00}", mDataRecord[n][i][indices[n]] - diff * offset / ratio);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A group with no samples left repeats its last written values;
                                // the loop stops at the first channel that was never written, so
                                // such a row has fewer columns.
                                for (int i = 0; i < numchan; i++)
                                {
                                    if (!double.IsNaN(mDataRecordPrev[n][i]))
                                        stringbuf += string.Format(mCulture, ",{0:0.00}", mDataRecordPrev[n][i]);
                                    else
                                        break;
                                }
                            }
                        }
                        buffer = mEncoding.GetBytes(stringbuf + "\r\n");
                        mCsvFile.Write(buffer, 0, buffer.Length);
                    }
                    for (int i = 0; i < mFreqGroups.Length; i++)
                        mDataRecordIndices[i] = 0;
                }
            }
            catch (IOException)
            {
                if (!keepOpen) mCsvFile.Close();
                throw new ApplicationException(strings.txtErrExpWriteLastRecord);
            }
            if (!keepOpen) mCsvFile.Close();
        }
    }
}
