/*
 * Loads the user's settings once, the first time any SystemConfiguration member is used, from
 * UserConfiguration.txt in the folder that GetApplicationData picks. If the file is missing, it is
 * first created with six defaults. Each KEY = value line goes into UserConfig, and a fixed set of
 * keys is also copied into static fields of Util. Keys still missing after the read are appended
 * to both the file and UserConfig with defaults, so the two agree. The same constructor then
 * prepares LocalCache, the encrypted System.key holding the kiosk password, and tempFolder, all
 * under that data folder.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Management;
using System.Reflection;

#nullable enable

namespace FlexiDesktop.Utils
{
    /// <summary>
    /// All members are static, so the first read of UserConfig or TempFolder from any class runs
    /// the static constructor and with it the whole file and folder setup below.
    /// </summary>
    public class SystemConfiguration
    {
        /// <summary>
        /// NameValueCollection.Add on a key that already exists keeps both values. A key repeated
        /// in the file therefore reads back from the indexer as its values joined by commas, such
        /// as "NO,YES".
        /// </summary>
        public static NameValueCollection UserConfig = new NameValueCollection();

        /// <summary>
        /// Set once at the end of the static constructor, after the folder has been created.
        /// </summary>
        private static readonly string _tempFolder;

        static SystemConfiguration()
        {
            // Creating these Util collections here means they exist once any SystemConfiguration
            // member has been touched, before any file is read.
            Util.userRoom = new NameValueCollection();
            Util.lastReadMessageRoom = new NameValueCollection();
            
            //config creation

            if (!File.Exists(Path.Combine(GetApplicationData(), "UserConfiguration.txt")))
            {
                // This creates an empty file; the writer below opens it with append set to false
                // and replaces its content with the six starting defaults.
                FileStream fs = new FileStream(Path.Combine(GetApplicationData(), "UserConfiguration.txt"), FileMode.OpenOrCreate);
                fs.Flush();
                fs.Close();

                // Only these six keys are written at creation; every other default is appended by
                // the second pass after the file has been read.
                StreamWriter userConfigurationStreamWriter = new StreamWriter(Path.Combine(GetApplicationData(), "UserConfiguration.txt"), false);
                userConfigurationStreamWriter.WriteLine("SEND_DATASTREAM_INDICATOR = NO");
                userConfigurationStreamWriter.WriteLine("DATASTREAM_VALUE = 28");
                userConfigurationStreamWriter.WriteLine("LOGGING = NO");
                userConfigurationStreamWriter.WriteLine("KIOSK_MODE = NO");
                userConfigurationStreamWriter.WriteLine("ACCESSIBILITY = NO");
                userConfigurationStreamWriter.WriteLine("TABLE_SCROLL_TYPE = PAGING");
                userConfigurationStreamWriter.Flush();
                userConfigurationStreamWriter.Close();
            }

            using (StreamReader streamReader = new StreamReader(Path.Combine(GetApplicationData(), "UserConfiguration.txt")))
            {
                string[]? configurationSplit = null;
                string rawLine = string.Empty;
                char sep = '=';
                while (!streamReader.EndOfStream)
                {
                    // Each line is split on every '=', so configurationSplit[0] is the untrimmed
                    // text before the first '=' and its trailing space matters for the Util checks
                    // below.
                    rawLine = streamReader.ReadLine();

                    // Lines without '=' are skipped for UserConfig. Keys and values are trimmed,
                    // and the value is the whole text after the first '='. Example: "A = x=y"
                    // stores "x=y".
                    configurationSplit = rawLine.Split(sep);

                    if (configurationSplit.Length > 1)
                    {
                        // A key containing PASSWORD anywhere is tested before WINDOW_SIZE and
                        // keeps the whole remainder, as in the general branch.
                        if (configurationSplit[0].IndexOf("PASSWORD") >= 0)
                        {
                            UserConfig.Add(configurationSplit[0].Trim(), rawLine.Substring(rawLine.IndexOf("=") + 1).Trim());
                        }
                        else if (configurationSplit[0].Trim().Equals("WINDOW_SIZE"))
                        {
                            // WINDOW_SIZE uses only the text between the first and second '=', and
                            // an empty value becomes Desktop. Example: "WINDOW_SIZE =" stores
                            // Desktop, so the default pass below does not append it again.
                            if (string.IsNullOrEmpty(configurationSplit[1].Trim()))
                            {
                                UserConfig.Add(configurationSplit[0].Trim(), "Desktop");
                            }
                            else
                            {
                                UserConfig.Add(configurationSplit[0].Trim(), configurationSplit[1].Trim());
                            }
                        }
                        else
                        {
                            UserConfig.Add(configurationSplit[0].Trim(), rawLine.Substring(rawLine.IndexOf("=") + 1).Trim());
                        }
                    }

                    // These checks compare the untrimmed key with one trailing space, so they
                    // match only the spacing "KEY = value". A line like "PROXY_FLAG=YES" still
                    // fills UserConfig but leaves the Util field unassigned. Example: "PROXY_FLAG
                    // = YES" splits into "PROXY_FLAG " and " YES", which trims to YES.
                    if (configurationSplit[0] == "PROXY_FLAG " && configurationSplit.Length == 2)
                    {
                        // The comparison is case-sensitive, so "yes" or an empty value gives
                        // false.
                        Util.proxyUrlFlag = configurationSplit[1].Trim().Equals("YES") ? true : false;
                    }

                    if (configurationSplit[0] == "PROXY_SERVER " && configurationSplit.Length > 1)
                    {
                        Util.proxyUrl = rawLine.Substring(rawLine.IndexOf("=") + 1).Trim();
                    }

                    // Keys tested with Length == 2 are skipped when the value itself contains '='.
                    // Those tested with Length > 1 take the whole text after the first '='.
                    if (configurationSplit[0] == "PROXY_USER " && configurationSplit.Length == 2)
                    {
                        Util.proxyUser = configurationSplit[1].Trim();
                    }

                    if (configurationSplit[0] == "PROXY_PASSWORD " && configurationSplit.Length > 1)
                    {
                        Util.proxyPassword = rawLine.Substring(rawLine.IndexOf("=") + 1).Trim();
                    }

                    if (configurationSplit[0] == "FTP_HOST " && configurationSplit.Length == 2)
                    {
                        Util.ftpHost = configurationSplit[1].Trim();
                    }

                    if (configurationSplit[0] == "FTP_PORT " && configurationSplit.Length == 2)
                    {
                        // Kept as the raw trimmed text; no number parsing happens here.
                        Util.ftpPort = configurationSplit[1].Trim();
                    }

                    if (configurationSplit[0] == "FTP_USERNAME " && configurationSplit.Length == 2)
                    {
                        Util.ftpUserName = configurationSplit[1].Trim();
                    }

                    if (configurationSplit[0] == "FTP_PASSWORD " && configurationSplit.Length > 1)
                    {
                        Util.ftpPassword = rawLine.Substring(rawLine.IndexOf("=") + 1).Trim();
                    }

                    if (configurationSplit[0] == "SMB_PATH " && configurationSplit.Length == 2)
                    {
                        Util.smbPath = configurationSplit[1].Trim();
                    }

                    // ACCESSIBILITY is stored both in UserConfig and in this flag. Only the flag
                    // depends on the exact "ACCESSIBILITY " spacing.
                    if (configurationSplit[0] == "ACCESSIBILITY " && configurationSplit.Length == 2)
                    {
                        Util.accessibility = configurationSplit[1].Trim().Equals("YES") ? true : false;
                    }

                    if (configurationSplit[0] == "CERTIFICATE_FILE " && configurationSplit.Length == 2)
                    {
                        Util.certificateFile = configurationSplit[1].Trim();
                    }

                    if (configurationSplit[0] == "CERTIFICATE_FILE_PASSWORD " && configurationSplit.Length > 1)
                    {
                        Util.certificatePassword = rawLine.Substring(rawLine.IndexOf("=") + 1).Trim();
                    }

                    // URLs and the key take the whole text after the first '=', so a URL ending
                    // "?a=b" and a Base64 key ending "==" are kept as written.
                    if (configurationSplit[0] == "COPILOT_URL " && configurationSplit.Length > 1)
                    {
                        Util.copilotUrl = rawLine.Substring(rawLine.IndexOf("=") + 1).Trim();
                    }

                    if (configurationSplit[0] == "AI_GREETING_URL " && configurationSplit.Length > 1)
                    {
                        Util.aiGreetingUrl = rawLine.Substring(rawLine.IndexOf("=") + 1).Trim();
                    }

                    if (configurationSplit[0] == "AI_MASTER_KEY " && configurationSplit.Length > 1)
                    {
                        Util.aiMasterKey = rawLine.Substring(rawLine.IndexOf("=") + 1).Trim();
                    }

                    // REMEMBER_PASSWORD and HOSTNAME_VERIFIER have no default in the pass below,
                    // so without a matching line these fields are not assigned here at all.
                    if (configurationSplit[0] == "REMEMBER_PASSWORD " && configurationSplit.Length == 2)
                    {
                        Util.isStorePassword = configurationSplit[1].Trim().Equals("YES") ? true : false;
                    }

                    if (configurationSplit[0] == "HOSTNAME_VERIFIER " && configurationSplit.Length == 2)
                    {
                        Util.hostVerifier = configurationSplit[1].Trim().Equals("YES") ? true : false;
                    }
                }
                configurationSplit = null;
            }

            // Appending adds each missing key to the end of the file with the same default placed
            // in UserConfig. Util fields are filled only by the read loop, so a default written
            // now (for example "PROXY_FLAG =") affects them only on the next start.
            using (StreamWriter streamWriterConfig = new StreamWriter(Path.Combine(GetApplicationData(), "UserConfiguration.txt"), true))
            {
                // Get returns null only for an absent key. A key present with an empty value
                // returns "" and is left as it is.
                if (UserConfig.Get("WINDOW_SIZE") == null)
                {
                    streamWriterConfig.WriteLine("WINDOW_SIZE = Desktop");
                    UserConfig.Add("WINDOW_SIZE", "Desktop");
                }

                if (UserConfig.Get("RECONNECT") == null)
                {
                    streamWriterConfig.WriteLine("RECONNECT = NO");
                    UserConfig.Add("RECONNECT", "NO");
                }

                if (UserConfig.Get("MESSAGING_URL") == null)
                {
                    // Values are trimmed when read, so "MESSAGING_URL =" and "COMPANY = " both
                    // load as an empty string.
                    streamWriterConfig.WriteLine("MESSAGING_URL =");
                    UserConfig.Add("MESSAGING_URL", "");
                }

                if (UserConfig.Get("SHOW_SERVER_INFO") == null)
                {
                    streamWriterConfig.WriteLine("SHOW_SERVER_INFO = YES");
                    UserConfig.Add("SHOW_SERVER_INFO", "YES");
                }

                if (UserConfig.Get("COMPANY") == null)
                {
                    streamWriterConfig.WriteLine("COMPANY = ");
                    UserConfig.Add("COMPANY", "");
                }

                if (UserConfig.Get("FONT_SIZE") == null)
                {
                    streamWriterConfig.WriteLine("FONT_SIZE = 14");
                    UserConfig.Add("FONT_SIZE", "14");
                }

                if (UserConfig.Get("DEFAULT_SITE") == null)
                {
                    streamWriterConfig.WriteLine("DEFAULT_SITE =");
                    UserConfig.Add("DEFAULT_SITE", "");
                }

                if (UserConfig.Get("FLOW_DIRECTION") == null)
                {
                    streamWriterConfig.WriteLine("FLOW_DIRECTION = LTR");
                    UserConfig.Add("FLOW_DIRECTION", "LTR");
                }

                if (UserConfig.Get("PROXY_FLAG") == null)
                {
                    streamWriterConfig.WriteLine("PROXY_FLAG =");
                    UserConfig.Add("PROXY_FLAG", "");
                }

                if (UserConfig.Get("PROXY_SERVER") == null)
                {
                    streamWriterConfig.WriteLine("PROXY_SERVER =");
                    UserConfig.Add("PROXY_SERVER", "");
                }

                if (UserConfig.Get("PROXY_USER") == null)
                {
                    streamWriterConfig.WriteLine("PROXY_USER =");
                    UserConfig.Add("PROXY_USER", "");
                }

                if (UserConfig.Get("PROXY_PASSWORD") == null)
                {
                    streamWriterConfig.WriteLine("PROXY_PASSWORD =");
                    UserConfig.Add("PROXY_PASSWORD", "");
                }

                if (UserConfig.Get("SMB_PATH") == null)
                {
                    streamWriterConfig.WriteLine("SMB_PATH =");
                    UserConfig.Add("SMB_PATH", "");
                }

                if (UserConfig.Get("ACCESSIBILITY") == null)
                {
                    streamWriterConfig.WriteLine("ACCESSIBILITY = NO");
                    UserConfig.Add("ACCESSIBILITY", "NO");
                }

                if (UserConfig.Get("KIOSK_MODE") == null)
                {
                    streamWriterConfig.WriteLine("KIOSK_MODE = NO");
                    UserConfig.Add("KIOSK_MODE", "NO");
                }

                if (UserConfig.Get("TABLE_SCROLL_TYPE") == null)
                {
                    streamWriterConfig.WriteLine("TABLE_SCROLL_TYPE = PAGING");
                    UserConfig.Add("TABLE_SCROLL_TYPE", "PAGING");
                }

                if (UserConfig.Get("PROGRESS_STYLE") == null)
                {
                    streamWriterConfig.WriteLine("PROGRESS_STYLE = Default");
                    UserConfig.Add("PROGRESS_STYLE", "Default");
                }

                if (UserConfig.Get("COPILOT_URL") == null)
                {
                    streamWriterConfig.WriteLine("COPILOT_URL =");
                    UserConfig.Add("COPILOT_URL", "");
                }
                if (UserConfig.Get("AI_GREETING_URL") == null)
                {
                    streamWriterConfig.WriteLine("AI_GREETING_URL =");
                    UserConfig.Add("AI_GREETING_URL", "");
                }
                if (UserConfig.Get("AI_MASTER_KEY") == null)
                {
                    streamWriterConfig.WriteLine("AI_MASTER_KEY =");
                    UserConfig.Add("AI_MASTER_KEY", "");
                }

                streamWriterConfig.Flush();
            }

            // Util.features starts empty here; nothing in this constructor fills it.
            Util.features = new NameValueCollection();

            // Both LocalCache and tempFolder are created only if missing, so existing contents
            // survive restarts.
            if (!Directory.Exists(Path.Combine(GetApplicationData(), "LocalCache")))
            {
                Directory.CreateDirectory(Path.Combine(GetApplicationData(), "LocalCache"));
            }

            // On first run the kiosk password is System and is stored encrypted. Later runs
            // decrypt the stored text instead.
            if (!File.Exists(Path.Combine(GetApplicationData(), "System.key")))
            {
                using (StreamWriter systemKeyStreamWriter = new StreamWriter(Path.Combine(GetApplicationData(), "System.key"), true))
                {
                    systemKeyStreamWriter.Write(Util.EncryptPlainTextToCipherText("System"));
                }
                Util.kioskPassword = "System";
            }
            else
            {
                try
                {
                    // Any failure while reading or decrypting the key file falls back to System
                    // rather than stopping the static constructor.
                    Util.kioskPassword = Util.DecryptCipherTextToPlainText(File.ReadAllText(Path.Combine(GetApplicationData(), "System.key")));
                }
                catch
                {
                    Util.kioskPassword = "System";
                }
            }

            // A folder deleted while the program runs is not recreated by TempFolder, which only
            // returns this stored path.
            _tempFolder = Path.Combine(GetApplicationData(), "tempFolder");
            DirectoryInfo directoryInfo = new DirectoryInfo(_tempFolder);
            if (!directoryInfo.Exists)
            {
                directoryInfo.Create();
            }
        }

        public static string TempFolder
        {
            get
            {
                return _tempFolder;
            }
        }

        /// <summary>
        /// Returns a folder path ending in a backslash. SESSIONNAME is upper-cased before its first
        /// three characters are compared. Example: "ICA-tcp#0" gives "ICA", so the user profile is
        /// returned; "Console" gives "CON", so the executable's folder is returned.
        /// </summary>
        public static string GetPathApplication()
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SESSIONNAME")))
            {
                if (Environment.GetEnvironmentVariable("SESSIONNAME")!.ToUpper().Substring(0, 3) == "ICA")
                {
                    return Environment.GetEnvironmentVariable("USERPROFILE") + "\\";
                }
                else
                {
                    return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\";
                }
            }
            else
            {
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\";
            }
        }

        /// <summary>
        /// For any other path, a DriveInfo is built from the path and its drive type decides the
        /// result.
        /// </summary>
        private static bool PathIsNetworkPath(string path)
        {
            // A UNC path (\\server\share\...) names no drive and is always on the network.
            if (path.StartsWith(@"\\"))
            {
                return true;
            }
            DriveInfo pathRoot = new DriveInfo(path);
            return pathRoot.DriveType == DriveType.Network;
        }

        /// <summary>
        /// The data folder is chosen in this order: the profile for ICA sessions, beside the
        /// executable when it sits on a network drive or share, otherwise local application data,
        /// each under FlexiDesktop. The folder is created if missing on every call, so callers can combine
        /// file names with the result directly.
        /// </summary>
        public static string GetApplicationData()
        {
            string _directory = string.Empty;

            // The same ICA test as GetPathApplication, which sends ICA sessions to the user
            // profile.
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SESSIONNAME")))
            {
                if (Environment.GetEnvironmentVariable("SESSIONNAME")!.ToUpper().Substring(0, 3) == "ICA")
                {
                    _directory = Environment.GetEnvironmentVariable("USERPROFILE") + "\\FlexiDesktop\\";
                }
            }

            if (_directory == string.Empty)
            {
                if (PathIsNetworkPath(GetPathApplication()))
                {
                    // Reached only outside ICA sessions, so GetPathApplication returns the
                    // executable's folder with a trailing backslash. Example: "Z:\app\" gives
                    // "Z:\app\\FlexiDesktop\".
                    _directory = GetPathApplication() + "\\FlexiDesktop\\";
                }
                else
                {
                    _directory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\FlexiDesktop\\";
                }
            }
            if (!Directory.Exists(_directory))
            {
                Directory.CreateDirectory(_directory);
            }

            // Every branch ends in a backslash, and Path.Combine with a file name, such as
            // "UserConfiguration.txt", appends it directly.
            return _directory;
        }
    }
}
