/*
 * Reconnects to the server after a lost connection, then reopens the main UI window or falls back
 * to the site window. On load it applies the configured flow direction and sets a wait cursor. It
 * then makes up to three connection passes, each with a new Client.Render. Success is judged by
 * the shared Util.isReconnecting flag. On success it sends the access token, sizes the shared
 * UIForm from the WINDOW_SIZE setting, passes on the connection target and shows that form
 * modally. On failure or exception it clears the shared Util flags, restores the cursor, closes
 * the UI form, shows the site form and reports the failure.
 */
using FlexiDesktop.Event;
using FlexiDesktop.Utils;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FlexiDesktop
{
    public partial class ReconnectForm : Window
    {
        /// <summary>
        /// The caller must set server, port and isSecure before the window loads, because
        /// Window_Loaded reads them straight away and also copies them to the UI form.
        /// </summary>
        public string server;
        public int port;
        public bool isSecure;
        public ReconnectForm()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The null check guards the Equals call; a missing key leaves the window's default
            // direction, and any value other than "RTL" gives left-to-right.
            if (SystemConfiguration.UserConfig["FLOW_DIRECTION"] != null)
            {
                if (SystemConfiguration.UserConfig["FLOW_DIRECTION"].Equals("RTL"))
                {
                    this.FlowDirection = FlowDirection.RightToLeft;
                }
                else
                {
                    this.FlowDirection = FlowDirection.LeftToRight;
                }
            }
            // Cleared here and set back to true only on the failure and exception paths.
            Util.isDisconnected = false;
            // The wait cursor stays for the whole attempt; only the failure and exception paths
            // below set it back to Arrow.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // Counts passes so the loop stops after the third even if the flag never clears:
                // passes 1, 2 and 3 run, and the break fires when the count reaches 3.
                int retryCount = 0;
                while (Util.isReconnecting)
                {
                    // The UI form is reused across passes and reconnects, and created only when
                    // none exists yet.
                    if(Util.uiForm == null)
                    {
                        Util.uiForm = new UIForm();
                    }
                    // Each pass replaces Util.render with a new Render before connecting, so a
                    // later pass does not reuse the previous pass's object.
                    Util.render = new Client.Render();
                    Util.render.ConnectWebSocket(server, port, isSecure);
                    LogUtil.log("Connected to server");
                    Thread.Sleep(10);
                    retryCount++;
                    if (retryCount == 3)
                    {
                        break;
                    }
                }
                // OnOpen turns Util.isReconnecting false, on any of the three passes; three passes
                // without it count as failure.
                if (Util.isReconnecting == false)
                {
                    Util.isReconnectNetwork = true;
                    NETKeyListener.sendString("52", Util.accessToken);
                    if (SystemConfiguration.UserConfig.Get("WINDOW_SIZE") == "Full Screen")
                    {
                        Util.uiForm.WindowState = WindowState.Maximized;
                        Util.uiForm.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
                        Util.uiForm.MaxWidth = SystemParameters.MaximizedPrimaryScreenWidth;
                        Util.uiForm.MinHeight = SystemParameters.MaximizedPrimaryScreenHeight;
                        Util.uiForm.MinWidth = SystemParameters.MaximizedPrimaryScreenWidth;

                    }
                    else if (SystemConfiguration.UserConfig.Get("WINDOW_SIZE") == "Device")
                    {
                        Util.uiForm.Height = 800;
                        // On short screens the height becomes screen height minus 80; for example,
                        // a 720-pixel screen gives a height of 640 instead of 800.
                        if (SystemParameters.PrimaryScreenHeight < 800)
                        {
                            Util.uiForm.Height = SystemParameters.PrimaryScreenHeight - 80;
                        }
                        Util.uiForm.Width = 500;
                        // Star widths are relative, so these two columns split their share in a 75
                        // to 10 ratio.
                        Util.uiForm.hcol2.Width = new GridLength(75, GridUnitType.Star);
                        Util.uiForm.hcol5.Width = new GridLength(10, GridUnitType.Star);
                        Util.uiForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    else
                    {
                        // Only an exact DPI factor of 1.5 changes the height; any other factor
                        // keeps the form's own height.
                        if(Util.getDPI() == 1.5)
                        {
                            Util.uiForm.Height = 680;
                        }
                        Util.uiForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    // This runs for all three size modes, so the reopened window can be minimized
                    // but not resized.
                    Util.uiForm.ResizeMode = ResizeMode.CanMinimize;
                    Util.uiForm.host = server;
                    Util.uiForm.port = port;
                    Util.uiForm.isSecure = isSecure;
                    Close();
                    // ShowDialog blocks this handler until the UI window closes, and only then
                    // does the final Close run.
                    Util.uiForm.ShowDialog();
                }
                else
                {
                    Util.IsConnectedToNetwork = false;
                    Util.isReconnectNetwork = false;
                    Util.isReconnecting = false;
                    Mouse.OverrideCursor = Cursors.Arrow;
                    Util.isDisconnected = true;
                    Util.uiForm.Close();
                    Util.siteForm.Show();
                    MessageBox.Show("Reconnect failed");
                }
            }
            catch (Exception ex)
            {
                // As on the failure path: back to the site window with the cursor restored.
                LogUtil.error("Reconnect failed: " + ex.Message);
                Util.IsConnectedToNetwork = false;
                Util.isReconnectNetwork = false;
                Util.isReconnecting = false;
                Mouse.OverrideCursor = Cursors.Arrow;
                Util.isDisconnected = true;
                Util.uiForm?.Close();
                Util.siteForm.Show();
                MessageBox.Show("Reconnect failed");
            }
            // Runs after the modal UI window returns, or after either failure path.
            Close();
        }
    }
}
