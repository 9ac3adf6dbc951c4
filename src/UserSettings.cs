/*
 * Loads and stores per-user settings for the logger in the Windows registry and derives default
 * folders from them. The constructor walks the top-level key and its ECUCommClient child under
 * HKCU. It reads the ECTSettings path, last device and language, falling back to HKLM for a
 * missing path. It then loads the ECULogger lists of six recent devices, six recent configs and
 * the last datalog, creating empty values where they are absent. The getters and storage-path
 * helpers read these in-memory fields. The add, remove and set methods change a field first and
 * then write it back to the same HKCU key, and missing keys are reported on the trace writer
 * instead of thrown.
 */
using System;
using System.IO;
using Microsoft.Win32;


namespace ECULogger
{
    class UserSettings
    {
        /// <summary>
        /// Install path from ECTSettings. It stays null when neither HKCU nor the HKLM fallback
        /// provides it, which sends the config and database folder helpers to the documents folder.
        /// </summary>
        private string ECT_path;
        private string ECT_lastLoadedDeviceName;
        private string ECT_lastLoadedDeviceFileName;
        /// <summary>
        /// Stays english when the ECTSettings key cannot be opened.
        /// </summary>
        private language_t ECT_language = language_t.english;
        /// <summary>
        /// Six slots with index 0 the most recent. They start as empty strings, so the Equals calls
        /// in the add methods have non-null targets even when the registry keys are missing.
        /// </summary>
        private string[] user_mostRecentDevices = { "", "", "", "", "", "" };
        private string[] user_mostRecentConfigs = { "", "", "", "", "", "" };
        /// <summary>
        /// Full path of the last datalog. Its folder and extension feed getStoragePathDatalog and
        /// getStorageExtensionDatalog.
        /// </summary>
        private string user_mostRecentDataLog;
        /// <summary>
        /// Key layout: SOFTWARE, then this top-level key, then ECUCommClient, which holds
        /// ECTSettings and ECULogger as child keys; HKCU is used throughout, and HKLM only for the
        /// path fallback.
        /// </summary>
        private const string PelreRenRegKey = @"SOFTWARE\PelreRen Srl";
        private const string ECUCommClientRegSubKey = @"ECUCommClient";
        private const string ECTSettingsRegSubKey = @"ECTSettings";
        private const string ECULoggerRegSubKey = @"ECULogger";
        private const string ECTSettingsPathRegValue = "Path";
        private const string ECTSettingsLanguageRegValue = "Default Language";
        private const string ECTSettingsDevNameRegValue = "LastUsedDeviceName";
        private const string ECTSettingsDevFileNameRegValue = "LastUsedDeviceFullName";
        /// <summary>
        /// Value names 1 to 6 map to array indices 0 to 5 in the recent lists.
        /// </summary>
        private const string UserSettingsMRDevice1RegValue = "MostRecentDevice1";
        private const string UserSettingsMRDevice2RegValue = "MostRecentDevice2";
        private const string UserSettingsMRDevice3RegValue = "MostRecentDevice3";
        private const string UserSettingsMRDevice4RegValue = "MostRecentDevice4";
        private const string UserSettingsMRDevice5RegValue = "MostRecentDevice5";
        private const string UserSettingsMRDevice6RegValue = "MostRecentDevice6";
        private const string UserSettingsMRConfig1RegValue = "MostRecentConfig1";
        private const string UserSettingsMRConfig2RegValue = "MostRecentConfig2";
        private const string UserSettingsMRConfig3RegValue = "MostRecentConfig3";
        private const string UserSettingsMRConfig4RegValue = "MostRecentConfig4";
        private const string UserSettingsMRConfig5RegValue = "MostRecentConfig5";
        private const string UserSettingsMRConfig6RegValue = "MostRecentConfig6";
        private const string UserSettingsMRDataLogRegValue = "MostRecentDataLog";


