/*
 * Handles the logger settings controls of the main form and keeps them in step with m_configfile.
 * Each handler writes the user's input into the config object, then refreshes the display from it
 * through LoadConfigChannels, UpdateGUIloggingSpeed and UpdateGUIElements. The shared flag
 * m_bUpdatingConfigFile is set while the code itself writes to controls, so the change events
 * those writes raise return at once instead of writing back into the config. Rate changes use a
 * per-rate channel limit: half of database_maxchannels when that is positive, otherwise
 * half of ECUCONFIG_MAX_CHANNELS. The remaining handlers only resize layout rows and columns or start Explorer, and
 * touch no config state.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace ECULogger
{
	public partial class CMainForm : Form
	{
			// event handler for changing the trigger mode
			private void OnSelectCmbTriggerMode(object sender, EventArgs e)
			{
				// prevent updating the gui within a gui update
				if (!m_bUpdatingConfigFile)
				{
					// update record code, which will get written to the config file
					m_configfile.SetTriggerMode((triggermode_t)cmbTriggerMode.SelectedIndex);

					// The flag is raised before any control is changed, because setting
					// cmbTriggerChannel.SelectedIndex or the threshold text fires
					// OnSelectCmbTriggerChannel and the TextChanged handlers, which would
					// otherwise write back into the config during this update.
					m_bUpdatingConfigFile = true;

					// if we have selected channel triggering, we can select a channel and set thresholds, otherwise these are disabled
					if (((m_configfile.GetTriggerMode() == triggermode_t.channel)))
					{
						// find a suitable trigger channel
						if (m_configfile.GetNrOfChannels() > 0)
						{
							// if we have a trigger channel, we can select it and set thresholds
							int idx;
							// The combo box entries are indexed like the config channels, so the
							// index of the first channel marked as trigger channel can be selected
							// directly.
							bool hasTriggerChannel = false;
							for (idx = 0; idx < m_configfile.GetNrOfChannels(); idx++)
							{
								// Only the first flagged channel is shown, because the loop breaks
								// on the first match.
								if ((m_configfile.IsTriggerChannel(idx)))
								{
									cmbTriggerChannel.SelectedIndex = idx;
									hasTriggerChannel = true;
									break;
								}
							}
							// If no channel is flagged, channel 0 is both selected and written to
							// the config, so channel mode never stays without a trigger channel
							// while channels exist.
							if (!(hasTriggerChannel))
							{
								// otherwise we use the first one by default and add it to the config file
								cmbTriggerChannel.SelectedIndex = 0;
								m_configfile.UpdateTriggerChannel(0);
							}
						}
						else
						{
							// otherwise clear to "no channel" we need a channel for the trigger mode
							cmbTriggerChannel.SelectedIndex = -1;
						}

						// we enable selecting the trigger channel
						cmbTriggerChannel.Enabled = true;

						// we enable editing the two thresholds
						edtTriggerThresLow.Text = string.Format("{0:0.00}", m_configfile.GetTriggerThresholdLow());
						// "{0:0.00}" always shows two decimals with the current culture's
						// separator; for example, 1.5 becomes "1.50", or "1,50" under a comma
						// culture.
						edtTriggerThresLow.Enabled = true;

						edtTriggerThresHigh.Text = string.Format("{0:0.00}",m_configfile.GetTriggerThresholdHigh());
						edtTriggerThresHigh.Enabled = true;
					}
					else
					{
						// In any other trigger mode, the channel and thresholds are cleared and
						// locked. Clear() raises TextChanged, but the raised flag makes those
						// handlers skip parsing an empty box.
						cmbTriggerChannel.SelectedIndex = -1;
						cmbTriggerChannel.Enabled = false;

						edtTriggerThresLow.Clear();
						edtTriggerThresLow.Enabled = false;

						edtTriggerThresHigh.Clear();
						edtTriggerThresHigh.Enabled = false;
					}

					// The channel lists are reloaded while the flag is still set, so the control
					// updates inside LoadConfigChannels are not treated as user edits. The flag is
					// cleared before UpdateGUIElements.
					LoadConfigChannels();
					m_bUpdatingConfigFile = false;

					// update secondary GUI elements
					UpdateGUIElements();
				}
			}

			// event handler for changing the trigger channel
			private void OnSelectCmbTriggerChannel(object sender, EventArgs e)
			{
				// prevent updating the gui within a gui update
				if (!m_bUpdatingConfigFile)
				{
					// check if we have selected a valid channel within the config file
					for (int idx = 0; idx < m_configfile.GetNrOfChannels(); idx++)
					{
						// The trigger channel is updated only when a config index equals the combo
						// selection. A selection of -1 or an index past GetNrOfChannels() leaves
						// the stored trigger channel unchanged.
						CConfigurationFile.channelinfo_t channel = m_configfile.GetChannel(idx);

						// if so, set it to be the trigger channel within the config file
						if (idx == cmbTriggerChannel.SelectedIndex)
						{
							// Writing the new trigger channel comes before LoadConfigChannels, so
							// the reloaded lists reflect the new choice.
							m_configfile.UpdateTriggerChannel(idx);
						}
					}

					// update configurable channels
					m_bUpdatingConfigFile = true;
					// The reload runs under the flag, because it may change the combo box and
					// would otherwise re-enter this handler.
					LoadConfigChannels();
					m_bUpdatingConfigFile = false;

					// update secondary GUI elements
					UpdateGUIElements();
				}
			}

			// event handler for changing the low threshold for manual triggers
			private void OnChangeEdtTriggerThresLow(object sender, EventArgs e)
			{
				// prevent updating the gui within a gui update
				if (!m_bUpdatingConfigFile)
				{
					// The text is parsed on every keystroke. An empty box or a partial entry such
					// as "-" makes Convert.ToSingle throw FormatException, which resets the box to
					// the last accepted value.
					try
					{
						// Convert.ToSingle parses with the current culture, so the text is first
						// rewritten to that culture's separator. For example, under a comma
						// culture "2.5" becomes "2,5" and parses to 2.5. The replacement also
						// changes group separators, so "1,000.5" under a point culture becomes
						// "1.000.5" and fails to parse.
						float newThreshold;

						// Careful, NumberDecimalSeparator does only match the Windows Setting
						// For evaluating both possible cases, we need to replace the corresponding strings beforehand
						// First - get the correct separator which Windows expects from the Control Panel
						if (NumberFormatInfo.CurrentInfo.NumberDecimalSeparator.Equals("."))
						{
							// shall be point, but user likely input could contain comma
							newThreshold = Convert.ToSingle(edtTriggerThresLow.Text.Replace(",", "."));
						}
						else
						{
							// shall be comma, so replace any given point beforehand
							newThreshold = Convert.ToSingle(edtTriggerThresLow.Text.Replace(".", ","));
						}

						// if the trigger threshold is valid, update the config file
						if ((m_configfile.SetTriggerThresholdLow(newThreshold)))
						{
							// Rewriting the text raises TextChanged again, and the flag stops that
							// nested call from parsing it once more. The value is written back
							// with plain "{0}", not the two-decimal format used when the trigger
							// mode is chosen.
							m_bUpdatingConfigFile = true;
							// update threshold if valid
							edtTriggerThresLow.Text = string.Format("{0}", m_configfile.GetTriggerThresholdLow());
							m_bUpdatingConfigFile = false;
						}
					}
					catch (FormatException)
					{
						// The flag also covers the reset, because setting Text here would
						// otherwise run this handler again on the restored value.
						m_bUpdatingConfigFile = true;

						// otherwise reset to last valid threshold
						edtTriggerThresLow.Text = string.Format("{0}", m_configfile.GetTriggerThresholdLow());
						m_bUpdatingConfigFile = false;
					}
				}
			}

			// event handler for changing the high threshold for manual triggers
			private void OnChangeEdtTriggerThresHigh(object sender, EventArgs e)
			{
				// prevent updating the gui within a gui update
				if (!m_bUpdatingConfigFile)
				{
					// Works like the low-threshold handler but for the high threshold. Empty or
					// unparsable text is reset to the stored high value.
					try
					{
						float newThreshold;

						// Careful, NumberDecimalSeparator does only match the Windows Setting
						// For evaluating both possible cases, we need to replace the corresponding strings beforehand
						// First - get the correct separator which Windows expects from the Control Panel
						if (NumberFormatInfo.CurrentInfo.NumberDecimalSeparator.Equals("."))
						{
							// shall be point, but user likely input could contain comma
							newThreshold = Convert.ToSingle(edtTriggerThresHigh.Text.Replace(",", "."));
						}
						else
						{
							// shall be comma, so replace any given point beforehand
							newThreshold = Convert.ToSingle(edtTriggerThresHigh.Text.Replace(".", ","));
						}

						// if the trigger threshold is valid, update the config file
						if ((m_configfile.SetTriggerThresholdHigh(newThreshold)))
						{
							// The flag stops the write-back of the accepted value from re-entering
							// this handler.
							m_bUpdatingConfigFile = true;
							// update threshold if valid
							edtTriggerThresHigh.Text = string.Format("{0}", m_configfile.GetTriggerThresholdHigh());
							m_bUpdatingConfigFile = false;
						}
					}
					catch (FormatException)
					{
						m_bUpdatingConfigFile = true;

						// otherwise reset to last valid threshold
						edtTriggerThresHigh.Text = string.Format("{0}", m_configfile.GetTriggerThresholdHigh());
						m_bUpdatingConfigFile = false;
					}
				}
			}

			// event handler for changing the logger stop delay
			private void OnChangeEdtStopLoggerDelay(object sender, EventArgs e)
			{
				// prevent updating the gui within a gui update
				if (!m_bUpdatingConfigFile)
				{
					// The stop delay is parsed the same way as the thresholds, including the
					// separator swap and the reset on FormatException.
					try
					{
						float newDelay;

						// Careful, NumberDecimalSeparator does only match the Windows Setting
						// For evaluating both possible cases, we need to replace the corresponding strings beforehand
						// First - get the correct separator which Windows expects from the Control Panel
						if (NumberFormatInfo.CurrentInfo.NumberDecimalSeparator.Equals("."))
						{
							// shall be point, but user likely input could contain comma
							newDelay = Convert.ToSingle(edtStopLoggerDelay.Text.Replace(",", "."));
						}
						else
						{
							// shall be comma, so replace any given point beforehand
							newDelay = Convert.ToSingle(edtStopLoggerDelay.Text.Replace(".", ","));
						}

						// if the logger stop delay is valid, update the config file
						if ((m_configfile.SetStopLoggerDelay(newDelay)))
						{
							// The config's own value is written back, so the box shows whatever
							// SetStopLoggerDelay stored.
							m_bUpdatingConfigFile = true;
							// update delay if valid
							edtStopLoggerDelay.Text = string.Format("{0}", m_configfile.GetStopLoggerDelay());
							m_bUpdatingConfigFile = false;
						}
					}
					catch (FormatException)
					{
						m_bUpdatingConfigFile = true;

						// otherwise reset to last valid delay
						edtStopLoggerDelay.Text = string.Format("{0}", m_configfile.GetStopLoggerDelay());
						m_bUpdatingConfigFile = false;
					}
				}
			}

			// change the logging speed for a channel
			private void OnDoubleClickLstSelectedChannels(object sender, MouseEventArgs e)
			{
				// GetItemAt returns null when the double-click lands on empty space in the list,
				// and then nothing happens.
				ListViewItem channel = lstViewSelectedChannels.GetItemAt(e.X, e.Y);
				if (channel != null)
				{
					// Limit of channels allowed per logging rate. For example,
					// database_maxchannels = 40 gives 20, and 0 or less falls back to 32.
					uint maxChannelsPerSpeed = (database_maxchannels > 0) ? ((uint)database_maxchannels / 2) : CECUConfiguration.ECUCONFIG_MAX_CHANNELS / 2;

					// open frequency select dialog
					CConfigurationFile.channelinfo_t info = m_configfile.GetSelectedChannel(channel.Index);
					// Each boolean is true once the count of channels at that rate has reached the
					// limit, so the dialog receives which of the eight rates are already full,
					// along with the channel's current and typical speed.
					using ChannelFreqForm frequencyDialog = new ChannelFreqForm(info.selectedSpeed, info.typicalSpeed,
						((m_configfile.Get200HzCount() >= maxChannelsPerSpeed) ? true : false),
						((m_configfile.Get100HzCount() >= maxChannelsPerSpeed) ? true : false),
						((m_configfile.Get50HzCount() >= maxChannelsPerSpeed) ? true : false),
						((m_configfile.Get25HzCount() >= maxChannelsPerSpeed) ? true : false),
						((m_configfile.Get12HzCount() >= maxChannelsPerSpeed) ? true : false),
						((m_configfile.Get6HzCount() >= maxChannelsPerSpeed) ? true : false),
						((m_configfile.Get3HzCount() >= maxChannelsPerSpeed) ? true : false),
						((m_configfile.Get1HzCount() >= maxChannelsPerSpeed) ? true : false));
					// The dialog is modal and owned by this form, centered over it.
					frequencyDialog.StartPosition = FormStartPosition.CenterParent;

					// The config is changed only when the dialog returns OK. The same limit is
					// passed again, so the update can check the chosen rate against it.
					if ((frequencyDialog.ShowDialog(this) == DialogResult.OK))
					{
						m_configfile.UpdateSelectedChannelLoggingSpeed(channel.Index, frequencyDialog.GetSelectedFrequency(), maxChannelsPerSpeed);
						logDebugMsg(string.Format("channel {0} changed interval to: {1} msec", info.channelName, frequencyDialog.GetSelectedFrequency()));
					}

					// The speed display and the GUI are refreshed even after Cancel.
					UpdateGUIloggingSpeed(true);
					UpdateGUIElements();
				}
			}

			// change the logging speed for a channel
			private void OnDoubleClickLstOffsetCorrChannels(object sender, MouseEventArgs e)
			{
				// Same flow as the selected-channels double-click, but for the offset-correctable
				// list and its config entries.
				ListViewItem channel = lstViewOffsetCorrChannels.GetItemAt(e.X, e.Y);
				if (channel != null)
				{
					// This is the same per-rate limit, computed from database_maxchannels or
					// half of ECUCONFIG_MAX_CHANNELS.
					uint maxChannelsPerSpeed = (database_maxchannels > 0) ? ((uint)database_maxchannels / 2) : CECUConfiguration.ECUCONFIG_MAX_CHANNELS / 2;

					// The list item index addresses the offset-correctable channels in the config,
					// not the selected channels.
					CConfigurationFile.channelinfo_t info = m_configfile.GetOffsetCorrectableChannel(channel.Index);
					using ChannelFreqForm frequencyDialog = new ChannelFreqForm(info.selectedSpeed, info.typicalSpeed,
						((m_configfile.Get200HzCount() >= maxChannelsPerSpeed) ? true : false),
						((m_configfile.Get100HzCount() >= maxChannelsPerSpeed) ? true : false),
						((m_configfile.Get50HzCount() >= maxChannelsPerSpeed) ? true : false),
						((m_configfile.Get25HzCount() >= maxChannelsPerSpeed) ? true : false),
						((m_configfile.Get12HzCount() >= maxChannelsPerSpeed) ? true : false),
						((m_configfile.Get6HzCount() >= maxChannelsPerSpeed) ? true : false),
						((m_configfile.Get3HzCount() >= maxChannelsPerSpeed) ? true : false),
						((m_configfile.Get1HzCount() >= maxChannelsPerSpeed) ? true : false));
					frequencyDialog.StartPosition = FormStartPosition.CenterParent;

					// Only an OK result changes the stored speed.
					if ((frequencyDialog.ShowDialog(this) == DialogResult.OK))
					{
						m_configfile.UpdateOffsetCorrChannelLoggingSpeed(channel.Index, frequencyDialog.GetSelectedFrequency(), maxChannelsPerSpeed);
						logDebugMsg(string.Format("channel {0} changed interval to: {1} msec", info.channelName, frequencyDialog.GetSelectedFrequency()));
					}

					// The display is refreshed after either dialog result.
					UpdateGUIloggingSpeed(true);
					UpdateGUIElements();
				}
			}

			// event handler for keydown within the select channels listview
			private void OnKeyDownSelectedChannels(object sender, KeyEventArgs e)
			{
				// The limit is computed before the key is checked, because both arrow branches
				// pass it to the config.
				uint maxChannelsPerSpeed = (database_maxchannels > 0) ? ((uint)database_maxchannels / 2) : CECUConfiguration.ECUCONFIG_MAX_CHANNELS / 2;

				// Left calls the SpeedUp update and Right calls the SpeedDown update, once per
				// selected row. Every row is updated, logged and refreshed in turn.
				if ((e.KeyCode == Keys.Left))
				{
					// changing channel frequencies
					foreach (int i in lstViewSelectedChannels.SelectedIndices)
					{
						m_configfile.UpdateSelectedChannelLoggingSpeedUp(i, maxChannelsPerSpeed);
						CConfigurationFile.channelinfo_t info = m_configfile.GetSelectedChannel(i);
						logDebugMsg(string.Format("channel {0} increase speed to {1} msec", info.channelName, info.selectedSpeed));
						UpdateGUIloggingSpeed(true);
						UpdateGUIElements();
					}
					// Marking the key as handled keeps the ListView from also using the arrow,
					// Delete or Ctrl+A key for its default behavior.
					e.Handled = true;
				}
				else if ((e.KeyCode == Keys.Right))
				{
					// changing channel frequencies
					foreach (int i in lstViewSelectedChannels.SelectedIndices)
					{
						m_configfile.UpdateSelectedChannelLoggingSpeedDown(i, maxChannelsPerSpeed);
						CConfigurationFile.channelinfo_t info = m_configfile.GetSelectedChannel(i);
						logDebugMsg(string.Format("channel {0} decrease speed to {1} msec", info.channelName, info.selectedSpeed));
						UpdateGUIloggingSpeed(true);
						UpdateGUIElements();
					}
					e.Handled = true;
				}
				else if ((e.KeyCode == Keys.Delete))
				{
					// start removing logging channels
					if ((lstViewSelectedChannels.SelectedIndices.Count > 0))
					{
						// Delete reuses the remove button's handler, and only when something is
						// selected, though the key is consumed either way.
						ClickedBtnRemoveChannel(this, EventArgs.Empty);
					}
					e.Handled = true;
				}
				else if ((e.Control && (e.KeyCode == Keys.A)))
				{
					// select all channels
					foreach (ListViewItem li in lstViewSelectedChannels.Items)
					{
						// Ctrl+A sets Selected on every item one by one.
						li.Selected = true;
					}
					e.Handled = true;
				}
			}

			// event handler for keydown within the offset correctable listview
			private void OnKeyDownOffsetCorrectableChannels(object sender, KeyEventArgs e)
			{
				// This is the same per-rate limit as in the other list handlers.
				uint maxChannelsPerSpeed = (database_maxchannels > 0) ? ((uint)database_maxchannels / 2) : CECUConfiguration.ECUCONFIG_MAX_CHANNELS / 2;

				if ((e.KeyCode == Keys.Left))
				{
					// changing offset correctable channel frequencies
					foreach (int i in lstViewOffsetCorrChannels.SelectedIndices)
					{
						// The offset-correctable arrow keys refresh only the speed display per
						// row. UpdateGUIElements is not called in these two branches.
						m_configfile.UpdateOffsetCorrChannelLoggingSpeedUp(i, maxChannelsPerSpeed);
						CConfigurationFile.channelinfo_t info = m_configfile.GetOffsetCorrectableChannel(i);
						logDebugMsg(string.Format("channel {0} increase speed to {1} msec", info.channelName, info.selectedSpeed));
						UpdateGUIloggingSpeed(true);
					}
					e.Handled = true;
				}
				else if ((e.KeyCode == Keys.Right))
				{
					// changing offset correctable channel frequencies
					foreach (int i in lstViewOffsetCorrChannels.SelectedIndices)
					{
						m_configfile.UpdateOffsetCorrChannelLoggingSpeedDown(i, maxChannelsPerSpeed);
						CConfigurationFile.channelinfo_t info = m_configfile.GetOffsetCorrectableChannel(i);
						logDebugMsg(string.Format("channel {0} decrease speed to {1} msec", info.channelName, info.selectedSpeed));
						UpdateGUIloggingSpeed(true);
					}
					e.Handled = true;
				}
				else if ((e.KeyCode == Keys.Delete))
				{
					// start removing logging channels
					if ((lstViewOffsetCorrChannels.SelectedIndices.Count > 0))
					{
						// Removal goes through the offset-correctable remove button's handler.
						ClickedBtnRemoveOffsetCorrectable(this, EventArgs.Empty);
					}
					e.Handled = true;
				}
				else if ((e.Control && (e.KeyCode == Keys.A)))
				{
					// select all channels
					foreach (ListViewItem li in lstViewOffsetCorrChannels.Items)
					{
						// Selects every offset-correctable row.
						li.Selected = true;
					}
					e.Handled = true;
				}
			}

			// event handler for the button that toggles showing the offset correctable channels
			private void btnOnClickCollapseOffsetChannels(object sender, EventArgs e)
			{
				// The collapsed state is a toggle, so each click switches between the two branches
				// below.
				mCollapsedOffsetCorrChannels = !mCollapsedOffsetCorrChannels;

				if ((mCollapsedOffsetCorrChannels == true))
				{
					// hide the offset channels listview when collapsed
					layoutLoggerConfig.RowStyles[6].SizeType = SizeType.Absolute;
					layoutLoggerConfig.RowStyles[6].Height = 0;

					// hide offset correctable buttons when collapsed
					btnSelectOffsetCorrectable.Visible = false;
					// The select, deselect and remove buttons are hidden together with the list.
					btnDeselectOffsetCorrectable.Visible = false;
					btnRemoveOffsetCorrectable.Visible = false;

					// update button text
					btnCollapseOffsetCorrChannels.Text = strings.btnExpandChannels;

					// update listview title
					txtTitleOffsetCorrChannels.Text = string.Format("{0}: {1}", strings.txtOffsetCorrChannels, m_configfile.GetNrOfOffsetCorrChannels());
				}
				else
				{
					// restore listview size to 30 percent of the layout
					layoutLoggerConfig.RowStyles[6].SizeType = SizeType.Percent;
					layoutLoggerConfig.RowStyles[6].Height = 30;

					// update button text
					btnCollapseOffsetCorrChannels.Text = strings.btnCollapseChannels;

					// restore listview title
					txtTitleOffsetCorrChannels.Text = strings.txtOffsetCorrChannels;

					// show offset correctable buttons again
					btnSelectOffsetCorrectable.Visible = true;
					btnDeselectOffsetCorrectable.Visible = true;
					btnRemoveOffsetCorrectable.Visible = true;
				}
			}

			// event handler for the button that toggles showing the database table
			private void btnOnClickCollapseDatabase(object sender, EventArgs e)
			{
				// Toggles the database panel between hidden and half width.
				mCollapsedDatabase = !mCollapsedDatabase;

				if ((mCollapsedDatabase == true))
				{
					// collapse the database listview when collapsed
					layoutMainScreen.ColumnStyles[0].SizeType = SizeType.Absolute;
					layoutMainScreen.ColumnStyles[0].Width = 0;

					// update button text
					btnCollapseDatabase.Text = ">>\r\nDatabase";
				}
				else
				{
					// restore database to half of the layout
					layoutMainScreen.ColumnStyles[0].SizeType = SizeType.Percent;
					layoutMainScreen.ColumnStyles[0].Width = 50;

					// update button text
					btnCollapseDatabase.Text = "<<\r\nDatabase";
				}
			}

			// event handler for finding files in the windows storage path
			private void ClickedBtnGoToDumpFolder(object sender, EventArgs e)
			{
				// The dump path comes from the user settings, and Explorer opens it only if the
				// folder exists. Otherwise the click does nothing.
				string dumpPath = m_usersettings.getStoragePathDumpFile();
				if (Directory.Exists(dumpPath) == true)
				{
					// Explorer is started with the folder path as its argument, which opens a
					// window on that folder.
					System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo
					{
						Arguments = dumpPath,
						FileName = "explorer.exe",
					};

					Process.Start(startInfo);
				}
			}

			// event handler for finding log files
			private void ClickedBtnGoToLogFolder(object sender, EventArgs e)
			{
				// Log files are looked for in the current user's temporary folder.
				string logPath = System.IO.Path.GetTempPath();
				if (Directory.Exists(logPath) == true)
				{
					System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo
					{
						Arguments = logPath,
						FileName = "explorer.exe",
					};

					// Process.Start returns at once. The Explorer process is not waited for or
					// tracked.
					Process.Start(startInfo);
				}
			}
	}
}
