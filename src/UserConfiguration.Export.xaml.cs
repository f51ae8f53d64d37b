using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using FlexiDesktop.Utils;
using Microsoft.Win32;

namespace FlexiDesktop
{
    /// <summary>
    /// This Utility Window enables users to configure their flexi settings.
    /// </summary>
    public partial class UserConfiguration : Window
    {
        /// <summary>
        /// Builds one JSON object with three top-level nodes in this order: "settings", "siteList"
        /// and "themePresetList". Returns it minified, so the text is a single line.
        /// </summary>
        private string exportToJson()
        {
            JObject rss = new JObject();
            JObject settings = new JObject();

            settings.Add("accessibility", tbAccessibility.IsChecked);
            // When the scan indicator is empty, the string "28" is written. When it has text, a
            // number is written, so the JSON type of this key depends on the input.
            if (string.IsNullOrEmpty(txtScanIndicator.Text))
            {
                settings.Add("scan_indicator", "28");
            }
            else
            {
                // Convert.ToInt16 throws FormatException or OverflowException on text that is
                // non-numeric or outside -32768..32767.
                settings.Add("scan_indicator", Convert.ToInt16(txtScanIndicator.Text));
            }

            settings.Add("enable_scan", tbScanIndicator.IsChecked);
            settings.Add("mtls_cert", txtCertificate.Text);
            settings.Add("mtls_passphrase", txtCertPassword.Password);
            settings.Add("set_company_name", txtCompany.Text);
            settings.Add("default_site", cboSite.Text);
            settings.Add("enable_proxy", tbProxyFlag.IsChecked);
            settings.Add("font_size", slFont.Value);
            settings.Add("ftp_host", txtFTPHost.Text);
            settings.Add("ftp_password", txtFTPPassword.Password);
            // An empty FTP port exports as 0. Anything else must parse as Int32.
            if (string.IsNullOrEmpty(txtFTPPort.Text))
            {
                settings.Add("ftp_port", 0);
            }
            else
            {
                settings.Add("ftp_port", Convert.ToInt32(txtFTPPort.Text));

            }
            settings.Add("ftp_username", txtFTPUserName.Text);
            settings.Add("kiosk_mode", tbKioskMode.IsChecked);
            settings.Add("logging_state", tbLogging.IsChecked);
            settings.Add("messaging_url", txtMessagingServer.Text);
            settings.Add("flowDirectiion", cboFlowDirection.Text);
            settings.Add("ping", tbPing.IsChecked);
            // Ping delay and timeout are exported as raw text, not numbers.
            settings.Add("ping_delay", txtPingDelay.Text);
            settings.Add("ping_timeout", txtPingTimeout.Text);
            // The preset combo text is written under both "preset" and "preset_name".
            settings.Add("preset", cboPreset.Text);
            settings.Add("preset_name", cboPreset.Text);
            // tbProxyFlag feeds both "enable_proxy" and "proxy_flag", so the two always match.
            settings.Add("proxy_flag", tbProxyFlag.IsChecked);
            settings.Add("proxy_host", txtProxyServer.Text);
            settings.Add("proxy_user", txtProxyUser.Text);
            settings.Add("proxy_password", txtProxyPassword.Password);
            settings.Add("quick_reconnect", tbQuickReconnect.IsChecked);
            settings.Add("smb_path", txtSMBPath.Text);
            settings.Add("site", this.company);
            settings.Add("show_info", tbShowServer.IsChecked);
            settings.Add("table_scroll", cboTableScroll.Text);
            settings.Add("window_size", cboWindowSize.Text);
            settings.Add("copilot_url", txtCopilotUrl.Text);
            settings.Add("ai_greeting_url", txtGreetingUrl.Text);
            settings.Add("ai_master_key", txtMasterKey.Text);
            settings.Add("remember_password", tbRememberPassword.IsChecked);
            settings.Add("hostname_verifier", tbHostVerifier.IsChecked);
            
            rss.Add("settings", settings);

            //read site list
            string siteFile = Path.Combine(SystemConfiguration.GetApplicationData(), "Site.txt");
            JArray siteArray = new JArray();
            // StreamReader throws if Site.txt does not exist. An empty file yields an empty
            // siteList array.
            using (StreamReader reader = new StreamReader(siteFile))
            {
                if (!reader.EndOfStream)
                {
                    while (!reader.EndOfStream)
                    {
                        JObject site = new JObject();
                        char delimiter = ',';
                        // Each site line needs at least five comma-separated fields: site, host,
                        // port, selected and secure. A blank or short line throws
                        // IndexOutOfRangeException. Values that contain commas cannot be
                        // represented.
                        string[] logLine = reader.ReadLine().Split(delimiter);
                        site.Add("site", logLine[0]);
                        site.Add("host", logLine[1]);

                        // An empty port column becomes 0. Otherwise it must parse as Int32.
                        if (string.IsNullOrEmpty(logLine[2]))
                        {
                            site.Add("port", 0);
                        }
                        else
                        {
                            site.Add("port", Convert.ToInt32(logLine[2]));
                        }
                        site.Add("selected", logLine[3]);
                        site.Add("secure", logLine[4]);
                        siteArray.Add(site);
                    }
                }

            }
            rss.Add("siteList", siteArray);

            //read theme presets and build themePresetList node
            string themePresetFile = Path.Combine(SystemConfiguration.GetApplicationData(), "Themes.txt");
            // The same variable is reused for theme presets. The site array is already attached to
            // rss, so it is unaffected.
            siteArray = new JArray();
            using (StreamReader reader = new StreamReader(themePresetFile))
            {
                if (!reader.EndOfStream)
                {
                    while (!reader.EndOfStream)
                    {
                        JObject site = new JObject();
                        char delimiter = ',';
                        string[] logLine = reader.ReadLine().Split(delimiter);

                        // Theme columns are read by fixed position, not in file order. For
                        // example, presetName is column 0 and ButtonStyle is column 15. Columns 22
                        // onward are handled separately, and a line with fewer than 22 fields
                        // throws IndexOutOfRangeException.
                        site.Add("ButtonStyle", logLine[15]);
                        site.Add("actionBarPos", logLine[18]);
                        site.Add("bodyBgColor", logLine[5]);
                        site.Add("bodyBgColorBottom", logLine[21]);
                        site.Add("bodyTextColor", logLine[7]);
                        site.Add("buttonColor", logLine[8]);
                        site.Add("buttonTextColor", logLine[9]);
                        site.Add("buttonRender", logLine[10]);
                        // Convert.ToInt16 throws on empty or non-numeric text and on values
                        // outside -32768..32767. Unlike port, this field has no empty-text
                        // fallback.
                        site.Add("buttonCorner", Convert.ToInt16(logLine[20]));
                        site.Add("dataTable", "Compact");
                        // An empty divider column exports as the JSON boolean false. A non-empty
                        // one exports as the raw string, so consumers can get either type.
                        if (!string.IsNullOrEmpty(logLine[12]))
                        {
                            site.Add("dividerBetweenFields", logLine[12]);
                        }
                        else
                        {
                            site.Add("dividerBetweenFields", false);
                        }
                        
                        site.Add("floatingLabel", logLine[3]);
                        site.Add("headerBgColor", logLine[4]);
                        site.Add("headerTextColor", logLine[6]);
                        site.Add("labelAlignment", logLine[11]);
                        site.Add("lovIconStyle", logLine[14]);
                        site.Add("menuStyle", logLine[17]);
                        site.Add("presetName", logLine[0]);
                        site.Add("requiredField", logLine[16]);
                        site.Add("selected", logLine[1]);
                        site.Add("textFieldStyle", logLine[13]);
                        site.Add("textFont", logLine[2]);
                        site.Add("titleAlignment", logLine[19]);
                        // Columns 22 to 27 are optional, and each key is added only when its
                        // column is present. This lets shorter lines still load.
                        if (logLine.Length > 22)
                        {
                            site.Add("statusTextColor", logLine[22]);
                        }
                        if (logLine.Length > 23)
                        {
                            site.Add("statusActionColor", logLine[23]);
                        }
                        if (logLine.Length > 24)
                        {
                            site.Add("goodStatusBackgroundColor", logLine[24]);
                        }
                        if (logLine.Length > 25)
                        {
                            site.Add("badStatusBackgroundColor", logLine[25]);
                        }
                        if (logLine.Length > 26)
                        {
                            site.Add("neutralStatusBackgroundColor", logLine[26]);
                        }
                        if (logLine.Length > 27)
                        {
                            // This overwrites the "Compact" default set above only when column 27
                            // exists.
                            site["dataTable"] = logLine[27];
                        }
                        siteArray.Add(site);
                    }
                }

            }

            rss.Add("themePresetList", siteArray);

            // Minify the JObject
            return Regex.Replace(rss.ToString(), "(\"(?:[^\"\\\\]|\\\\.)*\")|\\s+", "$1");
        }
    }
}
