/*
 * Backs a settings window with two parts: connection and behaviour settings kept as "KEY = value"
 * lines in UserConfiguration.txt, and appearance presets kept as comma-separated rows in
 * Themes.txt. The constructor loads both files into the controls. Save rewrites the whole settings
 * file and also copies each value into SystemConfiguration.UserConfig and the static fields of
 * Util, so the running session sees them. Preset handling shares the presets array and the
 * selected cboPreset entry: rows are read into presets, choosing one fills the controls through
 * FillTheme, and ThemeRow turns the controls back into a row for saving or for a new preset.
 */
using FlexiDesktop.Utils;
using MaterialDesignThemes.Wpf;
using Microsoft.Web.WebView2.Wpf;

using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace FlexiDesktop
{
    /// <summary>
    /// Interaction logic for UserConfiguration.xaml
    /// </summary>
    public partial class UserConfiguration : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string host;
        public string company;
        // Folder under application data that ClientService loads the client certificate from.
        private string certificateFile = "CertificateFile";
        // Theme field 18 (action bar position) with the commas around it.
        private string top = ",Top,";
        /// <summary>
        /// Used by the preset and import handlers to read the current Material Design theme, set
        /// its primary colour (and sometimes its secondary colour) from the theme picker, and apply
        /// it again.
        /// </summary>
        private readonly PaletteHelper _paletteHelper = new PaletteHelper();

        public UserConfiguration()
        {
            // InitializeComponent must run first because both readers below write straight into
            // the named controls it creates.
            InitializeComponent();
            ReadUserConfiguration();
            ReadThemeFromFile();
        }

        /// <summary>
        /// Fills the setting controls from UserConfiguration.txt ("KEY = value" lines, passwords
        /// encrypted) and the default-site list from Site.txt.
        /// </summary>
        private void ReadUserConfiguration()
        {
            // A missing Site.txt just leaves the default-site list empty.
            string siteFile = System.IO.Path.Combine(SystemConfiguration.GetApplicationData(), "Site.txt");
            cboSite.Items.Clear();
            if (File.Exists(siteFile))
            {
                foreach (string line in File.ReadAllLines(siteFile))
                {
                    cboSite.Items.Add(line.Split(',')[0]);
                }
            }
            // Unlike Site.txt, UserConfiguration.txt must exist, since File.ReadAllLines throws
            // when it does not.
            System.Collections.Specialized.NameValueCollection config = new System.Collections.Specialized.NameValueCollection();
            foreach (string line in File.ReadAllLines(System.IO.Path.Combine(SystemConfiguration.GetApplicationData(), "UserConfiguration.txt")))
            {
                if (line.IndexOf("=") > 0)
                {
                    config[line.Substring(0, line.IndexOf("=")).Trim()] = line.Substring(line.IndexOf("=") + 1).Trim();
                }
            }
            // A key absent from the file reads as null, which leaves the toggle unchecked; flags
            // are on only for the exact text "YES".
            tbScanIndicator.IsChecked = config["SEND_DATASTREAM_INDICATOR"] == "YES";
            txtScanIndicator.Text = config["DATASTREAM_VALUE"];
            tbLogging.IsChecked = config["LOGGING"] == "YES";
            cboWindowSize.Text = config["WINDOW_SIZE"];
            txtMessagingServer.Text = config["MESSAGING_URL"];
            tbQuickReconnect.IsChecked = config["RECONNECT"] == "YES";
            tbShowServer.IsChecked = config["SHOW_SERVER_INFO"] == "YES";
            txtCompany.Text = config["COMPANY"];
            slFont.Value = Convert.ToDouble(config["FONT_SIZE"]);
            cboSite.Text = config["DEFAULT_SITE"];
            cboFlowDirection.Text = config["FLOW_DIRECTION"];
            tbProxyFlag.IsChecked = config["PROXY_FLAG"] == "YES";
            txtProxyServer.Text = config["PROXY_SERVER"];
            txtProxyUser.Text = config["PROXY_USER"];
            // Stored passwords are the ciphertext written by btnSetting_Click, so they are
            // decrypted before going into the password boxes.
            txtProxyPassword.Password = Util.DecryptCipherTextToPlainText(config["PROXY_PASSWORD"]);
            txtFTPHost.Text = config["FTP_HOST"];
            txtFTPPort.Text = config["FTP_PORT"];
            txtFTPUserName.Text = config["FTP_USERNAME"];
            txtFTPPassword.Password = Util.DecryptCipherTextToPlainText(config["FTP_PASSWORD"]);
            txtSMBPath.Text = config["SMB_PATH"];
            tbAccessibility.IsChecked = config["ACCESSIBILITY"] == "YES";
            tbKioskMode.IsChecked = config["KIOSK_MODE"] == "YES";
            cboTableScroll.Text = config["TABLE_SCROLL_TYPE"];
            tbPing.IsChecked = config["PING"] == "YES";
            txtPingTimeout.Text = config["PING_TIMEOUT"];
            txtPingDelay.Text = config["PING_DELAY"];
            txtCertificate.Text = config["CERTIFICATE_FILE"];
            txtCertPassword.Password = Util.DecryptCipherTextToPlainText(config["CERTIFICATE_FILE_PASSWORD"]);
            txtCopilotUrl.Text = config["COPILOT_URL"];
            txtGreetingUrl.Text = config["AI_GREETING_URL"];
            txtMasterKey.Text = config["AI_MASTER_KEY"];
            tbRememberPassword.IsChecked = config["REMEMBER_PASSWORD"] == "YES";
            cboProgressStyle.Text = config["PROGRESS_STYLE"];
            tbHostVerifier.IsChecked = config["HOSTNAME_VERIFIER"] == "YES";
        }

        // The rows of Themes.txt, in the order cboPreset lists them.
        private string[][] presets;

        /// <summary>
        /// Lists the presets of Themes.txt and selects the active (last "Y") row, which fills the
        /// theme controls.
        /// </summary>
        private void ReadThemeFromFile()
        {
            // presets is replaced before the list is cleared, because clearing and reselecting
            // raise cboPreset_SelectionChanged, which indexes into presets. Column 0 of each row
            // is the preset name and column 1 its active flag.
            presets = File.ReadAllLines(System.IO.Path.Combine(SystemConfiguration.GetApplicationData(), "Themes.txt"))
                .Select(line => line.Split(',')).ToArray();
            cboPreset.Items.Clear();
            foreach (string[] field in presets)
            {
                cboPreset.Items.Add(field[0]);
            }
            // FindLastIndex picks the last row whose second field is exactly "Y". With rows
            // "A,N,…", "B,Y,…", "C,Y,…" it selects index 2. With no such row it gives -1, which
            // leaves nothing selected and the theme controls unchanged. Setting the index raises
            // SelectionChanged, which does the filling.
            cboPreset.SelectedIndex = Array.FindLastIndex(presets, field => field[1].Equals("Y"));
        }

        /// <summary>
        /// Choosing a preset fills the theme controls from its row, so Save preset writes it back
        /// as it was unless it is changed.
        /// </summary>
        private void cboPreset_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips index -1, which occurs while the list is being cleared or when no row is
            // active.
            if (cboPreset.SelectedIndex >= 0)
            {
                FillTheme(presets[cboPreset.SelectedIndex]);
            }
        }

        /// <summary>
        /// Fills the theme controls from a row of Themes.txt.
        /// </summary>
        private void FillTheme(string[] active)
        {
            // Colour fields hold text such as "#FF2196F3", the form Color.ToString writes in
            // ThemeRow, and ColorConverter parses that back; a colour it cannot parse throws.
            Color color(string value) => (Color)ColorConverter.ConvertFromString(value);
            cboFont.Text = active[2];
            // bool.Parse accepts "True" or "False" in any letter case, which is what ThemeRow
            // writes for a set toggle.
            tbFloating.IsChecked = bool.Parse(active[3]);
            themeColorPicker.Color = color(active[4]);
            bodyColorPicker.Color = color(active[5]);
            headerTextColorPicker.Color = color(active[6]);
            bodyTextColorPicker.Color = color(active[7]);
            buttonColorPicker.Color = color(active[8]);
            buttonTextColorPicker.Color = color(active[9]);
            cboButtonRender.Text = active[10];
            cboAlignment.Text = active[11];
            tbDivider.IsChecked = bool.Parse(active[12]);
            cboTextFieldStyle.Text = active[13];
            cboLovIcon.Text = active[14];
            cboButtonStyle.Text = active[15];
            cboRequiredField.Text = active[16];
            cboMenuStyle.Text = active[17];
            // Column 18 is not read here. ThemeRow always writes the fixed value held in top
            // there, so whatever a row holds in that column is replaced the next time the row is
            // saved.
            cboTitleAlignment.Text = active[19];
            txtButtonCorner.Text = active[20];
            bodyColorPicker2.Color = color(active[21]);
            // Columns 22 to 26 are optional, as in exportToJson.
            if (active.Length > 26)
            {
                statusTextColorPicker.Color = color(active[22]);
                statusActionColorPicker.Color = color(active[23]);
                goodStatusBackgroundColor.Color = color(active[24]);
                badStatusBackgroundColor.Color = color(active[25]);
                neutralStatusBackgroundColor.Color = color(active[26]);
            }
        }

        /// <summary>
        /// Rewrites the row of the selected preset from the theme controls, in the field order of
        /// DialogHost_DialogClosing, and makes it the only active ("Y") row. Column 27 is kept.
        /// </summary>
        private void WriteThemeToFile()
        {
            string themeFile = System.IO.Path.Combine(SystemConfiguration.GetApplicationData(), "Themes.txt");
            string[] lines = File.ReadAllLines(themeFile);
            // Rows are matched by exact name in column 0 against cboPreset.Text, so every row with
            // that name is rewritten and the rest only lose their active mark.
            for (int i = 0; i < lines.Length; i++)
            {
                string[] field = lines[i].Split(',');
                if (field[0].Equals(cboPreset.Text))
                {
                    lines[i] = ThemeRow(cboPreset.Text)
                        + (field.Length > 27 ? "," + field[27] : "");
                }
                else
                {
                    // Clearing the mark on every other row leaves the rewritten row as the one
                    // FindLastIndex selects on reload.
                    lines[i] = lines[i].Replace(",Y,", ",N,");
                }
            }
            File.WriteAllLines(themeFile, lines);
        }

        /// <summary>
        /// The preset row, marked active, from the theme controls. The position of each field is
        /// the file format that Util.setupTheme reads.
        /// </summary>
        private string ThemeRow(string presetName)
        {
            // Fields are joined with bare commas and no quoting, so the name and every text value
            // must be free of commas, or the columns shift when the row is split again. The row
            // has 27 fields, indices 0 to 26, which passes FillTheme's length check for the status
            // colours.
            return presetName + ",Y," +
                        cboFont.Text + "," +
                        tbFloating.IsChecked.ToString() + "," +
                        themeColorPicker.Color.ToString() + "," +
                        bodyColorPicker.Color.ToString() + "," +
                        headerTextColorPicker.Color.ToString() + "," +
                        bodyTextColorPicker.Color.ToString() + "," +
                        buttonColorPicker.Color.ToString() + "," +
                        buttonTextColorPicker.Color.ToString() + "," +
                        cboButtonRender.Text + "," +
                        cboAlignment.Text + "," +
                        tbDivider.IsChecked.ToString() + "," +
                        cboTextFieldStyle.Text + "," +
                        cboLovIcon.Text + "," +
                        cboButtonStyle.Text + "," +
                        cboRequiredField.Text + "," +
                        cboMenuStyle.Text + top + cboTitleAlignment.Text + "," + txtButtonCorner.Text + "," + bodyColorPicker2.Color.ToString()
                        + "," + statusTextColorPicker.Color.ToString()
                        + "," + statusActionColorPicker.Color.ToString()
                        + "," + goodStatusBackgroundColor.Color.ToString()
                        + "," + badStatusBackgroundColor.Color.ToString()
                        + "," + neutralStatusBackgroundColor.Color.ToString();
        }

        /// <summary>
        /// The preset handlers write Themes.txt before calling this, so the applied theme matches
        /// the saved row.
        /// </summary>
        private void SetAppTheme()
        {
            Util.setupTheme();
        }

        /// <summary>
        /// Called by btnImport_Click after both settings files have been deleted.
        /// </summary>
        private void importFromJson(string json)
        {
            Util.readConfiguration(json);
        }

        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            if (!txtProxyServer.Text.Equals("") && !txtProxyServer.Text.Contains("http"))
            {
                Util.ShowDialog("Warning", "Please input valid http url for proxy server", "Message");
                return;
            }
            // Read before the UserConfig.Clear below, which would lose it. It is written back
            // later as CERTIFICATE_FILE_PASSWORD2, so the value held before this save is kept next
            // to the new one.
            String defaultCertPass = (SystemConfiguration.UserConfig["CERTIFICATE_FILE_PASSWORD"] != null) ? SystemConfiguration.UserConfig["CERTIFICATE_FILE_PASSWORD"] : "";
            StringBuilder stringBuilder = new StringBuilder();
            // From here on, each key is appended to the file text and added to UserConfig in the
            // same order, so both hold the same pairs, and each key is added only once after the
            // Clear. Toggles compared with == true treat an indeterminate (null) state as "NO".
            SystemConfiguration.UserConfig.Clear();
            stringBuilder.Append("SEND_DATASTREAM_INDICATOR").Append(" = ").Append((tbScanIndicator.IsChecked == true) ? "YES" : "NO").AppendLine();
            SystemConfiguration.UserConfig.Add("SEND_DATASTREAM_INDICATOR", (tbScanIndicator.IsChecked == true) ? "YES" : "NO");
            stringBuilder.Append("DATASTREAM_VALUE").Append(" = ").Append(txtScanIndicator.Text).AppendLine();
            SystemConfiguration.UserConfig.Add("DATASTREAM_VALUE", txtScanIndicator.Text.ToString());
            stringBuilder.Append("LOGGING").Append(" = ").Append((tbLogging.IsChecked == true) ? "YES" : "NO").AppendLine();
            SystemConfiguration.UserConfig.Add("LOGGING", (tbLogging.IsChecked == true) ? "YES" : "NO");
            stringBuilder.Append("WINDOW_SIZE").Append(" = ").Append(cboWindowSize.Text).AppendLine();
            SystemConfiguration.UserConfig.Add("WINDOW_SIZE", cboWindowSize.Text);
            stringBuilder.Append("MESSAGING_URL").Append(" = ").Append(txtMessagingServer.Text).AppendLine();
            SystemConfiguration.UserConfig.Add("MESSAGING_URL", txtMessagingServer.Text.ToString());
            stringBuilder.Append("RECONNECT").Append(" = ").Append((tbQuickReconnect.IsChecked == true) ? "YES" : "NO").AppendLine();
            SystemConfiguration.UserConfig.Add("RECONNECT", (tbQuickReconnect.IsChecked == true) ? "YES" : "NO");
            stringBuilder.Append("SHOW_SERVER_INFO").Append(" = ").Append((tbShowServer.IsChecked == true) ? "YES" : "NO").AppendLine();
            SystemConfiguration.UserConfig.Add("SHOW_SERVER_INFO", (tbShowServer.IsChecked == true) ? "YES" : "NO");
            stringBuilder.Append("COMPANY").Append(" = ").Append(txtCompany.Text).AppendLine();
            SystemConfiguration.UserConfig.Add("COMPANY", txtCompany.Text.ToString());
            stringBuilder.Append("FONT_SIZE").Append(" = ").Append(slFont.Value).AppendLine();
            SystemConfiguration.UserConfig.Add("FONT_SIZE", slFont.Value.ToString());
            stringBuilder.Append("DEFAULT_SITE").Append(" = ").Append(cboSite.Text).AppendLine();
            SystemConfiguration.UserConfig.Add("DEFAULT_SITE", cboSite.Text);
            stringBuilder.Append("FLOW_DIRECTION").Append(" = ").Append(cboFlowDirection.Text).AppendLine();
            SystemConfiguration.UserConfig.Add("FLOW_DIRECTION", cboFlowDirection.Text);
            stringBuilder.Append("PROXY_FLAG").Append(" = ").Append((tbProxyFlag.IsChecked == true) ? "YES" : "NO").AppendLine();
            SystemConfiguration.UserConfig.Add("PROXY_FLAG", (tbProxyFlag.IsChecked == true) ? "YES" : "NO");
            stringBuilder.Append("PROXY_SERVER").Append(" = ").Append(txtProxyServer.Text).AppendLine();
            SystemConfiguration.UserConfig.Add("PROXY_SERVER", txtProxyServer.Text);
            stringBuilder.Append("PROXY_USER").Append(" = ").Append(txtProxyUser.Text).AppendLine();
            SystemConfiguration.UserConfig.Add("PROXY_USER", txtProxyUser.Text);
            // Passwords are encrypted both in the file and in UserConfig; only the password boxes
            // hold plain text.
            stringBuilder.Append("PROXY_PASSWORD").Append(" = ").Append(Util.EncryptPlainTextToCipherText(txtProxyPassword.Password)).AppendLine();
            SystemConfiguration.UserConfig.Add("PROXY_PASSWORD", Util.EncryptPlainTextToCipherText(txtProxyPassword.Password));
            stringBuilder.Append("FTP_HOST").Append(" = ").Append(txtFTPHost.Text).AppendLine();
            SystemConfiguration.UserConfig.Add("FTP_HOST", txtFTPHost.Text);
            stringBuilder.Append("FTP_PORT").Append(" = ").Append(txtFTPPort.Text).AppendLine();
            SystemConfiguration.UserConfig.Add("FTP_PORT", txtFTPPort.Text);
            stringBuilder.Append("FTP_USERNAME").Append(" = ").Append(txtFTPUserName.Text).AppendLine();
            SystemConfiguration.UserConfig.Add("FTP_USERNAME", txtFTPUserName.Text);
            stringBuilder.Append("FTP_PASSWORD").Append(" = ").Append(Util.EncryptPlainTextToCipherText(txtFTPPassword.Password)).AppendLine();
            SystemConfiguration.UserConfig.Add("FTP_PASSWORD", Util.EncryptPlainTextToCipherText(txtFTPPassword.Password));
            stringBuilder.Append("SMB_PATH").Append(" = ").Append(txtSMBPath.Text).AppendLine();
            SystemConfiguration.UserConfig.Add("SMB_PATH", txtSMBPath.Text);
            stringBuilder.Append("ACCESSIBILITY").Append(" = ").Append((tbAccessibility.IsChecked == true) ? "YES" : "NO").AppendLine();
            SystemConfiguration.UserConfig.Add("ACCESSIBILITY", (tbAccessibility.IsChecked == true) ? "YES" : "NO");
            stringBuilder.Append("KIOSK_MODE").Append(" = ").Append((tbKioskMode.IsChecked == true) ? "YES" : "NO").AppendLine();
            SystemConfiguration.UserConfig.Add("KIOSK_MODE", (tbKioskMode.IsChecked == true) ? "YES" : "NO");
            stringBuilder.Append("TABLE_SCROLL_TYPE").Append(" = ").Append(cboTableScroll.Text).AppendLine();
            SystemConfiguration.UserConfig.Add("TABLE_SCROLL_TYPE", cboTableScroll.Text);
            stringBuilder.Append("PING").Append(" = ").Append((tbPing.IsChecked == true) ? "YES" : "NO").AppendLine();
            SystemConfiguration.UserConfig.Add("PING", (tbPing.IsChecked == true) ? "YES" : "NO");
            stringBuilder.Append("PING_TIMEOUT").Append(" = ").Append(txtPingTimeout.Text).AppendLine();
            SystemConfiguration.UserConfig.Add("PING_TIMEOUT", txtPingTimeout.Text);

            stringBuilder.Append("PING_DELAY").Append(" = ").Append(txtPingDelay.Text).AppendLine();
            SystemConfiguration.UserConfig.Add("PING_DELAY", txtPingDelay.Text);

            stringBuilder.Append("CERTIFICATE_FILE").Append(" = ").Append(txtCertificate.Text).AppendLine();
            SystemConfiguration.UserConfig.Add("CERTIFICATE_FILE", txtCertificate.Text);
            stringBuilder.Append("CERTIFICATE_FILE_PASSWORD").Append(" = ").Append(Util.EncryptPlainTextToCipherText(txtCertPassword.Password)).AppendLine();
            SystemConfiguration.UserConfig.Add("CERTIFICATE_FILE_PASSWORD", Util.EncryptPlainTextToCipherText(txtCertPassword.Password));
            stringBuilder.Append("COPILOT_URL").Append(" = ").Append(txtCopilotUrl.Text).AppendLine();
            SystemConfiguration.UserConfig.Add("COPILOT_URL", txtCopilotUrl.Text);
            stringBuilder.Append("AI_GREETING_URL").Append(" = ").Append(txtGreetingUrl.Text).AppendLine();
            SystemConfiguration.UserConfig.Add("AI_GREETING_URL", txtGreetingUrl.Text);
            stringBuilder.Append("AI_MASTER_KEY").Append(" = ").Append(txtMasterKey.Text).AppendLine();
            SystemConfiguration.UserConfig.Add("AI_MASTER_KEY", txtMasterKey.Text);
            stringBuilder.Append("REMEMBER_PASSWORD").Append(" = ").Append((tbRememberPassword.IsChecked == true) ? "YES" : "NO").AppendLine();
            SystemConfiguration.UserConfig.Add("REMEMBER_PASSWORD", (tbRememberPassword.IsChecked == true) ? "YES" : "NO");
            // Added only when a previous value existed, so a first save writes no
            // CERTIFICATE_FILE_PASSWORD2 line.
            if (!String.IsNullOrEmpty(defaultCertPass))
            {
                stringBuilder.Append("CERTIFICATE_FILE_PASSWORD2").Append(" = ").Append(defaultCertPass).AppendLine();
                SystemConfiguration.UserConfig.Add("CERTIFICATE_FILE_PASSWORD2", defaultCertPass);
            }
            stringBuilder.Append("PROGRESS_STYLE").Append(" = ").Append(cboProgressStyle.Text).AppendLine();
            SystemConfiguration.UserConfig.Add("PROGRESS_STYLE", cboProgressStyle.Text);
            stringBuilder.Append("HOSTNAME_VERIFIER").Append(" = ").Append((tbHostVerifier.IsChecked.Value) ? "YES" : "NO").AppendLine();
            SystemConfiguration.UserConfig.Add("HOSTNAME_VERIFIER", tbHostVerifier.IsChecked.Value ? "YES" : "NO");

            // Session copies for code that reads Util rather than the file; the passwords go there
            // encrypted, as they are in the file.
            Util.proxyUrl = txtProxyServer.Text;
            Util.proxyUser = txtProxyUser.Text;
            Util.proxyPassword = Util.EncryptPlainTextToCipherText(txtProxyPassword.Password);
            Util.proxyUrlFlag = tbProxyFlag.IsChecked.Value;
            Util.ftpHost = txtFTPHost.Text;
            Util.ftpPort = txtFTPPort.Text;
            Util.ftpUserName = txtFTPUserName.Text;
            Util.ftpPassword = Util.EncryptPlainTextToCipherText(txtFTPPassword.Password);
            Util.smbPath = txtSMBPath.Text;
            Util.kioskMode = tbKioskMode.IsChecked.Value;
            Util.certificateFile = txtCertificate.Text;
            Util.certificatePassword = Util.EncryptPlainTextToCipherText(txtCertPassword.Password);
            Util.copilotUrl = txtCopilotUrl.Text;
            Util.isStorePassword = tbRememberPassword.IsChecked.Value;
            Util.aiGreetingUrl = txtGreetingUrl.Text;
            Util.aiMasterKey = txtMasterKey.Text;
            Util.hostVerifier = tbHostVerifier.IsChecked.Value;
            var configFile = System.IO.Path.Combine(SystemConfiguration.GetApplicationData(), "UserConfiguration.txt");
            // The writer opens with append set to false, so the file is overwritten as a whole
            // only after every value has been built, and keys not in stringBuilder drop out of it.
            using (StreamWriter streamWriter = new StreamWriter(configFile, false))
            {
                streamWriter.Write(stringBuilder.ToString());
                streamWriter.Flush();
                streamWriter.Close();
            }
            Util.ShowDialog("Message", "Setting has been saved", "Message");
        }

        private void btnDeletePreset_Click(object sender, RoutedEventArgs e)
        {
            // The return value of Util.ShowDialog decides the delete. Every row whose name equals
            // the selected text is dropped.
            if (Util.ShowDialog("Confirm", "Are you sure delete " + cboPreset.Text + " ?", "Confirm"))
            {
                string[] lines = File.ReadAllLines(System.IO.Path.Combine(SystemConfiguration.GetApplicationData(), "Themes.txt"));
                // All lines are read before this writer truncates the same file.
                StreamWriter stream = new StreamWriter(System.IO.Path.Combine(SystemConfiguration.GetApplicationData(), "Themes.txt"), false);
                for (int i = 0; i < lines.Length; i++)
                {
                    if (!lines[i].Split(',')[0].Equals(cboPreset.Text))
                    {
                        stream.WriteLine(lines[i]);
                    }
                }
                stream.Flush();
                stream.Close();
                // Reloading reselects the last active row. Deleting the active preset can leave
                // none, and then nothing is selected and the controls keep the deleted preset's
                // values.
                ReadThemeFromFile();
            }
        }

        private void DialogHost_DialogClosing(object sender, DialogClosingEventArgs eventArgs)
        {
            // Parameter is the value the dialog was closed with. Only true runs the save; any
            // other close passes through unchanged.
            if (Equals(eventArgs.Parameter, true))
            {
                if (!string.IsNullOrWhiteSpace(txtPresetName.Text))
                {
                    var themeFile = System.IO.Path.Combine(SystemConfiguration.GetApplicationData(), "Themes.txt");
                    var content = File.ReadAllText(themeFile);
                    // Every row loses its active mark before the new row is appended marked "Y",
                    // so the new preset is the only active one and ReadThemeFromFile selects it. A
                    // name already in use gives a second row with that name.
                    content = content.Replace(",Y,", ",N,");
                    File.WriteAllText(themeFile, content);
                    using (StreamWriter stream = new StreamWriter(System.IO.Path.Combine(SystemConfiguration.GetApplicationData(), "Themes.txt"), true))
                    {
                        // The append writer opens only after WriteAllText has written and closed
                        // the file.
                        stream.WriteLine(ThemeRow(txtPresetName.Text));
                        stream.Flush();
                        stream.Close();
                    }
                    ReadThemeFromFile();
                    SetAppTheme();
                    // Only the primary colour is set here, while btnSavePreset_Click also sets the
                    // secondary colour.
                    var theme = _paletteHelper.GetTheme();
                    theme.SetPrimaryColor(themeColorPicker.Color);
                    _paletteHelper.SetTheme(theme);
                    Util.ShowDialog("Message", "New Theme has been saved", "Message");
                }
                else
                {
                    // Cancel keeps the dialog open, so a name can still be typed.
                    eventArgs.Cancel();
                    Util.ShowDialog("Message", "Please input preset name", "Message");
                }
            }
        }

        private void btnSavePreset_Click(object sender, RoutedEventArgs e)
        {
            // The row is written first because SetAppTheme applies the theme from the file.
            // ReadThemeFromFile then reloads the list, which still selects this preset because it
            // is now the active row.
            WriteThemeToFile();
            SetAppTheme();
            var theme = _paletteHelper.GetTheme();
            theme.SetPrimaryColor(themeColorPicker.Color);
            theme.SetSecondaryColor(themeColorPicker.Color);
            _paletteHelper.SetTheme(theme);
            ReadThemeFromFile();
            Util.ShowDialog("Message", "Theme has been saved", "Message");
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            // A cancelled dialog leaves FileName empty, and the check below relies on that because
            // the ShowDialog result is not read.
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();

            openFileDialog.Filter = "JSON Files (*.json)|*.json";
            openFileDialog.Title = "Import Setting";
            openFileDialog.ShowDialog();
            if (!string.IsNullOrEmpty(openFileDialog.FileName))
            {
                // Both files are deleted before the import. ReadUserConfiguration and
                // ReadThemeFromFile then read them with File.ReadAllLines, which throws if
                // importFromJson has not written them again.
                System.IO.File.Delete(System.IO.Path.Combine(SystemConfiguration.GetApplicationData(), "Themes.txt"));
                System.IO.File.Delete(System.IO.Path.Combine(SystemConfiguration.GetApplicationData(), "UserConfiguration.txt"));

                importFromJson(System.IO.File.ReadAllText(openFileDialog.FileName));

                ReadUserConfiguration();
                ReadThemeFromFile();
                // Primary and secondary colours both follow the imported theme colour, as in
                // btnSavePreset_Click.
                var theme = _paletteHelper.GetTheme();
                theme.SetPrimaryColor(themeColorPicker.Color);
                theme.SetSecondaryColor(themeColorPicker.Color);
                _paletteHelper.SetTheme(theme);

                SetAppTheme();
                Util.ShowDialog("Message", "Setting has been imported successfully", "Message");
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();

            saveFileDialog.Filter = "JSON Files (*.json)|*.json";
            saveFileDialog.Title = "Export Setting";
            // As with import, a cancelled dialog leaves FileName empty, so nothing is written.
            saveFileDialog.ShowDialog();

            // If the file name is not an empty string open it for saving.
            if (!string.IsNullOrEmpty(saveFileDialog.FileName))
            {
                // WriteAllText creates the chosen file or overwrites it.
                System.IO.File.WriteAllText(saveFileDialog.FileName, exportToJson());
                saveFileDialog = null;
                Util.ShowDialog("Message", "Setting has been exported successfully", "Message");
            }
        }

        private void btnChangeKioskPass_Click(object sender, RoutedEventArgs e)
        {
            ChangePasswordForm cpf = new ChangePasswordForm();
            cpf.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            // ShowDialog blocks until the password form closes.
            cpf.ShowDialog();
        }

        private void btnCert_Click(object sender, RoutedEventArgs e)
        {
            // Only .pfx files are offered, starting from the root of drive C.
            var dialog = new Microsoft.Win32.OpenFileDialog()
            {
                InitialDirectory = @"C:\",
                Filter = "PFX|*.pfx"
            };

            if (dialog.ShowDialog() == true)
            {
                // The backup folder is created first because the else branch below moves a file
                // into it.
                if (!Directory.Exists(System.IO.Path.Combine(SystemConfiguration.GetApplicationData(), "CertificateFile_Backup")))
                {
                    Directory.CreateDirectory(System.IO.Path.Combine(SystemConfiguration.GetApplicationData(), "CertificateFile_Backup"));
                }
                // On first use there is nothing to back up, so the folder is only created.
                // Otherwise the backup folder's first file is deleted and the certificate folder's
                // first file is moved in. For example, with CertificateFile\old.pfx present,
                // choosing new.pfx leaves CertificateFile_Backup\old.pfx and
                // CertificateFile\new.pfx.
                if (!Directory.Exists(System.IO.Path.Combine(SystemConfiguration.GetApplicationData(), certificateFile)))
                {
                    Directory.CreateDirectory(System.IO.Path.Combine(SystemConfiguration.GetApplicationData(), certificateFile));
                }
                else
                {
                    DirectoryInfo dir = new DirectoryInfo(SystemConfiguration.GetApplicationData() + "\\CertificateFile_Backup");
                    if (dir.Exists)
                    {
                        FileInfo[] files = dir.GetFiles();
                        if (files.Length > 0)
                            files[0].Delete();
                    }

                    dir = new DirectoryInfo(SystemConfiguration.GetApplicationData() + "\\CertificateFile");
                    if (dir.Exists)
                    {
                        FileInfo[] files = dir.GetFiles();
                        if (files.Length > 0)
                            files[0].MoveTo(System.IO.Path.Combine(SystemConfiguration.GetApplicationData(), "CertificateFile_Backup\\") + files[0].Name);
                    }
                }

                FileInfo fi = new FileInfo(dialog.FileName);

                // A file of the same name is deleted first because File.Copy without overwrite
                // throws when the target exists.
                if (File.Exists(@System.IO.Path.Combine(System.IO.Path.Combine(SystemConfiguration.GetApplicationData(), certificateFile), fi.Name)))
                {
                    File.Delete(@System.IO.Path.Combine(System.IO.Path.Combine(SystemConfiguration.GetApplicationData(), certificateFile), fi.Name));
                }
                File.Copy(dialog.FileName, @System.IO.Path.Combine(System.IO.Path.Combine(SystemConfiguration.GetApplicationData(), certificateFile), fi.Name));
                // The text box then holds the path of the copy, not of the chosen file, and the
                // path reaches the settings file only when Save is pressed.
                txtCertificate.Text = @System.IO.Path.Combine(System.IO.Path.Combine(SystemConfiguration.GetApplicationData(), certificateFile), fi.Name);
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // This clears the fields and the session values only. The settings file still holds the
            // old certificate until Save is pressed.
            txtCertificate.Text = "";
            txtCertPassword.Password = "";
            Util.certificateFile = "";
            Util.certificatePassword = "";
        }
    }
}
