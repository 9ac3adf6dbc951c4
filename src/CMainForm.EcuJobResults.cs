/*
 * Runs the background side of downloading a logger's configuration and flash data from the ECU,
 * plus the UI handlers that show progress and react when each background job ends. The data job
 * reads four configuration blocks and rebuilds m_ecuconfigfile from them. It then reads the logged
 * data block by block into m_loggeddata and mirrors it into a timestamped dump file.
 * m_loggeddata_start and m_loggeddata_end mark the captured range, and the progress and completion
 * handlers read them to show captured or remaining time and to decide whether to offer an export.
 * The data completion handler may chain into the erase job, whose own completion handler ends the
 * transfer.
 */
using System;
using System.Buffers.Binary;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace ECULogger {
	public partial class CMainForm : Form {

		/// <summary>
		/// Worker body for the logger data download; its argument is the argEcuJobReadData built by
		/// ReadLoggerData. It leaves null in e.Result on success and otherwise the first error
		/// text. It releases the comm server at the end whether the read succeeded, failed or was
		/// cancelled. Progress values 0 to 100 cover the configuration blocks and values above 100
		/// cover the logged data, which ecuJobReadData_ProgressChanged tells apart.
		/// </summary>
		private void ecuJobReadData_DoWork(object sender, DoWorkEventArgs e) {

			string errMsg = string.Empty;

			argEcuJobReadData args = (argEcuJobReadData)e.Argument;
			// The laps block is addressed from the header address: it starts past the header, the
			// setup block and two bytes per channel, not at args.addrSetup or
			// args.addrChannelInfo.
			uint addrLastAddr = args.addrHeader + CECUConfiguration.ECUCONFIG_HEADER_SIZE + CECUConfiguration.ECUCONFIG_SETUP_SIZE + (uint)(args.maxChannels * 2);

			// Setup block size is the fixed setup size plus two bytes per channel.
			int channelnamessize = CECUConfiguration.ECUCONFIG_SETUP_SIZE + args.maxChannels * 2;

			// Both ends start at zero, so a failure before the data phase leaves an empty captured
			// range, and the completion handlers offer an export only when end minus start is
			// positive.
			m_loggeddata_start = 0;
			m_loggeddata_end = 0;

			try {
				// limit upload block size to protect against weak Uarts
				int readblocksize = m_devicedatabase.getDataloggerDownloadBlockSize() > 1024 ? 1024 : m_devicedatabase.getDataloggerDownloadBlockSize() < 20 ? 20 : m_devicedatabase.getDataloggerDownloadBlockSize();

				// create buffers to hold captured data
				byte[] headerdata = new byte[CECUConfiguration.ECUCONFIG_HEADER_SIZE];
				byte[] channelnames = new byte[channelnamessize];
				byte[] channelinfodata = new byte[args.sizeChannelInfo];
				byte[] logconfiglapdata = new byte[CECUConfiguration.ECUCONFIG_LAPS_SIZE];

				byte[] databuffer_size;
				int bytes;

				int lastprogresspercent = 0; // keep track of progress so percentage only updated when changing
				// Sum of the four configuration blocks; progress in this phase is the cumulative
				// byte count against this total, so 1500 of 3000 bytes reports 50.
				int totalbytes = CECUConfiguration.ECUCONFIG_HEADER_SIZE + channelnamessize + args.sizeChannelInfo + CECUConfiguration.ECUCONFIG_LAPS_SIZE;
				// trybytes_read keeps counting across all four loops instead of restarting. Each
				// loop's end test therefore adds the sizes of the earlier blocks, and the buffer
				// offset subtracts them again.
				int trybytes_read = 0;          // keep track of bytes that have been read or tried to be read from ECU
				int retries;
				int validatedretries;

				// read logger header, name of channels and which channels are captured
				bytes = CECUConfiguration.ECUCONFIG_HEADER_SIZE > readblocksize ? readblocksize : CECUConfiguration.ECUCONFIG_HEADER_SIZE;
				// Reads in chunks of at most readblocksize; for example a 100-byte header with
				// 40-byte blocks is read as 40, 40 and 20 bytes at offsets 0, 40 and 80.
				while (trybytes_read < CECUConfiguration.ECUCONFIG_HEADER_SIZE) {

					// readECUMemory fills headerdata from the given buffer offset and returns its
					// retry count; any ApplicationException it throws ends the job through the
					// outer catch.
					retries = m_ecbclient.readECUMemory(m_devicedatabase.getCANIDPcToEcu(), ref headerdata, trybytes_read, args.addrHeader, bytes);

					trybytes_read += bytes;
					bytes = (CECUConfiguration.ECUCONFIG_HEADER_SIZE - trybytes_read) > readblocksize ? readblocksize : CECUConfiguration.ECUCONFIG_HEADER_SIZE - trybytes_read;

					int percentage = trybytes_read * 100 / totalbytes;
					// Only a changed percentage is reported, so a large read does not post one
					// ProgressChanged per block.
					if (percentage != lastprogresspercent) {
						lastprogresspercent = percentage;
						m_ecujob_readdata.ReportProgress(lastprogresspercent); // report back progress
					}

					logDebugMsg(string.Format("read {0}/{1} bytes ({2}%) from ECU mem addr 0x{3:x8}", trybytes_read, CECUConfiguration.ECUCONFIG_HEADER_SIZE, percentage, args.addrHeader) + (retries > 0 ? string.Format(" ({0} retries)", retries) : ""));

					// Cancelling sets e.Cancel so the completed handler sees e.Cancelled. It also
					// throws, which skips every later step and jumps to the outer catch and then
					// to the comm server release.
					if (m_ecujob_readdata.CancellationPending) {
						logDebugMsg("user cancelled read logger data");
						e.Cancel = true;
						throw new ApplicationException("read logger data got cancelled!");
					}
				}

				bytes = channelnamessize > readblocksize ? readblocksize : channelnamessize;
				// Setup block: the buffer offset is trybytes_read minus the header size, so the
				// first chunk lands at index 0 of channelnames.
				while (trybytes_read < channelnamessize + CECUConfiguration.ECUCONFIG_HEADER_SIZE) {

					retries = m_ecbclient.readECUMemory(m_devicedatabase.getCANIDPcToEcu(), ref channelnames, trybytes_read - CECUConfiguration.ECUCONFIG_HEADER_SIZE, args.addrSetup, bytes);

					trybytes_read += bytes;
					bytes = (channelnamessize + CECUConfiguration.ECUCONFIG_HEADER_SIZE - trybytes_read) > readblocksize ? readblocksize : channelnamessize + CECUConfiguration.ECUCONFIG_HEADER_SIZE - trybytes_read;

					int percentage = trybytes_read * 100 / totalbytes;
					if (percentage != lastprogresspercent) {
						lastprogresspercent = percentage;
						m_ecujob_readdata.ReportProgress(lastprogresspercent); // report back progress
					}

					logDebugMsg(string.Format("read {0}/{1} bytes ({2}%) from ECU mem addr 0x{3:x8}", trybytes_read - CECUConfiguration.ECUCONFIG_HEADER_SIZE, channelnamessize, percentage, args.addrSetup) + (retries > 0 ? string.Format(" ({0} retries)", retries) : ""));

					if (m_ecujob_readdata.CancellationPending) {
						logDebugMsg("user cancelled read logger data");
						e.Cancel = true;
						throw new ApplicationException("read logger data got cancelled!");
					}
				}

				bytes = args.sizeChannelInfo > readblocksize ? readblocksize : args.sizeChannelInfo;
				// The channel info block uses the same pattern, read from args.addrChannelInfo
				// into a buffer of args.sizeChannelInfo bytes.
				while (trybytes_read < args.sizeChannelInfo + channelnamessize + CECUConfiguration.ECUCONFIG_HEADER_SIZE) {

					retries = m_ecbclient.readECUMemory(m_devicedatabase.getCANIDPcToEcu(), ref channelinfodata, trybytes_read - channelnamessize - CECUConfiguration.ECUCONFIG_HEADER_SIZE, args.addrChannelInfo, bytes);

					trybytes_read += bytes;
					bytes = (args.sizeChannelInfo + channelnamessize + CECUConfiguration.ECUCONFIG_HEADER_SIZE - trybytes_read) > readblocksize ? readblocksize : args.sizeChannelInfo + channelnamessize + CECUConfiguration.ECUCONFIG_HEADER_SIZE - trybytes_read;

					int percentage = trybytes_read * 100 / totalbytes;
					if (percentage != lastprogresspercent) {
						lastprogresspercent = percentage;
						m_ecujob_readdata.ReportProgress(lastprogresspercent); // report back progress
					}

					logDebugMsg(string.Format("read {0}/{1} bytes ({2}%) from ECU mem addr 0x{3:x8}", trybytes_read - channelnamessize - CECUConfiguration.ECUCONFIG_HEADER_SIZE, args.sizeChannelInfo, percentage, args.addrChannelInfo) + (retries > 0 ? string.Format(" ({0} retries)", retries) : ""));

					if (m_ecujob_readdata.CancellationPending) {
						logDebugMsg("user cancelled read logger data");
						e.Cancel = true;
						throw new ApplicationException("read logger data got cancelled!");
					}
				}

				bytes = CECUConfiguration.ECUCONFIG_LAPS_SIZE > readblocksize ? readblocksize : CECUConfiguration.ECUCONFIG_LAPS_SIZE;
				// When this laps loop ends, trybytes_read equals totalbytes and the last report is
				// 100.
				while (trybytes_read < CECUConfiguration.ECUCONFIG_LAPS_SIZE + args.sizeChannelInfo + channelnamessize + CECUConfiguration.ECUCONFIG_HEADER_SIZE) {

					retries = m_ecbclient.readECUMemory(m_devicedatabase.getCANIDPcToEcu(), ref logconfiglapdata, trybytes_read - args.sizeChannelInfo - channelnamessize - CECUConfiguration.ECUCONFIG_HEADER_SIZE, addrLastAddr, bytes);

					trybytes_read += bytes;
					bytes = (CECUConfiguration.ECUCONFIG_LAPS_SIZE + args.sizeChannelInfo + channelnamessize + CECUConfiguration.ECUCONFIG_HEADER_SIZE - trybytes_read) > readblocksize ? readblocksize : CECUConfiguration.ECUCONFIG_LAPS_SIZE + args.sizeChannelInfo + channelnamessize + CECUConfiguration.ECUCONFIG_HEADER_SIZE - trybytes_read;

					int percentage = trybytes_read * 100 / totalbytes;
					if (percentage != lastprogresspercent) {
						lastprogresspercent = percentage;
						m_ecujob_readdata.ReportProgress(lastprogresspercent); // report back progress
					}

					logDebugMsg(string.Format("read {0}/{1} bytes ({2}%) from ECU mem addr 0x{3:x8}", trybytes_read - args.sizeChannelInfo - channelnamessize - CECUConfiguration.ECUCONFIG_HEADER_SIZE, CECUConfiguration.ECUCONFIG_LAPS_SIZE, percentage, addrLastAddr) + (retries > 0 ? string.Format(" ({0} retries)", retries) : ""));

					if (m_ecujob_readdata.CancellationPending) {
						logDebugMsg("user cancelled read logger data");
						e.Cancel = true;
						throw new ApplicationException("read logger data got cancelled!");
					}
				}

				// create configfile structure
				m_ecuconfigfile = new CECUConfiguration(m_tempfile, encoding);

				// load ECU configuration from binary
				m_ecuconfigfile.LoadECUConfigHeader(headerdata);
				m_ecuconfigfile.LoadECUConfigSetup(channelnames, args.maxChannels);
				m_ecuconfigfile.LoadECUConfigChannelInfo(channelinfodata, args.maxChannels);
				m_ecuconfigfile.LoadECUConfigLaps(logconfiglapdata);

				// use configuration pointers to logger data flash to determine current state
				m_ecuconfigfile.LoadFlashPointers(args.addrLoggedData, args.addrLoggedData + ((uint)args.sizeLoggedData));
				// The configuration gets the flash range being downloaded and a stop logger state
				// of 1, the same value ReadLoggerData wrote to the stop logger address before
				// starting this job.
				m_ecuconfigfile.LoadStopLoggerState(1);

				// load configurations in temp configuration
				if (m_ecuconfigfile.GetConfigurationErrors().Count() == 0) {

					logDebugMsg("successfully loaded configuration from ECU: " + m_ecuconfigfile.GetFirmwareName());
					LoadECUConfigChannels();

				} else {

					logDebugMsg("ERROR loading configuration from ECU:");

					foreach (string msg in m_ecuconfigfile.GetConfigurationErrors()) {
						logDebugMsg("    " + msg);
					}

					// Only the first configuration error becomes the job result, and the full list
					// goes to the debug log. A non-empty errMsg skips the whole data download.
					errMsg = m_ecuconfigfile.GetConfigurationErrors()[0];

				}

				if (string.IsNullOrEmpty(errMsg)) {

					int databufsize = args.sizeLoggedData;
					uint datapagebase = args.addrLoggedData;

					m_loggeddata = new byte[databufsize];

					// For a reverse read both ends start at the buffer end, and start moves down
					// as blocks arrive. For a forward read both start at 0, and end moves up. In
					// both cases the range from start to end is the part of m_loggeddata already
					// filled.
					m_loggeddata_start = args.readreverse ? databufsize : 0;
					m_loggeddata_end = args.readreverse ? databufsize : 0;
					m_loggeddata_datetime = DateTime.Now;

					// create file and write configuration as dump header
					FileStream fileHandle;
					int filebytes;
					// Dump layout: six ASCII bytes EFITLD and version bytes 0 and 1. Then come
					// big-endian 32-bit fields for device ID (written as 0), capture flags (bit 16
					// set for reverse), flash page size, maximum channels, datalog size and config
					// dump length, followed by the config dump. The data length and data are
					// appended after the download.
					try {

						databuffer_size = new byte[4];

						string filename = string.Format("dump_{0:0000}{1:00}{2:00}_{3:00}{4:00}{5:00}.bin",
							m_loggeddata_datetime.Year, m_loggeddata_datetime.Month, m_loggeddata_datetime.Day,
							m_loggeddata_datetime.Hour, m_loggeddata_datetime.Minute, m_loggeddata_datetime.Second);

						// FileMode.Create replaces an existing file of the same name, such as one
						// from another download started in the same second.
						fileHandle = new FileStream(Path.Combine(m_usersettings.getStoragePathDumpFile(), filename), FileMode.Create, FileAccess.Write);

						// write header (6 bytes) + version (2 bytes)
						byte[] headerbuffer = Encoding.UTF8.GetBytes("EFITLD");

						fileHandle.Write(headerbuffer, 0, headerbuffer.Length);
						fileHandle.WriteByte(0x0);
						fileHandle.WriteByte(0x1);

						// write device ID
						BinaryPrimitives.WriteUInt32BigEndian(databuffer_size, 0);
						fileHandle.Write(databuffer_size, 0, 4);

						// write capture flags
						BinaryPrimitives.WriteUInt32BigEndian(databuffer_size, (uint)(args.readreverse ? (1 << 16) : 0));
						fileHandle.Write(databuffer_size, 0, 4);

						// write flash page size
						BinaryPrimitives.WriteUInt32BigEndian(databuffer_size, (uint)database_pagesize);
						fileHandle.Write(databuffer_size, 0, 4);

						// write max channels
						BinaryPrimitives.WriteInt32BigEndian(databuffer_size, args.maxChannels);
						fileHandle.Write(databuffer_size, 0, 4);

						// write size of datalog
						BinaryPrimitives.WriteInt32BigEndian(databuffer_size, databufsize);
						fileHandle.Write(databuffer_size, 0, 4);

						// write configuration dump
						byte[] configdump = m_ecuconfigfile.SaveECUConfigDump(args.maxChannels);
						BinaryPrimitives.WriteInt32BigEndian(databuffer_size, configdump.Length);
						fileHandle.Write(databuffer_size, 0, 4);
						fileHandle.Write(configdump, 0, configdump.Length);

					} catch (System.IO.IOException) {
						// On an I/O or access error the handle is dropped and the download still
						// runs; every later file write checks for null.
						fileHandle = null;
						logDebugMsg("ERROR writing configuration to log data dump file");
					} catch (System.UnauthorizedAccessException) {
						fileHandle = null;
						logDebugMsg("Access Denied creating log data dump file");
					}

					// Data phase: the first chunk is at most readblocksize, and a reverse read
					// begins with the last chunk, e.g. 2500 bytes with 1024-byte blocks starts at
					// offset 1476.
					bytes = databufsize > readblocksize ? readblocksize : databufsize;
					trybytes_read = args.readreverse ? databufsize - bytes : 0;
					// Progress restarts at 0 and is reported with 100 added, so the progress
					// handler can tell this phase from the configuration phase.
					lastprogresspercent = 0; // keep track of progress so percentage only updated when changing

					try {

						// Catches a cancel requested after the last configuration block was read.
						if (m_ecujob_readdata.CancellationPending) {
							logDebugMsg("user cancelled read logger data");
							e.Cancel = true;
							throw new ApplicationException("read logger data got cancelled!");
						}

						// The loop exits by break when the range is complete, or by an
						// ApplicationException from a read or a cancel. The inner catch turns that
						// exception into errMsg, so the part already read is still written to the
						// dump file.
						while (true) {
							retries = m_ecbclient.readECUMemory(m_devicedatabase.getCANIDPcToEcu(), ref m_loggeddata, trybytes_read, datapagebase, bytes);
							validatedretries = 0;

							if (args.readreverse) {
								// Reverse trace for 2500 bytes with 1024-byte blocks: reads of
								// 1024, 1024 and 452 bytes at offsets 1476, 452 and 0. start goes
								// 1476, 452, 0, and then the next size is 0, which breaks the
								// loop.
								m_loggeddata_start = trybytes_read;

								int percentage = (databufsize - trybytes_read) * 100 / databufsize;
								if (percentage != lastprogresspercent) {
									lastprogresspercent = percentage;
									m_ecujob_readdata.ReportProgress(lastprogresspercent + 100); // report back progress
								}

								logDebugMsg(string.Format("validated reverse read {0}/{1} bytes ({2}%) from ECU mem addr 0x{3:x8}", databufsize - trybytes_read, databufsize, percentage, datapagebase)
											+ (retries > 0 ? string.Format(" ({0} read retries)", retries) : "")
											+ (validatedretries > 0 ? string.Format(" ({0} ack retries)", validatedretries) : ""));

								bytes = trybytes_read > readblocksize ? readblocksize : trybytes_read;
								if (bytes <= 0) {
									break;
								}

								trybytes_read -= bytes;

								if (m_ecujob_readdata.CancellationPending) {
									logDebugMsg("user cancelled read logger data");
									e.Cancel = true;
									throw new ApplicationException("read logger data got cancelled!");
								}

							} else {
								// Forward trace for 2500 bytes with 1024-byte blocks: chunks of
								// 1024, 1024 and 452 at offsets 0, 1024 and 2048. end goes 1024,
								// 2048, 2500, and the loop breaks once end reaches the buffer
								// size.
								m_loggeddata_end = trybytes_read + bytes;

								int percentage = m_loggeddata_end * 100 / databufsize;
								if (percentage != lastprogresspercent) {
									lastprogresspercent = percentage;
									m_ecujob_readdata.ReportProgress(lastprogresspercent + 100); // report back progress
								}

								logDebugMsg(string.Format("validated read {0}/{1} bytes ({2}%) from ECU mem addr 0x{3:x8}", m_loggeddata_end, databufsize, percentage, datapagebase)
											+ (retries > 0 ? string.Format(" ({0} read retries)", retries) : "")
											+ (validatedretries > 0 ? string.Format(" ({0} ack retries)", validatedretries) : ""));

								if (m_loggeddata_end >= databufsize) {
									break;
								}

								trybytes_read += bytes;
								bytes = (databufsize - trybytes_read) > readblocksize ? readblocksize : databufsize - trybytes_read;

								if (m_ecujob_readdata.CancellationPending) {
									logDebugMsg("user cancelled read logger data");
									e.Cancel = true;
									throw new ApplicationException("read logger data got cancelled!");
								}
							}
						}

					} catch (ApplicationException ex) {
						// Catches only failures and cancels of the data loop, so the code below
						// still writes the captured range to the dump file.
						logDebugMsg(ex.Message);
						errMsg = ex.Message;
					}

					databuffer_size = new byte[4];

					// The captured byte count is written first, zero if nothing arrived, followed
					// by exactly that slice of m_loggeddata.
					filebytes = m_loggeddata_end - m_loggeddata_start;
					BinaryPrimitives.WriteInt32BigEndian(databuffer_size, filebytes);
					if (fileHandle != null) { fileHandle.Write(databuffer_size, 0, 4); }
					if (fileHandle != null) { fileHandle.Write(m_loggeddata.AsSpan(m_loggeddata_start, filebytes).ToArray(), 0, filebytes); }

					if (fileHandle != null) { fileHandle.Close(); }
				}
			} catch (ApplicationException ex) {
				logDebugMsg(ex.Message);
				errMsg = ex.Message;
			}

			// Runs after every outcome; an unlock failure becomes the result only when no earlier
			// error text exists, so the first cause is kept.
			try {
				// release comm server after memory manipulation
				m_ecbclient.unlockCommServer();
				logDebugMsg("released comm server successfully");
			} catch (ApplicationException ex) {
				logDebugMsg(ex.Message);
				if (string.IsNullOrEmpty(errMsg)) { errMsg = ex.Message; }
			}

			if (string.IsNullOrEmpty(errMsg)) { e.Result = null; } else { e.Result = errMsg; }

		}

		protected void ecuJobReadConfig_ProgressChanged(object sender, ProgressChangedEventArgs e) {
			txtStatusMsg.Text = $"{strings.txtStatusReadingConfig}{e.ProgressPercentage}%";
		}

		/// <summary>
		/// The write job reports 0 to 100 while writing. It reports 200 once it starts waiting for
		/// the logger to prepare clearing, which switches the text to the preparation message.
		/// </summary>
		protected void ecuJobWriteConfig_ProgressChanged(object sender, ProgressChangedEventArgs e) {
			if (e.ProgressPercentage > 100) {
				txtStatusMsg.Text = $"{strings.txtStatusPrepClearECU}";
			} else {
				txtStatusMsg.Text = $"{strings.txtStatusWritingConfig}{e.ProgressPercentage}%";
			}
		}

		/// <summary>
		/// Values above 100 come from the data phase of ecuJobReadData_DoWork and are shown with
		/// 100 subtracted; lower values are the configuration blocks. The captured time uses the
		/// start and end the worker has set so far, and is left out when the frame time is 0.
		/// </summary>
		protected void ecuJobReadData_ProgressChanged(object sender, ProgressChangedEventArgs e) {
			if (e.ProgressPercentage > 100) {

				(uint frameSize, uint frameTime) = m_configfile.GetLogFrameSize();

				if (frameTime > 0) {

					// Captured bytes divided by frame size give frames, times frame time, divided
					// by 1000 for seconds. For example 1,000,000 bytes, 50-byte frames and frame
					// time 10 give 20,000 frames, 200,000, and 200 s, shown as 00:03:20.
					uint CaptureTimeSeconds = (uint)(((ulong)(m_loggeddata_end - m_loggeddata_start) / frameSize * frameTime) / 1000);

					// Splits seconds into days, hours, minutes and seconds; 90061 s gives 1d
					// 01:01:01, and the day part is omitted when it is 0.
					uint timeleftdays = CaptureTimeSeconds / (24 * 3600);
					uint timelefthours = (CaptureTimeSeconds - timeleftdays * 60 * 60 * 24) / 3600;
					uint timeleftminutes = (CaptureTimeSeconds - timeleftdays * 60 * 60 * 24 - timelefthours * 60 * 60) / 60;
					uint timeleftseconds = (CaptureTimeSeconds - timeleftdays * 60 * 60 * 24 - timelefthours * 60 * 60 - timeleftminutes * 60);
					string strtimeleft = (timeleftdays > 0 ? $"{timeleftdays}d " : "") + $"{timelefthours:00}:{timeleftminutes:00}:{timeleftseconds:00}";

					txtStatusMsg.Text = $"{strings.txtStatusReadLoggerData}{e.ProgressPercentage - 100}% ({strings.txtStatusCapturedTime}: {strtimeleft})";
				} else {
					txtStatusMsg.Text = $"{strings.txtStatusReadLoggerData}{e.ProgressPercentage - 100}%";
				}
			} else {
				txtStatusMsg.Text = $"{strings.txtStatusReadLoggerDataConfig}{e.ProgressPercentage}%";
			}
		}

		/// <summary>
		/// Runs on the UI thread after the read config job; on success it refreshes the ECU, config
		/// and device channel views from the new configuration. Both outcomes mark the ECU for
		/// refresh and end the transfer state.
		/// </summary>
		private void ecuJobReadConfig_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {

			string errMsg = (string)e.Result;

			// test if job ended normal or with error
			if (string.IsNullOrEmpty(errMsg)) {

				LoadECUConfigChannels();
				LoadConfigChannels();
				LoadDeviceChannels();

				txtStatusMsg.Text = strings.txtStatusReadConfigOK;
				txtStatusMsg.BackColor = Color.LimeGreen;
				MessageBox.Show(this, strings.txtWarningLoadedConfigOK, strings.txtDone, MessageBoxButtons.OK, MessageBoxIcon.Information);
			} else {
				txtStatusMsg.Text = strings.txtStatusReadConfigErr;
				txtStatusMsg.BackColor = Color.IndianRed;
				MessageBox.Show(this, errMsg, strings.txtError, MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}

			// refresh ECU
			m_ecustate = ecustate_t.REFRESH_NEEDED;
			m_bDataTransferECU = false;
			UpdateGUIElements();
		}

		/// <summary>
		/// Reports the write config outcome; unlike the read handler it reloads no channel lists.
		/// </summary>
		private void ecuJobWriteConfig_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {

			string errMsg = (string)e.Result;

			// test if job ended normal or with error
			if (string.IsNullOrEmpty(errMsg)) {
				txtStatusMsg.Text = strings.txtStatusWriteConfigOK;
				txtStatusMsg.BackColor = Color.LimeGreen;
				MessageBox.Show(this, strings.txtWarningWrittenConfigOK, strings.txtDone, MessageBoxButtons.OK, MessageBoxIcon.Information);
			} else {
				txtStatusMsg.Text = strings.txtStatusWriteConfigErr;
				txtStatusMsg.BackColor = Color.IndianRed;
				MessageBox.Show(this, errMsg, strings.txtError, MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}

			// refresh ECU
			m_ecustate = ecustate_t.REFRESH_NEEDED;
			m_bDataTransferECU = false;
			UpdateGUIElements();
		}

		private void ecuJobReadData_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {

			string errMsg;

			// e.Cancelled is tested first because reading e.Result of a cancelled BackgroundWorker
			// throws, and the worker sets e.Cancel whenever it stops on a cancel.
			if (e.Cancelled) {
				errMsg = strings.txtErrAbortLoggerRead;
			} else {
				errMsg = (string)e.Result;
			}

			// In case ECU type is changed while doing ECU transfer (download) load up minimum memory size for that ECU type
			database_memorysize = m_devicedatabase.getDataloggerMemorySize();
			database_pagesize = m_devicedatabase.getDataloggerPageSize();
			database_maxchannels = m_devicedatabase.getDataloggerMaxChannels();

			(uint frameSize, uint frameTime) = m_configfile.GetLogFrameSize();
			string strtimeleft;

			if (frameTime > 0) {

				// Remaining capture time uses the database memory size minus the downloaded buffer
				// length, converted as in the progress handler. For example 4,000,000 bytes of
				// memory, 1,000,000 downloaded, 50-byte frames and frame time 10 give 600 s, shown
				// as 00:10:00.
				uint CaptureTimeSeconds = (uint)((ulong)((long)(database_memorysize - m_loggeddata.Length) / frameSize * frameTime) / 1000);
				uint timeleftdays = CaptureTimeSeconds / (24 * 3600);
				uint timelefthours = (CaptureTimeSeconds - timeleftdays * 60 * 60 * 24) / 3600;
				uint timeleftminutes = (CaptureTimeSeconds - timeleftdays * 60 * 60 * 24 - timelefthours * 60 * 60) / 60;
				uint timeleftseconds = (CaptureTimeSeconds - timeleftdays * 60 * 60 * 24 - timelefthours * 60 * 60 - timeleftminutes * 60);
				strtimeleft = " (" + strings.txtStatusRemaingCaptureTime + ": " + (timeleftdays > 0 ? $"{timeleftdays}d " : "") + $"{timelefthours:00}:{timeleftminutes:00}:{timeleftseconds:00})";
			} else {
				strtimeleft = "";
			}

			argEcuJobEraseMem jobargs;
			int retries;

			// test if job ended normal or with error
			if (string.IsNullOrEmpty(errMsg)) {

				LoadConfigChannels();
				LoadDeviceChannels();

				txtStatusMsg.Text = strings.txtStatusReadLoggerDataOK;
				txtStatusMsg.BackColor = Color.LimeGreen;
				m_bReadingLoggerDataECU = false;
				btnReadData.Text = $"";
				btnReadDataReverse.Text = $"R";

				// The question offers erasing the logger memory and appends the remaining capture
				// time when the frame time is known.
				var response = MessageBox.Show(this, strings.txtWarningDownloadedDataOK + "\n" + strings.txtWarningEraseMemoryQuestion + strtimeleft, strings.txtDone, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);

				// Yes starts the erase job with the clear and stop logger addresses resolved
				// earlier; its completion handler then offers the export and ends the transfer.
				if (response == DialogResult.Yes) {

					UpdateGUIElements();
					txtStatusMsg.Text = strings.txtStatusPrepClearECU;
					txtStatusMsg.BackColor = Color.Orange;

					jobargs = new argEcuJobEraseMem();
					jobargs.addrClearLoggerCmd = clearlogger_address;
					jobargs.addrStopLoggerCmd = stoplogger_address;

					m_ecujob_erasemem.RunWorkerAsync(jobargs);
				} else {
					// if not continuing with clear logger data then reset stop logger state
					retries = m_ecbclient.writeBYTEToECU(m_devicedatabase.getCANIDPcToEcu(), stoplogger_address, (byte)dataproc_actions.DATAPROC_STOPLOGGER_NOACTION);
					logDebugMsg("request to reset logger stop status" + (retries > 0 ? string.Format(" ({0} write retries)", retries) : ""));

					// refresh ECU
					m_ecustate = ecustate_t.REFRESH_NEEDED;
					UpdateGUIElements();

					// Export is offered directly here because no erase job follows to offer it.
					PromptExportData();
				}

			} else {

				LoadConfigChannels();
				LoadDeviceChannels();

				txtStatusMsg.Text = strings.txtStatusReadLoggerDataErr;
				txtStatusMsg.BackColor = Color.IndianRed;
				m_bReadingLoggerDataECU = false;
				btnReadData.Text = $"";
				btnReadDataReverse.Text = $"R";

				var response = DialogResult.OK;

				// Only a user cancel offers the erase question. Other errors show a plain OK box,
				// so the response never becomes Yes and the stop state is reset.
				if (e.Cancelled) {
					response = MessageBox.Show(this, errMsg + "\n" + strings.txtWarningEraseMemoryQuestion + strtimeleft, strings.txtError, MessageBoxButtons.YesNo, MessageBoxIcon.Stop);
				} else {
					response = MessageBox.Show(this, errMsg, strings.txtError, MessageBoxButtons.OK, MessageBoxIcon.Stop);
				}

				if (response == DialogResult.Yes) {
					UpdateGUIElements();
					txtStatusMsg.Text = strings.txtStatusPrepClearECU;
					txtStatusMsg.BackColor = Color.Orange;

					jobargs = new argEcuJobEraseMem();
					jobargs.addrClearLoggerCmd = clearlogger_address;
					jobargs.addrStopLoggerCmd = stoplogger_address;

					m_ecujob_erasemem.RunWorkerAsync(jobargs);
				} else {
					// reset stop logger state
					retries = m_ecbclient.writeBYTEToECU(m_devicedatabase.getCANIDPcToEcu(), stoplogger_address, (byte)dataproc_actions.DATAPROC_STOPLOGGER_NOACTION);
					logDebugMsg("request to reset logger stop status" + (retries > 0 ? string.Format(" ({0} write retries)", retries) : ""));

					// refresh ECU
					m_ecustate = ecustate_t.REFRESH_NEEDED;
					UpdateGUIElements();

					// only export received data (if any) if user cancelled the read
					if (e.Cancelled && m_loggeddata_end - m_loggeddata_start > 0) {
						PromptExportData();
					} else {
						// With nothing to export the transfer ends here; in the export branch
						// m_bDataTransferECU is left unchanged.
						m_bDataTransferECU = false;
					}
				}
			}
		}

		/// <summary>
		/// Erase job body: writes the clear logger start command, then polls the same address until
		/// it reads back 2. It then resets the stop logger byte, which happens even after a timeout
		/// or cancel inside the poll loop. Read retries are tracked as the highest count of any
		/// single read, not a sum.
		/// </summary>
		private void ecuJobEraseMem_DoWork(object sender, DoWorkEventArgs e) {

			string errMsg = string.Empty;

			argEcuJobEraseMem args = (argEcuJobEraseMem)e.Argument;

			int retries;

			try {

				// send the ECU a command to prepare its memory
				retries = m_ecbclient.writeBYTEToECU(m_devicedatabase.getCANIDPcToEcu(), args.addrClearLoggerCmd, (byte)dataproc_actions.DATAPROC_CLEARLOGGER_START);
				logDebugMsg("request to clear Logger data" + (retries > 0 ? string.Format(" ({0} write retries)", retries) : ""));

				byte logger_cmd;
				Stopwatch stopWatch = new Stopwatch();

				// start timer
				stopWatch.Start();

				int readretries = 0;

				stopWatch.Start();
				// The loop ends on a read of 2, on a timeout against the database clear timeout in
				// milliseconds, or on a cancel. A timeout or cancel sets errMsg and breaks before
				// the next read.
				do {
					// timeout detection
					if (stopWatch.ElapsedMilliseconds > m_devicedatabase.getDataloggerClearTimeout()) {
						logDebugMsg($"ERROR time out waiting on logger to prepare clearing data: {stopWatch.ElapsedMilliseconds / 1000f:0.00} sec");
						errMsg = $"{strings.txtErrTimeOutLoggerClear}: {stopWatch.ElapsedMilliseconds / 1000f:0.00} sec";
						break;
					}

					// test for cancel button press
					if (m_ecujob_erasemem.CancellationPending) {
						errMsg = strings.txtErrAbortLoggerClear;
						e.Cancel = true;
						break;
					}

					(logger_cmd, retries) = m_ecbclient.readBYTEFromECU(m_devicedatabase.getCANIDPcToEcu(), args.addrClearLoggerCmd);

					if (readretries < retries) {
						readretries = retries;
					}
				} while (logger_cmd != 2);

				if (string.IsNullOrEmpty(errMsg)) {
					logDebugMsg(string.Format("logger prepared clearing logger data after {0:0.00} sec", (stopWatch.ElapsedMilliseconds / (double)1000)) + (readretries > 0 ? string.Format(" ({0} read retries)", readretries) : ""));
				}

				stopWatch.Stop();

				// reset stop logger state
				retries = m_ecbclient.writeBYTEToECU(m_devicedatabase.getCANIDPcToEcu(), args.addrStopLoggerCmd, (byte)dataproc_actions.DATAPROC_STOPLOGGER_NOACTION);
				logDebugMsg("request to reset logger stop status" + (retries > 0 ? string.Format(" ({0} write retries)", retries) : ""));

			} catch (ApplicationException ex) {
				logDebugMsg(ex.Message);
				errMsg = ex.Message;
			}

			if (string.IsNullOrEmpty(errMsg)) { e.Result = null; } else { e.Result = errMsg; }

		}

		/// <summary>
		/// e.Result is read only when the job was not cancelled. Data captured by the preceding
		/// download is offered for export whatever the erase outcome, and then the transfer ends.
		/// </summary>
		private void ecuJobEraseMem_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {

			string errMsg = e.Cancelled ? strings.txtErrAbortLoggerClear : (string)e.Result;

			// test if job ended normal or with error
			if (!string.IsNullOrEmpty(errMsg)) {
				txtStatusMsg.Text = strings.txtStatusPrepClearECUErr;
				txtStatusMsg.BackColor = Color.IndianRed;
				MessageBox.Show(this, errMsg, strings.txtError, MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}

			if (m_loggeddata_end - m_loggeddata_start > 0) {
				PromptExportData();
			}

			// refresh ECU
			m_ecustate = ecustate_t.REFRESH_NEEDED;
			m_bDataTransferECU = false;
			UpdateGUIElements();
		}

		/// <summary>
		/// Ctrl+W, Ctrl+R and Ctrl+D run the write config, read config and read data button
		/// handlers only while the matching button is enabled, so the shortcuts follow the buttons'
		/// state.
		/// </summary>
		private void OnKeyDownMainForm(object sender, KeyEventArgs e) {
			if (e.Control) {
				if (e.KeyCode == Keys.W && btnWriteECUConfig.Enabled) {
					ClickedBtnWriteECUConfig(this, EventArgs.Empty);
					e.Handled = true;
					return;
				} else if (e.KeyCode == Keys.R && btnReadECUConfig.Enabled) {
					ClickedBtnReadECUConfig(this, EventArgs.Empty);
					e.Handled = true;
					return;
				} else if (e.KeyCode == Keys.D && btnReadData.Enabled) {
					ClickedBtnReadData(this, EventArgs.Empty);
					e.Handled = true;
				}
			}

		}
	}
}
