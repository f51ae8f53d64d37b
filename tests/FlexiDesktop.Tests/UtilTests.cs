using System.IO;
using FlexiDesktop.Beans;
using FlexiDesktop.Utils;
using Xunit;

namespace FlexiDesktop.Tests
{
    // These tests write Themes.txt and UserConfiguration.txt in the application data folder, so
    // they run in one collection with any other test of those files.
    [Collection("Application data files")]
    public class UtilTests
    {
        private static readonly string themesFile = Path.Combine(SystemConfiguration.GetApplicationData(), "Themes.txt");

        [Fact]
        public void PasswordCipherRoundTripsToOneLineAndKeepsEmptyEmpty()
        {
            string cipherText = Util.EncryptPlainTextToCipherText("p=ss wörd");

            Assert.NotEqual("p=ss wörd", cipherText);
            Assert.DoesNotContain("\n", cipherText);
            Assert.Equal("p=ss wörd", Util.DecryptCipherTextToPlainText(cipherText));
            Assert.Equal("", Util.EncryptPlainTextToCipherText(""));
            Assert.Equal("", Util.DecryptCipherTextToPlainText(""));
        }

        [Fact]
        public void SiteNamesAndHostsRejectTheSiteFileSeparators()
        {
            Assert.False(Util.HasSpecialCharacter("Main [C1]"));
            Assert.False(Util.HasSpecialCharacter("flexi-01.example.com"));
            Assert.True(Util.HasSpecialCharacter("a,b"));
            Assert.True(Util.HasSpecialCharacter("a#b"));
        }

        [Fact]
        public void ThemeTakesTheLastActiveRowAndFillsAShortRowFromDefault()
        {
            // The first two rows as App seeds them, then a row as a new preset is saved (27 columns).
            File.WriteAllLines(themesFile, new[]
            {
                "Default,Y,Roboto,false,#FF1780CB,#FFFFFFFF,#FF000000,#FF000000,#FF1780CB,#FFFFFFFF,Horizontal,Left,false,Underline,Magnifier,Sharp Corner,Label with Asterik,Grid,Top,Center,5,#FFFFFFFF,#FFFFFFFF,#FF000000,#FF008000,#FFFF0000,#FF000000,Compact",
                "Flexipro,Y,Proxima Nova,True,#FF26305F,#FFF7F8FA,#FFFFFFFF,#FF000000,#FF26305F,#FFFFFFFF,Vertical,Left,false,Flexipro,Magnifier,Sharp Corner,None,Grid,Top,Left,5,#FFFFFCF8,#FFFFFFFF,#FF000000,#FF008000,#FFFF0000,#FF000000,Compact",
                "Mine,Y,Arial,True,#FF112233,#FFFFFFFF,#FF000000,#FF000000,#FF112233,#FFFFFFFF,Vertical,Right,True,Rounded Box,Arrow,Rounded Corner,None,List,Top,Left,8,#FFEEEEEE,#FF010101,#FF020202,#FF030303,#FF040404,#FF050505",
            });

            Util.setupTheme();

            Assert.Equal("Arial", AppTheme.Font);
            Assert.True(AppTheme.FloatingLabel);
            Assert.True(AppTheme.Divider);
            Assert.Equal("Rounded Box", AppTheme.TextFieldStyle);
            Assert.Equal(8, AppTheme.ButtonCornerRadius);
            Assert.Equal("#FF050505", AppTheme.neutralStatusBackgroundColor);
            Assert.Equal("Compact", AppTheme.dataTable);
        }

        [Fact]
        public void ThemeWithoutActiveRowFailsAndDefaultUIApplies()
        {
            File.WriteAllLines(themesFile, new[] { "Redwood,N,Roboto,false,#FFD3D3D3,#FFFFFCF8,#FF000000,#FF000000,#FFD3D3D3,#FF070707,Vertical,Left,false,Redwood,Magnifier,Sharp Corner,None,List(Redwood),Top,Left,5,#FFFFFCF8,#FFFFFFFF,#FF000000,#FF008000,#FFFF0000,#FF000000,Compact" });

            // App catches the failure and falls back to setupDefaultUI.
            Assert.ThrowsAny<System.Exception>(() => Util.setupTheme());
            Util.setupDefaultUI();

            Assert.Equal("Roboto", AppTheme.Font);
            Assert.Equal("#FF1780CB", AppTheme.Color);
            Assert.Equal("Label with Asterik", AppTheme.RequiredField);
            Assert.Equal(5, AppTheme.ButtonCornerRadius);
        }

