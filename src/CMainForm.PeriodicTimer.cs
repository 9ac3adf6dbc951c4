/*
 * Runs a 100 ms polling cycle that tracks the link to the communication server, the USB-CAN
 * interface and the ECU, and mirrors the result in the form's status controls.
 * PeriodicTimer100Msec builds a candidate state from static fields that the connection and
 * periodic background workers fill in. It pushes the CAN settings once per connection and starts
 * those workers when they are idle. It reloads the device database when its file changes, and it
 * updates status text and colours only when the state actually changes. ResetConnection restores
 * the static fields to their sentinel values whenever the state drops out of a connected state,
 * which makes the next cycle repeat the setup. UpdateGUIElements and UpdateGUIloggingSpeed derive
 * button availability, per-rate channel budgets and capture-time estimates from the same shared
 * state.
 */
namespace ECULogger
{
	public partial class CMainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Starts from the current state, lets one of three branches (database loaded, no database
		/// and no client, no database with a client) adjust it, then commits and redraws only if it
		/// differs.
		/// </summary>
		private void PeriodicTimer100Msec(object sender, System.EventArgs e)
		{
			// Branches that assign nothing leave newState equal to m_ecustate, so the commit block
			// at the end is skipped for that tick.
			CMainForm.ecustate_t newState = this.m_ecustate;
			// The message is logged only when the state changes, so a condition that repeats every
			// tick produces a single log entry.
			string logMessage = string.Empty;

			// During an ECU transfer nothing is polled, and the state stays frozen until the
			// transfer flag clears.
			if (!this.m_bDataTransferECU)
			{
				if (this.m_devicedatabase != null)
				{
					if (this.m_ecbclient != null)
					{
						try
						{
							// BackgroundWorker.RunWorkerAsync throws InvalidOperationException
							// when the worker is busy, and the workers write the shared static
							// fields, so the whole tick is skipped while either one runs.
							if (!this.m_ecujob_connection.IsBusy && !this.m_ecujob_periodic.IsBusy)
							{
								if (this.m_ecbclient.IsInterfaceConnected())
								{
									// With the interface present, the "no interface" and "no
									// database" states are promoted to DISCONNECTED so the
									// connection sequence below can begin.
									if (newState == CMainForm.ecustate_t.ECU_NOEFIINTERFACE || newState == CMainForm.ecustate_t.ECU_NODATABASE)
									{
										newState = CMainForm.ecustate_t.ECU_DISCONNECTED;
									}
									// -1 is the sentinel written by ResetConnection, so the
									// database parameters and CAN settings are read and applied
									// once per connection rather than every tick.
									if (CMainForm.database_canaddr_reception == -1 || CMainForm.database_canaddr_transmit == -1 || CMainForm.database_canspeed == -1)
									{
										CMainForm.database_canaddr_reception = this.m_devicedatabase.getCANIDEcuToPc();
										CMainForm.database_canaddr_transmit = this.m_devicedatabase.getCANIDPcToEcu();
										CMainForm.database_canspeed = this.m_devicedatabase.getDeviceBitRate();
										// The stored flag is the inverse of the database's
										// little-endian flag.
										CMainForm.database_isBigEndian = !this.m_devicedatabase.isMicrochipLittleEndian();
										CMainForm.database_memorysize = this.m_devicedatabase.getDataloggerMemorySize();
										CMainForm.database_pagesize = this.m_devicedatabase.getDataloggerPageSize();
										CMainForm.database_maxchannels = this.m_devicedatabase.getDataloggerMaxChannels();
										CMainForm.database_ecutype = this.m_devicedatabase.GetDatabaseEcuType();
										// Extended identifiers get the full 29-bit mask 0x1FFFFFFF
										// and standard ones the full 11-bit mask 0x7FF; in both
										// cases the database's ECU-to-PC identifier is the filter
										// value.
										if (this.m_devicedatabase.isCANIDExtended())
										{
											this.m_ecbclient.SetExtCANSettings(CMainForm.database_canaddr_reception, 0x1FFFFFFF, CMainForm.database_canspeed);
											this.logDebugMsg(string.Format("periodic set ext CAN settings: CANID<0x{0:x8}>, MASK<0x1FFFFFFF>, bitrate<{1}bit/sec>", CMainForm.database_canaddr_reception, CMainForm.database_canspeed));
										}
										else
										{
											this.m_ecbclient.SetStdCANSettings(CMainForm.database_canaddr_reception, 0x7FF, CMainForm.database_canspeed);
											this.logDebugMsg(string.Format("periodic set std CAN settings: CANID<0x{0:x3}>, MASK<0x7FF>, bitrate<{1}bit/sec>", CMainForm.database_canaddr_reception, CMainForm.database_canspeed));
										}
									}
									// uint.MaxValue means the static table address has not been
									// resolved since the last reset, so the connection worker is
									// started and the state is held at DISCONNECTED.
									if (CMainForm.statictable_address == uint.MaxValue)
									{
										newState = CMainForm.ecustate_t.ECU_DISCONNECTED;
										if (!this.m_ecujob_connection.IsBusy)
										{
											this.m_ecujob_connection.RunWorkerAsync();
										}
									}
									else
									{
										// A null device type means the ECU type has not been read
										// yet; in that case the state is left as computed above.
										if (CMainForm.device_ecutype != null)
										{
											// Erase, standby and running states are derived only
											// when the ECU reports a known type equal to the
											// database's type.
											if (CMainForm.device_ecutype.Value != CMainForm.ecutype_t.unknown && CMainForm.device_ecutype.Value == CMainForm.database_ecutype)
											{
												// The filtered clear-logger value that means
												// "erasing" depends on the type: 1 for euro4 and 2
												// for every other type, so a value of 2 on a euro4
												// ECU does not count as erasing.
												int erasingState = (CMainForm.device_ecutype.Value == CMainForm.ecutype_t.euro4) ? 1 : 2;
												if (CMainForm.clearlogger_filtered == erasingState)
												{
													newState = CMainForm.ecustate_t.ECU_ERASING;
												}
												else if (CMainForm.clearlogger_filtered == 0 && newState == CMainForm.ecustate_t.ECU_ERASING)
												{
													newState = CMainForm.ecustate_t.ECU_UNKNOWNSTATE;
												}
												// Outside erasing, 0 maps to STANDBY and 1 to
												// RUNNING, while other values such as the -1 reset
												// sentinel leave the state unchanged.
												if (newState != CMainForm.ecustate_t.ECU_ERASING)
												{
													if (CMainForm.runlogger_filtered == 0)
													{
														newState = CMainForm.ecustate_t.ECU_STANDBY;
													}
													else if (CMainForm.runlogger_filtered == 1)
													{
														newState = CMainForm.ecustate_t.ECU_RUNNING;
													}
													// Clearing the previous percentage makes the first
													// progress value of the next erase be shown, even if
													// it equals the last value of an earlier erase.
													CMainForm.prev_percentage_erased = -1;
												}
												else if (CMainForm.percentage_erased >= 0 && CMainForm.prev_percentage_erased != CMainForm.percentage_erased)
												{
													this.txtStatusMsg.Text = string.Format("{0}... ({1}%)", strings.txtStatusErasingLogger, CMainForm.percentage_erased);
													this.logDebugMsg(string.Format("ECU state updated: ECU Connected, Logger erasing data... ({0}%)", CMainForm.percentage_erased));
													CMainForm.prev_percentage_erased = CMainForm.percentage_erased;
												}
												// A matched, known ECU type means the link works, so
												// a state still at DISCONNECTED advances to
												// UNKNOWNSTATE.
												if (newState == CMainForm.ecustate_t.ECU_DISCONNECTED)
												{
													newState = CMainForm.ecustate_t.ECU_UNKNOWNSTATE;
												}
												else if (newState == CMainForm.ecustate_t.ECU_RUNNING)
												{
													// The remaining time is shown only after the worker
													// has reported the frame size, frame time and used
													// memory; the -1 and 0 values from ResetConnection
													// fall back to the plain label.
													if (CMainForm.logger_framesize > 0 && CMainForm.logger_frametime > 0 && CMainForm.logger_usedmemory > -1)
													{
														// Free bytes are divided by the frame size, dropping
														// any partial frame, then multiplied by the frame
														// time and divided by 1000. Example: 1,048,576 total
														// minus 48,576 used leaves 1,000,000; divided by
														// 100-byte frames gives 10,000 frames; at a frame
														// time of 20 this is 200,000 / 1000 = 200 s.
														uint remainingSec = (uint)((long)((CMainForm.database_memorysize - CMainForm.logger_usedmemory) / CMainForm.logger_framesize) * (long)CMainForm.logger_frametime / 1000L);
														// Splits the seconds into days, hours, minutes and
														// seconds. Example: 90,061 s gives 1 day, 1 hour, 1
														// minute and 1 second, shown as "1d 01:01:01".
														uint days = remainingSec / 86400u;
														uint hours = (remainingSec - days * 60u * 60u * 24u) / 3600u;
														uint minutes = (remainingSec - days * 60u * 60u * 24u - hours * 60u * 60u) / 60u;
														uint seconds = remainingSec - days * 60u * 60u * 24u - hours * 60u * 60u - minutes * 60u;
														// The day prefix appears only when at least one full
														// day remains; 200 s renders as "00:03:20".
														string remainingTime = ((days > 0u) ? string.Format("{0}d ", days) : "") + string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
														this.txtStatusMsg.Text = strings.txtStatusRunningLogger + " (" + strings.txtStatusRemaingCaptureTime + ": " + remainingTime + ")";
													}
													else
													{
														this.txtStatusMsg.Text = (strings.txtStatusRunningLogger ?? "");
													}
												}
												else if (newState == CMainForm.ecustate_t.ECU_STANDBY)
												{
													// Same remaining-time calculation as in the running
													// branch, but with the standby label.
													if (CMainForm.logger_framesize > 0 && CMainForm.logger_frametime > 0 && CMainForm.logger_usedmemory > -1)
													{
														uint remainingSec = (uint)((long)((CMainForm.database_memorysize - CMainForm.logger_usedmemory) / CMainForm.logger_framesize) * (long)CMainForm.logger_frametime / 1000L);
														uint days = remainingSec / 86400u;
														uint hours = (remainingSec - days * 60u * 60u * 24u) / 3600u;
														uint minutes = (remainingSec - days * 60u * 60u * 24u - hours * 60u * 60u) / 60u;
														uint seconds = remainingSec - days * 60u * 60u * 24u - hours * 60u * 60u - minutes * 60u;
														string remainingTime = ((days > 0u) ? string.Format("{0}d ", days) : "") + string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
														this.txtStatusMsg.Text = strings.txtStatusStandbyLogger + " (" + strings.txtStatusRemaingCaptureTime + ": " + remainingTime + ")";
													}
													else
													{
														this.txtStatusMsg.Text = (strings.txtStatusStandbyLogger ?? "");
													}
												}
											}
											else
											{
												// An unknown ECU type or a type that differs from
												// the database forces UNKNOWNSTATE, which blocks
												// erase, standby and running.
												newState = CMainForm.ecustate_t.ECU_UNKNOWNSTATE;
											}
										}
										// The periodic worker is restarted on every tick on which
										// it is idle; its argument tells it whether the computed
										// state is DISCONNECTED.
										if (!this.m_ecujob_periodic.IsBusy)
										{
											this.m_ecujob_periodic.RunWorkerAsync(newState == CMainForm.ecustate_t.ECU_DISCONNECTED);
										}
									}
									// The type labels and verification field are refreshed on
									// every tick, not only on state changes.
									if (CMainForm.database_ecutype != CMainForm.ecutype_t.unknown)
									{
										switch (CMainForm.database_ecutype)
										{
											case CMainForm.ecutype_t.euro2plus:
												this.txtDatabaseEcuType.Text = "Database: EURO2 PLUS";
												break;
											case CMainForm.ecutype_t.euro4:
												this.txtDatabaseEcuType.Text = "Database: EURO4";
												break;
											case CMainForm.ecutype_t.euro5:
												this.txtDatabaseEcuType.Text = "Database: EURO5";
												break;
											case CMainForm.ecutype_t.euro6_12:
												this.txtDatabaseEcuType.Text = "Database: EURO6/12";
												break;
											case CMainForm.ecutype_t.euro8:
												this.txtDatabaseEcuType.Text = "Database: EURO8";
												break;
											case CMainForm.ecutype_t.euro8plus:
												this.txtDatabaseEcuType.Text = "Database: EURO8 PLUS";
												break;
											case CMainForm.ecutype_t.efr18:
												this.txtDatabaseEcuType.Text = "Database: EURO12 (EFR18)";
												break;
											default:
												this.txtDatabaseEcuType.Text = "Database: " + strings.txtUnknownType;
												break;
										}
										// Verification turns red for an unknown ECU type or a type
										// mismatch and green for a match; while the type is unread
										// it shows a waiting or verifying text instead.
										if (CMainForm.device_ecutype != null)
										{
											if (CMainForm.device_ecutype.Value == CMainForm.ecutype_t.unknown)
											{
												this.txtDeviceEcuType.Text = "ECU: " + strings.txtUnknownType;
												this.txtEcuTypeVerification.Text = strings.txtEcuTypeVerificationErrECU;
												this.txtEcuTypeVerification.BackColor = System.Drawing.Color.IndianRed;
											}
											else
											{
												switch (CMainForm.device_ecutype.Value)
												{
													case CMainForm.ecutype_t.euro2plus:
														this.txtDeviceEcuType.Text = "ECU: EURO2 PLUS";
														break;
													case CMainForm.ecutype_t.euro4:
														this.txtDeviceEcuType.Text = "ECU: EURO4";
														break;
													case CMainForm.ecutype_t.euro5:
														this.txtDeviceEcuType.Text = "ECU: EURO5";
														break;
													case CMainForm.ecutype_t.euro6_12:
														this.txtDeviceEcuType.Text = "ECU: EURO6/12";
														break;
													case CMainForm.ecutype_t.euro8:
														this.txtDeviceEcuType.Text = "ECU: EURO8";
														break;
													case CMainForm.ecutype_t.euro8plus:
														this.txtDeviceEcuType.Text = "ECU: EURO8 PLUS";
														break;
													case CMainForm.ecutype_t.efr18:
														this.txtDeviceEcuType.Text = "ECU: EURO12 (EFR18)";
														break;
													default:
														this.txtDeviceEcuType.Text = "ECU: " + strings.txtUnknownType;
														break;
												}
												if (CMainForm.database_ecutype == CMainForm.device_ecutype.Value)
												{
													this.txtEcuTypeVerification.Text = strings.txtEcuTypeVerificationOK;
													this.txtEcuTypeVerification.BackColor = System.Drawing.Color.LightGreen;
												}
												else
												{
													this.txtEcuTypeVerification.Text = strings.txtEcuTypeVerificationErrDb;
													this.txtEcuTypeVerification.BackColor = System.Drawing.Color.IndianRed;
												}
											}
										}
										else
										{
											this.txtDeviceEcuType.Text = "ECU: ???";
											// UNKNOWNSTATE with an unread type means the
											// connection is up and the type read is pending, which
											// is why it shows "verifying" rather than "wait".
											if (newState == CMainForm.ecustate_t.ECU_UNKNOWNSTATE)
											{
												this.txtEcuTypeVerification.Text = strings.txtEcuTypeVerifying;
											}
											else
											{
												this.txtEcuTypeVerification.Text = strings.txtEcuTypeVerificationWait;
											}
										}
									}
									else
									{
										// When the database type is unknown, only the database
										// label and verification text are set; the device label
										// keeps its previous value.
										this.txtDatabaseEcuType.Text = "Database: " + strings.txtUnknownType;
										this.txtEcuTypeVerification.Text = strings.txtEcuTypeVerificationErrUnknown;
									}
								}
								else
								{
									// After the interface is lost a new client object replaces the
									// old one; if its constructor throws ApplicationException, the
									// handler below overrides this state with DISCONNECTED.
									newState = CMainForm.ecustate_t.ECU_NOEFIINTERFACE;
									this.m_ecbclient = new CEcbClient();
								}
							}
						}
						catch (System.ApplicationException ex)
						{
							newState = CMainForm.ecustate_t.ECU_DISCONNECTED;
							logMessage = ex.Message;
						}
					}
					else
					{
						// Without a client, one is created and probed. On failure the client is
						// set back to null so the next tick tries again, and the state becomes
						// NOCOMMSERVER.
						try
						{
							this.m_ecbclient = new CEcbClient();
							if (this.m_ecbclient.IsInterfaceConnected())
							{
								newState = CMainForm.ecustate_t.ECU_DISCONNECTED;
								logMessage = string.Format("succesfully connected to ELVENO comm server, installation path: {0}\n", this.m_ecbclient.commServerPath) + "ELVENO USB-CAN Interface connected";
							}
							else
							{
								newState = CMainForm.ecustate_t.ECU_NOEFIINTERFACE;
								logMessage = string.Format("succesfully connected to ELVENO comm server, installation path: {0}\n", this.m_ecbclient.commServerPath) + "No ELVENO USB-CAN Interface found";
							}
						}
						catch (System.ApplicationException ex2)
						{
							this.m_ecbclient = null;
							newState = CMainForm.ecustate_t.ECU_NOCOMMSERVER;
							logMessage = ex2.Message;
						}
					}
					// Runs even when polling above failed. The reload repeats on every tick for
					// which the file's last write time stays newer than m_lastModifiedDatabase.
					if (System.IO.File.Exists(this.m_usersettings.getMostRecentDevice()))
					{
						System.DateTime lastWriteTime = System.IO.File.GetLastWriteTime(this.m_usersettings.getMostRecentDevice());
						if (lastWriteTime > this.m_lastModifiedDatabase)
						{
							this.logDebugMsg(string.Format("device database has been modified: {0} (new time stamp {1}, old timestamp: {2})", this.m_usersettings.getMostRecentDevice(), lastWriteTime, this.m_lastModifiedDatabase));
							// The updating flag is raised only for the duration of
							// LoadDeviceDatabase, and the warning box is shown only when that call
							// returns true.
							this.m_bUpdatingDeviceDatabase = true;
							if (this.LoadDeviceDatabase(this.m_usersettings.getMostRecentDevice()))
							{
								System.Windows.Forms.MessageBox.Show(this, strings.txtWarningDatabaseModified, strings.txtWarning, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
							}
							this.m_bUpdatingDeviceDatabase = false;
							// Channels and buttons are rebuilt after every reload attempt, whether
							// or not it succeeded.
							this.LoadConfigChannels();
							this.UpdateGUIElements();
						}
					}
				}
				else if (this.m_ecbclient == null)
				{
					try
					{
						this.m_ecbclient = new CEcbClient();
						if (this.m_ecbclient.IsInterfaceConnected())
						{
							newState = CMainForm.ecustate_t.ECU_NODATABASE;
							logMessage = string.Format("succesfully connected to ELVENO comm server, installation path: {0}\n", this.m_ecbclient.commServerPath) + "ELVENO USB-CAN Interface connected";
						}
						else
						{
							newState = CMainForm.ecustate_t.ECU_NOEFIINTERFACE;
							logMessage = string.Format("succesfully connected to ELVENO comm server, installation path: {0}\n", this.m_ecbclient.commServerPath) + "No ELVENO USB-CAN Interface found";
						}
					}
					catch (System.ApplicationException ex3)
					{
						this.m_ecbclient = null;
						newState = CMainForm.ecustate_t.ECU_NOCOMMSERVER;
						logMessage = ex3.Message;
					}
				}
				else
				{
					try
					{
						if (this.m_ecbclient.IsInterfaceConnected())
						{
							newState = CMainForm.ecustate_t.ECU_NODATABASE;
							logMessage = string.Format("succesfully connected to ELVENO comm server, installation path: {0}\n", this.m_ecbclient.commServerPath) + "ELVENO USB-CAN Interface connected";
						}
						else
						{
							newState = CMainForm.ecustate_t.ECU_NOEFIINTERFACE;
							logMessage = string.Format("succesfully connected to ELVENO comm server, installation path: {0}\n", this.m_ecbclient.commServerPath) + "No ELVENO USB-CAN Interface found";
						}
					}
					catch (System.ApplicationException ex4)
					{
						this.m_ecbclient = null;
						newState = CMainForm.ecustate_t.ECU_NOCOMMSERVER;
						logMessage = ex4.Message;
					}
				}
			}
			// Commit point: the pending log message, the new state, the status colours and the
			// reset all happen only on a real transition.
			if (newState != this.m_ecustate)
			{
				if (!string.IsNullOrEmpty(logMessage))
				{
					this.logDebugMsg(logMessage);
				}
				this.m_ecustate = newState;
				if (this.m_ecustate == CMainForm.ecustate_t.ECU_NOCOMMSERVER)
				{
					this.txtStatusMsg.Text = strings.txtStatusCommServerOffline;
					this.txtStatusMsg.BackColor = System.Drawing.Color.IndianRed;
					this.logDebugMsg("ECU state updated: No ELVENO Communication server found");
				}
				else if (this.m_ecustate == CMainForm.ecustate_t.ECU_NOEFIINTERFACE)
				{
					this.txtStatusMsg.Text = strings.txtStatusInterfaceMissing;
					this.txtStatusMsg.BackColor = System.Drawing.Color.IndianRed;
					this.logDebugMsg("ECU state updated: No ELVENO USB-CAN Interface found");
				}
				else if (this.m_ecustate == CMainForm.ecustate_t.ECU_NODATABASE)
				{
					this.txtStatusMsg.Text = strings.txtStatusNoDatabase;
					this.txtStatusMsg.BackColor = System.Windows.Forms.Control.DefaultBackColor;
					this.logDebugMsg("ECU state updated: No Database loaded");
				}
				else if (this.m_ecustate == CMainForm.ecustate_t.ECU_UNKNOWNSTATE)
				{
					// A known ECU type shows "connecting". An unknown type shows the "unknown
					// state" text. An unread type also shows "connecting".
					if (CMainForm.device_ecutype != null)
					{
						if (CMainForm.device_ecutype.Value != CMainForm.ecutype_t.unknown)
						{
							this.txtStatusMsg.Text = strings.txtStatusConnectingECU;
							this.txtStatusMsg.BackColor = System.Drawing.Color.LightYellow;
							this.logDebugMsg("ECU state updated: ECU Connecting");
						}
						else
						{
							this.txtStatusMsg.Text = strings.txtStatusUnknownECUState;
							this.txtStatusMsg.BackColor = System.Drawing.Color.LightYellow;
							this.logDebugMsg("ECU state updated: ECU Connected, unknown state");
						}
					}
					else
					{
						this.txtStatusMsg.Text = strings.txtStatusConnectingECU;
						this.txtStatusMsg.BackColor = System.Drawing.Color.LightYellow;
						this.logDebugMsg("ECU state updated: ECU Connecting");
					}
				}
				else if (this.m_ecustate == CMainForm.ecustate_t.ECU_STANDBY)
				{
					this.txtStatusMsg.BackColor = System.Windows.Forms.Control.DefaultBackColor;
					this.logDebugMsg("ECU state updated: ECU Connected, Logger in standby");
				}
				else if (this.m_ecustate == CMainForm.ecustate_t.ECU_RUNNING)
				{
					this.txtStatusMsg.BackColor = System.Drawing.Color.LightGreen;
					this.logDebugMsg("ECU state updated: ECU Connected, Logger running");
				}
				else if (this.m_ecustate == CMainForm.ecustate_t.ECU_ERASING)
				{
					// A negative percentage means the worker has no erase progress feedback, so a
					// generic "erasing" text is shown.
					if (CMainForm.percentage_erased < 0)
					{
						this.txtStatusMsg.Text = strings.txtStatusErasingLogger + "... (" + strings.txtStatusErasingNoFeedback + ")";
						this.logDebugMsg("ECU state updated: ECU Connected, Logger erasing data... (could take a minute)");
					}
					else
					{
						this.txtStatusMsg.Text = string.Format("{0}... ({1}%)", strings.txtStatusErasingLogger, CMainForm.percentage_erased);
						this.logDebugMsg(string.Format("ECU state updated: ECU Connected, Logger erasing data... ({0}%)", CMainForm.percentage_erased));
						// Recording the shown percentage stops the erasing branch above from
						// repeating the same value on the next tick.
						CMainForm.prev_percentage_erased = CMainForm.percentage_erased;
					}
					this.txtStatusMsg.BackColor = System.Drawing.Color.LightBlue;
				}
				else
				{
					this.txtStatusMsg.Text = strings.txtStatusNoECU;
					this.txtStatusMsg.BackColor = System.Windows.Forms.Control.DefaultBackColor;
					this.logDebugMsg("ECU state updated: No ECU connected");
				}
				// Any transition into a state without a working ECU link clears the shared
				// connection data, so the next connection re-reads the CAN settings, addresses and
				// ECU type.
				if (this.m_ecustate == CMainForm.ecustate_t.ECU_NOCOMMSERVER || this.m_ecustate == CMainForm.ecustate_t.ECU_NOEFIINTERFACE || this.m_ecustate == CMainForm.ecustate_t.ECU_NODATABASE || this.m_ecustate == CMainForm.ecustate_t.ECU_DISCONNECTED)
				{
					this.ResetConnection();
				}
				this.UpdateGUIElements();
			}
		}

		/// <summary>
		/// Returns every value the timer uses as a trigger to its sentinel: -1 for CAN parameters
		/// and logger metrics, uint.MaxValue for ECU addresses and null for the device type. The
		/// database limits are not cleared because the next CAN setup overwrites them.
		/// </summary>
		private void ResetConnection()
		{
			CMainForm.database_canaddr_reception = -1;
			CMainForm.database_canaddr_transmit = -1;
			CMainForm.database_canspeed = -1;
			CMainForm.database_isBigEndian = true;
			CMainForm.statictable_address = uint.MaxValue;
			CMainForm.clearlogger_address = uint.MaxValue;
			CMainForm.stoplogger_address = uint.MaxValue;
			CMainForm.runstate_address = uint.MaxValue;
			CMainForm.configsetup_address = uint.MaxValue;
			CMainForm.channelinfo_address = uint.MaxValue;
			CMainForm.datastart_address = uint.MaxValue;
			CMainForm.dataend_address = uint.MaxValue;
			CMainForm.firmwarename_address = uint.MaxValue;
			CMainForm.erasefeedback_address = uint.MaxValue;
			// The clear-logger and run-logger histories are reseeded with fixed contents and their
			// indices set to 0. The filtered values become -1, which matches none of the checks in
			// the timer, so no erase or run state is derived until a worker recalculates them.
			CMainForm.clearlogger_states = new byte[]
			{
				2,
				2,
				0,
				0,
				0
			};
			CMainForm.clearlogger_states_index = 0;
			CMainForm.clearlogger_filtered = -1;
			CMainForm.percentage_erased = -1;
			CMainForm.prev_percentage_erased = -1;
			CMainForm.runlogger_states = new byte[]
			{
				0,
				0,
				0,
				1,
				1
			};
			CMainForm.runlogger_states_index = 0;
			CMainForm.runlogger_filtered = -1;
			CMainForm.logger_framesize = -1;
			CMainForm.logger_frametime = -1;
			CMainForm.logger_usedmemory = -1;
			CMainForm.device_ecutype = default(CMainForm.ecutype_t?);
			this.txtEcuTypeVerification.BackColor = System.Windows.Forms.Control.DefaultBackColor;
			this.txtEcuTypeVerification.Text = "";
			this.txtDeviceEcuType.Text = "ECU: " + strings.txtUnknownType;
			// Each configured channel keeps its size, but its two addresses return to
			// uint.MaxValue so they must be resolved again on the next connection.
			this.m_ecuconfigfile.resetRealTimeData();
			int nrOfChannels = this.m_configfile.GetNrOfChannels();
			for (int i = 0; i < nrOfChannels; i++)
			{
				CConfigurationFile.channelinfo_t channel = this.m_configfile.GetChannel(i);
				this.m_configfile.UpdateChannelAddress(i, uint.MaxValue, (byte)channel.channelSize, uint.MaxValue);
			}
			// Clears column 2 of the offset-correctable list; the list view must hold at least as
			// many items as there are offset-correctable channels, or the indexing throws.
			nrOfChannels = this.m_configfile.GetNrOfOffsetCorrChannels();
			for (int j = 0; j < nrOfChannels; j++)
			{
				this.lstViewOffsetCorrChannels.Items[j].SubItems[2].Text = "-";
			}
		}

		/// <summary>
		/// Sets button availability from the ECU state, the transfer flags and the validity of the
		/// configuration.
		/// </summary>
		private void UpdateGUIElements()
		{
			// The database limit is used when it is known, and
			// CECUConfiguration.ECUCONFIG_MAX_CHANNELS is used otherwise. Each speed group gets
			// half of it; for example, 64 channels allow 32 per speed.
			uint maxChannels = (uint)((CMainForm.database_maxchannels > 0) ? CMainForm.database_maxchannels : CECUConfiguration.ECUCONFIG_MAX_CHANNELS);
			uint maxChannelsPerSpeed = (uint)((CMainForm.database_maxchannels > 0) ? (CMainForm.database_maxchannels / 2) : CECUConfiguration.ECUCONFIG_MAX_CHANNELS / 2);
			if (this.m_ecbclient != null && this.m_devicedatabase != null)
			{
				// Reading the configuration is also allowed while the logger erases; reading data
				// and writing the configuration are not.
				this.btnReadECUConfig.Enabled = (!this.m_bDataTransferECU && (this.m_ecustate == CMainForm.ecustate_t.ECU_RUNNING || this.m_ecustate == CMainForm.ecustate_t.ECU_STANDBY || this.m_ecustate == CMainForm.ecustate_t.ECU_UNKNOWNSTATE || this.m_ecustate == CMainForm.ecustate_t.ECU_ERASING));
				// During a logger-data read, the button for the direction already in progress
				// (forward or reversed, per m_loggeddata_reversed) stays enabled, while the other
				// is disabled.
				this.btnReadData.Enabled = ((!this.m_bDataTransferECU || (this.m_bReadingLoggerDataECU && !this.m_loggeddata_reversed)) && (this.m_ecustate == CMainForm.ecustate_t.ECU_RUNNING || this.m_ecustate == CMainForm.ecustate_t.ECU_STANDBY || this.m_ecustate == CMainForm.ecustate_t.ECU_UNKNOWNSTATE));
				this.btnReadDataReverse.Enabled = ((!this.m_bDataTransferECU || (this.m_bReadingLoggerDataECU && this.m_loggeddata_reversed)) && (this.m_ecustate == CMainForm.ecustate_t.ECU_RUNNING || this.m_ecustate == CMainForm.ecustate_t.ECU_STANDBY || this.m_ecustate == CMainForm.ecustate_t.ECU_UNKNOWNSTATE));
				// Writing additionally requires a configuration that fits the channel limits
				// computed above.
				this.btnWriteECUConfig.Enabled = (this.m_configfile.IsConfigurationValid(maxChannels, maxChannelsPerSpeed) && !this.m_bDataTransferECU && (this.m_ecustate == CMainForm.ecustate_t.ECU_RUNNING || this.m_ecustate == CMainForm.ecustate_t.ECU_STANDBY || this.m_ecustate == CMainForm.ecustate_t.ECU_UNKNOWNSTATE));
			}
			else
			{
				this.btnReadECUConfig.Enabled = false;
				this.btnReadData.Enabled = false;
				this.btnReadDataReverse.Enabled = false;
				this.btnWriteECUConfig.Enabled = false;
			}
			if (this.m_devicedatabase != null)
			{
				this.btnRadioAll.Enabled = true;
				this.btnRadioFiltered.Enabled = true;
				this.btnRadioOffsetCorrectable.Enabled = true;
				// Adding a channel needs an enabled channel list, a selection, and a channel count
				// still below the limit.
				this.btnAddChannel.Enabled = (this.lstViewChannels.Enabled && this.m_configfile.GetNrOfChannels() < maxChannels && this.lstViewChannels.SelectedIndices.Count > 0);
			}
			else
			{
				this.btnRadioAll.Enabled = false;
				this.btnRadioFiltered.Enabled = false;
				this.btnRadioOffsetCorrectable.Enabled = false;
				this.btnAddChannel.Enabled = false;
			}
			// File and database selectors are locked during any ECU transfer; saving depends only
			// on configuration validity.
			this.btnDeviceDatabase.Enabled = !this.m_bDataTransferECU;
			this.cmbDeviceDatabase.Enabled = !this.m_bDataTransferECU;
			this.btnNewConfigFile.Enabled = !this.m_bDataTransferECU;
			this.btnLoadConfigFile.Enabled = !this.m_bDataTransferECU;
			this.cmbLoggerConfigFile.Enabled = !this.m_bDataTransferECU;
			this.btnSaveConfigFile.Enabled = this.m_configfile.IsConfigurationValid(maxChannels, maxChannelsPerSpeed);
			this.btnSelectOffsetCorrectable.Enabled = this.lstViewSelectedChannels.Enabled;
			this.btnRemoveChannel.Enabled = this.lstViewSelectedChannels.Enabled;
			this.btnRemoveOffsetCorrectable.Enabled = this.lstViewOffsetCorrChannels.Enabled;
			this.btnDeselectOffsetCorrectable.Enabled = this.lstViewOffsetCorrChannels.Enabled;
		}

		/// <summary>
		/// Shows the channel count and per-rate byte usage against the database limits, and
		/// estimates the maximum capture time. When updateTables is true, it also rewrites the
		/// sample-rate column of both channel lists.
		/// </summary>
		private void UpdateGUIloggingSpeed(bool updateTables = false)
		{
			// A limit of 0 or less means no database values are known yet, so "-" is shown as the
			// maximum. Each rate's byte budget is half of database_maxchannels.
			this.txtTotalChannelCnt.Text = string.Format("{0}/{1} {2}", this.m_configfile.GetNrOfChannels(), (CMainForm.database_maxchannels > 0) ? string.Format("{0}", CMainForm.database_maxchannels) : "-", strings.txtCh);
			this.txt200HzChCnt.Text = "200Hz\n" + string.Format("{0}/{1} B", this.m_configfile.Get200HzSize(), (CMainForm.database_maxchannels > 0) ? string.Format("{0}", CMainForm.database_maxchannels / 2) : "-");
			this.txt100HzChCnt.Text = "100Hz\n" + string.Format("{0}/{1} B", this.m_configfile.Get100HzSize(), (CMainForm.database_maxchannels > 0) ? string.Format("{0}", CMainForm.database_maxchannels / 2) : "-");
			this.txt50HzChCnt.Text = "50Hz\n" + string.Format("{0}/{1} B", this.m_configfile.Get50HzSize(), (CMainForm.database_maxchannels > 0) ? string.Format("{0}", CMainForm.database_maxchannels / 2) : "-");
			this.txt25HzChCnt.Text = "25Hz\n" + string.Format("{0}/{1} B", this.m_configfile.Get25HzSize(), (CMainForm.database_maxchannels > 0) ? string.Format("{0}", CMainForm.database_maxchannels / 2) : "-");
			this.txt12HzChCnt.Text = "12Hz\n" + string.Format("{0}/{1} B", this.m_configfile.Get12HzSize(), (CMainForm.database_maxchannels > 0) ? string.Format("{0}", CMainForm.database_maxchannels / 2) : "-");
			this.txt6HzChCnt.Text = "6Hz\n" + string.Format("{0}/{1} B", this.m_configfile.Get6HzSize(), (CMainForm.database_maxchannels > 0) ? string.Format("{0}", CMainForm.database_maxchannels / 2) : "-");
			this.txt3HzChCnt.Text = "3Hz\n" + string.Format("{0}/{1} B", this.m_configfile.Get3HzSize(), (CMainForm.database_maxchannels > 0) ? string.Format("{0}", CMainForm.database_maxchannels / 2) : "-");
			this.txt1HzChCnt.Text = "1.5Hz\n" + string.Format("{0}/{1} B", this.m_configfile.Get1HzSize(), (CMainForm.database_maxchannels > 0) ? string.Format("{0}", CMainForm.database_maxchannels / 2) : "-");
			// Counts above their limit turn OrangeRed; with no known limit all labels keep the
			// default colour.
			if (CMainForm.database_maxchannels > 0)
			{
				this.txtTotalChannelCnt.ForeColor = ((this.m_configfile.GetNrOfChannels() > CMainForm.database_maxchannels) ? System.Drawing.Color.OrangeRed : System.Windows.Forms.Control.DefaultForeColor);
				this.txt200HzChCnt.ForeColor = ((this.m_configfile.Get200HzSize() > CMainForm.database_maxchannels / 2) ? System.Drawing.Color.OrangeRed : System.Windows.Forms.Control.DefaultForeColor);
				this.txt100HzChCnt.ForeColor = ((this.m_configfile.Get100HzSize() > CMainForm.database_maxchannels / 2) ? System.Drawing.Color.OrangeRed : System.Windows.Forms.Control.DefaultForeColor);
				this.txt50HzChCnt.ForeColor = ((this.m_configfile.Get50HzSize() > CMainForm.database_maxchannels / 2) ? System.Drawing.Color.OrangeRed : System.Windows.Forms.Control.DefaultForeColor);
				this.txt25HzChCnt.ForeColor = ((this.m_configfile.Get25HzSize() > CMainForm.database_maxchannels / 2) ? System.Drawing.Color.OrangeRed : System.Windows.Forms.Control.DefaultForeColor);
				this.txt12HzChCnt.ForeColor = ((this.m_configfile.Get12HzSize() > CMainForm.database_maxchannels / 2) ? System.Drawing.Color.OrangeRed : System.Windows.Forms.Control.DefaultForeColor);
				this.txt6HzChCnt.ForeColor = ((this.m_configfile.Get6HzSize() > CMainForm.database_maxchannels / 2) ? System.Drawing.Color.OrangeRed : System.Windows.Forms.Control.DefaultForeColor);
				this.txt3HzChCnt.ForeColor = ((this.m_configfile.Get3HzSize() > CMainForm.database_maxchannels / 2) ? System.Drawing.Color.OrangeRed : System.Windows.Forms.Control.DefaultForeColor);
				this.txt1HzChCnt.ForeColor = ((this.m_configfile.Get1HzSize() > CMainForm.database_maxchannels / 2) ? System.Drawing.Color.OrangeRed : System.Windows.Forms.Control.DefaultForeColor);
			}
			else
			{
				this.txtTotalChannelCnt.ForeColor = System.Windows.Forms.Control.DefaultForeColor;
				this.txt200HzChCnt.ForeColor = System.Windows.Forms.Control.DefaultForeColor;
				this.txt100HzChCnt.ForeColor = System.Windows.Forms.Control.DefaultForeColor;
				this.txt50HzChCnt.ForeColor = System.Windows.Forms.Control.DefaultForeColor;
				this.txt25HzChCnt.ForeColor = System.Windows.Forms.Control.DefaultForeColor;
				this.txt12HzChCnt.ForeColor = System.Windows.Forms.Control.DefaultForeColor;
				this.txt6HzChCnt.ForeColor = System.Windows.Forms.Control.DefaultForeColor;
				this.txt3HzChCnt.ForeColor = System.Windows.Forms.Control.DefaultForeColor;
				this.txt1HzChCnt.ForeColor = System.Windows.Forms.Control.DefaultForeColor;
			}
			if (this.m_devicedatabase != null)
			{
				// Maximum capture time uses the whole datalogger memory rather than the remaining
				// memory. Example: 1,000,000 bytes with 100-byte frames at a frame time of 20
				// gives 10,000 × 20 / 1000 = 200 s, shown as "00:03:20".
				uint dataloggerMemorySize = (uint)this.m_devicedatabase.getDataloggerMemorySize();
				System.ValueTuple<uint, uint> logFrameSize = this.m_configfile.GetLogFrameSize();
				uint frameSize = logFrameSize.Item1;
				uint frameTime = logFrameSize.Item2;
				// A frame time of 0 means no channel timing is available, so placeholders are
				// shown instead of an estimate.
				if (frameTime > 0u)
				{
					uint captureSec = (uint)((ulong)(dataloggerMemorySize / frameSize) * (ulong)frameTime / 1000uL);
					uint days = captureSec / 86400u;
					uint hours = (captureSec - days * 60u * 60u * 24u) / 3600u;
					uint minutes = (captureSec - days * 60u * 60u * 24u - hours * 60u * 60u) / 60u;
					uint seconds = captureSec - days * 60u * 60u * 24u - hours * 60u * 60u - minutes * 60u;
					this.txtMaxTimeCapture.Text = ((days > 0u) ? string.Format("{0}d ", days) : "") + string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
				}
				else
				{
					this.txtMaxTimeCapture.Text = "--:--:--";
				}
			}
			else
			{
				this.txtMaxTimeCapture.Text = "--:--:--";
			}
			// Maps each channel's selectedSpeed to a rate using thresholds that double: below 10
			// gives 200 Hz, below 20 gives 100 Hz, and so on, down to 640 or more giving 1.5 Hz.
			// For example, 25 falls in the 20–39 band and shows "50 Hz".
			if (updateTables)
			{
				for (int i = 0; i < this.m_configfile.GetNrOfSelectedChannels(); i++)
				{
					CConfigurationFile.channelinfo_t selectedChannel = this.m_configfile.GetSelectedChannel(i);
					float frequency;
					if (selectedChannel.selectedSpeed < 10u)
					{
						frequency = 200f;
					}
					else if (selectedChannel.selectedSpeed < 20u)
					{
						frequency = 100f;
					}
					else if (selectedChannel.selectedSpeed < 40u)
					{
						frequency = 50f;
					}
					else if (selectedChannel.selectedSpeed < 80u)
					{
						frequency = 25f;
					}
					else if (selectedChannel.selectedSpeed < 160u)
					{
						frequency = 12f;
					}
					else if (selectedChannel.selectedSpeed < 320u)
					{
						frequency = 6f;
					}
					else if (selectedChannel.selectedSpeed < 640u)
					{
						frequency = 3f;
					}
					else
					{
						frequency = 1.5f;
					}
					// Column 3 of the selected-channel list holds the rate, so the list must
					// contain an item for every selected channel.
					this.lstViewSelectedChannels.Items[i].SubItems[3].Text = string.Format("{0} Hz", frequency);
				}
				// Same threshold mapping for offset-correctable channels, written into column 4 of
				// their list.
				for (int j = 0; j < this.m_configfile.GetNrOfOffsetCorrChannels(); j++)
				{
					CConfigurationFile.channelinfo_t offsetCorrectableChannel = this.m_configfile.GetOffsetCorrectableChannel(j);
					float frequency;
					if (offsetCorrectableChannel.selectedSpeed < 10u)
					{
						frequency = 200f;
					}
					else if (offsetCorrectableChannel.selectedSpeed < 20u)
					{
						frequency = 100f;
					}
					else if (offsetCorrectableChannel.selectedSpeed < 40u)
					{
						frequency = 50f;
					}
					else if (offsetCorrectableChannel.selectedSpeed < 80u)
					{
						frequency = 25f;
					}
					else if (offsetCorrectableChannel.selectedSpeed < 160u)
					{
						frequency = 12f;
					}
					else if (offsetCorrectableChannel.selectedSpeed < 320u)
					{
						frequency = 6f;
					}
					else if (offsetCorrectableChannel.selectedSpeed < 640u)
					{
						frequency = 3f;
					}
					else
					{
						frequency = 1.5f;
					}
					this.lstViewOffsetCorrChannels.Items[j].SubItems[4].Text = string.Format("{0} Hz", frequency);
				}
			}
		}
	}
}