        /// <summary>
        /// The trace writer must be non-null, because it is written to before anything else. A
        /// missing key at any level is logged and leaves the affected fields at their initial
        /// values instead of throwing. A value stored with an unexpected registry type can still
        /// throw from the string or int casts below.
        /// </summary>
        public UserSettings(StreamWriter trace)
        {
            trace.WriteLine("Get user settings from PelreRen registry");
            RegistryKey PelreRenRegistrykey = Registry.CurrentUser.OpenSubKey(PelreRenRegKey);
            if (PelreRenRegistrykey != null)
            {
                // ECUCommClient is opened writable because the ECULogger child may need to be
                // created under it further down.
                RegistryKey ECUCommRegistrykey = PelreRenRegistrykey.OpenSubKey(ECUCommClientRegSubKey, true);
                if (ECUCommRegistrykey != null)
                {
                    // ECTSettings is only read, so it is opened read-only.
                    RegistryKey ECTSettingsRegistrykey = ECUCommRegistrykey.OpenSubKey(ECTSettingsRegSubKey);
                    if (ECTSettingsRegistrykey != null)
                    {
                        ECT_path = (string)ECTSettingsRegistrykey.GetValue(ECTSettingsPathRegValue);
                        // The HKLM lookup runs only when HKCU's ECTSettings exists but has no Path
                        // value. If the HKCU ECTSettings key itself is missing, no fallback is
                        // tried and ECT_path stays null.
                        if (ECT_path == null) //user path not found
                        {
                            //use local machine path
                            RegistryKey PelreRenLMRegistrykey = Registry.LocalMachine.OpenSubKey(PelreRenRegKey);
                            if (PelreRenLMRegistrykey != null)
                            {
                                RegistryKey ECUCommLMRegistrykey = PelreRenLMRegistrykey.OpenSubKey(ECUCommClientRegSubKey);
                                if (ECUCommLMRegistrykey != null)
                                {
                                    RegistryKey ECTSettingsLMRegistrykey = ECUCommLMRegistrykey.OpenSubKey(ECTSettingsRegSubKey);
                                    if (ECTSettingsLMRegistrykey != null)
                                    {
                                        ECT_path = (string)ECTSettingsLMRegistrykey.GetValue(ECTSettingsPathRegValue);
                                        // The HKLM keys are opened read-only and closed as soon as
                                        // the path has been read.
                                        ECTSettingsLMRegistrykey.Close();
                                    }
                                    else
                                    {
                                        trace.WriteLine("ERROR - did not found ECT Settings Entry in Local Machine registry");
                                    }
                                    ECUCommLMRegistrykey.Close();
                                }
                                else
                                {
                                    trace.WriteLine("ERROR - did not found ECUCommClient Entry in Local Machine registry");
                                }
                                PelreRenLMRegistrykey.Close();
                            }
                            else
                            {
                                trace.WriteLine("ERROR - did not found PelreRen Entry in Local Machine registry");
                            }
                        }
                        trace.WriteLine("ECT path: " + ECT_path);
                        // Device name, device file name and language come from the HKCU key only,
                        // even when the path came from HKLM.
                        ECT_lastLoadedDeviceName = (string)ECTSettingsRegistrykey.GetValue(ECTSettingsDevNameRegValue);
                        trace.WriteLine("ECT last loaded device: " + ECT_lastLoadedDeviceName);
                        ECT_lastLoadedDeviceFileName = (string)ECTSettingsRegistrykey.GetValue(ECTSettingsDevFileNameRegValue);
                        trace.WriteLine("ECT last loaded device file name: " + ECT_lastLoadedDeviceFileName);
                        object language = ECTSettingsRegistrykey.GetValue(ECTSettingsLanguageRegValue);
                        if (language != null)
                        {
                            // The value is unboxed as int, so it must be stored as a DWORD. 0
                            // selects italian and any other number selects english.
                            if ((int)language == 0)
                            {
                                ECT_language = language_t.italian;
                                trace.WriteLine("ECT language: italian");
                            }
                            else
                            {
                                ECT_language = language_t.english;
                                trace.WriteLine("ECT language: english");
                            }
                        }
                        else //language not found, set default english
                        {
                            ECT_language = language_t.english;
                            trace.WriteLine("no ECT language found, set default: english");
                        }
                        // The ECULogger lookup below runs whether or not ECTSettings was found.
                        ECTSettingsRegistrykey.Close();
                    }
                    else
                    {
                        trace.WriteLine("ERROR - did not found ECT Settings Entry in registry");
                    }
                    // ECULogger is opened writable so the empty defaults below can be stored. It
                    // is created when absent, which needs the writable parent opened above.
                    RegistryKey ECULoggerRegistrykey = ECUCommRegistrykey.OpenSubKey(ECULoggerRegSubKey, true);
                    if (ECULoggerRegistrykey == null)
                    {
                        trace.WriteLine("WARNING - did not found ECULogger Entry in registry, creating entry");
                        ECULoggerRegistrykey = ECUCommRegistrykey.CreateSubKey(ECULoggerRegSubKey);
                    }
                    if (ECULoggerRegistrykey != null)
                    {
                        // Missing values come back as null here; the checks below replace them.
                        user_mostRecentDevices[0] = (string)ECULoggerRegistrykey.GetValue(UserSettingsMRDevice1RegValue);
                        user_mostRecentDevices[1] = (string)ECULoggerRegistrykey.GetValue(UserSettingsMRDevice2RegValue);
                        user_mostRecentDevices[2] = (string)ECULoggerRegistrykey.GetValue(UserSettingsMRDevice3RegValue);
                        user_mostRecentDevices[3] = (string)ECULoggerRegistrykey.GetValue(UserSettingsMRDevice4RegValue);
                        user_mostRecentDevices[4] = (string)ECULoggerRegistrykey.GetValue(UserSettingsMRDevice5RegValue);
                        user_mostRecentDevices[5] = (string)ECULoggerRegistrykey.GetValue(UserSettingsMRDevice6RegValue);
                        user_mostRecentConfigs[0] = (string)ECULoggerRegistrykey.GetValue(UserSettingsMRConfig1RegValue);
                        user_mostRecentConfigs[1] = (string)ECULoggerRegistrykey.GetValue(UserSettingsMRConfig2RegValue);
                        user_mostRecentConfigs[2] = (string)ECULoggerRegistrykey.GetValue(UserSettingsMRConfig3RegValue);
                        user_mostRecentConfigs[3] = (string)ECULoggerRegistrykey.GetValue(UserSettingsMRConfig4RegValue);
                        user_mostRecentConfigs[4] = (string)ECULoggerRegistrykey.GetValue(UserSettingsMRConfig5RegValue);
                        user_mostRecentConfigs[5] = (string)ECULoggerRegistrykey.GetValue(UserSettingsMRConfig6RegValue);
                        user_mostRecentDataLog = (string)ECULoggerRegistrykey.GetValue(UserSettingsMRDataLogRegValue);

                        // If any one of the six device values is missing, all six are reset to
                        // empty and written back, so a partly stored list is dropped as a whole.
                        // For example, a key holding only MostRecentDevice1 ends up with six empty
                        // slots.
                        if ((user_mostRecentDevices[0] == null) || (user_mostRecentDevices[1] == null) || (user_mostRecentDevices[2] == null) ||
                             (user_mostRecentDevices[3] == null) || (user_mostRecentDevices[4] == null) || (user_mostRecentDevices[5] == null))
                        {

                            user_mostRecentDevices[0] = "";
                            user_mostRecentDevices[1] = "";
                            user_mostRecentDevices[2] = "";
                            user_mostRecentDevices[3] = "";
                            user_mostRecentDevices[4] = "";
                            user_mostRecentDevices[5] = "";
                            ECULoggerRegistrykey.SetValue(UserSettingsMRDevice1RegValue, user_mostRecentDevices[0]);
                            ECULoggerRegistrykey.SetValue(UserSettingsMRDevice2RegValue, user_mostRecentDevices[1]);
                            ECULoggerRegistrykey.SetValue(UserSettingsMRDevice3RegValue, user_mostRecentDevices[2]);
                            ECULoggerRegistrykey.SetValue(UserSettingsMRDevice4RegValue, user_mostRecentDevices[3]);
                            ECULoggerRegistrykey.SetValue(UserSettingsMRDevice5RegValue, user_mostRecentDevices[4]);
                            ECULoggerRegistrykey.SetValue(UserSettingsMRDevice6RegValue, user_mostRecentDevices[5]);
                            trace.WriteLine("created empty ECULogger Most Recent used Device List in registry");
                        }
                        else
                        {
                            trace.WriteLine("ECULogger Most Recent used Device List:");
                            foreach (string device in user_mostRecentDevices)
                            {
                                // Empty slots are skipped, so the trace shows only the filled
                                // entries.
                                if (!String.IsNullOrEmpty(device)) { trace.WriteLine("    " + device); }
                            }
                        }

                        // Same all-or-nothing reset as for the device list, applied to the six
                        // config values.
                        if ((user_mostRecentConfigs[0] == null) || (user_mostRecentConfigs[1] == null) || (user_mostRecentConfigs[2] == null) ||
                             (user_mostRecentConfigs[3] == null) || (user_mostRecentConfigs[4] == null) || (user_mostRecentConfigs[5] == null))
                        {

                            user_mostRecentConfigs[0] = "";
                            user_mostRecentConfigs[1] = "";
                            user_mostRecentConfigs[2] = "";
                            user_mostRecentConfigs[3] = "";
                            user_mostRecentConfigs[4] = "";
                            user_mostRecentConfigs[5] = "";
                            ECULoggerRegistrykey.SetValue(UserSettingsMRConfig1RegValue, user_mostRecentConfigs[0]);
                            ECULoggerRegistrykey.SetValue(UserSettingsMRConfig2RegValue, user_mostRecentConfigs[1]);
                            ECULoggerRegistrykey.SetValue(UserSettingsMRConfig3RegValue, user_mostRecentConfigs[2]);
                            ECULoggerRegistrykey.SetValue(UserSettingsMRConfig4RegValue, user_mostRecentConfigs[3]);
                            ECULoggerRegistrykey.SetValue(UserSettingsMRConfig5RegValue, user_mostRecentConfigs[4]);
                            ECULoggerRegistrykey.SetValue(UserSettingsMRConfig6RegValue, user_mostRecentConfigs[5]);
                            trace.WriteLine("created empty ECULogger Most Recent used Config List in registry");
                        }
                        else
                        {
                            trace.WriteLine("ECULogger Most Recent used Config List:");
                            foreach (string config in user_mostRecentConfigs)
                            {
                                if (!String.IsNullOrEmpty(config)) { trace.WriteLine("    " + config); }
                            }
                        }

                        // A missing datalog value becomes an empty string, which makes the datalog
                        // path and extension helpers use their defaults.
                        if ((user_mostRecentDataLog == null))
                        {
                            user_mostRecentDataLog = "";
                            // Written back at once, so a later start finds the value and takes the
                            // else branch.
                            ECULoggerRegistrykey.SetValue(UserSettingsMRDataLogRegValue, user_mostRecentDataLog);
                            trace.WriteLine("created empty ECULogger Most Recent Datalog Path in registry");
                        }
                        else
                        {
                            trace.WriteLine("ECULogger Most Recent Datalog Path:" + user_mostRecentDataLog);
                        }
                        ECULoggerRegistrykey.Close();
                    }
                    else
                    {
                        trace.WriteLine("ERROR - was not found able to create ECULogger Entry in registry");
                    }
                    ECUCommRegistrykey.Close();
                }
                else
                {
                    trace.WriteLine("ERROR - did not found ECUCommClient Entry in registry");
                }
                PelreRenRegistrykey.Close();
            }
            else
            {
                trace.WriteLine("ERROR - did not found PelreRen Entry in registry");
            }
        }


