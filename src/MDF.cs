/*
 * Writes a measurement file in the MDF 3.30 block layout. The constructor builds all header
 * blocks: identification, header, comments, and one data group holding one channel group per
 * frequency group, each with a time channel plus the configured data channels and their
 * conversions. It then computes each block's absolute file offset, links the blocks by those
 * offsets and writes them in one pass. Space for each group's sample records follows the last
 * metadata block, one fixed region per group sized by its preallocated record count. writeRecord
 * fills records in those regions, writeRecordCount patches a group's final count in place,
 * writeTriggers appends a trigger block after the last group's data, and close releases the file.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Resources;
using System.IO;

namespace ECULogger
{
    class MDF
    {
        /// <summary>
        /// Shared by every instance and read by the field initialisers of all block classes, so the
        /// constructor must assign it before creating any block; constructing another MDF replaces
        /// it for all instances. Its CodePage is also stored in the identification block.
        /// </summary>
        protected static Encoding mEncoding; // for conversion string to byte array and vice versa

        /// <summary>
        /// CNBLOCK adds these values to 9 for big-endian or 13 for little-endian to form the stored
        /// signal data type, so unsigned, signed, float and double map to 9–12 or 13–16. The
        /// aliases share values with the first two members.
        /// </summary>
        public enum datatype_t
        {
            unsignedtype = 0,
            signedtype = 1,
            unsignedint = unsignedtype, signedint = signedtype,
            floattype = 2,
            doubletype = 3
        };

        /// <summary>
        /// Each value equals the channel's width in bits; the constructor casts it to int to
        /// advance the next channel's bit offset, and CNBLOCK maps it to nr_bits. virtualsize takes
        /// no bits, so such a channel shifts nothing and adds nothing to the record size.
        /// </summary>
        public enum datasize_t
        {
            integersize = 32,
            shortsize = 16,
            bytesize = 8,
            onebitsize = 1,
            virtualsize = 0,
            bit32 = integersize, bit16 = shortsize, bit8 = bytesize
        };

        /// <summary>
        /// Written as the 2-byte channel type of a CNBLOCK; only the first channel of each group is
        /// built as timechannel.
        /// </summary>
        enum channeltype_t
        {
            valuechannel = 0,
            timechannel = 1
        };

        /// <summary>
        /// Only compared against bigEndian when a data channel's CNBLOCK is built; intel and
        /// motorola are aliases.
        /// </summary>
        public enum endianess_t
        {
            littleEndian = 0,
            bigEndian = 1,
            intel = littleEndian, motorola = bigEndian
        };

        /// <summary>
        /// The value is written verbatim as the 2-byte conversion type of a CCBLOCK and also
        /// decides how many 8-byte parameters follow: none for onetoone, two for linear, six for
        /// rational.
        /// </summary>
        public enum conversiontype_t
        {
            linear = 0,
            rational = 9,
            onetoone = 65535
        };

        /// <summary>
        /// Stays open from the constructor until close; the constructor writes all metadata and the
        /// later write methods seek within it.
        /// </summary>
        FileStream mFile = null;
        IDBLOCK mIdBlock = null;
        HDBLOCK mHdBlock = null;
        TXBLOCK mFileComment = null;
        /// <summary>
        /// Per-group arrays indexed by the frequency group number that writeRecord,
        /// writeRecordCount and writeTriggers use.
        /// </summary>
        DGBLOCK[] mDgBlocks = null;
        CGBLOCK[] mCgBlocks = null;
        TXBLOCK[] mChannelGroupComments = null;
        /// <summary>
        /// Indexed by a running data-channel number across all groups, with time channels excluded,
        /// in group order and then channel order; the link pass and the write pass walk them the
        /// same way.
        /// </summary>
        TXBLOCK[] mDisplayNames = null;
        TXBLOCK[] mChannelComments = null;
        /// <summary>
        /// Each group's frequency, kept to format error messages.
        /// </summary>
        double[] mFrequencies = null;
        /// <summary>
        /// Stay null until writeTriggers builds them.
        /// </summary>
        TRBLOCK mTrBlock = null;
        TXBLOCK mTriggerComment = null;

        /// <summary>
        /// Settings for the time channel placed first in each group: name and description go into
        /// its CNBLOCK and unit into its CCBLOCK.
        /// </summary>
        public class timechannelconfig_t
        {
            public timechannelconfig_t(string name, string description, string unit, double samplerate = 0)
            {
                this.name = name;
                this.description = description;
                this.unit = unit;
                this.samplerate = samplerate;
            }

            public string name;
            public string description;
            public string unit;
            public double samplerate;
        };

        /// <summary>
        /// Describes one data channel. The constructor passes 0 for both squared terms of the
        /// rational form (P1·x²+P2·x+P3)/(P4·x²+P5·x+P6), so the defaults gain1=1, offset1=0,
        /// gain2=0, offset2=1 give (1·x+0)/1 = x. For linear, only gain1 and offset1 are written.
        /// </summary>
        public class datachannelconfig_t
        {
            public datachannelconfig_t(string name, string displayname, string unit, datatype_t datatype, datasize_t datasize, endianess_t endianess, double min, double max, conversiontype_t conversion, string description, string comment, double gain1 = 1, double offset1 = 0, double gain2 = 0, double offset2 = 1)
            {
                this.name = name;
                this.displayname = displayname;
                this.unit = unit;
                this.datatype = datatype;
                this.datasize = datasize;
                this.endianess = endianess;
                this.min = min;
                this.max = max;
                this.conversion = conversion;
                this.gain1 = gain1;
                this.offset1 = offset1;
                this.gain2 = gain2;
                this.offset2 = offset2;
                this.description = description;
                this.comment = comment;
            }

            /// <summary>
            /// name fills the 32-byte short signal name and description fills the 128-byte
            /// description of the CNBLOCK, each NUL-terminated and cut at that length; displayname
            /// and comment each become a separate TXBLOCK.
            /// </summary>
            public string name { get; }
            public string displayname { get; }
            public string unit { get; }
            public datatype_t datatype { get; }
            public datasize_t datasize { get; }
            public endianess_t endianess { get; }
            /// <summary>
            /// min and max become the physical range of the CCBLOCK; equal values mark the range as
            /// not valid.
            /// </summary>
            public double min { get; }
            public double max { get; }
            public conversiontype_t conversion { get; }
            public double gain1 { get; }
            public double offset1 { get; }
            public double gain2 { get; }
            public double offset2 { get; }
            public string description { get; }
            public string comment { get; }
        }

        /// <summary>
        /// Groups channels recorded at one rate. records is the number of record slots preallocated
        /// in the file, and the constructor reserves records × record_size bytes for the group.
        /// </summary>
        public class freqgroupconfig_t
        {
            public freqgroupconfig_t(int records, double samplingrate, datachannelconfig_t[] channels)
            {
                // frequency is the reciprocal of samplingrate: 0.01 gives 100, shown as "100.0Hz"
                // in the group comment and in error messages. A samplingrate of 0 yields positive
                // infinity rather than an exception.
                this.frequency = 1 / samplingrate;
                this.records = records;
                // Every group gets its own time channel named "t" with unit "sec".
                this.timechannel = new timechannelconfig_t("t", "time", "sec", samplingrate);
                this.datachannels = channels;
            }

            public double frequency { get; }
            public timechannelconfig_t timechannel { get; }
            /// <summary>
            /// Public fields, so they can still be changed before the config reaches the MDF
            /// constructor; changes made after that do not alter the layout already written.
            /// </summary>
            public datachannelconfig_t[] datachannels;
            public int records;
        }

        /// <summary>
        /// One named time marker; writeTriggers turns each into a trigger event with zero pre- and
        /// post-trigger time and one line of the trigger comment.
        /// </summary>
        public class markerconfig_t
        {
            public markerconfig_t(string name, double time)
            {
                triggername = name;
                triggertime = time;
            }

            public string triggername { get; }
            public double triggertime { get; }
        }

        /// <summary>
        /// Builds and writes the whole header and leaves the file open for writeRecord. Blocks are
        /// laid out as IDBLOCK, HDBLOCK and the file comment; then, per group, DG, CG, group
        /// comment, time CN and time CC, followed for each data channel by CN, CC, display name and
        /// channel comment. The record regions of all groups come after that, in group order.
        /// Throws ApplicationException when access to the path is denied or a header write fails.
        /// </summary>
        public MDF(Encoding encoding, string file, string author, string organisation, string project, string vehicle, string date, string time, string timerid, string filecomment, freqgroupconfig_t[] freqgroups)
        {
            // Counted over all groups because the display-name and comment arrays span all groups
            // rather than one per group.
            int datachannelcount = 0;

            mEncoding = encoding;

            foreach (freqgroupconfig_t group in freqgroups)
            {
                datachannelcount += group.datachannels.Length;
            }
            mDgBlocks = new DGBLOCK[freqgroups.Length];
            mCgBlocks = new CGBLOCK[freqgroups.Length];
            mChannelGroupComments = new TXBLOCK[freqgroups.Length];
            mFrequencies = new double[freqgroups.Length];
            mDisplayNames = new TXBLOCK[datachannelcount];
            mChannelComments = new TXBLOCK[datachannelcount];

            // create a file
            try
            {
                // OpenWrite keeps an existing file's contents, so SetLength(0) truncates it so no
                // old bytes remain beyond the new layout. Only access denial is turned into an
                // ApplicationException; other exceptions from opening pass through unchanged.
                mFile = File.OpenWrite(file);
                mFile.SetLength(0);
            }
            catch(UnauthorizedAccessException)
            {
                throw new System.ApplicationException(strings.txtErrFileAccess + " " + file);
            }

            // IDBLOCK /////////////////////////////////////////////////////
            mIdBlock = new IDBLOCK();

            // TXBLOCK /////////////////////////////////////////////////////
            mFileComment = new TXBLOCK(filecomment);

            // HDBLOCK /////////////////////////////////////////////////////
            mHdBlock = new HDBLOCK(author, organisation, project, vehicle, date, time, timerid, freqgroups.Length);

            // Running index into mDisplayNames and mChannelComments across groups; it is reset to
            // 0 before the link pass and before the write pass, which must visit channels in the
            // same order.
            int datachannelnumber = 0;
            for (int groupindex = 0; groupindex < freqgroups.Length; groupindex++)
            {
                var freqgroup = freqgroups[groupindex];

                // DGBLOCK ///////////////////////////////////////////////
                mDgBlocks[groupindex] = new DGBLOCK();

                // TXBLOCK ///////////////////////////////////////////////
                mChannelGroupComments[groupindex] = new TXBLOCK(string.Format("channels sampled with frequency {0:0.0}Hz", freqgroup.frequency));

                mFrequencies[groupindex] = freqgroup.frequency;

                // One slot more than the data channels: index 0 holds the time channel, and data
                // channel k sits at index k+1 in both arrays.
                CNBLOCK[] channels = new CNBLOCK[freqgroup.datachannels.Length+1];
                // The time channel's CC block is rational with parameters 0,1,0,0,0,1000, i.e.
                // (0·x²+1·x+0)/(0·x²+0·x+1000) = x/1000, so a raw timestamp of 2500 shows as 2.5
                // sec. Its CN is a 32-bit unsigned big-endian channel at bit 0, stored as data
                // type 9, which matches the big-endian timestamp that writeRecord puts at the
                // start of each record.
                CCBLOCK[] conversions = new CCBLOCK[freqgroup.datachannels.Length+1];

                // CNBLOCK ///////////////////////////////////////////////
                channels[0] = new CNBLOCK(freqgroup.timechannel.name, freqgroup.timechannel.description, datasize_t.integersize, 0, datatype_t.unsignedtype, true, channeltype_t.timechannel);

                // CCBLOCK ///////////////////////////////////////////////
                conversions[0] = new CCBLOCK(freqgroup.timechannel.unit, 0, 0, conversiontype_t.rational, 0, 1, 0, 0, 0, 1000);

                // The first 32 bits of each record belong to the time channel, so data channels
                // start at bit 32 and are packed back to back. Example: a 16-bit channel then an
                // 8-bit one get bit offsets 32 and 48, and the next would start at 56.
                int bitoffset = 32;

                for (int channelindex = 1; channelindex < freqgroup.datachannels.Length + 1; channelindex++)
                {
                    // Config channel k-1 fills slot k because slot 0 is the time channel.
                    datachannelconfig_t datachannel = freqgroup.datachannels[channelindex-1];

                    // CNBLOCK ///////////////////////////////////////////
                    channels[channelindex] = new CNBLOCK(datachannel.name, datachannel.description, datachannel.datasize, bitoffset, datachannel.datatype, datachannel.endianess == endianess_t.bigEndian);

                    // CCBLOCK ///////////////////////////////////////////
                    conversions[channelindex] = new CCBLOCK(datachannel.unit, datachannel.min, datachannel.max, datachannel.conversion, 0, datachannel.gain1, datachannel.offset1, 0, datachannel.gain2, datachannel.offset2);

                    // TXBLOCK ///////////////////////////////////////////
                    mDisplayNames[datachannelnumber] = new TXBLOCK(datachannel.displayname);
                    // datachannelnumber keeps counting across groups, so the second group's first
                    // channel continues where the first group stopped.
                    mChannelComments[datachannelnumber] = new TXBLOCK(datachannel.comment);
                    datachannelnumber++;
                    // Advancing by the enum value works because datasize_t values equal bit
                    // widths.
                    bitoffset += (int)datachannel.datasize;
                }

                // CGBLOCK ///////////////////////////////////////////////
                mCgBlocks[groupindex] = new CGBLOCK(channels, conversions, freqgroup.records);
            }

            // HDBLOCK LINK COMMENT //////////////////////////////////////
            mHdBlock.link_COMMENT = mIdBlock.block_size + mHdBlock.block_size;

            // HDBLOCK LINK DGBLOCK //////////////////////////////////////
            mHdBlock.link_DGBLOCK = mHdBlock.link_COMMENT + mFileComment.block_size;

            // DGBLOCK LINK CGBLOCK //////////////////////////////////////
            int currentblocklink = mHdBlock.link_DGBLOCK;
            // Link pass: every link is an absolute file offset, built by adding block sizes in the
            // exact order the write pass emits them. Before this loop the file comment sits right
            // after ID and HD at 64 + 208 = 272, and the first DG follows that comment: at 277 for
            // an empty comment in a single-byte encoding (4 header bytes plus 1 NUL).
            datachannelnumber = 0;
            // currentblocklink holds the offset of the block being placed. Each group places its
            // DG, then the CG 28 bytes later, the group comment 30 bytes after the CG, then the
            // time CN and its 94-byte rational CC, then each data channel's CN, CC, display name
            // and comment. After the group, currentblocklink is where the next DG starts.
            for (int groupindex = 0; groupindex < mDgBlocks.Length; groupindex++)
            {
                // DG blocks are 28 bytes, so the CG begins 28 bytes after the current DG offset.
                mDgBlocks[groupindex].link_CGBLOCK = currentblocklink + mDgBlocks[groupindex].block_size;

                // CGBLOCK COMMENT ///////////////////////////////////////
                mCgBlocks[groupindex].link_COMMENT = mDgBlocks[groupindex].link_CGBLOCK + mCgBlocks[groupindex].block_size;

                // CGBLOCK LINK CNBLOCK //////////////////////////////////
                mCgBlocks[groupindex].link_CNBLOCK = mCgBlocks[groupindex].link_COMMENT + mChannelGroupComments[groupindex].block_size;

                // CNBLOCK TIMECHANNEL LINK CCBLOCK //////////////////////
                mCgBlocks[groupindex].channellist[0].link_CCBLOCK = mCgBlocks[groupindex].link_CNBLOCK + mCgBlocks[groupindex].channellist[0].block_size;

                // CCBLOCK TIMECHANNEL LINK CNBLOCK //////////////////////
                mCgBlocks[groupindex].channellist[0].link_CNBLOCK = mCgBlocks[groupindex].channellist[0].link_CCBLOCK + mCgBlocks[groupindex].scalinglist[0].block_size;

                // Each CN's link_CNBLOCK is first set to the offset just past its trailing blocks,
                // which is exactly where the next CN is placed, so the loop reuses it as the
                // running offset.
                currentblocklink = mCgBlocks[groupindex].channellist[0].link_CNBLOCK;

                for (int channelindex = 1; channelindex < mCgBlocks[groupindex].channellist.Length; channelindex++)
                {
                    // CNBLOCK LINK CCBLOCK //////////////////////////////
                    mCgBlocks[groupindex].channellist[channelindex].link_CCBLOCK = currentblocklink + mCgBlocks[groupindex].channellist[channelindex].block_size;

                    // TXBLOCK ///////////////////////////////////////////
                    mCgBlocks[groupindex].channellist[channelindex].link_TXBLOCK_displayname = mCgBlocks[groupindex].channellist[channelindex].link_CCBLOCK + mCgBlocks[groupindex].scalinglist[channelindex].block_size;
                    // The comment follows the display name, so its offset adds the display name TX
                    // size. Both TX arrays are indexed by the running data-channel number, not by
                    // channelindex.
                    mCgBlocks[groupindex].channellist[channelindex].link_TXBLOCK_channelcomment = mCgBlocks[groupindex].channellist[channelindex].link_TXBLOCK_displayname + mDisplayNames[datachannelnumber].block_size;

                    // CCBLOCK LINK CNBLOCK //////////////////////////////
                    mCgBlocks[groupindex].channellist[channelindex].link_CNBLOCK = mCgBlocks[groupindex].channellist[channelindex].link_TXBLOCK_channelcomment + mChannelComments[datachannelnumber].block_size;
                    datachannelnumber++;

                    // After the last channel this offset is the next DG's position, which becomes
                    // link_DGBLOCK; the last CN's own forward link is then cleared to end the
                    // channel chain.
                    currentblocklink = mCgBlocks[groupindex].channellist[channelindex].link_CNBLOCK;
                }

                // unlink CN blocks, links to existing CN blocks that we need in the write process
                mCgBlocks[groupindex].channellist.Last().link_CNBLOCK = 0;

                // DGBLOCK LINK DGBLOCK //////////////////////////////////
                mDgBlocks[groupindex].link_DGBLOCK = currentblocklink;
            }

            // unlink DG blocks, links to existing DG blocks that we need in the write process
            mDgBlocks.Last().link_DGBLOCK = 0;

            // DGBLOCK LINK DATABLOCK ////////////////////////////////////
            for (int groupindex = 0; groupindex < mDgBlocks.Length; groupindex++)
            {
                // After the last group, currentblocklink is the end of all metadata, so group 0's
                // records start there and each later region follows the previous one. With 1000
                // records of 7 bytes in group 0, group 1's region starts 7000 bytes later. These
                // offsets are fixed here, so a later count change leaves the reserved space in
                // place.
                mDgBlocks[groupindex].link_datablock = currentblocklink;
                currentblocklink += mCgBlocks[groupindex].nr_records * mCgBlocks[groupindex].record_size;
            }

            // unlink TR block, the triggers are written after the data
            mDgBlocks.Last().link_TRBLOCK = 0;

            // write the file ////////////////////////////////////////////
            try
            {
                // The write pass emits blocks back to back from offset 0 in the order the link
                // pass laid them out, so each block lands at the offset its links point to. Any
                // change to either order must be made in both.
                mFile.Write(mIdBlock.getBytes(), 0, mIdBlock.block_size);
                mFile.Write(mHdBlock.getBytes(), 0, mHdBlock.block_size);
                mFile.Write(mFileComment.getBytes(), 0, mFileComment.block_size);
                // Reset so display names and comments are fetched in the same order as in the link
                // pass.
                datachannelnumber = 0;
                for (int groupindex = 0; groupindex < mDgBlocks.Length; groupindex++)
                {
                    mFile.Write(mDgBlocks[groupindex].getBytes(), 0, mDgBlocks[groupindex].block_size);
                    mFile.Write(mCgBlocks[groupindex].getBytes(), 0, mCgBlocks[groupindex].block_size);
                    mFile.Write(mChannelGroupComments[groupindex].getBytes(), 0, mChannelGroupComments[groupindex].block_size);
                    // Each group writes the time channel's CN and CC first, without TX blocks,
                    // matching the link pass, which gave display-name and comment blocks only to
                    // data channels.
                    mFile.Write(mCgBlocks[groupindex].channellist.First().getBytes(), 0, mCgBlocks[groupindex].channellist.First().block_size);
                    mFile.Write(mCgBlocks[groupindex].scalinglist.First().getBytes(), 0, mCgBlocks[groupindex].scalinglist.First().block_size);
                    for (int channelindex = 1; channelindex < mCgBlocks[groupindex].channellist.Length; channelindex++)
                    {
                        mFile.Write(mCgBlocks[groupindex].channellist[channelindex].getBytes(), 0, mCgBlocks[groupindex].channellist[channelindex].block_size);
                        mFile.Write(mCgBlocks[groupindex].scalinglist[channelindex].getBytes(), 0, mCgBlocks[groupindex].scalinglist[channelindex].block_size);
                        mFile.Write(mDisplayNames[datachannelnumber].getBytes(), 0, mDisplayNames[datachannelnumber].block_size);
                        mFile.Write(mChannelComments[datachannelnumber].getBytes(), 0, mChannelComments[datachannelnumber].block_size);
                        datachannelnumber++;
                    }
                }
            }
            catch (IOException)
            {
                // The constructor throws here, so no instance is returned; closing releases the
                // file handle opened above.
                mFile.Close();
                throw new System.ApplicationException(strings.txtErrExpWriteHdrBlk + " " + file);
            }
        }

        /// <summary>
        /// Closing the stream flushes buffered writes; writeRecordCount and writeTriggers must be
        /// called before this.
        /// </summary>
        public void close()
        {
            mFile.Close();
        }

        /// <summary>
        /// Writes one record: a 4-byte big-endian timestamp, then the caller's channel bytes, at
        /// link_datablock + recordnr × record_size of the group. record must be exactly record_size
        /// − 4 bytes, e.g. 3 bytes when record_size is 7. Each call seeks first, so records may be
        /// written in any order, and writing the same recordnr again overwrites it.
        /// </summary>
        public void writeRecord(int freqgroup, int recordnr, uint timestamp, byte[] record)
        {
            // Group numbers follow the order of the freqgroups array passed to the constructor.
            if (freqgroup >= mDgBlocks.Length)
            {
                throw new System.ApplicationException(strings.txtErrExpFreqGroup);
            }
            // Bounded by the current nr_records, so after writeRecordCount lowers a count, higher
            // record numbers are rejected.
            if (recordnr >= mCgBlocks[freqgroup].nr_records)
            {
                throw new System.ApplicationException(string.Format("{0}: {1:0.0}Hz", strings.txtErrExpRecNrOutOfRange, mFrequencies[freqgroup]));
            }
            // The 4 extra bytes are the time channel, which the record array does not contain.
            if (record.Length + 4 != mCgBlocks[freqgroup].record_size)
            {
                throw new System.ApplicationException(string.Format("{0}: {1:0.0}Hz", strings.txtErrExpRecSizeInv, mFrequencies[freqgroup]));
            }

            // Example: a data region at 10000, record_size 7 and recordnr 3 give offset 10021.
            int offset = mDgBlocks[freqgroup].link_datablock + recordnr * mCgBlocks[freqgroup].record_size;
            try
            {
                byte[] ts = new byte[4];
                // Big-endian to match data type 9 declared in the time channel's CNBLOCK; the
                // channel bytes in record are written as given.
                System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(ts, timestamp);
                mFile.Seek(offset, SeekOrigin.Begin);
                mFile.Write(ts, 0, 4);
                mFile.Write(record, 0, record.Length);
            }
            catch (IOException)
            {
                throw new System.ApplicationException(string.Format("{0} {1:0.0}Hz", strings.txtErrExpWriteRecordFreq, mFrequencies[freqgroup]));
            }
        }

        /// <summary>
        /// Sets the group's final record count and overwrites only the 4-byte nr_records field of
        /// the CG block already on disk. The count may shrink or stay equal, because the record
        /// region was sized for the preallocated count. For the last group this also moves where
        /// writeTriggers places the trigger block, so call it before writeTriggers.
        /// </summary>
        public void writeRecordCount(int freqgroup, int records)
        {
            if (freqgroup >= mDgBlocks.Length)
            {
                throw new System.ApplicationException(strings.txtErrExpFreqGroup);
            }
            // Counts above the current one are rejected, since no space was reserved for them.
            if (records > mCgBlocks[freqgroup].nr_records)
            {
                throw new System.ApplicationException(string.Format("{0}: {1:0.0}Hz", strings.txtErrExpRecSizeInv, mFrequencies[freqgroup]));
            }
            // Kept in memory too, so writeRecord and writeTriggers see the new count.
            mCgBlocks[freqgroup].nr_records = records;

            // The CG block starts at the DG's link_CGBLOCK, and nr_records sits 22 bytes into it.
            int offset = mDgBlocks[freqgroup].link_CGBLOCK + mCgBlocks[freqgroup].getRecordNrOffset();
            try
            {
                mFile.Seek(offset, SeekOrigin.Begin);
                // nr_records_len is 4, so the count is written as a 4-byte little-endian integer.
                mFile.Write(mCgBlocks[freqgroup].getRecordNrBytes(), 0, mCgBlocks[freqgroup].nr_records_len);
            }
            catch (IOException)
            {
                throw new System.ApplicationException(string.Format("{0} {1:0.0}Hz", strings.txtErrExpWriteRecCntFreq, mFrequencies[freqgroup]));
            }
        }

        /// <summary>
        /// One trigger event; TRBLOCK writes its three times as three 8-byte doubles.
        /// </summary>
        class trigger_t
        {
            public trigger_t(double time, double pretime = 0.0, double posttime = 0.0)
            {
                triggertime = time;
                pretriggertime = pretime;
                posttriggertime = posttime;
            }

            public double triggertime;
            public double pretriggertime;
            public double posttriggertime;
        }

        /// <summary>
        /// Appends a trigger block and its comment after the last group's record region, then links
        /// the last data group to it by patching the TR link inside that DG on disk. The comment
        /// text is each marker name followed by a newline, e.g. "start\nstop\n".
        /// </summary>
        public void writeTriggers(markerconfig_t[] markers)
        {
            trigger_t[] markerrange = new trigger_t[markers.Length];
            string markercomment = "";
            for (int markerindex = 0; markerindex < markers.Length; markerindex++)
            {
                markerrange[markerindex] = new trigger_t(markers[markerindex].triggertime);
                markercomment += markers[markerindex].triggername + "\n";
            }

            mTrBlock = new TRBLOCK(markerrange);
            // An empty markers array still gives a block with zero events and a TX containing only
            // the NUL.
            mTriggerComment = new TXBLOCK(markercomment);

            // End of the last group's region under its current nr_records: a region at 10000 with
            // 500 records of 7 bytes gives 13500.
            int currentlink = mDgBlocks.Last().link_datablock + mCgBlocks.Last().nr_records * mCgBlocks.Last().record_size;
            // Only the last DG points at the triggers; the others keep a zero TR link.
            mDgBlocks.Last().link_TRBLOCK = currentlink;
            // The comment TX follows the trigger block directly.
            mTrBlock.link_COMMENT = currentlink + mTrBlock.block_size;

            try
            {
                mFile.Seek(currentlink, SeekOrigin.Begin);
                mFile.Write(mTrBlock.getBytes(), 0, mTrBlock.block_size);
                mFile.Write(mTriggerComment.getBytes(), 0, mTriggerComment.block_size);
                // The last DG's file offset is not stored, so it is recovered from the link that
                // points to it: the previous DG's next-link, or the HD's first-DG link when there
                // is only one group. Adding 12 skips the DG's id, size, next-DG and CG fields to
                // reach link_TRBLOCK.
                if (mDgBlocks.Count() > 1)
                {
                    currentlink = mDgBlocks[mDgBlocks.Count() - 2].link_DGBLOCK + mDgBlocks.Last().getTriggerLinkOffset();
                }
                else
                {
                    currentlink = mHdBlock.link_DGBLOCK + mDgBlocks.Last().getTriggerLinkOffset();
                }
                mFile.Seek(currentlink, SeekOrigin.Begin);
                // Only the 4 link bytes are rewritten; the rest of the DG on disk stays as the
                // constructor wrote it.
                mFile.Write(mDgBlocks.Last().getTriggerLinkBytes(), 0, mDgBlocks.Last().link_TRBLOCK_len);
            }
            catch (IOException)
            {
                throw new System.ApplicationException(strings.txtErrExpWriteTriggerBlk);
            }
        }

        /***************************************************************/

        class IDBLOCK
        {
            /// <summary>
            /// Fixed 64-byte identification block at file offset 0: three 8-byte text fields, byte
            /// order, float format, version number, code page and 32 reserved bytes. The field
            /// initialisers read mEncoding, so the encoding must be set before construction.
            /// </summary>
            private const int file_identifier_len = 8;
            private byte[] file_identifier = mEncoding.GetBytes("MDF     ");
            private const int format_identifier_len = 8;
            private byte[] format_identifier = mEncoding.GetBytes("3.30    ");
            private const int prog_identifier_len = 8;
            /// <summary>
            /// Unlike the two fields above, a short program identifier is padded with spaces rather
            /// than zeros in getBytes.
            /// </summary>
            private byte[] prog_identifier = mEncoding.GetBytes("ECULog  ");
            private const int endianess_len = 2;
            /// <summary>
            /// 0 declares little-endian as the default byte order, which is how every block here
            /// writes its integers, low byte first.
            /// </summary>
            private const int endianess = 0;
            private const int FP_format_len = 2;
            private const int FP_format = 0;
            private const int mdf_version_len = 2;
            /// <summary>
            /// 330 is written as 2 bytes, low byte first: 0x4A, 0x01.
            /// </summary>
            private const int mdf_version = 330;
            private const int codepage_nr_len = 2;
            /// <summary>
            /// Only the low 16 bits of the code page are written; values such as 1252 or 65001 fit.
            /// </summary>
            private int codepage_nr = mEncoding.CodePage;
            private const int reserved_len = 32;

            public int block_size { get; }

            public IDBLOCK()
            {
                // 8+8+8+2+2+2+2+32 = 64 bytes.
                block_size = 8 + 8 + 8 + 2 + 2 + 2 + 2 + 32;
            }

            /// <summary>
            /// Text fields are copied byte by byte and cut at their fixed length; each integer is
            /// split into bytes by shifting right 8 bits per step, least significant first, the
            /// same pattern every block's getBytes uses.
            /// </summary>
            public byte[] getBytes()
            {
                byte[] bytes = new byte[block_size];
                int index = 0;

                for (int i = 0; i < file_identifier_len; i++)
                {
                    if(i<file_identifier.Length)
                        bytes[index++] = file_identifier[i];
                    else
                        bytes[index++] = 0;
                }
                for (int i = 0; i < format_identifier_len; i++)
                {
                    if (i < format_identifier.Length)
                        bytes[index++] = format_identifier[i];
                    else
                        bytes[index++] = 0;
                }
                for (int i = 0; i < prog_identifier_len; i++)
                {
                    if (i < prog_identifier.Length)
                        bytes[index++] = prog_identifier[i];
                    else
                        bytes[index++] = 0x20;
                }
                for (int i = 0; i < endianess_len; i++)
                {
                    bytes[index++] = (byte)((endianess >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < FP_format_len; i++)
                {
                    bytes[index++] = (byte)((FP_format >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < mdf_version_len; i++)
                {
                    bytes[index++] = (byte)((mdf_version >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < codepage_nr_len; i++)
                {
                    bytes[index++] = (byte)((codepage_nr >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < reserved_len; i++)
                {
                    bytes[index++] = 0;
                }

                return bytes;
            }
        }

        /***************************************************************/

        class HDBLOCK
        {
            /// <summary>
            /// Header block, 208 bytes, written right after the IDBLOCK at offset 64. It holds the
            /// links to the first DG and to the file comment, which the MDF constructor fills in
            /// before getBytes, plus fixed-length text fields for date, time, author, organisation,
            /// project, vehicle and timer.
            /// </summary>
            private const int blocktype_identifier_len = 2;
            private byte[] blocktype_identifier = mEncoding.GetBytes("HD");
            private const int block_size_len = 2;
            public int block_size { get; }
            private const int link_DGBLOCK_len = 4;
            public int link_DGBLOCK;
            private const int link_TXBLOCK_file_comment_len = 4;
            public int link_COMMENT;
            private const int link_PRBLOCK_len = 4;
            private const int link_PRBLOCK= 0;
            private const int nr_datagroups_len = 2;
            private int nr_datagroups;
            private const int file_date_len = 10;
            private byte[] file_date;
            private const int file_time_len = 8;
            private byte[] file_time;
            private const int author_name_len = 32;
            private byte[] author_name;
            private const int organisation_name_len = 32;
            private byte[] organisation_name;
            private const int project_name_len = 32;
            private byte[] project_name;
            private const int vehicle_info_len = 32;
            private byte[] vehicle_info;
            private const int timestamp_len = 8;
            /// <summary>
            /// Timestamp, UTC offset and time quality are always written as zero, so date and time
            /// come only from the text fields.
            /// </summary>
            private const Int64 timestamp = 0;
            private const int UTC_offset_len = 2;
            private const int UTC_offset = 0;
            private const int time_quality_class_len = 2;
            private const int time_quality_class = 0;
            private const int timer_identification_len = 32;
            private byte[] timer_identification;

            public HDBLOCK(string author, string organisation, string project, string vehicle, string date, string time, string timerid, int datagroups)
            {
                // Date and time get no NUL and are cut or zero-padded to 10 and 8 bytes. The other
                // texts get a NUL appended, which is lost if the text fills all 32 bytes.
                file_date = mEncoding.GetBytes(date);
                file_time = mEncoding.GetBytes(time);
                author_name = mEncoding.GetBytes(author + "\0");
                organisation_name = mEncoding.GetBytes(organisation + "\0");
                project_name = mEncoding.GetBytes(project + "\0");
                vehicle_info = mEncoding.GetBytes(vehicle + "\0");
                timer_identification = mEncoding.GetBytes(timerid + "\0");
                nr_datagroups = datagroups;
                // 2+2+4+4+4+2+10+8+4×32+8+2+2+32 = 208 bytes.
                block_size = 2 + 2 + 4 + 4 + 4 + 2 + 10 + 8 + 32 + 32 + 32 + 32 + 8 + 2 + 2 + 32;
            }

            public byte[] getBytes()
            {
                byte[] bytes = new byte[block_size];
                int index = 0;

                for (int i = 0; i < blocktype_identifier_len; i++)
                {
                    bytes[index++] = blocktype_identifier[i];
                }
                for (int i = 0; i < block_size_len; i++)
                {
                    bytes[index++] = (byte)((block_size >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < link_DGBLOCK_len; i++)
                {
                    bytes[index++] = (byte)((link_DGBLOCK >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < link_TXBLOCK_file_comment_len; i++)
                {
                    bytes[index++] = (byte)((link_COMMENT >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < link_PRBLOCK_len; i++)
                {
                    bytes[index++] = (byte)((link_PRBLOCK >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < nr_datagroups_len; i++)
                {
                    bytes[index++] = (byte)((nr_datagroups >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < file_date_len; i++)
                {
                    if (i < file_date.Length)
                        bytes[index++] = file_date[i];
                    else
                        bytes[index++] = 0;
                }
                for (int i = 0; i < file_time_len; i++)
                {
                    if (i < file_time.Length)
                        bytes[index++] = file_time[i];
                    else
                        bytes[index++] = 0;
                }
                for (int i = 0; i < author_name_len; i++)
                {
                    if (i < author_name.Length)
                        bytes[index++] = author_name[i];
                    else
                        bytes[index++] = 0;
                }
                for (int i = 0; i < organisation_name_len; i++)
                {
                    if (i < organisation_name.Length)
                        bytes[index++] = organisation_name[i];
                    else
                        bytes[index++] = 0;
                }
                for (int i = 0; i < project_name_len; i++)
                {
                    if (i < project_name.Length)
                        bytes[index++] = project_name[i];
                    else
                        bytes[index++] = 0;
                }
                for (int i = 0; i < vehicle_info_len; i++)
                {
                    if (i < vehicle_info.Length)
                        bytes[index++] = vehicle_info[i];
                    else
                        bytes[index++] = 0;
                }
                for (int i = 0; i < timestamp_len; i++)
                {
                    bytes[index++] = (byte)((timestamp >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < UTC_offset_len; i++)
                {
                    bytes[index++] = (byte)((UTC_offset >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < time_quality_class_len; i++)
                {
                    bytes[index++] = (byte)((time_quality_class >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < timer_identification_len; i++)
                {
                    if (i < timer_identification.Length)
                        bytes[index++] = timer_identification[i];
                    else
                        bytes[index++] = 0;
                }
                
                return bytes;
            }
        }

        /***************************************************************/

        class TXBLOCK
        {
            /// <summary>
            /// Text block: 2-byte "TX" id, 2-byte size, then the text with a terminating NUL.
            /// block_size depends on the encoded length: "abc" in a single-byte encoding gives 4 +
            /// 4 = 8, and in UTF-16 it gives 8 + 4 = 12. Only the low 16 bits of the size are
            /// written.
            /// </summary>
            private const int blocktype_identifier_len = 2;
            private byte[] blocktype_identifier = mEncoding.GetBytes("TX");
            private const int block_size_len = 2;
            public int block_size { get; }
            private byte[] comment;

            public TXBLOCK(string text)
            {
                comment = mEncoding.GetBytes(text + "\0");
                block_size = comment.Length + 2 + 2;
            }

            public byte[] getBytes()
            {
                byte[] bytes = new byte[block_size];
                int index = 0;

                for (int i = 0; i < blocktype_identifier_len; i++)
                {
                    bytes[index++] = blocktype_identifier[i];
                }
                for (int i = 0; i < block_size_len; i++)
                {
                    bytes[index++] = (byte)((block_size >> (i * 8)) & 0xff);
                }
                foreach (byte letter in comment)
                {
                    bytes[index++] = letter;
                }

                return bytes;
            }
        }

        /***************************************************************/

        class DGBLOCK
        {
            /// <summary>
            /// Data group block, 28 bytes: id and size, then the next-DG link at offset 4, CG link
            /// at 8, TR link at 12 and record-region link at 16, followed by channel group count,
            /// record ID count and 4 reserved bytes. The MDF constructor sets the links;
            /// writeTriggers later patches only link_TRBLOCK.
            /// </summary>
            private const int blocktype_identifier_len = 2;
            private byte[] blocktype_identifier = mEncoding.GetBytes("DG");
            private const int block_size_len = 2;
            public int block_size { get; }
            private const int link_DGBLOCK_len = 4;
            /// <summary>
            /// A property rather than a const so writeTriggers can use it as the patch length.
            /// </summary>
            public int link_TRBLOCK_len { get; } = 4;
            public int link_TRBLOCK;
            public int link_DGBLOCK;
            private const int link_CGBLOCK_len = 4;
            public int link_CGBLOCK;
            private const int link_datablock_len = 4;
            public int link_datablock;
            private const int nr_channelgroups_len = 2;
            /// <summary>
            /// Each DG carries one CG, and 0 record IDs means records hold no ID byte, so a record
            /// is just the channel bits.
            /// </summary>
            private const int nr_channelgroups = 1;
            private const int nr_recordids_len = 2;
            private const int nr_recordids = 0;
            private const int reserved_len = 4;

            public DGBLOCK()
            {
                // 2+2+4+4+4+4+2+2+4 = 28 bytes.
                block_size = 2 + 2 + 4 + 4 + link_TRBLOCK_len + 4 + 2 + 2 + 4;
            }

            /// <summary>
            /// 12 = 2 (id) + 2 (size) + 4 (next DG) + 4 (CG link); this must stay in step with the
            /// field order in getBytes.
            /// </summary>
            public int getTriggerLinkOffset()
            {
                return 12; // offset of link_TRBLOCK
            }

            /// <summary>
            /// The same 4 little-endian bytes that getBytes writes for link_TRBLOCK, so that field
            /// can be patched alone.
            /// </summary>
            public byte[] getTriggerLinkBytes()
            {
                byte[] bytes = new byte[link_TRBLOCK_len];
                int index = 0;

                for (int i = 0; i < link_TRBLOCK_len; i++)
                {
                    bytes[index++] = (byte)((link_TRBLOCK >> (i * 8)) & 0xff);
                }

                return bytes;
            }

            public byte[] getBytes()
            {
                byte[] bytes = new byte[block_size];
                int index = 0;

                for (int i = 0; i < blocktype_identifier_len; i++)
                {
                    bytes[index++] = blocktype_identifier[i];
                }
                for (int i = 0; i < block_size_len; i++)
                {
                    bytes[index++] = (byte)((block_size >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < link_DGBLOCK_len; i++)
                {
                    bytes[index++] = (byte)((link_DGBLOCK >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < link_CGBLOCK_len; i++)
                {
                    bytes[index++] = (byte)((link_CGBLOCK >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < link_TRBLOCK_len; i++)
                {
                    bytes[index++] = (byte)((link_TRBLOCK >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < link_datablock_len; i++)
                {
                    bytes[index++] = (byte)((link_datablock >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < nr_channelgroups_len; i++)
                {
                    bytes[index++] = (byte)((nr_channelgroups >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < nr_recordids_len; i++)
                {
                    bytes[index++] = (byte)((nr_recordids >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < reserved_len; i++)
                {
                    bytes[index++] = 0;
                }

                return bytes;
            }
        }

        /***************************************************************/

        class CNBLOCK
        {
            /// <summary>
            /// Channel block, 228 bytes. The MDF constructor sets the links to the next CN, to its
            /// CC, and to its comment and display-name TX. The extension, dependency and long-name
            /// links, the range flag and min/max are constants of zero.
            /// </summary>
            private const int blocktype_identifier_len = 2;
            private byte[] blocktype_identifier = mEncoding.GetBytes("CN");
            private const int block_size_len = 2;
            public int block_size { get; }
            private const int link_CNBLOCK_len = 4;
            public int link_CNBLOCK;
            private const int link_CCBLOCK_len = 4;
            public int link_CCBLOCK;
            private const int link_CEBLOCK_len = 4;
            private const int link_CEBLOCK = 0;
            private const int link_CDBLOCK_len = 4;
            private const int link_CDBLOCK = 0;
            private const int link_TXBLOCK_channelcomment_len = 4;
            public int link_TXBLOCK_channelcomment;
            private const int link_TXBLOCK_long_signalname_len = 4;
            private const int link_TXBLOCK_long_signalname = 0;
            private const int link_TXBLOCK_displayname_len = 4;
            public int link_TXBLOCK_displayname;
            private const int channel_type_len = 2;
            private channeltype_t channel_type;
            private const int short_signalname_len = 32;
            private byte[] short_signalname;
            private const int signal_description_len = 128;
            private byte[] signal_description;
            private const int start_offset_bits_len = 2;
            /// <summary>
            /// Bit position inside the record, counting the time channel's 32 bits.
            /// </summary>
            public int start_offset_bits { get; }
            private const int nr_bits_len = 2;
            public int nr_bits { get; }
            private const int signal_data_type_len = 2;
            int signal_data_type;
            private const int range_valid_flag_len = 2;
            private const int range_valid_flag = 0;
            private const int min_signal_value_len = 8;
            private const double min_signal_value = 0.0;
            private const int max_signal_value_len = 8;
            private const double max_signal_value = 0.0;
            private const int sampling_rate_len = 8;
            double sampling_rate;
            private const int start_offset_bytes_len = 2;
            private const int start_offset_bytes = 0;

            public CNBLOCK(string name, string description, datasize_t datasize, int groupoffset, datatype_t datatype, bool isBigEndian, channeltype_t channeltype = channeltype_t.valuechannel, double samplerate = 0)
            {
                channel_type = channeltype;
                short_signalname = mEncoding.GetBytes(name + "\0");
                signal_description = mEncoding.GetBytes(description + "\0");
                start_offset_bits = groupoffset;
                // virtualsize has no case, so nr_bits keeps its default of 0.
                switch(datasize)
                {
                    case datasize_t.integersize:
                        nr_bits = 32;
                        break;
                    case datasize_t.shortsize:
                        nr_bits = 16;
                        break;
                    case datasize_t.bytesize:
                        nr_bits = 8;
                        break;
                    case datasize_t.onebitsize:
                        nr_bits = 1;
                        break;
                };
                // Example: signed (1), big-endian gives 10; float (2), little-endian gives 15; the
                // time channel, unsigned and big-endian, gives 9.
                signal_data_type = (isBigEndian ? ((int)datatype + 9) : ((int)datatype + 13));
                sampling_rate = samplerate;
                // 2+2+7×4+2+32+128+2+2+2+2+8+8+8+2 = 228 bytes.
                block_size = 2 + 2 + link_CNBLOCK_len + link_CCBLOCK_len + link_CEBLOCK_len + link_CDBLOCK_len + link_TXBLOCK_channelcomment_len + link_TXBLOCK_long_signalname_len + link_TXBLOCK_displayname_len + 2 + 32 + 128 + 2 + 2 + 2 + 2 + 8 + 8 + 8 + 2;

            }

            /// <summary>
            /// Doubles are written with BitConverter and so take the host's byte order.
            /// </summary>
            public byte[] getBytes()
            {
                byte[] bytes = new byte[block_size];
                int index = 0;

                for (int i = 0; i < blocktype_identifier_len; i++)
                {
                    bytes[index++] = blocktype_identifier[i];
                }
                for (int i = 0; i < block_size_len; i++)
                {
                    bytes[index++] = (byte)((block_size >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < link_CNBLOCK_len; i++)
                {
                    bytes[index++] = (byte)((link_CNBLOCK >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < link_CCBLOCK_len; i++)
                {
                    bytes[index++] = (byte)((link_CCBLOCK >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < link_CEBLOCK_len; i++)
                {
                    bytes[index++] = (byte)((link_CEBLOCK >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < link_CDBLOCK_len; i++)
                {
                    bytes[index++] = (byte)((link_CDBLOCK >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < link_TXBLOCK_channelcomment_len; i++)
                {
                    bytes[index++] = (byte)((link_TXBLOCK_channelcomment >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < channel_type_len; i++)
                {
                    bytes[index++] = (byte)(((int)channel_type >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < short_signalname_len; i++)
                {
                    if (i < short_signalname.Length)
                        bytes[index++] = short_signalname[i];
                    else
                        bytes[index++] = 0;
                }
                for (int i = 0; i < signal_description_len; i++)
                {
                    if (i < signal_description.Length)
                        bytes[index++] = signal_description[i];
                    else
                        bytes[index++] = 0;
                }
                for (int i = 0; i < start_offset_bits_len; i++)
                {
                    bytes[index++] = (byte)((start_offset_bits >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < nr_bits_len; i++)
                {
                    bytes[index++] = (byte)((nr_bits >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < signal_data_type_len; i++)
                {
                    bytes[index++] = (byte)((signal_data_type >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < range_valid_flag_len; i++)
                {
                    bytes[index++] = (byte)((range_valid_flag >> (i * 8)) & 0xff);
                }
                BitConverter.GetBytes(min_signal_value).CopyTo(bytes, index);
                index += min_signal_value_len;
                BitConverter.GetBytes(max_signal_value).CopyTo(bytes, index);
                index += max_signal_value_len;
                BitConverter.GetBytes(sampling_rate).CopyTo(bytes, index);
                index += sampling_rate_len;
                // The long-name and display-name links and the byte offset come last, after the
                // sampling rate, not in the order the constructor's size sum lists them.
                for (int i = 0; i < link_TXBLOCK_long_signalname_len; i++)
                {
                    bytes[index++] = (byte)((link_TXBLOCK_long_signalname >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < link_TXBLOCK_displayname_len; i++)
                {
                    bytes[index++] = (byte)((link_TXBLOCK_displayname >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < start_offset_bytes_len; i++)
                {
                    bytes[index++] = (byte)((start_offset_bytes >> (i * 8)) & 0xff);
                }
                return bytes;
            }
        }

        /***************************************************************/

        class CCBLOCK
        {
            /// <summary>
            /// Conversion block: a fixed part of 2+2+2+8+8+20+2+2 = 46 bytes plus 8 bytes per
            /// parameter, so 46 for onetoone, 62 for linear and 94 for rational.
            /// </summary>
            private const int blocktype_identifier_len = 2;
            private byte[] blocktype_identifier = mEncoding.GetBytes("CC");
            private const int block_size_len = 2;
            public int block_size { get; }
            private const int range_valid_flag_len = 2;
            int range_valid_flag;
            private const int min_phy_signal_len = 8;
            double min_phy_signal;
            private const int max_phy_signal_len = 8;
            double max_phy_signal;
            /// <summary>
            /// The unit text gets a NUL and is cut or zero-padded to 20 bytes.
            /// </summary>
            private const int signal_unit_len = 20;
            private byte[] signal_unit;
            private const int conversion_type_len = 2;
            private conversiontype_t conversion_type;
            private const int parameters_len = 2;
            private const int parameters_size = 8;
            private int parameters;
            private double cc_exp1;
            private double cc_gain1;
            private double cc_offset1;
            private double cc_exp2;
            private double cc_gain2;
            private double cc_offset2;
            
            public CCBLOCK(string unit, double min, double max, conversiontype_t conversion = conversiontype_t.onetoone, double exp1 = 0, double gain1 = 1, double offset1 = 0, double exp2 = 0, double gain2 = 0, double offset2 = 1)
            {
                // Equal min and max, e.g. 0 and 0 for the time channel, clear the range-valid
                // flag; any other pair sets it.
                if(min == max)
                {
                    range_valid_flag = 0;
                }
                else
                {
                    range_valid_flag = 1;
                }
                min_phy_signal = min;
                max_phy_signal = max;
                signal_unit = mEncoding.GetBytes(unit + "\0");
                conversion_type = conversion;
                // The parameter count follows the conversion type; the else branch covers
                // rational, the only remaining enum value.
                if(conversion == conversiontype_t.onetoone)
                {
                    parameters = 0;
                }
                else if(conversion == conversiontype_t.linear)
                {
                    parameters = 2;
                }
                else
                {
                    parameters = 6;
                }
                cc_exp1 = exp1;
                cc_gain1 = gain1;
                cc_offset1 = offset1;
                cc_exp2 = exp2;
                cc_gain2 = gain2;
                cc_offset2 = offset2;
                block_size = 2 + 2 + 2 + 8 + 8 + 20 + 2 + 2 + parameters * parameters_size;
            }

            public byte[] getBytes()
            {
                byte[] bytes = new byte[block_size];
                int index = 0;

                for (int i = 0; i < blocktype_identifier_len; i++)
                {
                    bytes[index++] = blocktype_identifier[i];
                }
                for (int i = 0; i < block_size_len; i++)
                {
                    bytes[index++] = (byte)((block_size >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < range_valid_flag_len; i++)
                {
                    bytes[index++] = (byte)((range_valid_flag >> (i * 8)) & 0xff);
                }
                BitConverter.GetBytes(min_phy_signal).CopyTo(bytes, index);
                index += min_phy_signal_len;
                BitConverter.GetBytes(max_phy_signal).CopyTo(bytes, index);
                index += max_phy_signal_len;
                for (int i = 0; i < signal_unit_len; i++)
                {
                    if (i < signal_unit.Length)
                        bytes[index++] = signal_unit[i];
                    else
                        bytes[index++] = 0;
                }
                for (int i = 0; i < conversion_type_len; i++)
                {
                    bytes[index++] = (byte)(((int)conversion_type >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < parameters_len; i++)
                {
                    bytes[index++] = (byte)((parameters >> (i * 8)) & 0xff);
                }
                // Linear writes offset then gain; rational writes exp1, gain1, offset1, exp2,
                // gain2, offset2; onetoone writes none. These match the 0, 2 or 6 parameters
                // counted in block_size.
                if(conversion_type == conversiontype_t.linear)
                {
                    BitConverter.GetBytes(cc_offset1).CopyTo(bytes, index);
                    index += parameters_size;
                    BitConverter.GetBytes(cc_gain1).CopyTo(bytes, index);
                    index += parameters_size;
                }
                else if(conversion_type == conversiontype_t.rational)
                {
                    BitConverter.GetBytes(cc_exp1).CopyTo(bytes, index);
                    index += parameters_size;
                    BitConverter.GetBytes(cc_gain1).CopyTo(bytes, index);
                    index += parameters_size;
                    BitConverter.GetBytes(cc_offset1).CopyTo(bytes, index);
                    index += parameters_size;
                    BitConverter.GetBytes(cc_exp2).CopyTo(bytes, index);
                    index += parameters_size;
                    BitConverter.GetBytes(cc_gain2).CopyTo(bytes, index);
                    index += parameters_size;
                    BitConverter.GetBytes(cc_offset2).CopyTo(bytes, index);
                    index += parameters_size;
                }
                
                return bytes;
            }
        }

        /***************************************************************/

        class CGBLOCK
        {
            /// <summary>
            /// Channel group block, 30 bytes: id, size, next-CG link (a constant 0, one group per
            /// DG), first-CN link, comment link, record ID, channel count, record size, record
            /// count and sample-reduction link.
            /// </summary>
            private const int blocktype_identifier_len = 2;
            private byte[] blocktype_identifier = mEncoding.GetBytes("CG");
            private const int block_size_len = 2;
            public int block_size { get; }
            private const int link_CGBLOCK_len = 4;
            private const int link_CGBLOCK = 0;
            private const int link_CNBLOCK_len = 4;
            public int link_CNBLOCK;
            private const int link_COMMENT_len = 4;
            public int link_COMMENT;
            private const int link_SRBLOCK_len = 4;
            private const int link_SRBLOCK = 0;
            /// <summary>
            /// A property so writeRecordCount knows how many bytes to patch.
            /// </summary>
            public int nr_records_len { get; } = 4;
            private const int record_id_len = 2;
            private const int record_id = 0;
            private const int nr_channels_len = 2;
            private int nr_channels;
            private const int record_size_len = 2;
            public int record_size { get; }
            /// <summary>
            /// channellist and scalinglist share indices, with slot 0 the time channel. The MDF
            /// constructor sets the links inside these objects after the CG is built.
            /// </summary>
            public CNBLOCK[] channellist;
            public CCBLOCK[] scalinglist;
            public int nr_records;

            public CGBLOCK(CNBLOCK[] channels, CCBLOCK[] scalings, int records)
            {
                int numbits = 0;
                channellist = channels;
                scalinglist = scalings;
                // nr_channels includes the time channel, so a group with three data channels
                // reports 4.
                nr_channels = channels.Length;

                foreach (CNBLOCK channel in channels)
                {
                    numbits += channel.nr_bits;
                }
                // Sum of all channel bits rounded up to whole bytes: 32 + 16 + 1 = 49 bits gives
                // (49 + 7) / 8 = 7 bytes. writeRecord expects record arrays of record_size − 4
                // bytes.
                record_size = (numbits + 7) / 8;
                nr_records = records;

                // 2+2+4+4+4+2+2+2+4+4 = 30 bytes.
                block_size = 2 + 2 + link_CGBLOCK_len + link_CNBLOCK_len + link_COMMENT_len + record_id_len + nr_channels_len + record_size_len + nr_records_len + link_SRBLOCK_len;
            }

            public int getRecordNrOffset()
            {
                // Offset of nr_records inside the block: 2+2+4+4+4+2+2+2 = 22; it must match where
                // getBytes writes that field.
                return 2 + 2 + link_CGBLOCK_len + link_CNBLOCK_len + link_COMMENT_len + record_id_len + nr_channels_len + record_size_len;
            }

            /// <summary>
            /// The same 4 little-endian bytes that getBytes writes for nr_records, so
            /// writeRecordCount can replace that field alone.
            /// </summary>
            public byte[] getRecordNrBytes()
            {
                byte[] bytes = new byte[nr_records_len];
                int index = 0;
                for (int i = 0; i < nr_records_len; i++)
                {
                    bytes[index++] = (byte)((nr_records >> (i * 8)) & 0xff);
                }
                return bytes;
            }

            public byte[] getBytes()
            {
                byte[] bytes = new byte[block_size];
                int index = 0;
                
                for (int i = 0; i < blocktype_identifier_len; i++)
                {
                    bytes[index++] = blocktype_identifier[i];
                }
                for (int i = 0; i < block_size_len; i++)
                {
                    bytes[index++] = (byte)((block_size >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < link_CGBLOCK_len; i++)
                {
                    bytes[index++] = (byte)((link_CGBLOCK >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < link_CNBLOCK_len; i++)
                {
                    bytes[index++] = (byte)((link_CNBLOCK >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < link_COMMENT_len; i++)
                {
                    bytes[index++] = (byte)((link_COMMENT >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < record_id_len; i++)
                {
                    bytes[index++] = (byte)((record_id >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < nr_channels_len; i++)
                {
                    bytes[index++] = (byte)((nr_channels >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < record_size_len; i++)
                {
                    bytes[index++] = (byte)((record_size >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < nr_records_len; i++)
                {
                    bytes[index++] = (byte)((nr_records >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < link_SRBLOCK_len; i++)
                {
                    bytes[index++] = (byte)((link_SRBLOCK >> (i * 8)) & 0xff);
                }

                return bytes;
            }
        }

        /***************************************************************/

        class TRBLOCK
        {
            /// <summary>
            /// Trigger block: 2-byte id, 2-byte size, 4-byte comment link, 2-byte event count and
            /// 24 bytes per event. Example: 2 events give 10 + 48 = 58 bytes.
            /// </summary>
            private const int blocktype_identifier_len = 2;
            private byte[] blocktype_identifier = mEncoding.GetBytes("TR");
            private const int block_size_len = 2;
            public int block_size { get; }
            /// <summary>
            /// Set by writeTriggers to the offset just past this block, where the trigger comment
            /// is written.
            /// </summary>
            public int link_COMMENT;
            private const int link_COMMENT_len = 4;
            private const int nr_triggerevents_len = 2;
            private int nr_triggerevents;
            private const int triggerevent_len = 8;
            private trigger_t[] triggerevents;

            public TRBLOCK(trigger_t[] triggers)
            {
                triggerevents = triggers;
                nr_triggerevents = triggerevents.Length;
                block_size = 2 + 2 + 4 + 2 + nr_triggerevents * triggerevent_len * 3;
            }

            public byte[] getBytes()
            {
                byte[] bytes = new byte[block_size];
                int index = 0;

                for (int i = 0; i < blocktype_identifier_len; i++)
                {
                    bytes[index++] = blocktype_identifier[i];
                }
                for (int i = 0; i < block_size_len; i++)
                {
                    bytes[index++] = (byte)((block_size >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < link_COMMENT_len; i++)
                {
                    bytes[index++] = (byte)((link_COMMENT >> (i * 8)) & 0xff);
                }
                for (int i = 0; i < nr_triggerevents_len; i++)
                {
                    bytes[index++] = (byte)((nr_triggerevents >> (i * 8)) & 0xff);
                }
                // Each event writes trigger time, pre-trigger time and post-trigger time as 8-byte
                // doubles in host byte order.
                for (int i = 0; i < nr_triggerevents; i++)
                {
                    BitConverter.GetBytes(triggerevents[i].triggertime).CopyTo(bytes, index);
                    index += triggerevent_len;
                    BitConverter.GetBytes(triggerevents[i].pretriggertime).CopyTo(bytes, index);
                    index += triggerevent_len;
                    BitConverter.GetBytes(triggerevents[i].posttriggertime).CopyTo(bytes, index);
                    index += triggerevent_len;
                }


                return bytes;
            }
        }
    }
}