        [Fact]
        public void ExportedConfigurationIsAppliedToTheFilesAndSettings()
        {
            // Shaped as UserConfiguration's exportToJson writes it.
            string json = @"{""settings"":{""accessibility"":false,""scan_indicator"":28,""enable_scan"":true,""mtls_cert"":"""",""mtls_passphrase"":"""",""set_company_name"":""C1"",""default_site"":""Main [C1]"",""enable_proxy"":true,""font_size"":16.0,""ftp_host"":"""",""ftp_password"":"""",""ftp_port"":0,""ftp_username"":"""",""kiosk_mode"":false,""logging_state"":false,""messaging_url"":"""",""flowDirectiion"":""RTL"",""ping"":false,""ping_delay"":"""",""ping_timeout"":"""",""preset"":""Blue"",""preset_name"":""Blue"",""proxy_flag"":true,""proxy_host"":""http://proxy:8080"",""proxy_user"":""u"",""proxy_password"":""secret"",""quick_reconnect"":true,""smb_path"":"""",""site"":""C1"",""show_info"":true,""table_scroll"":""PAGING"",""window_size"":""Desktop"",""copilot_url"":"""",""ai_greeting_url"":"""",""ai_master_key"":"""",""remember_password"":false,""hostname_verifier"":true},"
                + @"""siteList"":[{""site"":""DEFAULT"",""host"":"""",""port"":0,""selected"":""Y"",""secure"":""false""}],"
                + @"""themePresetList"":[{""ButtonStyle"":""Sharp Corner"",""actionBarPos"":""Top"",""bodyBgColor"":""#FFFFFFFF"",""bodyBgColorBottom"":""#FFFFFFFF"",""bodyTextColor"":""#FF000000"",""buttonColor"":""#FF1780CB"",""buttonTextColor"":""#FFFFFFFF"",""buttonRender"":""Horizontal"",""buttonCorner"":5,""dataTable"":""Compact"",""dividerBetweenFields"":""false"",""floatingLabel"":""false"",""headerBgColor"":""#FF1780CB"",""headerTextColor"":""#FF000000"",""labelAlignment"":""Left"",""lovIconStyle"":""Magnifier"",""menuStyle"":""Grid"",""presetName"":""Default"",""requiredField"":""Label with Asterik"",""selected"":""N"",""textFieldStyle"":""Underline"",""textFont"":""Roboto"",""titleAlignment"":""Center"",""statusTextColor"":""#FFFFFFFF"",""statusActionColor"":""#FF000000"",""goodStatusBackgroundColor"":""#FF008000"",""badStatusBackgroundColor"":""#FFFF0000"",""neutralStatusBackgroundColor"":""#FF000000""},"
                + @"{""ButtonStyle"":""Rounded Corner"",""actionBarPos"":""Top"",""bodyBgColor"":""#FFFAFAFA"",""bodyBgColorBottom"":""#FFFAFAFA"",""bodyTextColor"":""#FF000000"",""buttonColor"":""#FF3098D9"",""buttonTextColor"":""#FFFFFFFF"",""buttonRender"":""Vertical"",""buttonCorner"":7,""dataTable"":""Compact"",""dividerBetweenFields"":false,""floatingLabel"":""True"",""headerBgColor"":""#FF3098D9"",""headerTextColor"":""#FFFFFFFF"",""labelAlignment"":""Left"",""lovIconStyle"":""Arrow"",""menuStyle"":""List"",""presetName"":""Blue"",""requiredField"":""None"",""selected"":""Y"",""textFieldStyle"":""Transparent"",""textFont"":""Verdana"",""titleAlignment"":""Left""}]}";

            Util.readConfiguration(json);

            string[] userConfiguration = File.ReadAllLines(Path.Combine(SystemConfiguration.GetApplicationData(), "UserConfiguration.txt"));
            Assert.Contains("PROXY_FLAG = YES", userConfiguration);
            Assert.Contains("FONT_SIZE = 16", userConfiguration);
            Assert.Contains("FLOW_DIRECTION = RTL", userConfiguration);
            Assert.Contains("PROXY_PASSWORD = " + Util.proxyPassword, userConfiguration);
            Assert.Equal("secret", Util.DecryptCipherTextToPlainText(Util.proxyPassword));
            Assert.Equal("YES", SystemConfiguration.UserConfig["RECONNECT"]);
            Assert.True(Util.proxyUrlFlag);
            Assert.True(Util.hostVerifier);
            Assert.Equal("", Util.certificatePassword);

            string[] themes = File.ReadAllLines(themesFile);
            Assert.Equal(2, themes.Length);
            Assert.Equal("Blue,Y,Verdana,True,#FF3098D9,#FFFAFAFA,#FFFFFFFF,#FF000000,#FF3098D9,#FFFFFFFF,Vertical,Left,False,Transparent,Arrow,Rounded Corner,None,List,Top,Left,7,#FFFAFAFA,#FFFFFFFF,#FF000000,#FF008000,#FFFF0000,#FF000000,Compact", themes[1]);
            Assert.Equal("Verdana", AppTheme.Font);
            Assert.Equal(7, AppTheme.ButtonCornerRadius);
        }
    }
}
