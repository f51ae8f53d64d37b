/*
 * Turns the configuration window's current control values and two comma-separated files from the
 * application data folder into one compact JSON string. Control values go under "settings". Lines
 * of Site.txt become "siteList" and lines of Themes.txt become "themePresetList". Parse failures
 * in numeric fields and short lines throw instead of being skipped, so a single bad row stops the
 * whole export.
 */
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
        /// Fills root in a fixed order: settings first, then sites, then theme presets. It then
        /// strips the indentation from the indented text that JObject.ToString produces.
        /// </summary>
        private string exportToJson()
        {
            JObject root = new JObject();
            JObject settings = new JObject();

            // IsChecked is a nullable bool, so an indeterminate toggle is written as JSON null
            // rather than false.
            settings.Add("accessibility", tbAccessibility.IsChecked);
            if (string.IsNullOrEmpty(txtScanIndicator.Text))
            {
                // The empty case writes the string "28", while a filled box writes a number. The
                // JSON type of scan_indicator therefore depends on the input, and non-numeric text
                // throws FormatException.
                settings.Add("scan_indicator", "28");
            }
            else
            {
                settings.Add("scan_indicator", Convert.ToInt16(txtScanIndicator.Text));
            }

            settings.Add("enable_scan", tbScanIndicator.IsChecked);
            settings.Add("mtls_cert", txtCertificate.Text);
            settings.Add("mtls_passphrase", txtCertPassword.Password);
            settings.Add("set_company_name", txtCompany.Text);
            settings.Add("default_site", cboSite.Text);
            // enable_proxy and proxy_flag further down both read tbProxyFlag, so the two keys
            // always hold the same value.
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
                // Convert.ToInt32 throws FormatException for non-digits and OverflowException
                // beyond the Int32 range, which aborts the whole export.
                settings.Add("ftp_port", Convert.ToInt32(txtFTPPort.Text));

            }
            settings.Add("ftp_username", txtFTPUserName.Text);
            settings.Add("kiosk_mode", tbKioskMode.IsChecked);
            settings.Add("logging_state", tbLogging.IsChecked);
            settings.Add("messaging_url", txtMessagingServer.Text);
            settings.Add("flowDirectiion", cboFlowDirection.Text);
            settings.Add("ping", tbPing.IsChecked);
            // Ping delay and timeout stay as raw text strings, unlike ftp_port, which is converted
            // to a number.
            settings.Add("ping_delay", txtPingDelay.Text);
            settings.Add("ping_timeout", txtPingTimeout.Text);
            // preset and preset_name are both taken from the same combo box text.
            settings.Add("preset", cboPreset.Text);
            settings.Add("preset_name", cboPreset.Text);
            settings.Add("proxy_flag", tbProxyFlag.IsChecked);
            settings.Add("proxy_host", txtProxyServer.Text);
            settings.Add("proxy_user", txtProxyUser.Text);
            settings.Add("proxy_password", txtProxyPassword.Password);
            settings.Add("quick_reconnect", tbQuickReconnect.IsChecked);
            settings.Add("smb_path", txtSMBPath.Text);
            // This value comes from the window's company field, not from any control.
            settings.Add("site", this.company);
            settings.Add("show_info", tbShowServer.IsChecked);
            settings.Add("table_scroll", cboTableScroll.Text);
            settings.Add("window_size", cboWindowSize.Text);
            settings.Add("copilot_url", txtCopilotUrl.Text);
            settings.Add("ai_greeting_url", txtGreetingUrl.Text);
            settings.Add("ai_master_key", txtMasterKey.Text);
            settings.Add("remember_password", tbRememberPassword.IsChecked);
            settings.Add("hostname_verifier", tbHostVerifier.IsChecked);
            
            root.Add("settings", settings);

            //read site list
            string siteFile = Path.Combine(SystemConfiguration.GetApplicationData(), "Site.txt");
            JArray siteArray = new JArray();
            // StreamReader throws if Site.txt does not exist, so the file must be present before
            // export.
            using (StreamReader reader = new StreamReader(siteFile))
            {
                if (!reader.EndOfStream)
                {
                    while (!reader.EndOfStream)
                    {
                        JObject site = new JObject();
                        char delimiter = ',';
                        // Split on a plain comma, so a comma inside a value shifts every later
                        // column. A blank line yields a single empty field, so fields[1] throws
                        // IndexOutOfRangeException.
                        string[] fields = reader.ReadLine().Split(delimiter);
                        site.Add("site", fields[0]);
                        site.Add("host", fields[1]);

                        // An empty port column becomes 0. Otherwise it must parse as Int32.
                        if (string.IsNullOrEmpty(fields[2]))
                        {
                            site.Add("port", 0);
                        }
                        else
                        {
                            // For the line "Main,hostA,8080,true,false", port becomes the number
                            // 8080, while selected and secure stay as the strings "true" and
                            // "false".
                            site.Add("port", Convert.ToInt32(fields[2]));
                        }
                        site.Add("selected", fields[3]);
                        site.Add("secure", fields[4]);
                        siteArray.Add(site);
                    }
                }

            }
            // The site array is attached here, before the variable is reassigned below.
            root.Add("siteList", siteArray);

            //read theme presets and build themePresetList node
            string themePresetFile = Path.Combine(SystemConfiguration.GetApplicationData(), "Themes.txt");
            // The same variable is reused for theme presets. The site array is already attached to
            // root, so it is unaffected.
            siteArray = new JArray();
            using (StreamReader reader = new StreamReader(themePresetFile))
            {
                if (!reader.EndOfStream)
                {
                    while (!reader.EndOfStream)
                    {
                        JObject preset = new JObject();
                        char delimiter = ',';
                        string[] fields = reader.ReadLine().Split(delimiter);

                        // Theme columns are read by fixed position, not in file order. For
                        // example, presetName is column 0 and ButtonStyle is column 15. Columns 22
                        // onward are handled separately, and a line with fewer than 22 fields
                        // throws IndexOutOfRangeException.
                        preset.Add("ButtonStyle", fields[15]);
                        preset.Add("actionBarPos", fields[18]);
                        preset.Add("bodyBgColor", fields[5]);
                        preset.Add("bodyBgColorBottom", fields[21]);
                        preset.Add("bodyTextColor", fields[7]);
                        preset.Add("buttonColor", fields[8]);
                        preset.Add("buttonTextColor", fields[9]);
                        preset.Add("buttonRender", fields[10]);
                        // A non-numeric or empty corner value throws FormatException from
                        // Convert.ToInt16.
                        preset.Add("buttonCorner", Convert.ToInt16(fields[20]));
                        // "Compact" is a default that column 27 may replace further down.
                        preset.Add("dataTable", "Compact");
                        if (!string.IsNullOrEmpty(fields[12]))
                        {
                            // A non-empty divider column is written as its text. An empty one
                            // becomes the boolean false, so this key can hold either a string or a
                            // bool.
                            preset.Add("dividerBetweenFields", fields[12]);
                        }
                        else
                        {
                            preset.Add("dividerBetweenFields", false);
                        }
                        
                        preset.Add("floatingLabel", fields[3]);
                        preset.Add("headerBgColor", fields[4]);
                        preset.Add("headerTextColor", fields[6]);
                        preset.Add("labelAlignment", fields[11]);
                        preset.Add("lovIconStyle", fields[14]);
                        preset.Add("menuStyle", fields[17]);
                        preset.Add("presetName", fields[0]);
                        preset.Add("requiredField", fields[16]);
                        preset.Add("selected", fields[1]);
                        preset.Add("textFieldStyle", fields[13]);
                        preset.Add("textFont", fields[2]);
                        preset.Add("titleAlignment", fields[19]);
                        // Length > n means index n exists. A line with 24 fields adds only
                        // statusTextColor (22) and statusActionColor (23).
                        if (fields.Length > 22)
                        {
                            preset.Add("statusTextColor", fields[22]);
                        }
                        if (fields.Length > 23)
                        {
                            preset.Add("statusActionColor", fields[23]);
                        }
                        if (fields.Length > 24)
                        {
                            preset.Add("goodStatusBackgroundColor", fields[24]);
                        }
                        if (fields.Length > 25)
                        {
                            preset.Add("badStatusBackgroundColor", fields[25]);
                        }
                        if (fields.Length > 26)
                        {
                            preset.Add("neutralStatusBackgroundColor", fields[26]);
                        }
                        if (fields.Length > 27)
                        {
                            // The indexer overwrites the earlier "Compact" value. Calling Add
                            // again with the same key would throw ArgumentException in JObject.
                            preset["dataTable"] = fields[27];
                        }
                        siteArray.Add(preset);
                    }
                }

            }

            // Each preset line adds one object. An empty Themes.txt yields an empty array rather
            // than a missing key.
            root.Add("themePresetList", siteArray);

            // Minify the JObject
            return Regex.Replace(root.ToString(), "(\"(?:[^\"\\\\]|\\\\.)*\")|\\s+", "$1");
        }
    }
}