        /// <summary>
        /// Plain accessors over the fields filled by the constructor. The ECT values may be null
        /// when their registry entries were absent.
        /// </summary>
        public language_t getLanguage() { return ECT_language; }
        public string getECTpath() { return ECT_path; }
        public string getECTlastLoadedDeviceName() { return ECT_lastLoadedDeviceName; }
        public string getECTlastLoadedDeviceFileName() { return ECT_lastLoadedDeviceFileName; }
        /// <summary>
        /// The arrays are returned by reference. Changes a caller makes to them alter this object's
        /// lists, and the next add or remove call on that list writes them to the registry.
        /// </summary>
        public string[] getMostRecentDevicesList() { return user_mostRecentDevices; }
        public string[] getMostRecentConfigsList() { return user_mostRecentConfigs; }
        /// <summary>
        /// Slot 0 holds the most recent entry; it is an empty string when the list is empty.
        /// </summary>
        public string getMostRecentDevice() { return user_mostRecentDevices[0]; }
        public string getMostRecentConfig() { return user_mostRecentConfigs[0]; }

        // storage paths
        public string getStoragePathDumpFile()
        {
            // Per-user folder made of ECU_Logger under a vendor folder in ApplicationData.
            // CreateDirectory does nothing when the folder exists, so each call makes sure it is
            // present before returning the path.
            string result = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PelreRen", "ECU_Logger");
            Directory.CreateDirectory(result);
            return result;
        }
        /// <summary>
        /// Order of preference: the folder of the most recent config, then ECT_path\User if that
        /// folder exists, then ECT_path itself, then the user's documents folder. Example: a most
        /// recent config C:\Cfg\a.xml gives C:\Cfg, while an empty slot falls through to the ECT
        /// path.
        /// </summary>
        public string getStoragePathConfig()
        {
            string result;
            try // firstly most recent config path
            {
                // A bare file name yields an empty folder, and ArgumentException marks a malformed
                // path; the IsNullOrEmpty check below handles both.
                result = System.IO.Path.GetDirectoryName(user_mostRecentConfigs[0]);
            }
            catch (ArgumentException)
            {
                result = null;
            }
            if (String.IsNullOrEmpty(result))
            {
                if (ECT_path != null) // ECT Settings path disponibile
                {
                    // Directory.Exists is checked on each call, so the result changes if the User
                    // folder is created or removed later.
                    if (Directory.Exists(ECT_path + "\\User"))
                    {
                        result = ECT_path + "\\User";
                    }
                    else
                    {
                        result = ECT_path;
                    }
                }
                else
                {
                    // SpecialFolder.Personal is the user's documents folder.
                    result = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }
            }
            return result;
        }
        /// <summary>
        /// Device database folder: ECT_path\DEVICE when that folder exists, else ECT_path, else the
        /// documents folder when no ECT path was found. Unlike the config folder, it does not look
        /// at the recent-file lists.
        /// </summary>
        public string getStoragePathDatabase()
        {
            string result;
            if (ECT_path != null) // ECT Settings path disponibile
            {
                if (Directory.Exists(ECT_path + "\\DEVICE"))
                {
                    result = ECT_path + "\\DEVICE";
                }
                else
                {
                    result = ECT_path;
                }
            }
            else
            {
                result = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            return result;
        }
        /// <summary>
        /// Folder of the last datalog, or the ECU_Logger application-data folder when no usable
        /// datalog path is stored.
        /// </summary>
        public string getStoragePathDatalog()
        {
            string result;
            try // last datalog path
            {
                result = System.IO.Path.GetDirectoryName(user_mostRecentDataLog);
            }
            catch (ArgumentException)
            {
                result = null;
            }
            if (String.IsNullOrEmpty(result))
            {
                // Calling getStoragePathDumpFile here also creates that folder.
                result = getStoragePathDumpFile();
            }
            return result;
        }
        /// <summary>
        /// Returns the extension including its dot, such as .csv for a stored log C:\Logs\run.csv.
        /// It returns an empty string when no path is stored or the path has no extension.
        /// </summary>
        public string getStorageExtensionDatalog()
        {
            string result;
            try // last datalog extension
            {
                result = System.IO.Path.GetExtension(user_mostRecentDataLog);
            }
            catch (ArgumentException)
            {
                result = null;
            }
            if (String.IsNullOrEmpty(result))
            {
                // Null and empty both map to an empty string, so callers can append the result
                // without a null check.
                return "";
            }
            return result;
        }

        // set settings
        public void addToMostRecentDevices(string device, StreamWriter trace)
        {
            // Move-to-front with a fixed size of six. A match at index i (0 to 4) shifts entries 0
            // to i-1 down one place and puts the device at 0. Otherwise everything shifts and slot
            // 5 is dropped. Example: [a,b,c,d,e,f] plus c gives [c,a,b,d,e,f]; plus f gives
            // [f,a,b,c,d,e]. Equals is ordinal and case-sensitive, so paths that differ only in
            // case are kept as separate entries.
            if (user_mostRecentDevices[0].Equals(device))
            {
                user_mostRecentDevices[0] = device;
            }
            else if (user_mostRecentDevices[1].Equals(device))
            {
                user_mostRecentDevices[1] = user_mostRecentDevices[0];
                user_mostRecentDevices[0] = device;
            }
            else if (user_mostRecentDevices[2].Equals(device))
            {
                user_mostRecentDevices[2] = user_mostRecentDevices[1];
                user_mostRecentDevices[1] = user_mostRecentDevices[0];
                user_mostRecentDevices[0] = device;
            }
            else if (user_mostRecentDevices[3].Equals(device))
            {
                user_mostRecentDevices[3] = user_mostRecentDevices[2];
                user_mostRecentDevices[2] = user_mostRecentDevices[1];
                user_mostRecentDevices[1] = user_mostRecentDevices[0];
                user_mostRecentDevices[0] = device;
            }
            else if (user_mostRecentDevices[4].Equals(device))
            {
                user_mostRecentDevices[4] = user_mostRecentDevices[3];
                user_mostRecentDevices[3] = user_mostRecentDevices[2];
                user_mostRecentDevices[2] = user_mostRecentDevices[1];
                user_mostRecentDevices[1] = user_mostRecentDevices[0];
                user_mostRecentDevices[0] = device;
            }
            else
            {
                // Reached for a new device and for a match in slot 5; either way slot 5's old
                // value is dropped, so no duplicate remains.
                user_mostRecentDevices[5] = user_mostRecentDevices[4];
                user_mostRecentDevices[4] = user_mostRecentDevices[3];
                user_mostRecentDevices[3] = user_mostRecentDevices[2];
                user_mostRecentDevices[2] = user_mostRecentDevices[1];
                user_mostRecentDevices[1] = user_mostRecentDevices[0];
                user_mostRecentDevices[0] = device;
            }

            // The in-memory list is already updated here, so if any registry key is missing the
            // change lasts only for this session and is reported on the trace.
            RegistryKey PelreRenRegistrykey = Registry.CurrentUser.OpenSubKey(PelreRenRegKey);
            if (PelreRenRegistrykey != null)
            {
                RegistryKey ECUCommRegistrykey = PelreRenRegistrykey.OpenSubKey(ECUCommClientRegSubKey, true);
                if (ECUCommRegistrykey != null)
                {
                    RegistryKey ECULoggerRegistrykey = ECUCommRegistrykey.OpenSubKey(ECULoggerRegSubKey, true);
                    if (ECULoggerRegistrykey != null)
                    {
                        // All six slots are rewritten so the stored order matches the shifted
                        // array.
                        ECULoggerRegistrykey.SetValue(UserSettingsMRDevice1RegValue, user_mostRecentDevices[0]);
                        ECULoggerRegistrykey.SetValue(UserSettingsMRDevice2RegValue, user_mostRecentDevices[1]);
                        ECULoggerRegistrykey.SetValue(UserSettingsMRDevice3RegValue, user_mostRecentDevices[2]);
                        ECULoggerRegistrykey.SetValue(UserSettingsMRDevice4RegValue, user_mostRecentDevices[3]);
                        ECULoggerRegistrykey.SetValue(UserSettingsMRDevice5RegValue, user_mostRecentDevices[4]);
                        ECULoggerRegistrykey.SetValue(UserSettingsMRDevice6RegValue, user_mostRecentDevices[5]);
                        ECULoggerRegistrykey.Close();
                    }
                    else
                    {
                        trace.WriteLine("ERROR - did not find ECULogger Entry in registry");
                    }

                    ECUCommRegistrykey.Close();
                }
                else
                {
                    trace.WriteLine("ERROR - did not find ECUCommClient Entry in registry");
                }
                PelreRenRegistrykey.Close();
            }
            else
            {
                trace.WriteLine("ERROR - did not find PelreRen Entry in registry");
            }
        }
        /// <summary>
        /// Drops slot 0 and shifts the rest up, leaving slot 5 empty. For example, [a,b,c,d,e,f]
        /// becomes [b,c,d,e,f,""], and an empty list stays empty. All six slots are then written
        /// back as in the add method.
        /// </summary>
        public void removeMostRecentDevice(StreamWriter trace)
        {
            user_mostRecentDevices[0] = user_mostRecentDevices[1];
            user_mostRecentDevices[1] = user_mostRecentDevices[2];
            user_mostRecentDevices[2] = user_mostRecentDevices[3];
            user_mostRecentDevices[3] = user_mostRecentDevices[4];
            user_mostRecentDevices[4] = user_mostRecentDevices[5];
            user_mostRecentDevices[5] = "";

            RegistryKey PelreRenRegistrykey = Registry.CurrentUser.OpenSubKey(PelreRenRegKey);
            if (PelreRenRegistrykey != null)
            {
                RegistryKey ECUCommRegistrykey = PelreRenRegistrykey.OpenSubKey(ECUCommClientRegSubKey, true);
                if (ECUCommRegistrykey != null)
                {
                    RegistryKey ECULoggerRegistrykey = ECUCommRegistrykey.OpenSubKey(ECULoggerRegSubKey, true);
                    if (ECULoggerRegistrykey != null)
                    {
                        ECULoggerRegistrykey.SetValue(UserSettingsMRDevice1RegValue, user_mostRecentDevices[0]);
                        ECULoggerRegistrykey.SetValue(UserSettingsMRDevice2RegValue, user_mostRecentDevices[1]);
                        ECULoggerRegistrykey.SetValue(UserSettingsMRDevice3RegValue, user_mostRecentDevices[2]);
                        ECULoggerRegistrykey.SetValue(UserSettingsMRDevice4RegValue, user_mostRecentDevices[3]);
                        ECULoggerRegistrykey.SetValue(UserSettingsMRDevice5RegValue, user_mostRecentDevices[4]);
                        ECULoggerRegistrykey.SetValue(UserSettingsMRDevice6RegValue, user_mostRecentDevices[5]);
                        ECULoggerRegistrykey.Close();
                    }
                    else
                    {
                        trace.WriteLine("ERROR - did not find ECULogger Entry in registry");
                    }

                    ECUCommRegistrykey.Close();
                }
                else
                {
                    trace.WriteLine("ERROR - did not find ECUCommClient Entry in registry");
                }
                PelreRenRegistrykey.Close();
            }
            else
            {
                trace.WriteLine("ERROR - did not find PelreRen Entry in registry");
            }
        }

        /// <summary>
        /// Same move-to-front update and write-back as addToMostRecentDevices, applied to the
        /// config list; getStoragePathConfig uses slot 0 of this list as its preferred folder.
        /// </summary>
        public void addToMostRecentConfigs(string config, StreamWriter trace)
        {
            if (user_mostRecentConfigs[0].Equals(config))
            {
                user_mostRecentConfigs[0] = config;
            }
            else if (user_mostRecentConfigs[1].Equals(config))
            {
                user_mostRecentConfigs[1] = user_mostRecentConfigs[0];
                user_mostRecentConfigs[0] = config;
            }
            else if (user_mostRecentConfigs[2].Equals(config))
            {
                user_mostRecentConfigs[2] = user_mostRecentConfigs[1];
                user_mostRecentConfigs[1] = user_mostRecentConfigs[0];
                user_mostRecentConfigs[0] = config;
            }
            else if (user_mostRecentConfigs[3].Equals(config))
            {
                user_mostRecentConfigs[3] = user_mostRecentConfigs[2];
                user_mostRecentConfigs[2] = user_mostRecentConfigs[1];
                user_mostRecentConfigs[1] = user_mostRecentConfigs[0];
                user_mostRecentConfigs[0] = config;
            }
            else if (user_mostRecentConfigs[4].Equals(config))
            {
                user_mostRecentConfigs[4] = user_mostRecentConfigs[3];
                user_mostRecentConfigs[3] = user_mostRecentConfigs[2];
                user_mostRecentConfigs[2] = user_mostRecentConfigs[1];
                user_mostRecentConfigs[1] = user_mostRecentConfigs[0];
                user_mostRecentConfigs[0] = config;
            }
            else
            {
                // Reached for a new config and for a match in slot 5, so slot 5's old value is
                // dropped in both cases.
                user_mostRecentConfigs[5] = user_mostRecentConfigs[4];
                user_mostRecentConfigs[4] = user_mostRecentConfigs[3];
                user_mostRecentConfigs[3] = user_mostRecentConfigs[2];
                user_mostRecentConfigs[2] = user_mostRecentConfigs[1];
                user_mostRecentConfigs[1] = user_mostRecentConfigs[0];
                user_mostRecentConfigs[0] = config;
            }

            RegistryKey PelreRenRegistrykey = Registry.CurrentUser.OpenSubKey(PelreRenRegKey);
            if (PelreRenRegistrykey != null)
            {
                RegistryKey ECUCommRegistrykey = PelreRenRegistrykey.OpenSubKey(ECUCommClientRegSubKey, true);
                if (ECUCommRegistrykey != null)
                {
                    RegistryKey ECULoggerRegistrykey = ECUCommRegistrykey.OpenSubKey(ECULoggerRegSubKey, true);
                    if (ECULoggerRegistrykey != null)
                    {
                        ECULoggerRegistrykey.SetValue(UserSettingsMRConfig1RegValue, user_mostRecentConfigs[0]);
                        ECULoggerRegistrykey.SetValue(UserSettingsMRConfig2RegValue, user_mostRecentConfigs[1]);
                        ECULoggerRegistrykey.SetValue(UserSettingsMRConfig3RegValue, user_mostRecentConfigs[2]);
                        ECULoggerRegistrykey.SetValue(UserSettingsMRConfig4RegValue, user_mostRecentConfigs[3]);
                        ECULoggerRegistrykey.SetValue(UserSettingsMRConfig5RegValue, user_mostRecentConfigs[4]);
                        ECULoggerRegistrykey.SetValue(UserSettingsMRConfig6RegValue, user_mostRecentConfigs[5]);
                        ECULoggerRegistrykey.Close();
                    }
                    else
                    {
                        trace.WriteLine("ERROR - did not find ECULogger Entry in registry");
                    }
                    ECUCommRegistrykey.Close();
                }
                else
                {
                    trace.WriteLine("ERROR - did not find ECUCommClient Entry in registry");
                }
                PelreRenRegistrykey.Close();
            }
            else
            {
                trace.WriteLine("ERROR - did not find PelreRen Entry in registry");
            }
        }
        /// <summary>
        /// Removes the most recent config by shifting the slots up and emptying slot 5, which also
        /// changes the folder getStoragePathConfig prefers.
        /// </summary>
        public void removeMostRecentConfig(StreamWriter trace)
        {
            user_mostRecentConfigs[0] = user_mostRecentConfigs[1];
            user_mostRecentConfigs[1] = user_mostRecentConfigs[2];
            user_mostRecentConfigs[2] = user_mostRecentConfigs[3];
            user_mostRecentConfigs[3] = user_mostRecentConfigs[4];
            user_mostRecentConfigs[4] = user_mostRecentConfigs[5];
            user_mostRecentConfigs[5] = "";

            RegistryKey PelreRenRegistrykey = Registry.CurrentUser.OpenSubKey(PelreRenRegKey);
            if (PelreRenRegistrykey != null)
            {
                RegistryKey ECUCommRegistrykey = PelreRenRegistrykey.OpenSubKey(ECUCommClientRegSubKey, true);
                if (ECUCommRegistrykey != null)
                {
                    RegistryKey ECULoggerRegistrykey = ECUCommRegistrykey.OpenSubKey(ECULoggerRegSubKey, true);
                    if (ECULoggerRegistrykey != null)
                    {
                        ECULoggerRegistrykey.SetValue(UserSettingsMRConfig1RegValue, user_mostRecentConfigs[0]);
                        ECULoggerRegistrykey.SetValue(UserSettingsMRConfig2RegValue, user_mostRecentConfigs[1]);
                        ECULoggerRegistrykey.SetValue(UserSettingsMRConfig3RegValue, user_mostRecentConfigs[2]);
                        ECULoggerRegistrykey.SetValue(UserSettingsMRConfig4RegValue, user_mostRecentConfigs[3]);
                        ECULoggerRegistrykey.SetValue(UserSettingsMRConfig5RegValue, user_mostRecentConfigs[4]);
                        ECULoggerRegistrykey.SetValue(UserSettingsMRConfig6RegValue, user_mostRecentConfigs[5]);
                        ECULoggerRegistrykey.Close();
                    }
                    else
                    {
                        trace.WriteLine("ERROR - did not find ECULogger Entry in registry");
                    }
                    ECUCommRegistrykey.Close();
                }
                else
                {
                    trace.WriteLine("ERROR - did not find ECUCommClient Entry in registry");
                }
                PelreRenRegistrykey.Close();
            }
            else
            {
                trace.WriteLine("ERROR - did not find PelreRen Entry in registry");
            }
        }

        /// <summary>
        /// Replaces the stored datalog path without checking it. The value is kept in memory even
        /// when the registry write is skipped, and it drives getStoragePathDatalog and
        /// getStorageExtensionDatalog. RegistryKey.SetValue rejects null, so a null argument throws
        /// once the ECULogger key is reached.
        /// </summary>
        public void setMostRecentDatalog(String datalog, StreamWriter trace)
        {
            user_mostRecentDataLog = datalog;
            RegistryKey PelreRenRegistrykey = Registry.CurrentUser.OpenSubKey(PelreRenRegKey);
            if (PelreRenRegistrykey != null)
            {
                RegistryKey ECUCommRegistrykey = PelreRenRegistrykey.OpenSubKey(ECUCommClientRegSubKey, true);
                if (ECUCommRegistrykey != null)
                {
                    RegistryKey ECULoggerRegistrykey = ECUCommRegistrykey.OpenSubKey(ECULoggerRegSubKey, true);
                    if (ECULoggerRegistrykey != null)
                    {
                        ECULoggerRegistrykey.SetValue(UserSettingsMRDataLogRegValue, user_mostRecentDataLog);
                        ECULoggerRegistrykey.Close();
                    }
                    else
                    {
                        trace.WriteLine("ERROR - did not find ECULogger Entry in registry");
                    }
                    ECUCommRegistrykey.Close();
                }
                else
                {
                    trace.WriteLine("ERROR - did not find ECUCommClient Entry in registry");
                }
                PelreRenRegistrykey.Close();
            }
            else
            {
                trace.WriteLine("ERROR - did not find PelreRen Entry in registry");
            }
        }

    }
}
