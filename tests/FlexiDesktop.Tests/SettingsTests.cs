/*
 * Round-trips the settings through the program's readers. An exported JSON, given directly or
 * wrapped in an upload, goes through Util.readConfiguration; files written into the redirected
 * application data folder are read by re-running SystemConfiguration's static constructor, as a
 * restart would. Results come from shared static state: SystemConfiguration.UserConfig, Util's
 * fields and AppTheme. Because that state and the environment variables are process-wide, each
 * test first gets its own folder, and the xUnit collection keeps these tests from running in
 * parallel with others in the same collection.
 */
using System;
using System.IO;
using FlexiDesktop.Beans;
using FlexiDesktop.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FlexiDesktop.Tests
{
    /// <summary>
    /// The settings files as the program writes and reads them back. The writers inside the
    /// UserConfiguration window (save, preset dialog, export) need WPF, so their output is given
    /// here in the form they write it. The application data folder is redirected to a temporary
    /// folder through the ICA branch of SystemConfiguration.GetApplicationData.
    /// </summary>
    [Collection("Application data")]
    public class SettingsTests
    {
        // exportToJson's shape and JSON types: toggles as booleans, font_size a double, ports and
        // scan_indicator numbers, passwords in plain text, a preset row read from Themes.txt.
        private const string exportJson = """
            {"settings":{"accessibility":false,"scan_indicator":28,"enable_scan":true,"mtls_cert":"","mtls_passphrase":"",
            "set_company_name":"C1","default_site":"Main [C1]","enable_proxy":true,"font_size":16.0,"ftp_host":"","ftp_password":"",
            "ftp_port":0,"ftp_username":"","kiosk_mode":false,"logging_state":false,"messaging_url":"http://chat.example/api/v1",
            "flowDirectiion":"RTL","ping":false,"ping_delay":"","ping_timeout":"","preset":"Blue","preset_name":"Blue","proxy_flag":true,
            "proxy_host":"http://proxy.example:8080","proxy_user":"u","proxy_password":"p=ss","quick_reconnect":true,"smb_path":"",
            "site":"C1","show_info":true,"table_scroll":"PAGING","window_size":"Full Screen","copilot_url":"","ai_greeting_url":"",
            "ai_master_key":"","remember_password":false,"hostname_verifier":true},
            "siteList":[{"site":"DEFAULT","host":"","port":0,"selected":"Y","secure":"false"}],
            "themePresetList":[{"ButtonStyle":"Rounded Corner","actionBarPos":"Top","bodyBgColor":"#FFFAFAFA","bodyBgColorBottom":"#FFFAFAFA",
            "bodyTextColor":"#FF000000","buttonColor":"#FF3098D9","buttonTextColor":"#FFFFFFFF","buttonRender":"Vertical","buttonCorner":8,
            "dataTable":"Compact","dividerBetweenFields":"False","floatingLabel":"True","headerBgColor":"#FF3098D9","headerTextColor":"#FFFFFFFF",
            "labelAlignment":"Left","lovIconStyle":"Arrow","menuStyle":"List","presetName":"Blue","requiredField":"None","selected":"Y",
            "textFieldStyle":"Transparent","textFont":"Roboto","titleAlignment":"Center","statusTextColor":"#FFFFFFFF",
            "statusActionColor":"#FF000000","goodStatusBackgroundColor":"#FF008000","badStatusBackgroundColor":"#FFFF0000",
            "neutralStatusBackgroundColor":"#FF000000"}]}
            """;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with a new, empty
        /// profile folder; the GUID in its name keeps runs apart.
        /// </summary>
        public SettingsTests()
        {
            string profile = Path.Combine(Path.GetTempPath(), "FlexiDesktop.SettingsTests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(profile);
            Environment.SetEnvironmentVariable("SESSIONNAME", "ICA-Tests");
            // The variables stay set for the rest of the process; nothing here restores them.
            Environment.SetEnvironmentVariable("USERPROFILE", profile);
        }

        /// <summary>
        /// The path is resolved on each call, so it follows the profile set by the current test's
        /// constructor.
        /// </summary>
        private static string AppDataFile(string name)
        {
            return Path.Combine(SystemConfiguration.GetApplicationData(), name);
        }

        [Fact]
        public void ImportedExportReplacesSettingsAndPresets()
        {
            // The new folder holds no settings or presets beforehand, so everything asserted below
            // comes from the import.
            Util.readConfiguration(exportJson);

            Assert.Equal("Full Screen", SystemConfiguration.UserConfig["WINDOW_SIZE"]);
            // font_size arrives as the double 16.0. int.Parse throws on text such as "16.0", so
            // the stored value must be a whole number.
            Assert.Equal(16, int.Parse(SystemConfiguration.UserConfig["FONT_SIZE"]));
            Assert.Equal("RTL", SystemConfiguration.UserConfig["FLOW_DIRECTION"]);
            Assert.Equal("YES", SystemConfiguration.UserConfig["SEND_DATASTREAM_INDICATOR"]);
            Assert.True(Util.proxyUrlFlag);
            Assert.True(Util.hostVerifier);
            // proxyPassword holds cipher text; decrypting it gives back "p=ss" with its equals
            // sign intact.
            Assert.Equal("p=ss", Util.DecryptCipherTextToPlainText(Util.proxyPassword));
            // The import leaves exactly one row in Themes.txt, replacing any earlier presets. The
            // row has 28 comma-separated fields: it starts with presetName, selected and textFont,
            // ends with dataTable, and buttonCorner 8 is the 21st field.
            Assert.Equal(new[] { "Blue,Y,Roboto,True,#FF3098D9,#FFFAFAFA,#FFFFFFFF,#FF000000,#FF3098D9,#FFFFFFFF,Vertical,Left,False,Transparent,Arrow,Rounded Corner,None,List,Top,Center,8,#FFFAFAFA,#FFFFFFFF,#FF000000,#FF008000,#FFFF0000,#FF000000,Compact" },
                File.ReadAllLines(AppDataFile("Themes.txt")));
            Assert.Equal("#FF3098D9", AppTheme.Color);
            // AppTheme is already updated by the import, without a separate setupTheme call.
            Assert.Equal(8, AppTheme.ButtonCornerRadius);
        }

        [Fact]
        public void UploadedConfigurationIsImportedFromItsFileConfig()
        {
            // The upload carries the export as a string under file_config; readConfiguration has
            // to recognise the wrapper and parse the inner JSON.
            JObject upload = new JObject { { "device_id", "PC1" }, { "file_config", exportJson }, { "company_name", "C1" } };

            Util.readConfiguration(upload.ToString());

            Assert.Equal("C1", SystemConfiguration.UserConfig["COMPANY"]);
        }

        [Fact]
        public void SavedSettingsAreReadAgainAtTheNextStart()
        {
            Util.readConfiguration(exportJson);
            // The in-memory values are cleared, so the assertions after the restart can pass only
            // if the values were saved to the files and read back.
            Util.proxyUrlFlag = false;
            Util.proxyPassword = "";

            // The settings are loaded by SystemConfiguration's static constructor; run it again as
            // a new start would.
            typeof(SystemConfiguration).TypeInitializer.Invoke(null, null);

            // Read back from the file, the font size is the text "16", not "16.0".
            Assert.Equal("16", SystemConfiguration.UserConfig["FONT_SIZE"]);
            Assert.Equal("http://chat.example/api/v1", SystemConfiguration.UserConfig["MESSAGING_URL"]);
            Assert.True(Util.proxyUrlFlag);
            Assert.Equal("p=ss", Util.DecryptCipherTextToPlainText(Util.proxyPassword));
        }

        [Fact]
        public void ValuesHoldingEqualsSignsAreReadWhole()
        {
            // Lines take the form "KEY = value", and each value here contains "=" itself. The
            // reader must split only at the first separator and keep the rest whole.
            File.WriteAllLines(AppDataFile("UserConfiguration.txt"), new[]
            {
                "AI_MASTER_KEY = c2OntmV7f1P0JC==",
                "COPILOT_URL = http://copilot.example/chat?model=a&lang=en",
                "MESSAGING_URL = http://chat.example/api?room=1"
            });

            typeof(SystemConfiguration).TypeInitializer.Invoke(null, null);

            // The trailing "==" of the key survives the read.
            Assert.Equal("c2OntmV7f1P0JC==", Util.aiMasterKey);
            Assert.Equal("http://copilot.example/chat?model=a&lang=en", Util.copilotUrl);
            Assert.Equal("http://chat.example/api?room=1", SystemConfiguration.UserConfig["MESSAGING_URL"]);
        }

        [Fact]
        public void KioskPasswordInSystemKeyIsReadAtTheNextStartAndAnUnreadableKeyFallsBack()
        {
            // ChangePasswordForm writes the new kiosk password encrypted into System.key.
            File.WriteAllText(AppDataFile("System.key"), Util.EncryptPlainTextToCipherText("k1osk"));
            // The file holds only the encrypted password; re-running the static constructor
            // decrypts it into kioskPassword.
            typeof(SystemConfiguration).TypeInitializer.Invoke(null, null);
            Assert.Equal("k1osk", Util.kioskPassword);

            // Text that does not decrypt must not stop the static constructor; kioskPassword then
            // falls back to "System".
            File.WriteAllText(AppDataFile("System.key"), "not a cipher text");
            typeof(SystemConfiguration).TypeInitializer.Invoke(null, null);
            Assert.Equal("System", Util.kioskPassword);
        }

        [Fact]
        public void PresetRowAsTheWindowWritesItIsApplied()
        {
            // DialogHost_DialogClosing's row: 27 fields, toggles as "True"/"False", no dataTable.
            File.WriteAllLines(AppDataFile("Themes.txt"), new[]
            {
                "Default,N,Roboto,false,#FF1780CB,#FFFFFFFF,#FF000000,#FF000000,#FF1780CB,#FFFFFFFF,Horizontal,Left,false,Underline,Magnifier,Sharp Corner,Label with Asterik,Grid,Top,Center,5,#FFFFFFFF,#FFFFFFFF,#FF000000,#FF008000,#FFFF0000,#FF000000,Compact",
                "Mine,Y,Roboto,True,#FF112233,#FFFFFFFF,#FF000000,#FF000000,#FF112233,#FFFFFFFF,Vertical,Right,False,Redwood,Arrow,Rounded Corner,Yellow Background,List,Top,Right,3,#FFEEEEEE,#FF111111,#FF222222,#FF333333,#FF444444,#FF555555"
            });

            // Of the two rows, only "Mine" is marked Y. It comes second and has 27 fields with no
            // dataTable, and setupTheme must still apply it.
            Util.setupTheme();

            Assert.Equal("#FF112233", AppTheme.Color);
            // "True" in field 4 sets FloatingLabel, and "False" in field 13 clears Divider.
            Assert.True(AppTheme.FloatingLabel);
            Assert.False(AppTheme.Divider);
            Assert.Equal("Redwood", AppTheme.TextFieldStyle);
            Assert.Equal(3, AppTheme.ButtonCornerRadius);
            // Field 27 of the short row becomes neutralStatusBackgroundColor, so the fields are
            // read by position.
            Assert.Equal("#FF555555", AppTheme.neutralStatusBackgroundColor);
            // The row has no 28th field, yet dataTable still ends up as "Compact".
            Assert.Equal("Compact", AppTheme.dataTable);
        }
    }
}
