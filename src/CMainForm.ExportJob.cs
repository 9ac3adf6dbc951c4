/*
 * Runs as a background worker that turns the selected byte range of the logged buffer
 * (m_loggeddata_start to m_loggeddata_end) into an MDF, 2D or CSV file, chosen by the job
 * argument, and reports progress as a percentage. It first builds one frequency-group description
 * for each sample rate that has channels, taking each channel's scaling, type, size and byte order
 * from the configuration. Each writer then walks the buffer from offset 0, run by run. The lap
 * table sizes each run, and a 128-step frame counter decides which rate blocks follow each other,
 * while a millisecond clock advances without writing until the selection start is reached. From
 * there the same walk writes records with timestamps until the runs and the trailing segment are
 * used up; MDF and 2D then add lap markers, and MDF also writes the final record counts. A caught
 * ApplicationException ends the export with its message as the worker result, and success leaves
 * the result null.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ECULogger {
    public partial class CMainForm : Form {
        #region Thread OnCreateExportJobDoWork
        /// <summary>
        /// Worker body for the export job. e.Argument must be an argExportJobCreate carrying the
        /// target path, the export kind, the header date and time fields and the lap table. The
        /// method reads the shared fields m_loggeddata, m_loggeddata_start, m_loggeddata_end,
        /// m_configfile and the database_* values without any locking, so they must not change
        /// while the job runs. e.Result ends up null on success or holds the message of a caught
        /// ApplicationException; any other exception leaves the method, and a BackgroundWorker then
        /// reports it through RunWorkerCompletedEventArgs.Error.
        /// </summary>
        private void exportJobCreate_DoWork(object sender, DoWorkEventArgs e)
        {
          // Holds the message of a caught ApplicationException. It stays empty on success, and the
          // final e.Result assignment turns an empty value into null.
          string retstr = string.Empty;
          var progressReport = 0;
          // progressReport is recomputed after every frame step of the convert loops, and
          // lastprogress keeps the value last sent. ReportProgress therefore fires only when the
          // integer percentage changes, which is at most about a hundred times per export instead
          // of once per step.
          var lastprogress = 0;

          // The cast throws if the worker was started with an argument of another type. arg
          // supplies the output path, the export kind, the date and time fields for the file
          // headers, the ECU info string and the lap table.
          var arg = (argExportJobCreate)e.Argument;

          // convert selected data
          var databufpagesize = database_pagesize;
          // This is the count of selected bytes between the start and end offsets. It feeds only
          // the record-count estimates and the closing log lines; the walks below compare
          // positions against m_loggeddata_start and m_loggeddata_end directly. databufpagesize,
          // copied just above, is the page size that each run is padded up to.
          var loggeddatasize = m_loggeddata_end - m_loggeddata_start;
          // A pair of frame size in bytes (Item1) and frame duration in milliseconds (Item2).
          // Their ratio turns lap-table times into run lengths in bytes. The size also divides the
          // selection when record counts are estimated, so it must not be zero.
          var logframe = m_configfile.GetLogFrameSize();
          var logframesize = logframe.Item1; // bytes
          var logframeduration = logframe.Item2; // milliseconds
          // The format {1:.00} has no digit placeholder before the point, so a duration of 640 ms
          // prints as .64 rather than 0.64.
          logDebugMsg(string.Format("logframe size is {0} bytes, duration of 1 frame is {1:.00} sec", logframesize, logframeduration / 1000.0f));
          // create frequency-groups
          var dfreqgrp200Hz = 0;
          // Group indices are packed: each rate's index is the number of faster rates that have
          // channels. For example, with channels at 200Hz and 50Hz only, 200Hz gets 0, 100Hz and
          // 50Hz both get 1, every slower rate gets 2, and numfreqgrp becomes 2. The index of a
          // rate with no channels therefore aliases the next used slot, and it is only meaningful
          // when that rate's count is above zero.
          var dfreqgrp100Hz = dfreqgrp200Hz + ((m_configfile.Get200HzCount() > 0) ? 1 : 0);
          var dfreqgrp50Hz = dfreqgrp100Hz + ((m_configfile.Get100HzCount() > 0) ? 1 : 0);
          var dfreqgrp25Hz = dfreqgrp50Hz + ((m_configfile.Get50HzCount() > 0) ? 1 : 0);
          var dfreqgrp12Hz = dfreqgrp25Hz + ((m_configfile.Get25HzCount() > 0) ? 1 : 0);
          var dfreqgrp6Hz = dfreqgrp12Hz + ((m_configfile.Get12HzCount() > 0) ? 1 : 0);
          var dfreqgrp3Hz = dfreqgrp6Hz + ((m_configfile.Get6HzCount() > 0) ? 1 : 0);
          var dfreqgrp1Hz = dfreqgrp3Hz + ((m_configfile.Get3HzCount() > 0) ? 1 : 0);
          var numfreqgrp = dfreqgrp1Hz + ((m_configfile.Get1HzCount() > 0) ? 1 : 0);
          // Holds one freqgroupconfig_t per rate that has channels, filled in rate order below.
          // Every writer receives this array, and the dfreqgrp indices passed with each record
          // refer to positions in it.
          var freqgroupcfg = new MDF.freqgroupconfig_t[numfreqgrp];
          // The 200Hz group is built only when it has channels. Each of its channels becomes one
          // datachannelconfig_t that describes the channel's type, size, byte order, range and
          // scaling.
          if(m_configfile.Get200HzCount() > 0)
          {
            var datachncfg = new MDF.datachannelconfig_t[m_configfile.Get200HzCount()];
            // Get200HzCount() is read again on every pass. The loop writes exactly one entry per
            // index, so no element of datachncfg is left unset.
            for(var i = 0; i < m_configfile.Get200HzCount(); ++i)
            {
              var channel = m_configfile.Get200HzChannel(i);

              // gain & offset
              float offset1, offset2;
              MDF.conversiontype_t conv;
              // Chooses the conversion kind from the two gain/offset pairs. When the second pair
              // is exactly gain 0 and offset 1, the channel is linear, or one-to-one if the first
              // pair is also gain 1 and offset 0 with no zero constant. Any other second pair
              // makes it rational. For example, gain2 0, offset2 1, gain1 0.1 and offset1 0 gives
              // linear.
              if(channel.gain2 == 0.0f && channel.offset2 == 1.0f)
              {
                // zeroflag rules out one-to-one even with gain 1 and offset 0, because the zero
                // constant below moves offset1 away from 0 and the first pair would then no longer
                // be the identity.
                if(channel.gain1 == 1.0f && channel.offset1 == 0.0f && !channel.zeroflag)
                {
                  conv = MDF.conversiontype_t.onetoone;
                }
                else
                {
                  conv = MDF.conversiontype_t.linear;
                }
              }
              else
              {
                // The tests use exact float equality, so, for example, an offset2 of 0.999 already
                // selects rational.
                conv = MDF.conversiontype_t.rational;
              }
              // The zero constant is folded into the offsets, since gain·(x − zeroconst) + offset
              // equals gain·x + (offset − gain·zeroconst). For example, gain1 0.5, offset1 10 and
              // zeroconst 100 give an offset1 of −40. offset2 is shifted the same way with gain2,
              // which leaves it unchanged when gain2 is 0.
              if(channel.zeroflag)
              {
                // For signed channels zeroconst is converted to int before the multiplication. The
                // unsigned branch below uses it in its own type.
                if(channel.channelType == channeltype_t.decimalsigned)
                {
                  offset1 = channel.offset1 - (int)channel.zeroconst * channel.gain1;
                  offset2 = channel.offset2 - (int)channel.zeroconst * channel.gain2;
                }
                else
                {
                  offset1 = channel.offset1 - channel.zeroconst * channel.gain1;
                  offset2 = channel.offset2 - channel.zeroconst * channel.gain2;
                }
              }
              else
              {
                // Without a zero constant the configured offsets pass through unchanged. No branch
                // alters the gains.
                offset1 = channel.offset1;
                offset2 = channel.offset2;
              }

              // The channel name serves as both the short and the long name. The type is signed
              // only for decimalsigned channels. The size maps 4 to 32 bits, 2 to 16 bits and
              // every other value to 8 bits. database_isBigEndian selects motorola byte order, and
              // otherwise intel is used. Gains go in as configured and offsets as adjusted above.
              datachncfg[i] = new MDF.datachannelconfig_t(
                channel.channelName,
                channel.channelName, // longname
                channel.unit,
                (channel.channelType == channeltype_t.decimalsigned) ? MDF.datatype_t.signedint : MDF.datatype_t.unsignedint,
                (channel.channelSize == 4) ? MDF.datasize_t.bit32 : (channel.channelSize == 2) ? MDF.datasize_t.bit16 : MDF.datasize_t.bit8,
                (database_isBigEndian) ? MDF.endianess_t.motorola : MDF.endianess_t.intel,
                channel.min,
                channel.max,
                conv,
                channel.channelDescription,
                channel.channelNotes,
                channel.gain1,
                offset1,
                channel.gain2,
                offset2);

              // Logs the final settings of each channel. G1 is shown with two decimals (0.5 prints
              // as .50), while the offsets and G2 use default formatting.
              logDebugMsg(string.Format("200Hz Channel {0}, data type: {1}, size: {2}, endian: {3}, scaling<G1={4:.00},O1={5},G2={6},O2={7}>",
                datachncfg[i].name, datachncfg[i].datatype, datachncfg[i].datasize, datachncfg[i].endianess, datachncfg[i].gain1, datachncfg[i].offset1, datachncfg[i].gain2, datachncfg[i].offset2));
            }
            // calculate records per frame
            var recordspergroup = ((loggeddatasize + ((int)logframesize - 1)) / (int)logframesize) * (int)m_configfile.GetLogFrame200HzSamples();
            // recordspergroup, computed just above, is the number of frames needed for the
            // selection, rounded up, times the 200Hz samples per frame. For example, 10000 bytes
            // with 4096-byte frames gives (10000 + 4095) / 4096 = 3 frames, and 128 samples per
            // frame gives 384 records. The value is an estimate from whole frames. 0.005 is the
            // sample period in seconds, and each slower group below doubles it.
            freqgroupcfg[dfreqgrp200Hz] = new MDF.freqgroupconfig_t(recordspergroup, 0.005, datachncfg);
          }
          // The 100Hz group repeats the 200Hz construction with its own channel list, its own
          // samples per frame and a period of 0.01 s.
          if(m_configfile.Get100HzCount() > 0)
          {
            var datachncfg = new MDF.datachannelconfig_t[m_configfile.Get100HzCount()];
            for(var i = 0; i < m_configfile.Get100HzCount(); ++i)
            {
              var channel = m_configfile.Get100HzChannel(i);

              // gain & offset
              float offset1, offset2;
              MDF.conversiontype_t conv;
              // This is the same conversion choice as for 200Hz: an exact (0, 1) second pair means
              // linear or one-to-one, and anything else means rational.
              if(channel.gain2 == 0.0f && channel.offset2 == 1.0f)
              {
                if(channel.gain1 == 1.0f && channel.offset1 == 0.0f && !channel.zeroflag)
                {
                  conv = MDF.conversiontype_t.onetoone;
                }
                else
                {
                  conv = MDF.conversiontype_t.linear;
                }
              }
              else
              {
                conv = MDF.conversiontype_t.rational;
              }
              // The zero constant is folded into both offsets here in the same way as for the
              // 200Hz channels.
              if(channel.zeroflag)
              {
                if(channel.channelType == channeltype_t.decimalsigned)
                {
                  offset1 = channel.offset1 - (int)channel.zeroconst * channel.gain1;
                  offset2 = channel.offset2 - (int)channel.zeroconst * channel.gain2;
                }
                else
                {
                  offset1 = channel.offset1 - channel.zeroconst * channel.gain1;
                  offset2 = channel.offset2 - channel.zeroconst * channel.gain2;
                }
              }
              else
              {
                offset1 = channel.offset1;
                offset2 = channel.offset2;
              }

              // The channel type, size and byte order follow the same mapping as in the 200Hz
              // group.
              datachncfg[i] = new MDF.datachannelconfig_t(
                channel.channelName,
                channel.channelName, // longname
                channel.unit,
                (channel.channelType == channeltype_t.decimalsigned) ? MDF.datatype_t.signedint : MDF.datatype_t.unsignedint,
                (channel.channelSize == 4) ? MDF.datasize_t.bit32 : (channel.channelSize == 2) ? MDF.datasize_t.bit16 : MDF.datasize_t.bit8,
                (database_isBigEndian) ? MDF.endianess_t.motorola : MDF.endianess_t.intel,
                channel.min,
                channel.max,
                conv,
                channel.channelDescription,
                channel.channelNotes,
                channel.gain1,
                offset1,
                channel.gain2,
                offset2);

              logDebugMsg(string.Format("100Hz Channel {0}, data type: {1}, size: {2}, endian: {3}, scaling<G1={4:.00},O1={5},G2={6},O2={7}>",
                datachncfg[i].name, datachncfg[i].datatype, datachncfg[i].datasize, datachncfg[i].endianess, datachncfg[i].gain1, datachncfg[i].offset1, datachncfg[i].gain2, datachncfg[i].offset2));
            }
            // calculate records per frame
            var recordspergroup = ((loggeddatasize + ((int)logframesize - 1)) / (int)logframesize) * (int)m_configfile.GetLogFrame100HzSamples();
            // The group is stored in the packed slot computed for 100Hz. When 200Hz has no
            // channels, this is slot 0.
            freqgroupcfg[dfreqgrp100Hz] = new MDF.freqgroupconfig_t(recordspergroup, 0.01, datachncfg);
          }
          // The 50Hz group uses the same construction, with a period of 0.02 s.
          if(m_configfile.Get50HzCount() > 0)
          {
            var datachncfg = new MDF.datachannelconfig_t[m_configfile.Get50HzCount()];
            for(var i = 0; i < m_configfile.Get50HzCount(); ++i)
            {
              var channel = m_configfile.Get50HzChannel(i);

              // gain & offset
              float offset1, offset2;
              MDF.conversiontype_t conv;
              // The conversion kind is chosen in the same way as for the faster groups.
              if(channel.gain2 == 0.0f && channel.offset2 == 1.0f)
              {
                if(channel.gain1 == 1.0f && channel.offset1 == 0.0f && !channel.zeroflag)
                {
                  conv = MDF.conversiontype_t.onetoone;
                }
                else
                {
                  conv = MDF.conversiontype_t.linear;
                }
              }
              else
              {
                conv = MDF.conversiontype_t.rational;
              }
              if(channel.zeroflag)
              {
                if(channel.channelType == channeltype_t.decimalsigned)
                {
                  offset1 = channel.offset1 - (int)channel.zeroconst * channel.gain1;
                  offset2 = channel.offset2 - (int)channel.zeroconst * channel.gain2;
                }
                else
                {
                  offset1 = channel.offset1 - channel.zeroconst * channel.gain1;
                  offset2 = channel.offset2 - channel.zeroconst * channel.gain2;
                }
              }
              else
              {
                offset1 = channel.offset1;
                offset2 = channel.offset2;
              }

              // The descriptor mapping here is identical to the 200Hz and 100Hz groups.
              datachncfg[i] = new MDF.datachannelconfig_t(
                channel.channelName,
                channel.channelName, // longname
                channel.unit,
                (channel.channelType == channeltype_t.decimalsigned) ? MDF.datatype_t.signedint : MDF.datatype_t.unsignedint,
                (channel.channelSize == 4) ? MDF.datasize_t.bit32 : (channel.channelSize == 2) ? MDF.datasize_t.bit16 : MDF.datasize_t.bit8,
                (database_isBigEndian) ? MDF.endianess_t.motorola : MDF.endianess_t.intel,
                channel.min,
                channel.max,
                conv,
                channel.channelDescription,
                channel.channelNotes,
                channel.gain1,
                offset1,
                channel.gain2,
                offset2);

              logDebugMsg(string.Format("50Hz Channel {0}, data type: {1}, size: {2}, endian: {3}, scaling<G1={4:.00},O1={5},G2={6},O2={7}>",
                datachncfg[i].name, datachncfg[i].datatype, datachncfg[i].datasize, datachncfg[i].endianess, datachncfg[i].gain1, datachncfg[i].offset1, datachncfg[i].gain2, datachncfg[i].offset2));
            }
            // calculate records per frame
            var recordspergroup = ((loggeddatasize + ((int)logframesize - 1)) / (int)logframesize) * (int)m_configfile.GetLogFrame50HzSamples();
            // The 50Hz records run on every fourth 5 ms step in the walks below, which matches
            // this 0.02 s period.
            freqgroupcfg[dfreqgrp50Hz] = new MDF.freqgroupconfig_t(recordspergroup, 0.02, datachncfg);
          }
          // The 25Hz group uses the same construction, with a period of 0.04 s and one extra rule
          // for the data type.
          if(m_configfile.Get25HzCount() > 0)
          {
            var datachncfg = new MDF.datachannelconfig_t[m_configfile.Get25HzCount()];
            for(var i = 0; i < m_configfile.Get25HzCount(); ++i)
            {
              var channel = m_configfile.Get25HzChannel(i);

              // gain & offset
              float offset1, offset2;
              MDF.conversiontype_t conv;
              // The conversion kind is chosen in the same way as for the faster groups.
              if(channel.gain2 == 0.0f && channel.offset2 == 1.0f)
              {
                if(channel.gain1 == 1.0f && channel.offset1 == 0.0f && !channel.zeroflag)
                {
                  conv = MDF.conversiontype_t.onetoone;
                }
                else
                {
                  conv = MDF.conversiontype_t.linear;
                }
              }
              else
              {
                conv = MDF.conversiontype_t.rational;
              }
              if(channel.zeroflag)
              {
                if(channel.channelType == channeltype_t.decimalsigned)
                {
                  offset1 = channel.offset1 - (int)channel.zeroconst * channel.gain1;
                  offset2 = channel.offset2 - (int)channel.zeroconst * channel.gain2;
                }
                else
                {
                  offset1 = channel.offset1 - channel.zeroconst * channel.gain1;
                  offset2 = channel.offset2 - channel.zeroconst * channel.gain2;
                }
              }
              else
              {
                offset1 = channel.offset1;
                offset2 = channel.offset2;
              }

              // Unlike every other rate, an unsigned 25Hz channel whose name ends with "ErrorPos"
              // is still declared signed. The conversion, size, byte order and scaling are
              // unaffected. EndsWith with a single string argument is case-sensitive and compares
              // using the current culture.
              datachncfg[i] = new MDF.datachannelconfig_t(
                channel.channelName,
                channel.channelName, // longname
                channel.unit,
                (channel.channelType == channeltype_t.decimalsigned) ? MDF.datatype_t.signedint : ((channel.channelName.EndsWith("ErrorPos")) ? MDF.datatype_t.signedint : MDF.datatype_t.unsignedint),
                (channel.channelSize == 4) ? MDF.datasize_t.bit32 : (channel.channelSize == 2) ? MDF.datasize_t.bit16 : MDF.datasize_t.bit8,
                (database_isBigEndian) ? MDF.endianess_t.motorola : MDF.endianess_t.intel,
                channel.min,
                channel.max,
                conv,
                channel.channelDescription,
                channel.channelNotes,
                channel.gain1,
                offset1,
                channel.gain2,
                offset2);

              logDebugMsg(string.Format("25Hz Channel {0}, data type: {1}, size: {2}, endian: {3}, scaling<G1={4:.00},O1={5},G2={6},O2={7}>",
                datachncfg[i].name, datachncfg[i].datatype, datachncfg[i].datasize, datachncfg[i].endianess, datachncfg[i].gain1, datachncfg[i].offset1, datachncfg[i].gain2, datachncfg[i].offset2));
            }
            // calculate records per frame
            var recordspergroup = ((loggeddatasize + ((int)logframesize - 1)) / (int)logframesize) * (int)m_configfile.GetLogFrame25HzSamples();
            // The walks below emit this group on every eighth step, which matches the 0.04 s
            // period.
            freqgroupcfg[dfreqgrp25Hz] = new MDF.freqgroupconfig_t(recordspergroup, 0.04, datachncfg);
          }
          // The 12Hz group has a period of 0.08 s, which is 12.5 samples per second despite the
          // name.
          if(m_configfile.Get12HzCount() > 0)
          {
            var datachncfg = new MDF.datachannelconfig_t[m_configfile.Get12HzCount()];
            for(var i = 0; i < m_configfile.Get12HzCount(); ++i)
            {
              var channel = m_configfile.Get12HzChannel(i);

              // gain & offset
              float offset1, offset2;
              MDF.conversiontype_t conv;
              // The conversion kind is chosen in the same way as for the faster groups.
              if(channel.gain2 == 0.0f && channel.offset2 == 1.0f)
              {
                if(channel.gain1 == 1.0f && channel.offset1 == 0.0f && !channel.zeroflag)
                {
                  conv = MDF.conversiontype_t.onetoone;
                }
                else
                {
                  conv = MDF.conversiontype_t.linear;
                }
              }
              else
              {
                conv = MDF.conversiontype_t.rational;
              }
              if(channel.zeroflag)
              {
                if(channel.channelType == channeltype_t.decimalsigned)
                {
                  offset1 = channel.offset1 - (int)channel.zeroconst * channel.gain1;
                  offset2 = channel.offset2 - (int)channel.zeroconst * channel.gain2;
                }
                else
                {
                  offset1 = channel.offset1 - channel.zeroconst * channel.gain1;
                  offset2 = channel.offset2 - channel.zeroconst * channel.gain2;
                }
              }
              else
              {
                offset1 = channel.offset1;
                offset2 = channel.offset2;
              }

              datachncfg[i] = new MDF.datachannelconfig_t(
                channel.channelName,
                channel.channelName, // longname
                channel.unit,
                (channel.channelType == channeltype_t.decimalsigned) ? MDF.datatype_t.signedint : MDF.datatype_t.unsignedint,
                (channel.channelSize == 4) ? MDF.datasize_t.bit32 : (channel.channelSize == 2) ? MDF.datasize_t.bit16 : MDF.datasize_t.bit8,
                (database_isBigEndian) ? MDF.endianess_t.motorola : MDF.endianess_t.intel,
                channel.min,
                channel.max,
                conv,
                channel.channelDescription,
                channel.channelNotes,
                channel.gain1,
                offset1,
                channel.gain2,
                offset2);

              logDebugMsg(string.Format("12Hz Channel {0}, data type: {1}, size: {2}, endian: {3}, scaling<G1={4:.00},O1={5},G2={6},O2={7}>",
                datachncfg[i].name, datachncfg[i].datatype, datachncfg[i].datasize, datachncfg[i].endianess, datachncfg[i].gain1, datachncfg[i].offset1, datachncfg[i].gain2, datachncfg[i].offset2));
            }
            // calculate records per frame
            var recordspergroup = ((loggeddatasize + ((int)logframesize - 1)) / (int)logframesize) * (int)m_configfile.GetLogFrame12HzSamples();
            // This group is emitted on every sixteenth step of the 128-step cycle.
            freqgroupcfg[dfreqgrp12Hz] = new MDF.freqgroupconfig_t(recordspergroup, 0.08, datachncfg);
          }
          // The 6Hz group has a period of 0.16 s, which is 6.25 samples per second.
          if(m_configfile.Get6HzCount() > 0)
          {
            var datachncfg = new MDF.datachannelconfig_t[m_configfile.Get6HzCount()];
            for(var i = 0; i < m_configfile.Get6HzCount(); ++i)
            {
              var channel = m_configfile.Get6HzChannel(i);

              // gain & offset
              float offset1, offset2;
              MDF.conversiontype_t conv;
              // The conversion kind is chosen in the same way as for the faster groups.
              if(channel.gain2 == 0.0f && channel.offset2 == 1.0f)
              {
                if(channel.gain1 == 1.0f && channel.offset1 == 0.0f && !channel.zeroflag)
                {
                  conv = MDF.conversiontype_t.onetoone;
                }
                else
                {
                  conv = MDF.conversiontype_t.linear;
                }
              }
              else
              {
                conv = MDF.conversiontype_t.rational;
              }
              if(channel.zeroflag)
              {
                if(channel.channelType == channeltype_t.decimalsigned)
                {
                  offset1 = channel.offset1 - (int)channel.zeroconst * channel.gain1;
                  offset2 = channel.offset2 - (int)channel.zeroconst * channel.gain2;
                }
                else
                {
                  offset1 = channel.offset1 - channel.zeroconst * channel.gain1;
                  offset2 = channel.offset2 - channel.zeroconst * channel.gain2;
                }
              }
              else
              {
                offset1 = channel.offset1;
                offset2 = channel.offset2;
              }

              datachncfg[i] = new MDF.datachannelconfig_t(
                channel.channelName,
                channel.channelName, // longname
                channel.unit,
                (channel.channelType == channeltype_t.decimalsigned) ? MDF.datatype_t.signedint : MDF.datatype_t.unsignedint,
                (channel.channelSize == 4) ? MDF.datasize_t.bit32 : (channel.channelSize == 2) ? MDF.datasize_t.bit16 : MDF.datasize_t.bit8,
                (database_isBigEndian) ? MDF.endianess_t.motorola : MDF.endianess_t.intel,
                channel.min,
                channel.max,
                conv,
                channel.channelDescription,
                channel.channelNotes,
                channel.gain1,
                offset1,
                channel.gain2,
                offset2);

              logDebugMsg(string.Format("6Hz Channel {0}, data type: {1}, size: {2}, endian: {3}, scaling<G1={4:.00},O1={5},G2={6},O2={7}>",
                datachncfg[i].name, datachncfg[i].datatype, datachncfg[i].datasize, datachncfg[i].endianess, datachncfg[i].gain1, datachncfg[i].offset1, datachncfg[i].gain2, datachncfg[i].offset2));
            }
            // calculate records per frame
            var recordspergroup = ((loggeddatasize + ((int)logframesize - 1)) / (int)logframesize) * (int)m_configfile.GetLogFrame6HzSamples();
            // This group is emitted on every thirty-second step of the cycle.
            freqgroupcfg[dfreqgrp6Hz] = new MDF.freqgroupconfig_t(recordspergroup, 0.16, datachncfg);
          }
          // The 3Hz group has a period of 0.32 s, which is 3.125 samples per second.
          if(m_configfile.Get3HzCount() > 0)
          {
            var datachncfg = new MDF.datachannelconfig_t[m_configfile.Get3HzCount()];
            for(var i = 0; i < m_configfile.Get3HzCount(); ++i)
            {
              var channel = m_configfile.Get3HzChannel(i);

              // gain & offset
              float offset1, offset2;
              MDF.conversiontype_t conv;
              // The conversion kind is chosen in the same way as for the faster groups.
              if(channel.gain2 == 0.0f && channel.offset2 == 1.0f)
              {
                if(channel.gain1 == 1.0f && channel.offset1 == 0.0f && !channel.zeroflag)
                {
                  conv = MDF.conversiontype_t.onetoone;
                }
                else
                {
                  conv = MDF.conversiontype_t.linear;
                }
              }
              else
              {
                conv = MDF.conversiontype_t.rational;
              }
              if(channel.zeroflag)
              {
                if(channel.channelType == channeltype_t.decimalsigned)
                {
                  offset1 = channel.offset1 - (int)channel.zeroconst * channel.gain1;
                  offset2 = channel.offset2 - (int)channel.zeroconst * channel.gain2;
                }
                else
                {
                  offset1 = channel.offset1 - channel.zeroconst * channel.gain1;
                  offset2 = channel.offset2 - channel.zeroconst * channel.gain2;
                }
              }
              else
              {
                offset1 = channel.offset1;
                offset2 = channel.offset2;
              }

              datachncfg[i] = new MDF.datachannelconfig_t(
                channel.channelName,
                channel.channelName, // longname
                channel.unit,
                (channel.channelType == channeltype_t.decimalsigned) ? MDF.datatype_t.signedint : MDF.datatype_t.unsignedint,
                (channel.channelSize == 4) ? MDF.datasize_t.bit32 : (channel.channelSize == 2) ? MDF.datasize_t.bit16 : MDF.datasize_t.bit8,
                (database_isBigEndian) ? MDF.endianess_t.motorola : MDF.endianess_t.intel,
                channel.min,
                channel.max,
                conv,
                channel.channelDescription,
                channel.channelNotes,
                channel.gain1,
                offset1,
                channel.gain2,
                offset2);

              logDebugMsg(string.Format("3Hz Channel {0}, data type: {1}, size: {2}, endian: {3}, scaling<G1={4:.00},O1={5},G2={6},O2={7}>",
                datachncfg[i].name, datachncfg[i].datatype, datachncfg[i].datasize, datachncfg[i].endianess, datachncfg[i].gain1, datachncfg[i].offset1, datachncfg[i].gain2, datachncfg[i].offset2));
            }
            // calculate records per frame
            var recordspergroup = ((loggeddatasize + ((int)logframesize - 1)) / (int)logframesize) * (int)m_configfile.GetLogFrame3HzSamples();
            // This group is emitted twice per 128-step cycle.
            freqgroupcfg[dfreqgrp3Hz] = new MDF.freqgroupconfig_t(recordspergroup, 0.32, datachncfg);
          }
          // The 1Hz group has a period of 0.64 s, which is about 1.56 samples per second.
          if(m_configfile.Get1HzCount() > 0)
          {
            var datachncfg = new MDF.datachannelconfig_t[m_configfile.Get1HzCount()];
            for(var i = 0; i < m_configfile.Get1HzCount(); ++i)
            {
              var channel = m_configfile.Get1HzChannel(i);

              // gain & offset
              float offset1, offset2;
              MDF.conversiontype_t conv;
              // The conversion kind is chosen in the same way as for the faster groups.
              if(channel.gain2 == 0.0f && channel.offset2 == 1.0f)
              {
                if(channel.gain1 == 1.0f && channel.offset1 == 0.0f && !channel.zeroflag)
                {
                  conv = MDF.conversiontype_t.onetoone;
                }
                else
                {
                  conv = MDF.conversiontype_t.linear;
                }
              }
              else
              {
                conv = MDF.conversiontype_t.rational;
              }
              if(channel.zeroflag)
              {
                if(channel.channelType == channeltype_t.decimalsigned)
                {
                  offset1 = channel.offset1 - (int)channel.zeroconst * channel.gain1;
                  offset2 = channel.offset2 - (int)channel.zeroconst * channel.gain2;
                }
                else
                {
                  offset1 = channel.offset1 - channel.zeroconst * channel.gain1;
                  offset2 = channel.offset2 - channel.zeroconst * channel.gain2;
                }
              }
              else
              {
                offset1 = channel.offset1;
                offset2 = channel.offset2;
              }

              datachncfg[i] = new MDF.datachannelconfig_t(
                channel.channelName,
                channel.channelName, // longname
                channel.unit,
                (channel.channelType == channeltype_t.decimalsigned) ? MDF.datatype_t.signedint : MDF.datatype_t.unsignedint,
                (channel.channelSize == 4) ? MDF.datasize_t.bit32 : (channel.channelSize == 2) ? MDF.datasize_t.bit16 : MDF.datasize_t.bit8,
                (database_isBigEndian) ? MDF.endianess_t.motorola : MDF.endianess_t.intel,
                channel.min,
                channel.max,
                conv,
                channel.channelDescription,
                channel.channelNotes,
                channel.gain1,
                offset1,
                channel.gain2,
                offset2);

              logDebugMsg(string.Format("1Hz Channel {0}, data type: {1}, size: {2}, endian: {3}, scaling<G1={4:.00},O1={5},G2={6},O2={7}>",
                datachncfg[i].name, datachncfg[i].datatype, datachncfg[i].datasize, datachncfg[i].endianess, datachncfg[i].gain1, datachncfg[i].offset1, datachncfg[i].gain2, datachncfg[i].offset2));
            }
            // calculate records per frame
            var recordspergroup = ((loggeddatasize + ((int)logframesize - 1)) / (int)logframesize) * (int)m_configfile.GetLogFrame1HzSamples();
            // 0.64 s is the slowest period, with one record per 128-step cycle. Its slot is the
            // last one, numfreqgrp − 1, when this group exists.
            freqgroupcfg[dfreqgrp1Hz] = new MDF.freqgroupconfig_t(recordspergroup, 0.64, datachncfg);
          }

          // Reports 0 % once the group descriptions are ready and before any output file is
          // opened.
          m_exportjob_create.ReportProgress(0);

          // create MDF
          if(arg.export == dataexport_t.EXPORT_MDF)
          {
            // Declared outside the try so that the catch can close a writer constructed before the
            // failure. It stays null if the constructor itself throws.
            MDF newmdf = null;
            try
            {
              // Opens the MDF writer with fixed program and organisation strings and an empty
              // author and project. It also passes the date as a two-digit day, two-digit month
              // and four-digit year separated by colons, the time as two-digit hours, minutes and
              // seconds, the local time zone's display name (empty if null), an empty comment and
              // the group array.
              newmdf = new MDF(
                encoding,
                arg.path,
                "ECU Logger v5.2",
                "Example Motorsport Ltd",
                "", // author
                "", // project
                String.Format("{0:00}:{1:00}:{2:0000}", arg.day, arg.month, arg.year),
                String.Format("{0:00}:{1:00}:{2:00}", arg.hour, arg.minute, arg.sec),
                TimeZoneInfo.Local.DisplayName ?? "",
                "", // comment
                freqgroupcfg
              );

              // times
              var laptimetable = arg.laptimetable;

              // These are per-group record indices. Each writeRecord receives the current value,
              // which is then incremented, so after the export each counter equals the number of
              // records written to that group and is passed to writeRecordCount.
              var reciptr200Hz = 0;
              var reciptr100Hz = 0;
              var reciptr50Hz = 0;
              var reciptr25Hz = 0;
              var reciptr12Hz = 0;
              var reciptr6Hz = 0;
              var reciptr3Hz = 0;
              var reciptr1Hz = 0;

              // tslap is the lap-table time in milliseconds at which the previous run ended, so a
              // run spans its Last() minus tslap.
              uint tslap = 0;
              // tsstint becomes the log time at which the selection starts. It is the lower bound
              // for lap markers and stays 0 when the selection starts at offset 0.
              uint tsstint = 0;
              // logtime is the running log clock in milliseconds. It advances once per frame step
              // by the shortest period seen in that step, and it supplies record timestamps and
              // the upper bound for markers.
              uint logtime = 0;

              // Offset of the current run's first byte in m_loggeddata. It starts at 0 rather than
              // at the selection start: runs are walked from the beginning of the buffer so that
              // logtime and framecnt are in step when the selection is reached.
              var dataoffset = 0;
              // Shared by the analysis loop and the convert loop. The convert loop has no
              // initialiser, so it continues with the run in which the selection start was found.
              var i = 0;
              // Position in a 128-step cycle (0..127), where each step is worth 5 ms of log time.
              // The low bits of this value decide which groups appear in a step.
              var framecnt = 0;
              // Bytes consumed so far in the current run; records are read from dataoffset +
              // runpos.
              var runpos = 0;
              // Holds one bit per group (1 for 200Hz up to 128 for 1Hz), marking the groups
              // already handled in the current step. This lets a step cut short by a break be
              // resumed by the next loop without consuming those groups again.
              var frameflags = 0;

              // The shortest period in milliseconds among the groups that had data in the current
              // step. The starting value of 640 is the 1Hz period and means that no faster group
              // has had data yet.
              uint recframetime = 640;

              // runbufsize is the usable byte length of the current run, and guardsize is the part
              // of it beyond the last whole page.
              var runbufsize = 0;
              var guardsize = 0;

              // main loop
              for (i = 0; i < laptimetable.Count(); ++i)
              {
                // Stops the analysis once a run boundary lies at or past the selection start. With
                // a start of 0 this happens before the first run, so conversion begins at run 0
                // and tsstint stays 0.
                if (dataoffset >= m_loggeddata_start)
                  break;

                // compute runbuf size
                runbufsize = (int)(((laptimetable[i].Last() - tslap) * logframesize) / logframeduration);
                // runbufsize, computed just above, turns the run's duration (its last lap time
                // minus tslap) into bytes. For example, 60000 ms at 4096 bytes per 640 ms frame
                // gives 384000 bytes. The size is then cut back so that a run never extends past
                // m_loggeddata_end.
                if (dataoffset + runbufsize > m_loggeddata_end)
                  runbufsize = m_loggeddata_end - dataoffset;
                // The remainder beyond whole pages. For example, 1300 bytes with 512-byte pages
                // leaves 276; this value decides how far dataoffset jumps after the run.
                guardsize = runbufsize % databufpagesize;

                // The analysis only logs and skips; no records are written for runs that end
                // before the selection.
                logDebugMsg(String.Format("Analyzing run {0}: {1} bytes (alignment: {2} bytes)", i + 1, runbufsize, guardsize));
                // Builds one line per lap with its time in seconds to one decimal, with newlines
                // between laps, for example "    lap 1: 62.4 sec".
                string outtextlap = "";
                for(int iLap = 0; iLap < laptimetable[i].Count(); iLap++)
                {
                  outtextlap += String.Format("{0}    lap {1}: {2:0.0} sec", (iLap > 0) ? "\n" : "", iLap + 1, laptimetable[i][iLap] / 1000.0f);
                }
                logDebugMsg(outtextlap);

                // Consumes the run step by step without writing, keeping runpos, framecnt and
                // logtime exactly where conversion would have left them. It leaves as soon as a
                // consumed record reaches the selection start or the run has no room for the next
                // record.
                do
                {
                  // 200Hz
                  if((frameflags & 1) == 0)
                  {
                    // The flag is set before the room check, so the group counts as handled for
                    // this step even when the check ends the run.
                    frameflags |= 1;
                    // A record that would extend past runbufsize ends the run. Trailing bytes
                    // shorter than that record are never read.
                    if(runpos + m_configfile.Get200HzSize() > runbufsize)
                      break;
                    // A group of size 0 consumes nothing and leaves recframetime alone, so it does
                    // not advance the clock.
                    if(m_configfile.Get200HzSize() > 0)
                    {
                      runpos += m_configfile.Get200HzSize();
                      // Lowers recframetime to 5 ms, the 200Hz period, so this step adds 5 to the
                      // clock.
                      if(recframetime > 5) recframetime = 5;
                    }
                    // Stops right after the record that reaches the start. For example, with only
                    // 100-byte 200Hz records from offset 0 and a start of 250, the stop comes at
                    // runpos 300, so the record covering byte 250 is skipped and conversion begins
                    // at byte 300.
                    if(dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 100Hz
                  if(((framecnt & 1) == 1) && (frameflags & 2) == 0)
                  {
                    // 100Hz data follows the 200Hz record on odd steps only, giving half as many
                    // records. The masks below (3, 7, 15, 31, 63, 127) halve the rate again each
                    // time, with the slowest group only in step 127 of each cycle.
                    frameflags |= 2;
                    if(runpos + m_configfile.Get100HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get100HzSize() > 0)
                    {
                      runpos += m_configfile.Get100HzSize();
                      if(recframetime > 10) recframetime = 10;
                    }
                    if(dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 50Hz
                  if(((framecnt & 3) == 3) && (frameflags & 4) == 0)
                  {
                    // Steps 3, 7, 11 and so on carry a 50Hz record, and recframetime drops to 20
                    // only if no faster group had data in the step.
                    frameflags |= 4;
                    if(runpos + m_configfile.Get50HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get50HzSize() > 0)
                    {
                      runpos += m_configfile.Get50HzSize();
                      if(recframetime > 20) recframetime = 20;
                    }
                    if(dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 25Hz
                  if(((framecnt & 7) == 7) && (frameflags & 8) == 0)
                  {
                    // Steps 7, 15, 23 and so on carry 25Hz data, which is one step in eight.
                    frameflags |= 8;
                    if(runpos + m_configfile.Get25HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get25HzSize() > 0)
                    {
                      runpos += m_configfile.Get25HzSize();
                      if(recframetime > 40) recframetime = 40;
                    }
                    if(dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 12Hz
                  if(((framecnt & 15) == 15) && (frameflags & 16) == 0)
                  {
                    // One step in sixteen (15, 31, ...) carries 12Hz data.
                    frameflags |= 16;
                    if(runpos + m_configfile.Get12HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get12HzSize() > 0)
                    {
                      runpos += m_configfile.Get12HzSize();
                      if(recframetime > 80) recframetime = 80;
                    }
                    if(dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 6Hz
                  if(((framecnt & 31) == 31) && (frameflags & 32) == 0)
                  {
                    // One step in thirty-two carries 6Hz data.
                    frameflags |= 32;
                    if(runpos + m_configfile.Get6HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get6HzSize() > 0)
                    {
                      runpos += m_configfile.Get6HzSize();
                      if(recframetime > 160) recframetime = 160;
                    }
                    if(dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 3Hz
                  if(((framecnt & 63) == 63) && (frameflags & 64) == 0)
                  {
                    // Steps 63 and 127 carry 3Hz data.
                    frameflags |= 64;
                    if(runpos + m_configfile.Get3HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get3HzSize() > 0)
                    {
                      runpos += m_configfile.Get3HzSize();
                      if(recframetime > 320) recframetime = 320;
                    }
                    if(dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 1Hz
                  if(((framecnt & 127) == 127) && (frameflags & 128) == 0)
                  {
                    // Only step 127 of each cycle carries a 1Hz record; framecnt wraps to 0 after
                    // it.
                    frameflags |= 128;
                    if(runpos + m_configfile.Get1HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get1HzSize() > 0)
                    {
                      runpos += m_configfile.Get1HzSize();
                      // The 640 limit never lowers recframetime, because the value starts at 640.
                      // This is why the clock test below needs its extra 1Hz case.
                      if(recframetime > 640) recframetime = 640;
                    }
                  }
                  // if after processing one frame (all Hz) there was data increase lap timestamp
                  if(recframetime < 640 || ((frameflags & 128) != 0 && m_configfile.Get1HzSize() > 0))
                  {
                    // Adds the step's duration when any group had data, so every step is worth 5
                    // ms overall. With 200Hz data each step adds 5. With only 100Hz and slower
                    // data, odd steps add 10 and even steps add nothing. With only 1Hz data, step
                    // 127 adds 640 and the other steps add nothing.
                    logtime += recframetime;
                  }
                  // The & 127 mask wraps the counter from 127 back to 0.
                  framecnt = (framecnt + 1) & 127;
                  // Resets the per-step state. A break earlier in the step skips these lines and
                  // leaves a half-done step for the next loop to finish.
                  recframetime = 640;
                  frameflags = 0;
                } while (dataoffset + runpos < m_loggeddata_start);

                // no need to starting processing resulting datasets
                if(dataoffset + runpos >= m_loggeddata_start)
                {
                  // The start lies inside this run. tsstint records the log time at the beginning
                  // of the step in which the start was reached. runpos, framecnt, frameflags and
                  // recframetime are left as they are for the convert loop.
                  tsstint = logtime;
                  // Leaves the run loop without advancing i, tslap or dataoffset.
                  break;
                }

                // else continue decoding without converting datasets
                tslap = laptimetable[i].Last();

                // Moves to the next page boundary after the run. For example, runbufsize 1300 with
                // 512-byte pages gives 1300 + 512 − 276 = 1536, which is three whole pages; a run
                // that is already a page multiple moves by exactly its size. Every run in these
                // loops therefore starts at a multiple of the page size.
                if (guardsize > 0)
                  dataoffset += runbufsize + databufpagesize - guardsize;
                else
                  dataoffset += runbufsize;

                // Each run starts a new cycle at step 0 with a clear step state, while logtime
                // keeps running across runs.
                framecnt = 0;
                runpos = 0;
                recframetime = 640;
                frameflags = 0;
              }

              // reached m_loggeddata_start - loop again in convert mode
              for (; i < laptimetable.Count(); ++i)
              {
                // compute runbuf size
                runbufsize = (int)(((laptimetable[i].Last() - tslap) * logframesize) / logframeduration);
                // For the run in which the analysis stopped, tslap and dataoffset are unchanged,
                // so this recomputes the same size and guard as before, and the kept runpos
                // continues inside that run.
                if (dataoffset + runbufsize > m_loggeddata_end)
                  runbufsize = m_loggeddata_end - dataoffset;
                guardsize = runbufsize % databufpagesize;

                // From here on every run in the lap table is written out; runs after the one
                // containing the start begin at runpos 0.
                logDebugMsg(String.Format("Converting run {0}: {1} bytes (alignment: {2} bytes)", i + 1, runbufsize, guardsize));
                string outtextlap = "";
                for (int iLap = 0; iLap < laptimetable[i].Count(); iLap++)
                {
                  outtextlap += String.Format("{0}    lap {1}: {2:0.0} sec", (iLap > 0) ? "\n" : "", iLap + 1, laptimetable[i][iLap] / 1000.0f);
                }
                logDebugMsg(outtextlap);

                // Writes records until the run has no room for the next one; that room check is
                // the only way out of this loop.
                while (true)
                {
                  // 200Hz
                  if((frameflags & 1) == 0)
                  {
                    // When the analysis stopped mid-step, the groups already consumed in that step
                    // still have their bit set and are not written again.
                    frameflags |= 1;
                    if(runpos + m_configfile.Get200HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get200HzSize() > 0)
                    {
                      // recframetime is lowered before the write, so the record's timestamp is
                      // logtime plus the period of the fastest group with data so far in this
                      // step. For example, a logtime of 1000 gives 1005 for a 200Hz record.
                      if (recframetime > 5) recframetime = 5;
                      // Passes the group slot, the record index, the timestamp in milliseconds and
                      // the record bytes. ToArray copies the span into a new array for each
                      // record. AsSpan throws ArgumentOutOfRangeException if the range runs past
                      // the end of m_loggeddata.
                      newmdf.writeRecord(dfreqgrp200Hz, reciptr200Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get200HzSize()).ToArray());
                      reciptr200Hz++;
                      // runpos moves on by the group's record size, so the next group's bytes
                      // follow directly.
                      runpos += m_configfile.Get200HzSize();
                    }
                  }
                  // 100Hz
                  if(((framecnt & 1) == 1) && (frameflags & 2) == 0)
                  {
                    frameflags |= 2;
                    if(runpos + m_configfile.Get100HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get100HzSize() > 0)
                    {
                      // Within one step a slower group takes the timestamp already set by a faster
                      // one. With 200Hz data, the 100Hz record of the same step also gets logtime
                      // + 5; without 200Hz data it gets logtime + 10.
                      if (recframetime > 10) recframetime = 10;
                      newmdf.writeRecord(dfreqgrp100Hz, reciptr100Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get100HzSize()).ToArray());
                      reciptr100Hz++;
                      runpos += m_configfile.Get100HzSize();
                    }
                  }
                  // 50Hz
                  if(((framecnt & 3) == 3) && (frameflags & 4) == 0)
                  {
                    frameflags |= 4;
                    if(runpos + m_configfile.Get50HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get50HzSize() > 0)
                    {
                      // The 50Hz record gets logtime + 20 only when neither 200Hz nor 100Hz had
                      // data in this step.
                      if (recframetime > 20) recframetime = 20;
                      newmdf.writeRecord(dfreqgrp50Hz, reciptr50Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get50HzSize()).ToArray());
                      reciptr50Hz++;
                      runpos += m_configfile.Get50HzSize();
                    }
                  }
                  // 25Hz
                  if(((framecnt & 7) == 7) && (frameflags & 8) == 0)
                  {
                    frameflags |= 8;
                    if(runpos + m_configfile.Get25HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get25HzSize() > 0)
                    {
                      // The 25Hz records take the step's fastest period in the same way.
                      if (recframetime > 40) recframetime = 40;
                      newmdf.writeRecord(dfreqgrp25Hz, reciptr25Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get25HzSize()).ToArray());
                      reciptr25Hz++;
                      runpos += m_configfile.Get25HzSize();
                    }
                  }
                  // 12Hz
                  if(((framecnt & 15) == 15) && (frameflags & 16) == 0)
                  {
                    frameflags |= 16;
                    if(runpos + m_configfile.Get12HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get12HzSize() > 0)
                    {
                      // The 12Hz records take the step's fastest period in the same way.
                      if (recframetime > 80) recframetime = 80;
                      newmdf.writeRecord(dfreqgrp12Hz, reciptr12Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get12HzSize()).ToArray());
                      reciptr12Hz++;
                      runpos += m_configfile.Get12HzSize();
                    }
                  }
                  // 6Hz
                  if(((framecnt & 31) == 31) && (frameflags & 32) == 0)
                  {
                    frameflags |= 32;
                    if(runpos + m_configfile.Get6HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get6HzSize() > 0)
                    {
                      // The 6Hz records take the step's fastest period in the same way.
                      if (recframetime > 160) recframetime = 160;
                      newmdf.writeRecord(dfreqgrp6Hz, reciptr6Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get6HzSize()).ToArray());
                      reciptr6Hz++;
                      runpos += m_configfile.Get6HzSize();
                    }
                  }
                  // 3Hz
                  if(((framecnt & 63) == 63) && (frameflags & 64) == 0)
                  {
                    frameflags |= 64;
                    if(runpos + m_configfile.Get3HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get3HzSize() > 0)
                    {
                      // The 3Hz records take the step's fastest period in the same way.
                      if (recframetime > 320) recframetime = 320;
                      newmdf.writeRecord(dfreqgrp3Hz, reciptr3Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get3HzSize()).ToArray());
                      reciptr3Hz++;
                      runpos += m_configfile.Get3HzSize();
                    }
                  }
                  // 1Hz
                  if(((framecnt & 127) == 127) && (frameflags & 128) == 0)
                  {
                    frameflags |= 128;
                    if(runpos + m_configfile.Get1HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get1HzSize() > 0)
                    {
                      if (recframetime > 640) recframetime = 640;
                      // The 1Hz record gets logtime + 640 only when no faster group had data in
                      // step 127.
                      newmdf.writeRecord(dfreqgrp1Hz, reciptr1Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get1HzSize()).ToArray());
                      reciptr1Hz++;
                      runpos += m_configfile.Get1HzSize();
                    }
                  }
                  // if after processing one frame (all Hz) there was data increase lap timestamp
                  if(recframetime < 640 || ((frameflags & 128) != 0 && m_configfile.Get1HzSize() > 0))
                  {
                    // Uses the same clock rule as the analysis loop, so timestamps continue
                    // directly from the skipped part of the log.
                    logtime += recframetime;
                  }
                  framecnt = (framecnt + 1) & 127;
                  recframetime = 640;
                  frameflags = 0;

                  // Percent of the selection done. Both positions are divided by 128 (>> 7) so
                  // that multiplying by 100 stays within int range; an unscaled offset above about
                  // 21 MB would overflow. Math.Max avoids dividing by zero for selections under
                  // 128 bytes. For example, a selection from 0 to 1000000 with the position at
                  // 500000 gives 3906 × 100 / 7812 = 50.
                  progressReport = (((dataoffset + runpos - m_loggeddata_start) >> 7) * 100) / Math.Max(1, (m_loggeddata_end - m_loggeddata_start) >> 7);
                  // Reports only changed values, which keeps the number of progress events small.
                  if(progressReport != lastprogress)
                  {
                    lastprogress = progressReport;
                    m_exportjob_create.ReportProgress(lastprogress);
                  }
                }

                // Same page padding as in the analysis loop, so the next run starts on a page
                // multiple.
                if (guardsize > 0)
                  dataoffset += runbufsize + databufpagesize - guardsize;
                else
                  dataoffset += runbufsize;

                // Only now does tslap move to this run's end, so the next run's size is measured
                // from it.
                tslap = laptimetable[i].Last();
                framecnt = 0;
                runpos = 0;
                recframetime = 640;
                frameflags = 0;
              }

              // rest
              if (m_loggeddata_end - dataoffset < databufpagesize)
                runbufsize = 0;
              else
                runbufsize = m_loggeddata_end - dataoffset - databufpagesize;

              // The segment after the last lap-table run is treated as one more run. Its size is
              // what remains up to m_loggeddata_end minus one page, or 0 when less than a page
              // remains. For example, an end of 10240, dataoffset 8192 and 512-byte pages give
              // 1536 bytes. The alignment value is only logged; no page padding follows this
              // segment.
              logDebugMsg(String.Format("    last lap: {0} bytes (alignment: {1} bytes)", runbufsize, runbufsize % databufpagesize));

              // The selection start is still ahead after all lap-table runs, so the rest segment
              // is first consumed without writing, with the same stop-at-start checks as in the
              // analysis loop. runpos and framecnt were reset after the last run, so the chase
              // starts at step 0.
              if (dataoffset < m_loggeddata_start)
              {
                // chase data
                do {
                  // 200Hz
                  if ((frameflags & 1) == 0)
                  {
                    // As in the other walks, the flag is set before the room check.
                    frameflags |= 1;
                    if (runpos + m_configfile.Get200HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get200HzSize() > 0)
                    {
                      runpos += m_configfile.Get200HzSize();
                      if (recframetime > 5) recframetime = 5;
                    }

                    // Stops right after the record that reaches the start, leaving the step
                    // unfinished for the convert loop below.
                    if (dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 100Hz
                  if (((framecnt & 1) == 1) && (frameflags & 2) == 0)
                  {
                    frameflags |= 2;
                    if (runpos + m_configfile.Get100HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get100HzSize() > 0)
                    {
                      runpos += m_configfile.Get100HzSize();
                      if (recframetime > 10) recframetime = 10;
                    }

                    if (dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 50Hz
                  if (((framecnt & 3) == 3) && (frameflags & 4) == 0)
                  {
                    frameflags |= 4;
                    if (runpos + m_configfile.Get50HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get50HzSize() > 0)
                    {
                      runpos += m_configfile.Get50HzSize();
                      if (recframetime > 20) recframetime = 20;
                    }

                    if (dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 25Hz
                  if (((framecnt & 7) == 7) && (frameflags & 8) == 0)
                  {
                    frameflags |= 8;
                    if (runpos + m_configfile.Get25HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get25HzSize() > 0)
                    {
                      runpos += m_configfile.Get25HzSize();
                      if (recframetime > 40) recframetime = 40;
                    }

                    if (dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 12Hz
                  if (((framecnt & 15) == 15) && (frameflags & 16) == 0)
                  {
                    frameflags |= 16;
                    if (runpos + m_configfile.Get12HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get12HzSize() > 0)
                    {
                      runpos += m_configfile.Get12HzSize();
                      if (recframetime > 80) recframetime = 80;
                    }

                    if (dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 6Hz
                  if (((framecnt & 31) == 31) && (frameflags & 32) == 0)
                  {
                    frameflags |= 32;
                    if (runpos + m_configfile.Get6HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get6HzSize() > 0)
                    {
                      runpos += m_configfile.Get6HzSize();
                      if (recframetime > 160) recframetime = 160;
                    }

                    if (dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 3Hz
                  if (((framecnt & 63) == 63) && (frameflags & 64) == 0)
                  {
                    frameflags |= 64;
                    if (runpos + m_configfile.Get3HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get3HzSize() > 0)
                    {
                      runpos += m_configfile.Get3HzSize();
                      if (recframetime > 320) recframetime = 320;
                    }

                    if (dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 1Hz
                  if (((framecnt & 127) == 127) && (frameflags & 128) == 0)
                  {
                    frameflags |= 128;
                    // The room check ends the chase when the rest segment cannot hold the next
                    // record.
                    if (runpos + m_configfile.Get1HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get1HzSize() > 0)
                    {
                      runpos += m_configfile.Get1HzSize();
                      if (recframetime > 640) recframetime = 640;
                    }
                  }
                  logtime += recframetime;
                  framecnt = (framecnt + 1) & 127;
                  recframetime = 640;
                  frameflags = 0;
                } while (dataoffset + runpos < m_loggeddata_start);

                // Reached only if the rest segment ran out before the start. dataoffset then moves
                // on by the segment size, without page padding.
                if (dataoffset + runpos < m_loggeddata_start)
                  dataoffset += runbufsize;
                // tsstint is set from the clock at the point where the chase stopped. Outside this
                // branch it keeps the value set during the run loops.
                tsstint = logtime;
              }

              // convert required data
              while (true)
              {
                // 200Hz
                if((frameflags & 1) == 0)
                {
                  // Final conversion of the rest segment, using the same frame walk as for the
                  // runs. It also finishes a step left half-done by the chase or by the last run.
                  frameflags |= 1;
                  if(runpos + m_configfile.Get200HzSize() > runbufsize)
                    break;
                  if(m_configfile.Get200HzSize() > 0)
                  {
                    // The timestamp uses the same fastest-period rule as in the runs.
                    if (recframetime > 5) recframetime = 5;
                    // Records of the rest segment continue the numbering after the last run's
                    // records, because the per-group counters are never reset.
                    newmdf.writeRecord(dfreqgrp200Hz, reciptr200Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get200HzSize()).ToArray());
                    reciptr200Hz++;
                    runpos += m_configfile.Get200HzSize();
                  }
                }
                // 100Hz
                if(((framecnt & 1) == 1) && (frameflags & 2) == 0)
                {
                  frameflags |= 2;
                  if(runpos + m_configfile.Get100HzSize() > runbufsize)
                    break;
                  if(m_configfile.Get100HzSize() > 0)
                  {
                    if (recframetime > 10) recframetime = 10;
                    newmdf.writeRecord(dfreqgrp100Hz, reciptr100Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get100HzSize()).ToArray());
                    reciptr100Hz++;
                    runpos += m_configfile.Get100HzSize();
                  }
                }
                // 50Hz
                if(((framecnt & 3) == 3) && (frameflags & 4) == 0)
                {
                  frameflags |= 4;
                  if(runpos + m_configfile.Get50HzSize() > runbufsize)
                    break;
                  if(m_configfile.Get50HzSize() > 0)
                  {
                    if (recframetime > 20) recframetime = 20;
                    newmdf.writeRecord(dfreqgrp50Hz, reciptr50Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get50HzSize()).ToArray());
                    reciptr50Hz++;
                    runpos += m_configfile.Get50HzSize();
                  }
                }
                // 25Hz
                if(((framecnt & 7) == 7) && (frameflags & 8) == 0)
                {
                  frameflags |= 8;
                  if(runpos + m_configfile.Get25HzSize() > runbufsize)
                    break;
                  if(m_configfile.Get25HzSize() > 0)
                  {
                    if (recframetime > 40) recframetime = 40;
                    newmdf.writeRecord(dfreqgrp25Hz, reciptr25Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get25HzSize()).ToArray());
                    reciptr25Hz++;
                    runpos += m_configfile.Get25HzSize();
                  }
                }
                // 12Hz
                if(((framecnt & 15) == 15) && (frameflags & 16) == 0)
                {
                  frameflags |= 16;
                  if(runpos + m_configfile.Get12HzSize() > runbufsize)
                    break;
                  if(m_configfile.Get12HzSize() > 0)
                  {
                    if (recframetime > 80) recframetime = 80;
                    newmdf.writeRecord(dfreqgrp12Hz, reciptr12Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get12HzSize()).ToArray());
                    reciptr12Hz++;
                    runpos += m_configfile.Get12HzSize();
                  }
                }
                // 6Hz
                if(((framecnt & 31) == 31) && (frameflags & 32) == 0)
                {
                  frameflags |= 32;
                  if(runpos + m_configfile.Get6HzSize() > runbufsize)
                    break;
                  if(m_configfile.Get6HzSize() > 0)
                  {
                    if (recframetime > 160) recframetime = 160;
                    newmdf.writeRecord(dfreqgrp6Hz, reciptr6Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get6HzSize()).ToArray());
                    reciptr6Hz++;
                    runpos += m_configfile.Get6HzSize();
                  }
                }
                // 3Hz
                if(((framecnt & 63) == 63) && (frameflags & 64) == 0)
                {
                  frameflags |= 64;
                  if(runpos + m_configfile.Get3HzSize() > runbufsize)
                    break;
                  if(m_configfile.Get3HzSize() > 0)
                  {
                    if (recframetime > 320) recframetime = 320;
                    newmdf.writeRecord(dfreqgrp3Hz, reciptr3Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get3HzSize()).ToArray());
                    reciptr3Hz++;
                    runpos += m_configfile.Get3HzSize();
                  }
                }
                // 1Hz
                if(((framecnt & 127) == 127) && (frameflags & 128) == 0)
                {
                  frameflags |= 128;
                  // The room check is again the only exit, so conversion ends at the last record
                  // that fits entirely before the excluded last page.
                  if(runpos + m_configfile.Get1HzSize() > runbufsize)
                    break;
                  if(m_configfile.Get1HzSize() > 0)
                  {
                    if (recframetime > 640) recframetime = 640;
                    newmdf.writeRecord(dfreqgrp1Hz, reciptr1Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get1HzSize()).ToArray());
                    reciptr1Hz++;
                    runpos += m_configfile.Get1HzSize();
                  }
                }

                // Uses the same clock rule as in the runs. After this loop, logtime is the end
                // time of the last converted step and the upper bound for markers.
                if (recframetime < 640 || ((frameflags & 128) != 0 && m_configfile.Get1HzSize() > 0))
                {
                  logtime += recframetime;
                }
                framecnt = (framecnt + 1) & 127;
                recframetime = 640;
                frameflags = 0;

                // Progress uses the same scaled percentage as in the runs.
                progressReport = (((dataoffset + runpos - m_loggeddata_start) >> 7) * 100) / Math.Max(1, (m_loggeddata_end - m_loggeddata_start) >> 7);
                if (progressReport != lastprogress)
                {
                  lastprogress = progressReport;
                  m_exportjob_create.ReportProgress(lastprogress);
                }
              }

              // Counts the rest segment as processed for the closing log line; dataoffset is not
              // used for reading after this.
              dataoffset += runbufsize;

              // create markers and close mdf file
              var numMarkers = 0;

              // The first pass counts the lap times inside the window from tsstint to logtime,
              // inclusive at both ends, to size the marker array.
              for (i = 0; i < laptimetable.Count(); ++i)
              {
                for (int iLap = 0; iLap < laptimetable[i].Count(); iLap++)
                {
                  // Lap times and logtime are both in milliseconds and are compared directly. For
                  // example, with tsstint 120000 and logtime 600000, a lap at 185500 is kept and a
                  // lap at 90000 is logged as out of range.
                  if(laptimetable[i][iLap] >= tsstint && laptimetable[i][iLap] <= logtime)
                  {
                    numMarkers++;
                  }
                }
              }

              // The second pass applies the same test, so it fills every element exactly once.
              var triggerdata = new MDF.markerconfig_t[numMarkers];
              var markerindex = 0;

              for (i = 0; i < laptimetable.Count(); ++i)
              {
                for (int iLap = 0; iLap < laptimetable[i].Count(); iLap++)
                {
                  if (laptimetable[i][iLap] >= tsstint && laptimetable[i][iLap] <= logtime)
                  {
                    // The marker name is "run N lap M" with 1-based numbers, and its time is the
                    // lap's absolute time in seconds; for example, 185500 ms gives 185.5. Unlike
                    // in the 2D branch, the time is not shifted by tsstint.
                    triggerdata[markerindex] = new MDF.markerconfig_t(String.Format("run {0} lap {1}", i + 1, iLap + 1), (laptimetable[i][iLap]) / 1000.0);
                    markerindex++;
                    logDebugMsg(String.Format("marker added: {0:0.0} sec (total log duration: {1:0.0} sec)", laptimetable[i][iLap] / 1000.0, logtime / 1000.0));
                  }
                  else
                  {
                    // Laps outside the converted window only produce a log line and no marker.
                    logDebugMsg(String.Format("marker out of range: {0:0.0} sec (total log duration: {1:0.0} sec)", laptimetable[i][iLap] / 1000.0, logtime / 1000.0));
                  }
                }
              }

              // Markers are handed over after all records have been written.
              newmdf.writeTriggers(triggerdata);

              // Record counts are written only for groups that exist, using their packed slots.
              // Each value is the number actually written, which can differ from the
              // recordspergroup estimate based on whole frames.
              if(m_configfile.Get200HzCount() > 0)
              {
                newmdf.writeRecordCount(dfreqgrp200Hz, reciptr200Hz);
                logDebugMsg(String.Format("200Hz record count set to: {0}", reciptr200Hz));
              }
              if(m_configfile.Get100HzCount() > 0)
              {
                newmdf.writeRecordCount(dfreqgrp100Hz, reciptr100Hz);
                logDebugMsg(String.Format("100Hz record count set to: {0}", reciptr100Hz));
              }
              if(m_configfile.Get50HzCount() > 0)
              {
                newmdf.writeRecordCount(dfreqgrp50Hz, reciptr50Hz);
                logDebugMsg(String.Format("50Hz record count set to: {0}", reciptr50Hz));
              }
              if(m_configfile.Get25HzCount() > 0)
              {
                newmdf.writeRecordCount(dfreqgrp25Hz, reciptr25Hz);
                logDebugMsg(String.Format("25Hz record count set to: {0}", reciptr25Hz));
              }
              if(m_configfile.Get12HzCount() > 0)
              {
                newmdf.writeRecordCount(dfreqgrp12Hz, reciptr12Hz);
                logDebugMsg(String.Format("12Hz record count set to: {0}", reciptr12Hz));
              }
              if(m_configfile.Get6HzCount() > 0)
              {
                newmdf.writeRecordCount(dfreqgrp6Hz, reciptr6Hz);
                logDebugMsg(String.Format("6Hz record count set to: {0}", reciptr6Hz));
              }
              if(m_configfile.Get3HzCount() > 0)
              {
                newmdf.writeRecordCount(dfreqgrp3Hz, reciptr3Hz);
                logDebugMsg(String.Format("3Hz record count set to: {0}", reciptr3Hz));
              }
              if(m_configfile.Get1HzCount() > 0)
              {
                newmdf.writeRecordCount(dfreqgrp1Hz, reciptr1Hz);
                logDebugMsg(String.Format("1Hz record count set to: {0}", reciptr1Hz));
              }

              // dataoffset here is a buffer offset counted from 0, while loggeddatasize is the
              // length of the selection, so the two numbers differ whenever the selection starts
              // after 0.
              logDebugMsg(String.Format("MDF - processed {0} / {1} bytes", dataoffset, loggeddatasize));

              // Reports 100 % after the markers and counts are written and before the file is
              // closed.
              m_exportjob_create.ReportProgress(100);

              // close data file
              newmdf.close();

              // Logged only after close returned without throwing.
              logDebugMsg("MDF - created succesfully, saved to: " + arg.path);
            }
            catch (ApplicationException ex)
            {
              // Only ApplicationException is handled here, and its message becomes the worker
              // result.
              retstr = ex.Message;
              logDebugMsg("Error creating MDF " + Path.GetFileName(arg.path) + ": " + ex.Message);
              // Closes a writer that was already constructed. If the MDF constructor threw, newmdf
              // is still null and nothing is closed.
              newmdf?.close();
            }
          }
          else if (arg.export == dataexport_t.EXPORT_2D)
          {
            // create 2D file
            _2D new2d = null;
            // The 2D branch runs the same walk as the MDF branch; the differences are noted where
            // they occur.
            try
            {
              // times
              var laptimetable = arg.laptimetable;

              // These counters are not passed to the 2D writer; they only detect the first record
              // of each group.
              var reciptr200Hz = 0;
              var reciptr100Hz = 0;
              var reciptr50Hz = 0;
              var reciptr25Hz = 0;
              var reciptr12Hz = 0;
              var reciptr6Hz = 0;
              var reciptr3Hz = 0;
              var reciptr1Hz = 0;

              // tslap, tsstint and logtime have the same roles as in the MDF branch: previous run
              // end, selection start time and running clock, all in milliseconds.
              uint tslap = 0;
              uint tsstint = 0;
              uint logtime = 0;

              var dataoffset = 0;
              var i = 0;
              var framecnt = 0;
              var runpos = 0;
              var frameflags = 0;

              uint recframetime = 640;

              var runbufsize = 0;
              var guardsize = 0;

              // Opens the 2D writer with the date as two-digit day, two-digit month and four-digit
              // year separated by dots and the time as hours:minutes without seconds. It also
              // passes the ECU info from the job, an empty log type, the whole lap table and the
              // group array.
              new2d = new _2D(
                encoding,
                arg.path,
                200, // timestep [milliseconds]
                String.Format("{0:00}.{1:00}.{2:0000}", arg.day, arg.month, arg.year),
                String.Format("{0:00}:{1:00}", arg.hour, arg.minute),
                arg.ecuinfo, // ecu firmware version string
                "", // log type (freerun / trigger etc..)
                laptimetable,
                freqgroupcfg
                );

              // main loop
              for (i = 0; i < laptimetable.Count(); ++i)
              {
                // The analysis stops as soon as a run boundary is at or past the selection start,
                // as in the MDF branch.
                if (dataoffset >= m_loggeddata_start)
                  break;

                // compute runbuf size
                runbufsize = (int)(((laptimetable[i].Last() - tslap) * logframesize) / logframeduration);
                // The run length comes from the lap times as in the MDF branch and is capped at
                // m_loggeddata_end.
                if (dataoffset + runbufsize > m_loggeddata_end)
                  runbufsize = m_loggeddata_end - dataoffset;
                // Bytes beyond the last whole page, used for the padding jump after the run.
                guardsize = runbufsize % databufpagesize;

                logDebugMsg(String.Format("Analyzing run {0}: {1} bytes (alignment: {2} bytes)", i + 1, runbufsize, guardsize));
                string outtextlap = "";
                for (int iLap = 0; iLap < laptimetable[i].Count(); iLap++)
                {
                  outtextlap += String.Format("{0}    lap {1}: {2:0.0} sec", (iLap > 0) ? "\n" : "", iLap + 1, laptimetable[i][iLap] / 1000.0f);
                }
                logDebugMsg(outtextlap);

                // This analysis pass is identical to the MDF one: it consumes records without
                // output until one reaches the selection start.
                do
                {
                  // 200Hz
                  if ((frameflags & 1) == 0)
                  {
                    // The flag is set before the room check, so a step interrupted here is not
                    // consumed twice.
                    frameflags |= 1;
                    if (runpos + m_configfile.Get200HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get200HzSize() > 0)
                    {
                      runpos += m_configfile.Get200HzSize();
                      if (recframetime > 5) recframetime = 5;
                    }

                    // Stops right after the record that reaches the start, keeping the partial
                    // step for conversion.
                    if (dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 100Hz
                  if (((framecnt & 1) == 1) && (frameflags & 2) == 0)
                  {
                    frameflags |= 2;
                    if (runpos + m_configfile.Get100HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get100HzSize() > 0)
                    {
                      runpos += m_configfile.Get100HzSize();
                      if (recframetime > 10) recframetime = 10;
                    }

                    if (dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 50Hz
                  if (((framecnt & 3) == 3) && (frameflags & 4) == 0)
                  {
                    frameflags |= 4;
                    if (runpos + m_configfile.Get50HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get50HzSize() > 0)
                    {
                      runpos += m_configfile.Get50HzSize();
                      if (recframetime > 20) recframetime = 20;
                    }

                    if (dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 25Hz
                  if (((framecnt & 7) == 7) && (frameflags & 8) == 0)
                  {
                    frameflags |= 8;
                    if (runpos + m_configfile.Get25HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get25HzSize() > 0)
                    {
                      runpos += m_configfile.Get25HzSize();
                      if (recframetime > 40) recframetime = 40;
                    }

                    if (dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 12Hz
                  if (((framecnt & 15) == 15) && (frameflags & 16) == 0)
                  {
                    frameflags |= 16;
                    if (runpos + m_configfile.Get12HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get12HzSize() > 0)
                    {
                      runpos += m_configfile.Get12HzSize();
                      if (recframetime > 80) recframetime = 80;
                    }

                    if (dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 6Hz
                  if (((framecnt & 31) == 31) && (frameflags & 32) == 0)
                  {
                    frameflags |= 32;
                    if (runpos + m_configfile.Get6HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get6HzSize() > 0)
                    {
                      runpos += m_configfile.Get6HzSize();
                      if (recframetime > 160) recframetime = 160;
                    }

                    if (dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 3Hz
                  if (((framecnt & 63) == 63) && (frameflags & 64) == 0)
                  {
                    frameflags |= 64;
                    if (runpos + m_configfile.Get3HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get3HzSize() > 0)
                    {
                      runpos += m_configfile.Get3HzSize();
                      if (recframetime > 320) recframetime = 320;
                    }

                    if (dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 1Hz
                  if (((framecnt & 127) == 127) && (frameflags & 128) == 0)
                  {
                    // Step 127 of the cycle carries the 1Hz record.
                    frameflags |= 128;
                    if (runpos + m_configfile.Get1HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get1HzSize() > 0)
                    {
                      runpos += m_configfile.Get1HzSize();
                      if (recframetime > 640) recframetime = 640;
                    }
                  }
                  // if after processing one frame (all Hz) there was data increase lap timestamp
                  if (recframetime < 640 || ((frameflags & 128) != 0 && m_configfile.Get1HzSize() > 0))
                  {
                    // The clock advances only for steps with data, by the fastest period in the
                    // step.
                    logtime += recframetime;
                  }
                  framecnt = (framecnt + 1) & 127;
                  recframetime = 640;
                  frameflags = 0;
                } while (dataoffset + runpos < m_loggeddata_start);

                // no need to starting processing resulting datasets
                if (dataoffset + runpos >= m_loggeddata_start)
                {
                  // Remembers the log time at which the selection begins; the 2D markers are
                  // measured from it.
                  tsstint = logtime;
                  // Leaves the run loop with i, runpos and the step state kept for the convert
                  // loop.
                  break;
                }

                // else continue decoding without converting datasets
                tslap = laptimetable[i].Last();

                // Pads to the next page boundary, as in the MDF branch.
                if (guardsize > 0)
                  dataoffset += runbufsize + databufpagesize - guardsize;
                else
                  dataoffset += runbufsize;

                // A new run starts at step 0 with a clear step state.
                framecnt = 0;
                runpos = 0;
                recframetime = 640;
                frameflags = 0;
              }

              // reached m_loggeddata_start - loop again in convert mode
              for (; i < laptimetable.Count(); ++i)
              {
                // compute runbuf size
                runbufsize = (int)(((laptimetable[i].Last() - tslap) * logframesize) / logframeduration);
                // Recomputes the same size for the run in which the analysis stopped, because
                // tslap and dataoffset did not move.
                if (dataoffset + runbufsize > m_loggeddata_end)
                  runbufsize = m_loggeddata_end - dataoffset;
                guardsize = runbufsize % databufpagesize;

                // From here on every run is converted to 2D records.
                logDebugMsg(String.Format("Converting run {0}: {1} bytes (alignment: {2} bytes)", i + 1, runbufsize, guardsize));
                string outtextlap = "";
                for (int iLap = 0; iLap < laptimetable[i].Count(); iLap++)
                {
                  outtextlap += String.Format("{0}    lap {1}: {2:0.0} sec", (iLap > 0) ? "\n" : "", iLap + 1, laptimetable[i][iLap] / 1000.0f);
                }
                logDebugMsg(outtextlap);

                // Writes until the run has no room for the next record.
                while (true)
                {
                  // 200Hz
                  if ((frameflags & 1) == 0)
                  {
                    // Groups already consumed in a resumed step keep their bit and are skipped.
                    frameflags |= 1;
                    if (runpos + m_configfile.Get200HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get200HzSize() > 0)
                    {
                      // While the group's counter is still 0, the record is handed to the writer
                      // twice, so the 2D file receives one extra copy of the first record of each
                      // group in the selection.
                      if (reciptr200Hz == 0) new2d.writeRecord(dfreqgrp200Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get200HzSize()).ToArray(), database_isBigEndian);
                      // Passes the group slot, a copy of the record bytes and the byte order. No
                      // timestamp or index is given; record timing is left to the writer's fixed
                      // timestep.
                      new2d.writeRecord(dfreqgrp200Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get200HzSize()).ToArray(), database_isBigEndian);
                      // Counting matters here only for the first-record test above.
                      reciptr200Hz++;
                      runpos += m_configfile.Get200HzSize();
                      // recframetime is updated after the write here. Since the 2D writer gets no
                      // timestamp, the order only affects the clock update at the end of the step.
                      if (recframetime > 5) recframetime = 5;
                    }
                  }
                  // 100Hz
                  if (((framecnt & 1) == 1) && (frameflags & 2) == 0)
                  {
                    frameflags |= 2;
                    if (runpos + m_configfile.Get100HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get100HzSize() > 0)
                    {
                      if (reciptr100Hz == 0) new2d.writeRecord(dfreqgrp100Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get100HzSize()).ToArray(), database_isBigEndian);
                      new2d.writeRecord(dfreqgrp100Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get100HzSize()).ToArray(), database_isBigEndian);
                      reciptr100Hz++;
                      runpos += m_configfile.Get100HzSize();
                      if (recframetime > 10) recframetime = 10;
                    }
                  }
                  // 50Hz
                  if (((framecnt & 3) == 3) && (frameflags & 4) == 0)
                  {
                    frameflags |= 4;
                    if (runpos + m_configfile.Get50HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get50HzSize() > 0)
                    {
                      if (reciptr50Hz == 0) new2d.writeRecord(dfreqgrp50Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get50HzSize()).ToArray(), database_isBigEndian);
                      new2d.writeRecord(dfreqgrp50Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get50HzSize()).ToArray(), database_isBigEndian);
                      reciptr50Hz++;
                      runpos += m_configfile.Get50HzSize();
                      if (recframetime > 20) recframetime = 20;
                    }
                  }
                  // 25Hz
                  if (((framecnt & 7) == 7) && (frameflags & 8) == 0)
                  {
                    frameflags |= 8;
                    if (runpos + m_configfile.Get25HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get25HzSize() > 0)
                    {
                      if (reciptr25Hz == 0) new2d.writeRecord(dfreqgrp25Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get25HzSize()).ToArray(), database_isBigEndian);
                      new2d.writeRecord(dfreqgrp25Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get25HzSize()).ToArray(), database_isBigEndian);
                      reciptr25Hz++;
                      runpos += m_configfile.Get25HzSize();
                      if (recframetime > 40) recframetime = 40;
                    }
                  }
                  // 12Hz
                  if (((framecnt & 15) == 15) && (frameflags & 16) == 0)
                  {
                    frameflags |= 16;
                    if (runpos + m_configfile.Get12HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get12HzSize() > 0)
                    {
                      if (reciptr12Hz == 0) new2d.writeRecord(dfreqgrp12Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get12HzSize()).ToArray(), database_isBigEndian);
                      new2d.writeRecord(dfreqgrp12Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get12HzSize()).ToArray(), database_isBigEndian);
                      reciptr12Hz++;
                      runpos += m_configfile.Get12HzSize();
                      if (recframetime > 80) recframetime = 80;
                    }
                  }
                  // 6Hz
                  if (((framecnt & 31) == 31) && (frameflags & 32) == 0)
                  {
                    frameflags |= 32;
                    if (runpos + m_configfile.Get6HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get6HzSize() > 0)
                    {
                      if (reciptr6Hz == 0) new2d.writeRecord(dfreqgrp6Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get6HzSize()).ToArray(), database_isBigEndian);
                      new2d.writeRecord(dfreqgrp6Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get6HzSize()).ToArray(), database_isBigEndian);
                      reciptr6Hz++;
                      runpos += m_configfile.Get6HzSize();
                      if (recframetime > 160) recframetime = 160;
                    }
                  }
                  // 3Hz
                  if (((framecnt & 63) == 63) && (frameflags & 64) == 0)
                  {
                    frameflags |= 64;
                    if (runpos + m_configfile.Get3HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get3HzSize() > 0)
                    {
                      if (reciptr3Hz == 0) new2d.writeRecord(dfreqgrp3Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get3HzSize()).ToArray(), database_isBigEndian);
                      new2d.writeRecord(dfreqgrp3Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get3HzSize()).ToArray(), database_isBigEndian);
                      reciptr3Hz++;
                      runpos += m_configfile.Get3HzSize();
                      if (recframetime > 320) recframetime = 320;
                    }
                  }
                  // 1Hz
                  if (((framecnt & 127) == 127) && (frameflags & 128) == 0)
                  {
                    frameflags |= 128;
                    if (runpos + m_configfile.Get1HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get1HzSize() > 0)
                    {
                      // The same first-record duplication applies to the 1Hz group.
                      if (reciptr1Hz == 0) new2d.writeRecord(dfreqgrp1Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get1HzSize()).ToArray(), database_isBigEndian);
                      new2d.writeRecord(dfreqgrp1Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get1HzSize()).ToArray(), database_isBigEndian);
                      reciptr1Hz++;
                      runpos += m_configfile.Get1HzSize();
                      if (recframetime > 640) recframetime = 640;
                    }
                  }
                  // if after processing one frame (all Hz) there was data increase lap timestamp
                  if (recframetime < 640 || ((frameflags & 128) != 0 && m_configfile.Get1HzSize() > 0))
                  {
                    // The clock still advances as in the MDF branch, because it bounds the marker
                    // window and the total passed to writeTriggers.
                    logtime += recframetime;
                  }
                  framecnt = (framecnt + 1) & 127;
                  recframetime = 640;
                  frameflags = 0;

                  // Uses the same scaled percentage formula as in the MDF branch.
                  progressReport = (((dataoffset + runpos - m_loggeddata_start) >> 7) * 100) / Math.Max(1, (m_loggeddata_end - m_loggeddata_start) >> 7);
                  if (progressReport != lastprogress)
                  {
                    lastprogress = progressReport;
                    m_exportjob_create.ReportProgress(lastprogress);
                  }
                }

                // Pads to the next page boundary after the run.
                if (guardsize > 0)
                  dataoffset += runbufsize + databufpagesize - guardsize;
                else
                  dataoffset += runbufsize;

                // The next run's length is measured from this run's last lap time.
                tslap = laptimetable[i].Last();
                framecnt = 0;
                runpos = 0;
                recframetime = 640;
                frameflags = 0;
              }

              // rest
              if (m_loggeddata_end - dataoffset < databufpagesize)
                runbufsize = 0;
              else
                runbufsize = m_loggeddata_end - dataoffset - databufpagesize;

              // The rest segment is sized as in the MDF branch: what remains up to
              // m_loggeddata_end minus one page, or 0 when less than a page remains.
              logDebugMsg(String.Format("    last lap: {0} bytes (alignment: {1} bytes)", runbufsize, runbufsize % databufpagesize));

              // If the start lies beyond all lap-table runs, the rest segment is skipped up to it
              // without writing.
              if (dataoffset < m_loggeddata_start)
              {
                // chase data
                do
                {
                  // 200Hz
                  if ((frameflags & 1) == 0)
                  {
                    // The flag is set before the room check so that a resumed step skips this
                    // group.
                    frameflags |= 1;
                    if (runpos + m_configfile.Get200HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get200HzSize() > 0)
                    {
                      runpos += m_configfile.Get200HzSize();
                      if (recframetime > 5) recframetime = 5;
                    }

                    // Stops after the record that reaches the start.
                    if (dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 100Hz
                  if (((framecnt & 1) == 1) && (frameflags & 2) == 0)
                  {
                    frameflags |= 2;
                    if (runpos + m_configfile.Get100HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get100HzSize() > 0)
                    {
                      runpos += m_configfile.Get100HzSize();
                      if (recframetime > 10) recframetime = 10;
                    }

                    if (dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 50Hz
                  if (((framecnt & 3) == 3) && (frameflags & 4) == 0)
                  {
                    frameflags |= 4;
                    if (runpos + m_configfile.Get50HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get50HzSize() > 0)
                    {
                      runpos += m_configfile.Get50HzSize();
                      if (recframetime > 20) recframetime = 20;
                    }

                    if (dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 25Hz
                  if (((framecnt & 7) == 7) && (frameflags & 8) == 0)
                  {
                    frameflags |= 8;
                    if (runpos + m_configfile.Get25HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get25HzSize() > 0)
                    {
                      runpos += m_configfile.Get25HzSize();
                      if (recframetime > 40) recframetime = 40;
                    }

                    if (dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 12Hz
                  if (((framecnt & 15) == 15) && (frameflags & 16) == 0)
                  {
                    frameflags |= 16;
                    if (runpos + m_configfile.Get12HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get12HzSize() > 0)
                    {
                      runpos += m_configfile.Get12HzSize();
                      if (recframetime > 80) recframetime = 80;
                    }

                    if (dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 6Hz
                  if (((framecnt & 31) == 31) && (frameflags & 32) == 0)
                  {
                    frameflags |= 32;
                    if (runpos + m_configfile.Get6HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get6HzSize() > 0)
                    {
                      runpos += m_configfile.Get6HzSize();
                      if (recframetime > 160) recframetime = 160;
                    }

                    if (dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 3Hz
                  if (((framecnt & 63) == 63) && (frameflags & 64) == 0)
                  {
                    frameflags |= 64;
                    if (runpos + m_configfile.Get3HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get3HzSize() > 0)
                    {
                      runpos += m_configfile.Get3HzSize();
                      if (recframetime > 320) recframetime = 320;
                    }

                    if (dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 1Hz
                  if (((framecnt & 127) == 127) && (frameflags & 128) == 0)
                  {
                    frameflags |= 128;
                    if (runpos + m_configfile.Get1HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get1HzSize() > 0)
                    {
                      runpos += m_configfile.Get1HzSize();
                      if (recframetime > 640) recframetime = 640;
                    }
                  }
                  // In this chase the clock advances only for steps with data, as in the run
                  // loops.
                  if (recframetime < 640 || ((frameflags & 128) != 0 && m_configfile.Get1HzSize() > 0))
                  {
                    logtime += recframetime;
                  }
                  framecnt = (framecnt + 1) & 127;
                  recframetime = 640;
                  frameflags = 0;
                } while (dataoffset + runpos < m_loggeddata_start);

                // Moves past the rest segment when it ended before the start was reached.
                if (dataoffset + runpos < m_loggeddata_start)
                  dataoffset += runbufsize;
                // The marker window starts at the clock value reached here.
                tsstint = logtime;
              }

              // convert required data
              while (true)
              {
                // 200Hz
                if ((frameflags & 1) == 0)
                {
                  // This final loop converts the rest segment and finishes any step left half-done
                  // by the chase.
                  frameflags |= 1;
                  if (runpos + m_configfile.Get200HzSize() > runbufsize)
                    break;
                  if (m_configfile.Get200HzSize() > 0)
                  {
                    // A group that wrote no records in any run still gets its first record
                    // duplicated here.
                    if (reciptr200Hz == 0) new2d.writeRecord(dfreqgrp200Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get200HzSize()).ToArray(), database_isBigEndian);
                    new2d.writeRecord(dfreqgrp200Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get200HzSize()).ToArray(), database_isBigEndian);
                    reciptr200Hz++;
                    runpos += m_configfile.Get200HzSize();
                    if (recframetime > 5) recframetime = 5;
                  }
                }
                // 100Hz
                if (((framecnt & 1) == 1) && (frameflags & 2) == 0)
                {
                  frameflags |= 2;
                  if (runpos + m_configfile.Get100HzSize() > runbufsize)
                    break;
                  if (m_configfile.Get100HzSize() > 0)
                  {
                    if (reciptr100Hz == 0) new2d.writeRecord(dfreqgrp100Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get100HzSize()).ToArray(), database_isBigEndian);
                    new2d.writeRecord(dfreqgrp100Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get100HzSize()).ToArray(), database_isBigEndian);
                    reciptr100Hz++;
                    runpos += m_configfile.Get100HzSize();
                    if (recframetime > 10) recframetime = 10;
                  }
                }
                // 50Hz
                if (((framecnt & 3) == 3) && (frameflags & 4) == 0)
                {
                  frameflags |= 4;
                  if (runpos + m_configfile.Get50HzSize() > runbufsize)
                    break;
                  if (m_configfile.Get50HzSize() > 0)
                  {
                    if (reciptr50Hz == 0) new2d.writeRecord(dfreqgrp50Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get50HzSize()).ToArray(), database_isBigEndian);
                    new2d.writeRecord(dfreqgrp50Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get50HzSize()).ToArray(), database_isBigEndian);
                    reciptr50Hz++;
                    runpos += m_configfile.Get50HzSize();
                    if (recframetime > 20) recframetime = 20;
                  }
                }
                // 25Hz
                if (((framecnt & 7) == 7) && (frameflags & 8) == 0)
                {
                  frameflags |= 8;
                  if (runpos + m_configfile.Get25HzSize() > runbufsize)
                    break;
                  if (m_configfile.Get25HzSize() > 0)
                  {
                    if (reciptr25Hz == 0) new2d.writeRecord(dfreqgrp25Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get25HzSize()).ToArray(), database_isBigEndian);
                    new2d.writeRecord(dfreqgrp25Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get25HzSize()).ToArray(), database_isBigEndian);
                    reciptr25Hz++;
                    runpos += m_configfile.Get25HzSize();
                    if (recframetime > 40) recframetime = 40;
                  }
                }
                // 12Hz
                if (((framecnt & 15) == 15) && (frameflags & 16) == 0)
                {
                  frameflags |= 16;
                  if (runpos + m_configfile.Get12HzSize() > runbufsize)
                    break;
                  if (m_configfile.Get12HzSize() > 0)
                  {
                    if (reciptr12Hz == 0) new2d.writeRecord(dfreqgrp12Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get12HzSize()).ToArray(), database_isBigEndian);
                    new2d.writeRecord(dfreqgrp12Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get12HzSize()).ToArray(), database_isBigEndian);
                    reciptr12Hz++;
                    runpos += m_configfile.Get12HzSize();
                    if (recframetime > 80) recframetime = 80;
                  }
                }
                // 6Hz
                if (((framecnt & 31) == 31) && (frameflags & 32) == 0)
                {
                  frameflags |= 32;
                  if (runpos + m_configfile.Get6HzSize() > runbufsize)
                    break;
                  if (m_configfile.Get6HzSize() > 0)
                  {
                    if (reciptr6Hz == 0) new2d.writeRecord(dfreqgrp6Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get6HzSize()).ToArray(), database_isBigEndian);
                    new2d.writeRecord(dfreqgrp6Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get6HzSize()).ToArray(), database_isBigEndian);
                    reciptr6Hz++;
                    runpos += m_configfile.Get6HzSize();
                    if (recframetime > 160) recframetime = 160;
                  }
                }
                // 3Hz
                if (((framecnt & 63) == 63) && (frameflags & 64) == 0)
                {
                  frameflags |= 64;
                  if (runpos + m_configfile.Get3HzSize() > runbufsize)
                    break;
                  if (m_configfile.Get3HzSize() > 0)
                  {
                    if (reciptr3Hz == 0) new2d.writeRecord(dfreqgrp3Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get3HzSize()).ToArray(), database_isBigEndian);
                    new2d.writeRecord(dfreqgrp3Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get3HzSize()).ToArray(), database_isBigEndian);
                    reciptr3Hz++;
                    runpos += m_configfile.Get3HzSize();
                    if (recframetime > 320) recframetime = 320;
                  }
                }
                // 1Hz
                if (((framecnt & 127) == 127) && (frameflags & 128) == 0)
                {
                  frameflags |= 128;
                  if (runpos + m_configfile.Get1HzSize() > runbufsize)
                    break;
                  if (m_configfile.Get1HzSize() > 0)
                  {
                    if (reciptr1Hz == 0) new2d.writeRecord(dfreqgrp1Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get1HzSize()).ToArray(), database_isBigEndian);
                    new2d.writeRecord(dfreqgrp1Hz, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get1HzSize()).ToArray(), database_isBigEndian);
                    reciptr1Hz++;
                    runpos += m_configfile.Get1HzSize();
                    if (recframetime > 640) recframetime = 640;
                  }
                }

                // After this loop, logtime is the end of the last converted step.
                if (recframetime < 640 || ((frameflags & 128) != 0 && m_configfile.Get1HzSize() > 0))
                {
                  logtime += recframetime;
                }
                framecnt = (framecnt + 1) & 127;
                recframetime = 640;
                frameflags = 0;

                // Progress uses the same scaled percentage as above.
                progressReport = (((dataoffset + runpos - m_loggeddata_start) >> 7) * 100) / Math.Max(1, (m_loggeddata_end - m_loggeddata_start) >> 7);
                if (progressReport != lastprogress)
                {
                  lastprogress = progressReport;
                  m_exportjob_create.ReportProgress(lastprogress);
                }
              }

              // Counts the rest segment as processed for the closing log line.
              dataoffset += runbufsize;

              // trigger data
              var numMarkers = 0;

              // The first pass counts the lap times within the window from tsstint to logtime,
              // inclusive, to size the array.
              for(i = 0; i < laptimetable.Count(); ++i)
              {
                for(int iLap = 0; iLap < laptimetable[i].Count(); iLap++)
                {
                  if(laptimetable[i][iLap] >= tsstint && laptimetable[i][iLap] <= logtime)
                  {
                    numMarkers++;
                  }
                }
              }

              // For 2D the markers are plain uint millisecond values without names.
              var triggerdata = new uint[numMarkers];
              var markerindex = 0;

              for(i = 0; i < laptimetable.Count(); ++i)
              {
                for(int iLap = 0; iLap < laptimetable[i].Count(); iLap++)
                {
                  if(laptimetable[i][iLap] >= tsstint && laptimetable[i][iLap] <= logtime)
                  {
                    // The marker is relative to the selection start; for example, tsstint 120000
                    // and a lap at 185500 give 65500.
                    triggerdata[markerindex] = laptimetable[i][iLap] - tsstint;
                    markerindex++;
                    logDebugMsg(String.Format("marker added: {0:0.0} sec (total log duration: {1:0.0} sec)", laptimetable[i][iLap] / 1000.0, logtime / 1000.0));
                  }
                  else
                  {
                    // Laps outside the window are only logged.
                    logDebugMsg(String.Format("marker out of range: {0:0.0} sec (total log duration: {1:0.0} sec)", laptimetable[i][iLap] / 1000.0, logtime / 1000.0));
                  }
                }
              }

              // logtime, which the log lines call the total log duration, is passed together with
              // the markers.
              new2d.writeTriggers(triggerdata, logtime);

              // As with MDF, dataoffset is counted from the buffer start and loggeddatasize is the
              // selection length, so the two values can differ.
              logDebugMsg(String.Format("2D - processed {0} / {1} bytes", dataoffset, loggeddatasize));

              // Reports 100 % before the file is closed.
              m_exportjob_create.ReportProgress(100);

              // close data file
              new2d.close();

              // Logged only if close returned normally.
              logDebugMsg("2D - created succesfully, saved to: " + arg.path);
            }
            catch (ApplicationException ex)
            {
              // Only ApplicationException is handled, and its message becomes the worker result.
              retstr = ex.Message;
              logDebugMsg("Error creating 2D " + Path.GetFileName(arg.path) + ": " + ex.Message);
              // Closes the writer only if its constructor had succeeded.
              new2d?.close();
            }
          }
          else
          {
            // create CSV
            CSV filewriter = null;
            // The CSV branch keeps no record indices, no start time and no markers; the writer
            // receives only the group slot, timestamp, bytes and byte order.
            try
            {
              // times
              var laptimetable = arg.laptimetable;

              // tslap and logtime have the same roles as in the other branches, in milliseconds.
              uint tslap = 0;
              uint logtime = 0;
              uint recframetime = 640;

              // The offset, cycle and step-state variables work as in the MDF branch.
              var dataoffset = 0;
              var i = 0;
              var framecnt = 0;
              var runpos = 0;
              var frameflags = 0;
              var runbufsize = 0;
              var guardsize = 0;

              // Passes a fixed en-US culture instead of the current one, together with the group
              // array that defines the columns the records belong to.
              filewriter = new CSV(encoding, new CultureInfo("en-US"), arg.path, freqgroupcfg);

              // main loop
              for (i = 0; i < laptimetable.Count(); ++i)
              {
                // The analysis stops as soon as a run boundary is at or past the selection start.
                if (dataoffset >= m_loggeddata_start)
                  break;

                // compute runbuf size
                runbufsize = (int)(((laptimetable[i].Last() - tslap) * logframesize) / logframeduration);
                // The run length is derived from the lap times and capped at m_loggeddata_end.
                if (dataoffset + runbufsize > m_loggeddata_end)
                  runbufsize = m_loggeddata_end - dataoffset;
                guardsize = runbufsize % databufpagesize;

                logDebugMsg(String.Format("Analyzing run {0}: {1} bytes (alignment: {2} bytes)", i + 1, runbufsize, guardsize));
                string outtextlap = "";
                for (int iLap = 0; iLap < laptimetable[i].Count(); iLap++)
                {
                  outtextlap += String.Format("{0}    lap {1}: {2:0.0} sec", (iLap > 0) ? "\n" : "", iLap + 1, laptimetable[i][iLap] / 1000.0f);
                }
                logDebugMsg(outtextlap);

                // Unlike the MDF and 2D analysis, no check against the selection start follows
                // each group here; the loop condition alone decides when to stop.
                do
                {
                  // 200Hz
                  if((frameflags & 1) == 0)
                  {
                    frameflags |= 1;
                    if(runpos + m_configfile.Get200HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get200HzSize() > 0)
                    {
                      // Only the room check can end a step early in this pass.
                      runpos += m_configfile.Get200HzSize();
                      if (recframetime > 5) recframetime = 5;
                    }
                  }
                  // 100Hz
                  if(((framecnt & 1) == 1) && (frameflags & 2) == 0)
                  {
                    frameflags |= 2;
                    if(runpos + m_configfile.Get100HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get100HzSize() > 0)
                    {
                      runpos += m_configfile.Get100HzSize();
                      if (recframetime > 10) recframetime = 10;
                    }
                  }
                  // 50Hz
                  if(((framecnt & 3) == 3) && (frameflags & 4) == 0)
                  {
                    frameflags |= 4;
                    if(runpos + m_configfile.Get50HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get50HzSize() > 0)
                    {
                      runpos += m_configfile.Get50HzSize();
                      if (recframetime > 20) recframetime = 20;
                    }
                  }
                  // 25Hz
                  if(((framecnt & 7) == 7) && (frameflags & 8) == 0)
                  {
                    frameflags |= 8;
                    if(runpos + m_configfile.Get25HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get25HzSize() > 0)
                    {
                      runpos += m_configfile.Get25HzSize();
                      if (recframetime > 40) recframetime = 40;
                    }
                  }
                  // 12Hz
                  if(((framecnt & 15) == 15) && (frameflags & 16) == 0)
                  {
                    frameflags |= 16;
                    if(runpos + m_configfile.Get12HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get12HzSize() > 0)
                    {
                      runpos += m_configfile.Get12HzSize();
                      if (recframetime > 80) recframetime = 80;
                    }
                  }
                  // 6Hz
                  if(((framecnt & 31) == 31) && (frameflags & 32) == 0)
                  {
                    frameflags |= 32;
                    if(runpos + m_configfile.Get6HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get6HzSize() > 0)
                    {
                      runpos += m_configfile.Get6HzSize();
                      if (recframetime > 160) recframetime = 160;
                    }
                  }
                  // 3Hz
                  if(((framecnt & 63) == 63) && (frameflags & 64) == 0)
                  {
                    frameflags |= 64;
                    if(runpos + m_configfile.Get3HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get3HzSize() > 0)
                    {
                      runpos += m_configfile.Get3HzSize();
                      if (recframetime > 320) recframetime = 320;
                    }
                  }
                  // 1Hz
                  if(((framecnt & 127) == 127) && (frameflags & 128) == 0)
                  {
                    frameflags |= 128;
                    // The 1Hz room check ends the run when the final record of a cycle does not
                    // fit.
                    if(runpos + m_configfile.Get1HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get1HzSize() > 0)
                    {
                      runpos += m_configfile.Get1HzSize();
                      if (recframetime > 640) recframetime = 640;
                    }
                  }
                  // if after processing one frame (all Hz) there was data increase lap timestamp
                  if(recframetime < 640 || ((frameflags & 128) != 0 && m_configfile.Get1HzSize() > 0))
                  {
                    // Uses the same clock rule as the other walks.
                    logtime += recframetime;
                  }
                  // Wraps the counter; the loop condition tests it for 0.
                  framecnt = (framecnt + 1) & 127;
                  recframetime = 640;
                  frameflags = 0;
                } while (dataoffset + runpos < m_loggeddata_start || framecnt != 0);

                // The do-while above keeps going past the start until framecnt wraps to 0, so CSV
                // conversion begins on a 128-step cycle boundary at or after the start. For
                // example, reaching the start at step 40 also skips steps 41 to 127. Only a
                // room-check break can end the loop earlier.
                if (dataoffset + runpos >= m_loggeddata_start)
                {
                  // Leaves the run loop with the position kept, so the convert loop continues
                  // inside this run.
                  break;
                }

                // The run did not reach the start, so the next run is measured from this run's
                // end.
                tslap = laptimetable[i].Last();

                // Pads to the next page boundary, as in the other branches.
                if (guardsize > 0)
                  dataoffset += runbufsize + databufpagesize - guardsize;
                else
                  dataoffset += runbufsize;

                // A new run starts at step 0 with a clear step state.
                framecnt = 0;
                runpos = 0;
                recframetime = 640;
                frameflags = 0;
              }

              // reached m_loggeddata_start - loop again in convert mode
              for (; i < laptimetable.Count(); ++i)
              {
                // compute runbuf size
                runbufsize = (int)(((laptimetable[i].Last() - tslap) * logframesize) / logframeduration);
                // For the run in which the analysis stopped, this recomputes the same size,
                // because tslap and dataoffset are unchanged.
                if (dataoffset + runbufsize > m_loggeddata_end)
                  runbufsize = m_loggeddata_end - dataoffset;
                guardsize = runbufsize % databufpagesize;

                // From here on every run is written to the CSV.
                logDebugMsg(String.Format("Converting run {0}: {1} bytes (alignment: {2} bytes)", i + 1, runbufsize, guardsize));
                string outtextlap = "";
                for (int iLap = 0; iLap < laptimetable[i].Count(); iLap++)
                {
                  outtextlap += String.Format("{0}    lap {1}: {2:0.0} sec", (iLap > 0) ? "\n" : "", iLap + 1, laptimetable[i][iLap] / 1000.0f);
                }
                logDebugMsg(outtextlap);

                // Writes until the run has no room for the next record.
                while (true)
                {
                  // 200Hz
                  if((frameflags & 1) == 0)
                  {
                    // A group already consumed in a resumed step keeps its bit and is skipped.
                    frameflags |= 1;
                    if(runpos + m_configfile.Get200HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get200HzSize() > 0)
                    {
                      // The timestamp rule is the same as in MDF: logtime plus the fastest period
                      // with data so far in the step.
                      if (recframetime > 5) recframetime = 5;
                      // Passes the group slot, the timestamp in milliseconds, a copy of the record
                      // bytes and the big-endian flag with each record.
                      filewriter.writeRecord(dfreqgrp200Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get200HzSize()).ToArray(), database_isBigEndian);
                      runpos += m_configfile.Get200HzSize();
                    }
                  }
                  // 100Hz
                  if(((framecnt & 1) == 1) && (frameflags & 2) == 0)
                  {
                    frameflags |= 2;
                    if(runpos + m_configfile.Get100HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get100HzSize() > 0)
                    {
                      if (recframetime > 10) recframetime = 10;
                      filewriter.writeRecord(dfreqgrp100Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get100HzSize()).ToArray(), database_isBigEndian);
                      runpos += m_configfile.Get100HzSize();
                    }
                  }
                  // 50Hz
                  if(((framecnt & 3) == 3) && (frameflags & 4) == 0)
                  {
                    frameflags |= 4;
                    if(runpos + m_configfile.Get50HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get50HzSize() > 0)
                    {
                      if (recframetime > 20) recframetime = 20;
                      filewriter.writeRecord(dfreqgrp50Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get50HzSize()).ToArray(), database_isBigEndian);
                      runpos += m_configfile.Get50HzSize();
                    }
                  }
                  // 25Hz
                  if(((framecnt & 7) == 7) && (frameflags & 8) == 0)
                  {
                    frameflags |= 8;
                    if(runpos + m_configfile.Get25HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get25HzSize() > 0)
                    {
                      if (recframetime > 40) recframetime = 40;
                      filewriter.writeRecord(dfreqgrp25Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get25HzSize()).ToArray(), database_isBigEndian);
                      runpos += m_configfile.Get25HzSize();
                    }
                  }
                  // 12Hz
                  if(((framecnt & 15) == 15) && (frameflags & 16) == 0)
                  {
                    frameflags |= 16;
                    if(runpos + m_configfile.Get12HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get12HzSize() > 0)
                    {
                      if (recframetime > 80) recframetime = 80;
                      filewriter.writeRecord(dfreqgrp12Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get12HzSize()).ToArray(), database_isBigEndian);
                      runpos += m_configfile.Get12HzSize();
                    }
                  }
                  // 6Hz
                  if(((framecnt & 31) == 31) && (frameflags & 32) == 0)
                  {
                    frameflags |= 32;
                    if(runpos + m_configfile.Get6HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get6HzSize() > 0)
                    {
                      if (recframetime > 160) recframetime = 160;
                      filewriter.writeRecord(dfreqgrp6Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get6HzSize()).ToArray(), database_isBigEndian);
                      runpos += m_configfile.Get6HzSize();
                    }
                  }
                  // 3Hz
                  if(((framecnt & 63) == 63) && (frameflags & 64) == 0)
                  {
                    frameflags |= 64;
                    if(runpos + m_configfile.Get3HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get3HzSize() > 0)
                    {
                      if (recframetime > 320) recframetime = 320;
                      filewriter.writeRecord(dfreqgrp3Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get3HzSize()).ToArray(), database_isBigEndian);
                      runpos += m_configfile.Get3HzSize();
                    }
                  }
                  // 1Hz
                  if(((framecnt & 127) == 127) && (frameflags & 128) == 0)
                  {
                    frameflags |= 128;
                    if(runpos + m_configfile.Get1HzSize() > runbufsize)
                      break;
                    if(m_configfile.Get1HzSize() > 0)
                    {
                      // The 1Hz record gets logtime + 640 only when no faster group had data in
                      // this step.
                      if (recframetime > 640) recframetime = 640;
                      filewriter.writeRecord(dfreqgrp1Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get1HzSize()).ToArray(), database_isBigEndian);
                      runpos += m_configfile.Get1HzSize();
                    }
                  }

                  // Uses the same clock rule as the analysis loop, so timestamps carry on from the
                  // skipped part.
                  if (recframetime < 640 || ((frameflags & 128) != 0 && m_configfile.Get1HzSize() > 0))
                  {
                    logtime += recframetime;
                  }
                  framecnt = (framecnt + 1) & 127;
                  recframetime = 640;
                  frameflags = 0;

                  // Progress uses the same scaled percentage as in the other branches.
                  progressReport = (((dataoffset + runpos - m_loggeddata_start) >> 7) * 100) / Math.Max(1, (m_loggeddata_end - m_loggeddata_start) >> 7);
                  if (progressReport != lastprogress)
                  {
                    lastprogress = progressReport;
                    m_exportjob_create.ReportProgress(lastprogress);
                  }
                }

                // Pads to the next page boundary after the run.
                if (guardsize > 0)
                  dataoffset += runbufsize + databufpagesize - guardsize;
                else
                  dataoffset += runbufsize;

                // The next run's length is measured from this run's last lap time.
                tslap = laptimetable[i].Last();
                framecnt = 0;
                runpos = 0;
                recframetime = 640;
                frameflags = 0;
              }

              // rest
              if (m_loggeddata_end - dataoffset < databufpagesize)
                runbufsize = 0;
              else
                runbufsize = m_loggeddata_end - dataoffset - databufpagesize;

              // The rest segment is sized as in the other branches.
              logDebugMsg(String.Format("    last lap: {0} bytes (alignment: {1} bytes)", runbufsize, runbufsize % databufpagesize));

              // Unlike the CSV analysis loop, this chase stops right after the record that reaches
              // the start, so a start inside the rest segment can begin mid-cycle.
              if (dataoffset < m_loggeddata_start)
              {
                // chase data
                do {
                  // 200Hz
                  if ((frameflags & 1) == 0)
                  {
                    // The flag is set before the room check so that a resumed step does not repeat
                    // this group.
                    frameflags |= 1;
                    if (runpos + m_configfile.Get200HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get200HzSize() > 0)
                    {
                      runpos += m_configfile.Get200HzSize();
                      if (recframetime > 5) recframetime = 5;
                    }

                    // Stops after the record that reaches the start and leaves the step unfinished
                    // for the convert loop.
                    if (dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 100Hz
                  if (((framecnt & 1) == 1) && (frameflags & 2) == 0)
                  {
                    frameflags |= 2;
                    if (runpos + m_configfile.Get100HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get100HzSize() > 0)
                    {
                      runpos += m_configfile.Get100HzSize();
                      if (recframetime > 10) recframetime = 10;
                    }

                    if (dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 50Hz
                  if (((framecnt & 3) == 3) && (frameflags & 4) == 0)
                  {
                    frameflags |= 4;
                    if (runpos + m_configfile.Get50HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get50HzSize() > 0)
                    {
                      runpos += m_configfile.Get50HzSize();
                      if (recframetime > 20) recframetime = 20;
                    }

                    if (dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 25Hz
                  if (((framecnt & 7) == 7) && (frameflags & 8) == 0)
                  {
                    frameflags |= 8;
                    if (runpos + m_configfile.Get25HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get25HzSize() > 0)
                    {
                      runpos += m_configfile.Get25HzSize();
                      if (recframetime > 40) recframetime = 40;
                    }

                    if (dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 12Hz
                  if (((framecnt & 15) == 15) && (frameflags & 16) == 0)
                  {
                    frameflags |= 16;
                    if (runpos + m_configfile.Get12HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get12HzSize() > 0)
                    {
                      runpos += m_configfile.Get12HzSize();
                      if (recframetime > 80) recframetime = 80;
                    }

                    if (dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 6Hz
                  if (((framecnt & 31) == 31) && (frameflags & 32) == 0)
                  {
                    frameflags |= 32;
                    if (runpos + m_configfile.Get6HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get6HzSize() > 0)
                    {
                      runpos += m_configfile.Get6HzSize();
                      if (recframetime > 160) recframetime = 160;
                    }

                    if (dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 3Hz
                  if (((framecnt & 63) == 63) && (frameflags & 64) == 0)
                  {
                    frameflags |= 64;
                    if (runpos + m_configfile.Get3HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get3HzSize() > 0)
                    {
                      runpos += m_configfile.Get3HzSize();
                      if (recframetime > 320) recframetime = 320;
                    }

                    if (dataoffset + runpos >= m_loggeddata_start)
                      break;
                  }
                  // 1Hz
                  if (((framecnt & 127) == 127) && (frameflags & 128) == 0)
                  {
                    frameflags |= 128;
                    if (runpos + m_configfile.Get1HzSize() > runbufsize)
                      break;
                    if (m_configfile.Get1HzSize() > 0)
                    {
                      runpos += m_configfile.Get1HzSize();
                      if (recframetime > 640) recframetime = 640;
                    }
                  }
                  // Uses the same clock rule as in the run loops.
                  if (recframetime < 640 || ((frameflags & 128) != 0 && m_configfile.Get1HzSize() > 0))
                  {
                    logtime += recframetime;
                  }
                  framecnt = (framecnt + 1) & 127;
                  recframetime = 640;
                  frameflags = 0;
                } while (dataoffset + runpos < m_loggeddata_start);

                // Moves past the rest segment when it ended before the start; CSV keeps no start
                // time, so nothing else is recorded.
                if (dataoffset + runpos < m_loggeddata_start)
                  dataoffset += runbufsize;
              }

              // convert required data
              while (true)
              {
                // 200Hz
                if ((frameflags & 1) == 0)
                {
                  // This final loop converts the rest segment and completes any step left open by
                  // the chase.
                  frameflags |= 1;
                  if (runpos + m_configfile.Get200HzSize() > runbufsize)
                    break;
                  if (m_configfile.Get200HzSize() > 0)
                  {
                    if (recframetime > 5) recframetime = 5;
                    // Timestamps continue from the clock value reached in the runs and the chase.
                    filewriter.writeRecord(dfreqgrp200Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get200HzSize()).ToArray(), database_isBigEndian);
                    runpos += m_configfile.Get200HzSize();
                  }
                }
                // 100Hz
                if (((framecnt & 1) == 1) && (frameflags & 2) == 0)
                {
                  frameflags |= 2;
                  if (runpos + m_configfile.Get100HzSize() > runbufsize)
                    break;
                  if (m_configfile.Get100HzSize() > 0)
                  {
                    if (recframetime > 10) recframetime = 10;
                    filewriter.writeRecord(dfreqgrp100Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get100HzSize()).ToArray(), database_isBigEndian);
                    runpos += m_configfile.Get100HzSize();
                  }
                }
                // 50Hz
                if (((framecnt & 3) == 3) && (frameflags & 4) == 0)
                {
                  frameflags |= 4;
                  if (runpos + m_configfile.Get50HzSize() > runbufsize)
                    break;
                  if (m_configfile.Get50HzSize() > 0)
                  {
                    if (recframetime > 20) recframetime = 20;
                    filewriter.writeRecord(dfreqgrp50Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get50HzSize()).ToArray(), database_isBigEndian);
                    runpos += m_configfile.Get50HzSize();
                  }
                }
                // 25Hz
                if (((framecnt & 7) == 7) && (frameflags & 8) == 0)
                {
                  frameflags |= 8;
                  if (runpos + m_configfile.Get25HzSize() > runbufsize)
                    break;
                  if (m_configfile.Get25HzSize() > 0)
                  {
                    if (recframetime > 40) recframetime = 40;
                    filewriter.writeRecord(dfreqgrp25Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get25HzSize()).ToArray(), database_isBigEndian);
                    runpos += m_configfile.Get25HzSize();
                  }
                }
                // 12Hz
                if (((framecnt & 15) == 15) && (frameflags & 16) == 0)
                {
                  frameflags |= 16;
                  if (runpos + m_configfile.Get12HzSize() > runbufsize)
                    break;
                  if (m_configfile.Get12HzSize() > 0)
                  {
                    if (recframetime > 80) recframetime = 80;
                    filewriter.writeRecord(dfreqgrp12Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get12HzSize()).ToArray(), database_isBigEndian);
                    runpos += m_configfile.Get12HzSize();
                  }
                }
                // 6Hz
                if (((framecnt & 31) == 31) && (frameflags & 32) == 0)
                {
                  frameflags |= 32;
                  if (runpos + m_configfile.Get6HzSize() > runbufsize)
                    break;
                  if (m_configfile.Get6HzSize() > 0)
                  {
                    if (recframetime > 160) recframetime = 160;
                    filewriter.writeRecord(dfreqgrp6Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get6HzSize()).ToArray(), database_isBigEndian);
                    runpos += m_configfile.Get6HzSize();
                  }
                }
                // 3Hz
                if (((framecnt & 63) == 63) && (frameflags & 64) == 0)
                {
                  frameflags |= 64;
                  if (runpos + m_configfile.Get3HzSize() > runbufsize)
                    break;
                  if (m_configfile.Get3HzSize() > 0)
                  {
                    if (recframetime > 320) recframetime = 320;
                    filewriter.writeRecord(dfreqgrp3Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get3HzSize()).ToArray(), database_isBigEndian);
                    runpos += m_configfile.Get3HzSize();
                  }
                }
                // 1Hz
                if (((framecnt & 127) == 127) && (frameflags & 128) == 0)
                {
                  frameflags |= 128;
                  if (runpos + m_configfile.Get1HzSize() > runbufsize)
                    break;
                  if (m_configfile.Get1HzSize() > 0)
                  {
                    if (recframetime > 640) recframetime = 640;
                    filewriter.writeRecord(dfreqgrp1Hz, logtime + recframetime, m_loggeddata.AsSpan(dataoffset + runpos, m_configfile.Get1HzSize()).ToArray(), database_isBigEndian);
                    runpos += m_configfile.Get1HzSize();
                  }
                }

                // After this loop, logtime is the end of the last converted step.
                if (recframetime < 640 || ((frameflags & 128) != 0 && m_configfile.Get1HzSize() > 0))
                {
                  logtime += recframetime;
                }
                framecnt = (framecnt + 1) & 127;
                recframetime = 640;
                frameflags = 0;

                // Progress uses the same scaled percentage as above.
                progressReport = (((dataoffset + runpos - m_loggeddata_start) >> 7) * 100) / Math.Max(1, (m_loggeddata_end - m_loggeddata_start) >> 7);
                if (progressReport != lastprogress)
                {
                  lastprogress = progressReport;
                  m_exportjob_create.ReportProgress(lastprogress);
                }
              }

              // Counts the rest segment as processed for the closing log line.
              dataoffset += runbufsize;

              // dataoffset is counted from the buffer start, while loggeddatasize is the selection
              // length.
              logDebugMsg(String.Format("CSV - processed {0} / {1} bytes", dataoffset, loggeddatasize));

              // Reports 100 % before the writer is closed.
              m_exportjob_create.ReportProgress(100);

              // close data file
              filewriter.close();

              // Logged only if close returned normally.
              logDebugMsg("CSV - created succesfully, saved to: " + arg.path);
            }
            catch (ApplicationException ex)
            {
              // Only ApplicationException is handled here, and its message becomes the worker
              // result.
              retstr = ex.Message;
              logDebugMsg("Error creating CSV " + Path.GetFileName(arg.path) + ": " + ex.Message);
              // close writes the buffered rows: it may fail again, or find the file already closed by its own failure
              try { filewriter?.close(); } catch (ApplicationException) { } catch (ObjectDisposedException) { }
            }
          }

          // An empty message means success and gives a null result, so whoever handles the
          // worker's completion can test Result against null; otherwise Result carries the error
          // text.
          e.Result =
            string.IsNullOrEmpty(retstr)
            ? null
            : retstr;
        }
        #endregion
    }
}
