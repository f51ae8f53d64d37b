/*
 * Runs the site selection window that starts a session. It keeps a list of server sites in
 * Site.txt under the application data folder, one comma-separated line per site, and shows their
 * names in an editable, filterable combo box. ReadConnectionFromFile fills sites, siteDetail and
 * the combo. Choosing an item raises cboSite_SelectionChanged, which copies host, port and secure
 * flag into the text fields and starts ReadConfiguration to fetch that site's configuration over
 * REST. Edits go through WriteConnectionToFile, which rewrites the file from sites plus the
 * current field values, and then a clear-and-reread keeps the combo and lookup in step. connect
 * validates the fields, hands them to the shared UIForm, hides this window and shows UIForm
 * modally.
 */
using Dynamitey;
using FlexiDesktop.Beans;
using FlexiDesktop.Client;
using FlexiDesktop.Controls;
using FlexiDesktop.Utils;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace FlexiDesktop
{
    /// <summary>
    /// Interaction logic for SiteForm.xaml
    /// </summary>
    public partial class SiteForm : Window
    {
        /// <summary>
        /// Name of the site loaded into the edit panel by the Edit toolbar button.
        /// </summary>
        private string currentSite;
        /// <summary>
        /// Index in sites of the site being edited or last chosen. A value of -1 means none: Save
        /// then selects the last item, Cancel falls back to the first, and WriteConnectionToFile
        /// does not rewrite a selected non-first row from the fields.
        /// </summary>
        private int selected;

        /// <summary>
        /// Raw Site.txt lines in file order, so index i matches combo item i. Each line is
        /// name,host,port,Y or N,secure, where Y marks the site selected at startup.
        /// </summary>
        private List<string> sites;
        /// <summary>
        /// Maps a site name to its index and line joined by '#', such as
        /// "1#Branch,srv1,8443,N,true", so the selection handler can get both from the item text
        /// alone.
        /// </summary>
        private NameValueCollection siteDetail;

        public static Socket socket = null;
        /// <summary>
        /// The text box inside the editable combo. Its Tag holds "Typed" while the user types a
        /// search and "Selection" otherwise, and the TextChanged handler filters only in the first
        /// case.
        /// </summary>
        private TextBox targetTextBox;
        /// <summary>
        /// When true, Save also fetches the site configuration, and connect uses the combo text as
        /// the company and then clears the flag.
        /// </summary>
        private bool isNewSite = false;
        private bool needRefresh = false;

        /// <summary>
        /// Key of the UserConfig entry that chooses how connect sizes UIForm.
        /// </summary>
        private const String windowSize = "WINDOW_SIZE";
        /// <summary>
        /// Name of the built-in site, which cannot be deleted and is never queried for
        /// configuration.
        /// </summary>
        private const String defaultSiteName = "DEFAULT";
        /// <summary>
        /// When true, the sites and configuration are reloaded the next time this window is activated.
        /// </summary>
        public bool NeedRefresh
        {
            get { return needRefresh; }
            set { this.needRefresh = value;}
        }

        public SiteForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles the bottom buttons, dispatching on the Name of the clicked button.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            switch (((Button)e.Source).Name)
            {
                case "btnCancel":
                    {
                        // Cancel leaves edit mode: the window returns to its normal height and
                        // toggleButton re-enables the combo.
                        Height = 500;
                        toggleButton(false);
                        tbLogin.IsEnabled = true;

                        if (selected == -1)
                            cboSite.SelectedIndex = 0;
                        else
                            cboSite.SelectedIndex = selected;

                        // Setting SelectedIndex to the value it already has raises no
                        // SelectionChanged in WPF, so the handler is called directly to put the
                        // stored host, port and secure flag back over any unsaved edits. The
                        // handler reads neither argument, so nulls are fine.
                        cboSite_SelectionChanged(null, null);
                        // In kiosk mode the connection fields stay read-only and focus goes to
                        // Connect, matching the state set in Window_Loaded.
                        if (SystemConfiguration.UserConfig["KIOSK_MODE"].Equals("YES"))
                        {
                            txtHost.IsEnabled = false;
                            txtPort.IsEnabled = false;
                            chkSecure.IsEnabled = false;
                            btnConnect.Focus();
                        }
                        else
                            txtHost.Focus();
                    }
                    break;
                case "btnExit":
                    {
                        // Exit removes every .mp4 file anywhere under the application data folder
                        // before shutting down. Alt+E in Window_PreviewKeyUp shuts down without
                        // this cleanup.
                        DirectoryInfo dir = new DirectoryInfo(SystemConfiguration.GetApplicationData());

                        var fileList = dir.GetFiles("*.mp4", SearchOption.AllDirectories);

                        for (int a = fileList.Length - 1; a >= 0; a--)
                        {
                           File.Delete(fileList[a].FullName);
                        }

                        Application.Current.Shutdown();
                    }
                    break;
                case "btnConnect":
                    connect();
                    break;
                case "btnSave":
                    try
                    {
                        Height = 500;

                        // Save checks the fields in the same order as connect, plus a digits-only
                        // port check, and stops with a message at the first failure.
                        if (txtHost.Text.Trim() == string.Empty)
                        {
                            Util.ShowDialog("Message", "Please input server address");
                            return;
                        }

                        if (Util.HasSpecialCharacter(txtHost.Text))
                        {
                            Util.ShowDialog("Message", "Invalid value, cannot contain special character");
                            txtHost.Focus();
                            return;
                        }

                        if (txtPort.Text.Trim() == string.Empty)
                        {
                            Util.ShowDialog("Message", "Please input port");
                            return;
                        }
                        // tbPort_PreviewTextInput filters typed characters only, while this check
                        // covers the whole text; for example "8a43" is rejected here.
                        Regex regex = new Regex("^\\d+$");
                        if (!regex.IsMatch(txtPort.Text))
                        {
                            Util.ShowDialog("Message", "Please input numeric value for port");
                            return;
                        }
                        // The file is written first and then reread, because WriteConnectionToFile
                        // takes names from cboSite.Text and the fields, and the combo, sites and
                        // siteDetail are only rebuilt from the file. Items.Clear is needed because
                        // ReadConnectionFromFile only appends.
                        WriteConnectionToFile();

                        cboSite.Items.Clear();
                        ReadConnectionFromFile();
                        if(isNewSite)
                        {
                            ReadConfiguration();
                        }
                        cboSite.Visibility = Visibility.Visible;

                        // With selected at -1 the last line, the newest, is shown. Otherwise the
                        // edited site is reselected and its stored values are reloaded by the
                        // direct handler call.
                        if (selected == -1)
                            cboSite.SelectedIndex = cboSite.Items.Count - 1;
                        else
                            cboSite.SelectedIndex = selected;

                        cboSite_SelectionChanged(null, null);

                        tbLogin.IsEnabled = true;
                        toggleButton(false);
                        if (SystemConfiguration.UserConfig["KIOSK_MODE"].Equals("YES"))
                        {
                            txtHost.IsEnabled = false;
                            txtPort.IsEnabled = false;
                            chkSecure.IsEnabled = false;

                            btnConnect.Focus();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure during save is shown and logged. The window stays in edit
                        // mode because toggleButton(false) was not reached.
                        Util.ShowDialog("Message", "Unexpected error occured : " + ex.Message);
                        LogUtil.error("Unexpected error occured : " + ex.Message);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Starts a session for the chosen site. It works out Util.company, validates the fields,
        /// asks for a certificate passphrase if needed, saves the site list, sizes the shared
        /// UIForm from WINDOW_SIZE and shows it modally. This method therefore returns only after
        /// UIForm closes or on an early exit.
        /// </summary>
        private void connect()
        {
            try
            {
                Util.isDisconnected = false;
                // A site name with a bracketed part gives the company inside the brackets: "Branch
                // [Sales]" splits at '[' into "Branch " and "Sales]", giving "Sales". Otherwise
                // the saved COMPANY value is used, or the site name when that value is empty.
                if(cboSite.Text.Contains("["))
                {
                    Util.company = cboSite.Text.Split(new char[] { '['})[1].Replace("]","");
                }
                else
                {
                    if(string.IsNullOrEmpty(SystemConfiguration.UserConfig["COMPANY"]))
                    {
                        Util.company = cboSite.Text;
                    }
                    else
                    {
                        Util.company = SystemConfiguration.UserConfig["COMPANY"] ?? "";
                    }
                }
                // A site just added overrides all of the above with the plain combo text.
                if (isNewSite)
                {
                    Util.company = cboSite.Text;
                    isNewSite = false;
                }


                // UIForm is created once and reused by later connects, so the size settings below
                // carry over between sessions.
                if (Util.uiForm == null)
                    Util.uiForm = new UIForm();
                if (txtHost.Text.Trim() == string.Empty)
                {
                    Util.ShowDialog("Message", "Please input server address");
                    return;
                }

                if (Util.HasSpecialCharacter(txtHost.Text))
                {
                    Util.ShowDialog("Message", "Invalid value, cannot contain special character");
                    txtHost.Focus();
                    return;
                }

                if (txtPort.Text.Trim() == string.Empty)
                {
                    Util.ShowDialog("Message", "Please input port");
                    return;
                }

                // When a certificate file is configured but no passphrase is stored, this connect
                // only collects the passphrase, stores it encrypted and returns; the user must
                // connect again to proceed.
                if (!String.IsNullOrEmpty(Util.certificateFile) && String.IsNullOrEmpty(Util.certificatePassword))
                {
                    InputBoxForm passphraseForm = new InputBoxForm();
                    passphraseForm.Title = "Set Passphrase";
                    passphraseForm.isPassword = true;
                    passphraseForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    passphraseForm.ShowDialog();
                    Util.certificatePassword = Util.EncryptPlainTextToCipherText(Util.inputValue);
                    SystemConfiguration.UserConfig["CERTIFICATE_FILE_PASSWORD"] = Util.certificatePassword;

                    StringBuilder sb = new StringBuilder();
                    string line = string.Empty;
                    // UserConfiguration.txt is read fully into memory and then overwritten, with
                    // every line containing the key replaced by the new encrypted value. A file
                    // without such a line is written back unchanged.
                    using (StreamReader sr = new StreamReader(Path.Combine(SystemConfiguration.GetApplicationData(), "UserConfiguration.txt")))
                    {
                        while (!sr.EndOfStream)
                        {
                            line = sr.ReadLine();
                            if (line.IndexOf("CERTIFICATE_FILE_PASSWORD") >= 0)
                            {
                                sb.Append("CERTIFICATE_FILE_PASSWORD = ").Append(Util.certificatePassword).AppendLine();
                            }

                            else
                            {
                                sb.Append(line).AppendLine();
                            }
                        }
                    }

                    using (StreamWriter sw = new StreamWriter(Path.Combine(SystemConfiguration.GetApplicationData(), "UserConfiguration.txt"), false))
                    {
                        sw.Write(sb.ToString());
                        sw.Flush();

                        sw.Close();
                    }

                    sb.Clear();
                    sb = null;
                    Util.ShowDialog("Message", "Passphrase set successfully");

                    return;
                }

                // Convert.ToInt32 throws OverflowException for digit strings beyond int range,
                // such as "99999999999", and the second catch below reports it.
                Util.uiForm.host = txtHost.Text;
                Util.uiForm.port = Convert.ToInt32(txtPort.Text);
                Util.uiForm.isSecure = Convert.ToBoolean(chkSecure.IsChecked);
                ClientService.isSecondCertificate = false;
                // Saving here marks the connected site with flag Y, so it is preselected at the
                // next start, and then the combo is rebuilt from the file.
                WriteConnectionToFile();

                cboSite.Items.Clear();
                ReadConnectionFromFile();

                // Fresh login state for the new session. These flags live in Util, where other
                // windows read them.
                Util.isLoginPage = true;
                Util.isSendPassword = false;
                // A new session keeps the first access token its server sends (ClientService).
                Util.accessToken = "";

                // Util.siteForm is this window, set in Window_Loaded.
                Util.siteForm.Hide();

                if (SystemConfiguration.UserConfig["ACCESSIBILITY"].Equals("YES"))
                {
                    Util.speechSynthesizer.Speak("Connecting to server. Please wait");
                }

                // A missing size setting defaults to Desktop and is stored back in UserConfig.
                if (String.IsNullOrEmpty(SystemConfiguration.UserConfig.Get(windowSize)))
                {
                    SystemConfiguration.UserConfig.Set(windowSize, "Desktop");
                }
                if (SystemConfiguration.UserConfig.Get(windowSize) == "Full Screen")//Full Screen
                {
                    Util.uiForm.WindowState = WindowState.Maximized;
                    Util.uiForm.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
                    Util.uiForm.MaxWidth = SystemParameters.MaximizedPrimaryScreenWidth;

                    Util.uiForm.MinHeight = SystemParameters.MaximizedPrimaryScreenHeight;
                    Util.uiForm.MinWidth = SystemParameters.MaximizedPrimaryScreenWidth;
                }
                else if (SystemConfiguration.UserConfig.Get(windowSize) == "Device")
                {
                    // Device mode uses a narrow window 500 wide and 800 high. On shorter screens
                    // the height is the screen height less 60, e.g. 708 on a 768-high screen.
                    Util.uiForm.Height = 800;
                    if (SystemParameters.PrimaryScreenHeight < 800)
                    {
                        Util.uiForm.Height = SystemParameters.PrimaryScreenHeight - 60;
                    }
                    Util.uiForm.hcol2.Width = new GridLength(75, GridUnitType.Star);
                    Util.uiForm.Width = 500;
                    Util.uiForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                }
                else if (SystemConfiguration.UserConfig.Get(windowSize) == "Compact")
                {
                    // At a DPI scale of exactly 1.5 the height is set to 680; other scales keep
                    // the window's own height.
                    if(Util.getDPI() == 1.5)
                    {
                        Util.uiForm.Height = 680;
                    }
                    
                    Util.uiForm.Width = 800;
                    Util.uiForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                else//Desktop
                {
                    // Same 1.5 DPI height rule as Compact; the width is left as designed.
                    if (Util.getDPI() == 1.5)
                    {
                        Util.uiForm.Height = 680;
                    }

                    Util.uiForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                }
                // Only Desktop can be resized freely; the other sizes allow minimize only.
                if (SystemConfiguration.UserConfig.Get(windowSize) == "Desktop")
                {
                    Util.uiForm.ResizeMode = ResizeMode.CanResizeWithGrip;
                }
                else
                {
                    Util.uiForm.ResizeMode = ResizeMode.CanMinimize;

                }




                // ShowDialog blocks here until UIForm closes.
                Util.uiForm.ShowDialog();
            }
            catch(SocketException se)
            {
                Util.ShowDialog("Error", "Error occured : " + se.Message);
            }
            catch(OverflowException oe)
            {
                Util.ShowDialog("Error", "Error occured : " + oe.Message);
            }
        }

        /// <summary>
        /// Loads the chosen site into the fields. It looks up the siteDetail entry, splits off the
        /// index before '#', then splits the line on commas; for example
        /// "1#Branch,srv1,8443,N,true" gives selected 1, host srv1, port 8443 and secure true.
        /// </summary>
        private void cboSite_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Skips the events raised while the list is empty or nothing is chosen, such as after
            // Items.Clear or SelectedIndex = -1.
            if (cboSite.Items.Count > 0 && cboSite.SelectedIndex > -1)
            {
                // When SelectedValue is null the lookup key is the empty string, which has no
                // entry, so the fields are left alone.
                if(siteDetail[cboSite.SelectedValue?.ToString()??""]!=null)
                {
                    string[] selectedSite = siteDetail[cboSite.SelectedValue?.ToString() ?? ""].ToString().Split(new char[] { '#' });
                    selected = Convert.ToInt32(selectedSite[0]);
                    selectedSite =selectedSite[1].Split(new char[] { ',' });
                    txtHost.Text = selectedSite[1];
                    txtPort.Text = selectedSite[2];
                    chkSecure.IsChecked = Convert.ToBoolean(selectedSite[4]);
                    txtHost.Focus();
                    // Marks the text as a selection so the TextChanged handler does not treat the
                    // new name as a search, and clears any filter so all sites show again.
                    targetTextBox.Tag = "Selection";
                    cboSite.Items.Filter = (filterItem) => true;
                    cboSite.Items.Refresh();
                    // Starts the configuration fetch without awaiting it. ReadConfiguration is
                    // async void, so this handler returns before the response arrives.
                    ReadConfiguration();
                }
            }
        }

        /// <summary>
        /// Rebuilds sites, siteDetail and the combo items from Site.txt. Callers clear
        /// cboSite.Items first because items are only appended. A missing file is created holding
        /// one DEFAULT line with empty host and port, selected and not secure.
        /// </summary>
        private void ReadConnectionFromFile()
        {

            sites = new List<string>();
            siteDetail = new NameValueCollection();
            bool valid = true;
            string filePath = Path.Combine(SystemConfiguration.GetApplicationData(), "Site.txt");

            if(!File.Exists(filePath))
            {
                Stream s = new FileStream(filePath,FileMode.OpenOrCreate);
                s.Close();
                StreamWriter sw = new StreamWriter(Path.Combine(SystemConfiguration.GetApplicationData(), "Site.txt"), false);
                sw.Write("DEFAULT,,,Y,false");
                sw.Flush();
                sw.Close();
            }

        
            using (StreamReader sr = new StreamReader(filePath))
            {
                if (!sr.EndOfStream)
                {
                    int count = 0;
                    while (!sr.EndOfStream)
                    {
                        char delimiter = ',';
                        string line = sr.ReadLine();
                        // Each line needs exactly five comma fields. A line with any other count
                        // stops the read, the lines before it are kept, and the error branch below
                        // selects the first item.
                        string[] details = line.Split(new char[] { delimiter });

                        if (details.Length != 5)
                        {
                            valid = false;
                            break;
                        }

                        sites.Add(line);
                        cboSite.Items.Add(details[0]);

                        // The siteDetail entry is added before the selection below is set, because
                        // setting SelectedIndex raises SelectionChanged, whose handler looks the
                        // name up here.
                        siteDetail.Add(details[0], count+"#"+line);

                        // A Y flag selects the line. With several Y lines the last one wins, and
                        // with none this loop selects nothing.
                        if (details[3] == "Y")
                        {
                            cboSite.SelectedIndex = count;
                        }

                        count++;
                    }

                    if (!valid)
                    {
                        Util.ShowDialog("Error", "Connection file is invalid, the system will ignore it.");
                        txtHost.Focus();
                        cboSite.SelectedIndex = 0;

                        return;
                    }

                }
                else
                {
                    // An empty file gives no items, and focus goes to the host field for entry.
                    txtHost.Focus();
                    cboSite.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Fetches the latest configuration for the chosen site's company from the server in
        /// txtHost over HTTPS with basic authentication. The body of a 200 OK reply goes to
        /// Util.readConfiguration. The port and secure fields are not used in the URL. Other status
        /// codes are ignored and any exception is swallowed, so a failed fetch leaves the current
        /// configuration in place.
        /// </summary>
        private async void ReadConfiguration()
        {

            try
            {
                // The DEFAULT site is never queried. The selected item is read because, during
                // SelectionChanged, the combo text still holds the previous site.
                if(!(cboSite.SelectedValue ?? cboSite.Text).Equals(defaultSiteName))
                { 
                    RestClient client = new RestClient("https://" + txtHost.Text);

                    // The company is the bracketed part of the site name when present, e.g.
                    // "Branch [Sales]" gives "Sales"; otherwise it is the whole name.
                    string company = (cboSite.SelectedValue ?? cboSite.Text).ToString();
                    if (company.IndexOf("[") >= 0)
                    {
                        company = company.Substring(company.IndexOf("[") + 1);
                        company = company.Replace("]", "");
                    }

                    RestRequest request = new RestRequest("/flexiwebservice/rest/service/getLatestConfiguration?companyName=" + company);
                    request.Authenticator = new HttpBasicAuthenticator("SERVICE_USERNAME", "SERVICE_PASSWORD");
                    // In WPF the continuation after this await resumes on the UI thread, so
                    // Util.readConfiguration runs there.
                    RestResponse response =await client.ExecuteGetAsync(request);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Util.readConfiguration(response.Content);
                    }

                }
            }
            catch 
            {

            }
        }

        /// <summary>
        /// Handles the toolbar buttons, dispatching on the button Name. Edit, Delete and Config run
        /// only when Util.validateKiosk(true) allows.
        /// </summary>
        private void ToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            string[] parts;
            switch (((Button)e.Source).Name)
            {
                case "tbtnEdit":
                    {
                        // Edit switches to the taller 650 layout and fills the fields from the
                        // stored line rather than from siteDetail. The first row can never be
                        // edited.
                        Height = 650;
                        if (Util.validateKiosk(true))
                        {
                            if (cboSite.SelectedIndex != 0)
                            {
                                selected = cboSite.SelectedIndex;
                                // sites and the combo share indices because both are filled in the
                                // same loop in ReadConnectionFromFile.
                                parts = sites[cboSite.SelectedIndex].ToString().Split(new char[] { ',' });
                                toggleButton(true);
                                currentSite = parts[0];
                                txtHost.Text = parts[1];
                                txtPort.Text = parts[2];
                                chkSecure.IsChecked = bool.Parse(parts[4]);
                                tbLogin.IsEnabled = false;

                                // The fields are enabled explicitly because kiosk mode may have
                                // disabled them; Cancel and Save disable them again in kiosk mode.
                                txtHost.IsEnabled = true;
                                txtPort.IsEnabled = true;
                                chkSecure.IsEnabled = true;

                            }
                            else
                                Util.ShowDialog("Error", "Cannot edit this site");
                        }
                    }
                    break;
                case "tbtnDelete":
                    if (Util.validateKiosk(true))
                    {
                        if (!cboSite.Text.Equals(defaultSiteName))
                        {
                            if (Util.ShowDialog("Confirm", "Are you sure delete this site?", "Confirm"))
                            {
                                // Delete removes the line from sites, then clears both selection
                                // markers before writing. WriteConnectionToFile therefore finds no
                                // selected row and writes the remaining non-first rows with N.
                                sites.RemoveAt(cboSite.SelectedIndex);
                                selected = -1;
                                cboSite.SelectedIndex = -1;
                                WriteConnectionToFile();

                                cboSite.Items.Clear();
                                ReadConnectionFromFile();
                                // The stored COMPANY is cleared, so connect falls back to the site
                                // name.
                                SystemConfiguration.UserConfig["COMPANY"] = "";
                                // When only one site is left, Site.txt is deleted, and the next
                                // ReadConnectionFromFile recreates it holding just the DEFAULT
                                // line.
                                if (cboSite.Items.Count > 1)
                                {
                                    cboSite.SelectedIndex = 0;
                                }
                                else if (cboSite.Items.Count == 1)
                                {
                                    if (File.Exists(Path.Combine(SystemConfiguration.GetApplicationData(), "Site.txt")))
                                    {
                                        File.Delete(Path.Combine(SystemConfiguration.GetApplicationData(), "Site.txt"));
                                    }

                                }

                            }
                        }
                        else
                            Util.ShowDialog("Error", "Cannot delete this site");
                    }
                    break;
                case "tbtnConfig":
                    if (Util.validateKiosk(true))
                    {
                        // Config opens the settings window non-modally for the current host, with
                        // the company taken from the site name as in connect. Window_Activated
                        // reapplies AppTheme.ButtonColor whenever this window is activated again.
                        UserConfiguration uc = new UserConfiguration();
                        uc.host = txtHost.Text;
                        if(cboSite.Text.Contains("["))
                        {
                            parts = cboSite.Text.Split(new char[] { '[' });

                            uc.company = parts[1].Replace("]","");
                        }
                        else
                        {
                            uc.company = cboSite.Text;
                        }
                        

                        uc.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        // Heights shrink for a 1.5 DPI scale or for screens up to 768 high;
                        // otherwise only the scroll areas are set, to 800.
                        if (Util.getDPI() == 1.5)
                        {
                            uc.Height = 680;
                            uc.themeScroll.Height = 580;
                            uc.settingScroll.Height = 580;
                        }
                        else if (SystemParameters.PrimaryScreenHeight <= 768)
                        {

                            uc.Height = 680; 
                            uc.themeScroll.Height = 580;
                            uc.settingScroll.Height = 600;
                        }
                        else
                        {
                            uc.themeScroll.Height = 800;
                            uc.settingScroll.Height = 800;
                        }
                        

                        uc.Show();
                    }                        
                    break;
                case "tbtnAbout":
                    // About is shown non-modally.
                    AboutForm ab = new AboutForm();
                    ab.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    ab.Show();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Switches between edit mode and browse mode. With true, Save and Cancel show with the
        /// 180-high edit panel and the combo is disabled. With false, Connect, Exit and the add
        /// link show and the panel collapses to height 0.
        /// </summary>
        private void toggleButton(bool hidden)
        {
            if (hidden)
            {
                hlAdd.Visibility = Visibility.Hidden;
                btnConnect.Visibility = Visibility.Hidden;
                btnExit.Visibility = Visibility.Hidden;
                btnSave.Visibility = Visibility.Visible;
                btnCancel.Visibility = Visibility.Visible;
                cboSite.IsEnabled = !hidden;
                divEdit.Visibility = Visibility.Visible;
                divEdit.Height = 180;
            }
            else
            {
                btnConnect.Visibility = Visibility.Visible;
                btnExit.Visibility = Visibility.Visible;
                btnSave.Visibility = Visibility.Hidden;
                btnCancel.Visibility = Visibility.Hidden;
                hlAdd.Visibility = Visibility.Visible;
                cboSite.IsEnabled = !hidden;
                divEdit.Visibility = Visibility.Hidden;
                divEdit.Height = 0;

            }
        }

        /// <summary>
        /// Cancels any text input that contains a non-digit; typing "a" into the port box is
        /// dropped while "7" passes.
        /// </summary>
        private void tbPort_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Sets up the window once. It registers the window as Util.siteForm, shows a logo, turns
        /// the combo into a searchable editable box, loads the sites and applies kiosk and
        /// dark-mode settings. If DEFAULT_SITE names the site selected after loading, it connects
        /// straight away.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Util.siteForm = this;
            Util.isReconnectNetwork = false;
            // The first file in the Logo folder under application data, if any, becomes the logo.
            // The folder is created when missing.
            DirectoryInfo d = new DirectoryInfo(SystemConfiguration.GetApplicationData() + "Logo");
            if (!d.Exists)
            {
                d.Create();
            }

            if (d.GetFiles().Length > 0)
            {
                imgLogo.Source = new BitmapImage(new Uri(d.GetFiles()[0].FullName));
                imgLogo.Stretch = Stretch.Fill;
            }
            cboSite.Items.IsLiveFiltering = true;
            // The editable text box exists only once the combo's template is applied. Without it
            // none of the remaining setup runs, including loading the sites.
            this.targetTextBox = cboSite.Template.FindName("PART_EditableTextBox", cboSite) as TextBox;
            if (this.targetTextBox == null)
            {
                return;
            }
            cboSite.IsEditable = true;
            cboSite.IsTextSearchEnabled = false;

            this.targetTextBox.Tag = "Selection";
            // Any key other than Return or Tab marks the text as typed and drops the current
            // selection, so the next TextChanged filters instead of keeping a chosen name. Bare
            // modifier keys never get here, because cboSite_PreviewKeyDown marks them handled
            // first.
            this.targetTextBox.PreviewKeyDown += new KeyEventHandler((se, ev) =>
            {
                if ((ev.Key == Key.Return || ev.Key == Key.Return || ev.Key == Key.Tab))
                {
                    return;
                }
                this.targetTextBox.Tag = "Typed";
                if (cboSite.SelectedItem != null)
                {
                    cboSite.SelectedItem = null;
                    cboSite.Text = string.Empty;
                }
            });
            // While the user types, the dropdown opens and shows only sites whose name contains
            // the text, ignoring case; "br" keeps "Branch" and hides "DEFAULT". The caret is kept
            // at the end so typing continues after the text.
            this.targetTextBox.TextChanged += new TextChangedEventHandler((se, ev) =>
            {
                string searchTerm = string.Empty;
                if (!string.IsNullOrWhiteSpace(targetTextBox.Text) &&
                   (string)this.targetTextBox.Tag == "Typed")
                {
                    cboSite.SelectedItem = null;
                    cboSite.IsDropDownOpen = true;
                    searchTerm = this.targetTextBox.Text.ToLowerInvariant();
                    this.targetTextBox.Select(this.targetTextBox.Text.Length, 0);
                    cboSite.Items.Filter = (filterItem) =>
                           filterItem.ToString().ToLowerInvariant().Contains(searchTerm);
                }
                else
                {
                    //Not doing anything grants you complete flexibility when typed, but when you implement the
                    //selected item property, you'll need to add this filterItem=>true, so that when you select an item from the
                    //dropdown, it resets the filter. Otherwise it would show the item you selected only, since the filter
                    //remains enabled.
                    cboSite.Items.Filter = (filterItem) => true;
                }
                cboSite.Items.Refresh();
            });

            // Set to -1 before loading; the selection raised by ReadConnectionFromFile then sets
            // it to the flagged line's index.
            selected = -1;
            Util.checkConfigFile();
            // ReadConnectionFromFile needs targetTextBox, found above, because the selection it
            // sets runs cboSite_SelectionChanged, which writes that box's Tag.
            ReadConnectionFromFile();
            this.btnConnect.Focus();

            Util.checkCertificateFile();
            toggleButton(false);

            if (SystemConfiguration.UserConfig["KIOSK_MODE"].Equals("YES"))
            {
                txtHost.IsEnabled = false;
                txtPort.IsEnabled = false;
                chkSecure.IsEnabled = false;
            }
            else
            {
                txtHost.IsEnabled = true;
                txtPort.IsEnabled = true;
                chkSecure.IsEnabled = true;
            }

            if(Util.IsWindowsInDarkMode())
            {
                this.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF303030"));

            }
            else
            {
                this.Background = new SolidColorBrush(Colors.White);
            }

            // Auto-connect compares the stored DEFAULT_SITE with the name now shown, which is the
            // site flagged Y in Site.txt.
            if(SystemConfiguration.UserConfig.Get("DEFAULT_SITE") == cboSite.Text)
            {
                connect();
            }

        }

        /// <summary>
        /// Overwrites Site.txt from sites. The first row is replaced by the field values with flag
        /// Y only when the edit panel is hidden and DEFAULT is shown; otherwise it is kept as
        /// stored. Any other row gets the combo name and field values with Y when it is the
        /// selected index, selected is not -1 and DEFAULT is not shown, and otherwise its stored
        /// fields with N. For example, with "DEFAULT,,,Y,false" and "Branch,srv1,8443,N,true",
        /// Branch selected and host changed to srv2, the second line becomes
        /// "Branch,srv2,8443,Y,True".
        /// </summary>
        private void WriteConnectionToFile()
        {
            StreamWriter sw = new StreamWriter(Path.Combine(SystemConfiguration.GetApplicationData(), "Site.txt"), false);

            // With an empty list the file is left empty.
            if (sites.Count > 0)
            {
                string[] fields;
                for (int a = 0; a < sites.Count; a++)
                {
                    fields = sites[a].Split(new char[] { ',' });

                    if (a == 0)
                    {
                        if (divEdit.Visibility == Visibility.Hidden && cboSite.Text.Equals(defaultSiteName))
                        {
                            sw.WriteLine(cboSite.Text + "," + txtHost.Text + "," + txtPort.Text + ",Y," + chkSecure.IsChecked.ToString());
                        }
                        else
                        {
                            sw.WriteLine(sites[a]);
                        }
                    }
                    else
                    {
                        if (cboSite.SelectedIndex == a && !cboSite.Text.Equals(defaultSiteName) && selected != -1)
                            sw.WriteLine(cboSite.Text + "," + txtHost.Text + "," + txtPort.Text + ",Y,"+chkSecure.IsChecked.ToString());
                        else
                        {
                            sw.WriteLine(fields[0] + "," + fields[1] + "," + fields[2] + ",N,"+ fields[4]);
                        }
                    }
                }
            }

            sw.Flush();
            sw.Close();
            sw = null;
        }

        /// <summary>
        /// On key release while either Alt key is held, Alt+E shuts down immediately and Alt+C
        /// connects.
        /// </summary>
        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
            {
                if (e.Key == Key.E)
                {
                    Application.Current.Shutdown();
                }
                if (e.Key == Key.C)
                {
                    connect();
                }
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // The new-site window gets this window's own sites list, not a copy. It is modal, so
            // control returns here only after it closes.
            NewSiteForm frm = new NewSiteForm();
            frm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            frm.Sites = this.sites;
            frm.ShowDialog();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // NeedRefresh is reset here, so the sites are reloaded once after NewSiteForm sets it.
            if (NeedRefresh)
            {
                NeedRefresh = false;
                cboSite.Items.Clear();
                ReadConnectionFromFile();
                ReadConfiguration();
                this.btnConnect.Focus();
            }

            // Button colours are reapplied on every activation, so a changed AppTheme.ButtonColor
            // shows once this window regains focus.
            BrushConverter bc = new BrushConverter();

            btnConnect.Background = (Brush)bc.ConvertFromString(AppTheme.ButtonColor);
            btnExit.Background = (Brush)bc.ConvertFromString(AppTheme.ButtonColor);
            btnSave.Background = (Brush)bc.ConvertFromString(AppTheme.ButtonColor);
            btnCancel.Background = (Brush)bc.ConvertFromString(AppTheme.ButtonColor);

            
        }

        /// <summary>
        /// Marks bare Ctrl, Alt and Shift presses handled before they tunnel down to the editable
        /// text box, so they do not switch it to typed mode or clear the selection. Alt+E and Alt+C
        /// still reach Window_PreviewKeyUp on release.
        /// </summary>
        private void cboSite_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl || e.Key == Key.LeftAlt || e.Key == Key.RightAlt || e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                e.Handled = true;
            }
        }
    }
}
