/*
 * Hosts one server-driven session screen: on load it applies user configuration and theme settings
 * to the layout, creates the shared Util.render and, unless offline, connects it to host and port
 * over a WebSocket on a background task. Status text, progress and ClientService busy
 * notifications are marshalled onto this window's dispatcher, and most buttons forward numeric
 * codes to the server through NETKeyListener. Closing, the back button and a system suspend all
 * end in RemoveObject, which closes the socket, clears Util.render and shows Util.siteForm again.
 * When PING is YES, a DispatcherTimer pings the host on a fixed interval for as long as the window
 * is open.
 */
using FlexiDesktop.Beans;
using FlexiDesktop.Client;
using FlexiDesktop.Controls;
using FlexiDesktop.Event;
using FlexiDesktop.Utils;
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DispatcherTimer = System.Windows.Threading.DispatcherTimer;
using ListView = System.Windows.Controls.ListView;
using ListViewItem = System.Windows.Controls.ListViewItem;
using Window = System.Windows.Window;
using Binding = System.Windows.Data.Binding;
using Dynamitey.DynamicObjects;

namespace FlexiDesktop
{
	/// <summary>
	/// Interaction logic for UIForm.xaml
	/// </summary>
	public partial class UIForm : System.Windows.Window
	{
		/// <summary>
		/// Connection target read by Window_Loaded, so it must be set before the window loads; host
		/// is also pinged by the timer and shown in the title.
		/// </summary>
		public string host;
		public int port;
		public bool isSecure;
		/// <summary>
		/// When true, no socket is opened on load, RemoveObject skips the socket teardown, and the
		/// back button closes the form instead of sending a code.
		/// </summary>
		public bool isOffline;
		public Brush listviewHeaderColor;
		/// <summary>
		/// Created only when PING is YES; RemoveObject stops it and sets it to null.
		/// </summary>
		private DispatcherTimer dispatcherTimer;

		/// <summary>
		/// Raised through OnPropertyChanged, currently only by the ListViewHeaderColor setter.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		public UIForm()
		{
			InitializeComponent();
			// The native window handle exists only from SourceInitialized on, and the full-screen
			// move hook needs it.
			SourceInitialized += new EventHandler(Window_SourceInitialized);
			ClientService.BusyChanged += ClientService_BusyChanged;
			// The busy and power events' sources outlive this window, so the handlers are removed
			// on close; otherwise a closed form would keep receiving them.
			Closed += (s, e) =>
			{
				ClientService.BusyChanged -= ClientService_BusyChanged;
				SystemEvents.PowerModeChanged -= OnPowerModeChanged;
			};
			// Device mode draws a borderless, transparent window over a skin image; the 25 and 60
			// margins keep the content inside the skin's screen area.
			if (SystemConfiguration.UserConfig.Get("WINDOW_SIZE") == "Device")
			{
				AllowsTransparency = true;
				this.Background = Brushes.Transparent;
				this.OpacityMask = Brushes.White;
				WindowStyle = WindowStyle.None;
				mainPanel.Margin = new Thickness(25, 60, 25, 60);
				imgBackground.ImageSource = new BitmapImage(new Uri(SystemConfiguration.GetPathApplication() + "/MobileSkin.png"));
			}
		}

		protected void OnPropertyChanged(String propertyName)
		{
			// With no subscribers the event is null, so invoking it directly would throw.
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		private void CloseSnackBar(Object value)
		{
		}
		/// <summary>
		/// Set on load to the body text colour; setting it raises PropertyChanged so bindings pick
		/// up the new brush.
		/// </summary>
		public Brush ListViewHeaderColor
		{
			get
			{
				return this.listviewHeaderColor;
			}
			set
			{
				this.listviewHeaderColor = value;
				OnPropertyChanged("ListViewHeaderColor");
			}
		}

		/// <summary>
		/// Colours are reset to the status defaults first, so a message whose type is null or
		/// unknown does not keep the previous message's colour. Example: type "BAD", duration 0
		/// gives the bad background, a Dismiss action and a 1000 ms display; type "loading" keeps
		/// the default colour, has no action and uses the duration as given.
		/// </summary>
		public void SetMessage(string type, string value, int duration)
		{
			BrushConverter bc = new BrushConverter();
			MainSnackbar.Background = (Brush)bc.ConvertFromString(AppTheme.statusActionColor.ToString());
			MainSnackbar.Foreground = (Brush)bc.ConvertFromString(AppTheme.statusTextColor.ToString());

			if ((type??"").Equals("GOOD"))
			{
				MainSnackbar.Background = (Brush)bc.ConvertFromString(AppTheme.goodStatusBackgroundColor.ToString());
			}
			else if ((type ?? "").Equals("BAD"))
			{
				MainSnackbar.Background = (Brush)bc.ConvertFromString(AppTheme.badStatusBackgroundColor.ToString());
			}
			else if ((type ?? "").Equals("NEUTRAL"))
			{
				MainSnackbar.Background = (Brush)bc.ConvertFromString(AppTheme.neutralStatusBackgroundColor.ToString());
			}
			// Stored even when empty; the Show Message menu item displays this value.
			Util.render.lastStatusMessage = value??"";
			if(!String.IsNullOrEmpty(value)) {
				// Clearing the queue makes the new message replace any still waiting instead of
				// showing after them.
				MainSnackbar.MessageQueue.Clear();
				if ((type??"").Equals("loading"))
				{
					MainSnackbar.MessageQueue?.Enqueue(value, null, null, null, false, true, TimeSpan.FromMilliseconds(duration));
				} else
				{
					// A zero duration becomes one second for every type except "loading".
					if(duration == 0) {
						duration = 1000;
					}
					MainSnackbar.MessageQueue?.Enqueue(value, "Dismiss", CloseSnackBar, null, false, true, TimeSpan.FromMilliseconds(duration));
				}
				// The automation name lets screen readers announce the text; speech synthesis is
				// added only when ACCESSIBILITY is YES.
				AutomationProperties.SetName(MainSnackbar, value);
				if (SystemConfiguration.UserConfig["ACCESSIBILITY"].Equals("YES"))
				{
					Util.speechSynthesizer.Speak(value);
				}
			}
		}

		public void ShowProgress(bool visible)
		{
			// Callable from any thread; off the UI thread the change is queued with BeginInvoke,
			// so the caller does not wait for it.
			if (this.Dispatcher.CheckAccess())
			{
				progressBar.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
			}
			else
			{
				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					progressBar.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
				}));
			}
		}

		/// <summary>
		/// The socket is closed and released before Util.render is cleared, and Util.siteForm is
		/// shown synchronously through its own dispatcher. The ping timer is stopped only when PING
		/// is YES.
		/// </summary>
		public void RemoveObject()
		{
			if (!isOffline)
			{
				LogUtil.log("Remove and dispose object");
				ClientService.webSocketClient.Close();
				Util.releaseObject();
			}
			Util.render = null;
			Util.siteForm.Dispatcher.Invoke(new Action(() =>
			{
				Util.siteForm.Show();
			}));
			if (SystemConfiguration.UserConfig.Get("PING") == "YES" && dispatcherTimer !=  null)
			{
				dispatcherTimer.Stop();
				dispatcherTimer = null;
			}
				
		}

		#region Misc
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			
			// Connected with a registered form: ask first, and cancelling keeps the window open.
			// Connected without one: tear down without asking. Disconnected or off the network:
			// tear down without asking.
			if (!Util.isDisconnected && Util.IsConnectedToNetwork)
			{
				if (Util.uiForm != null)
				{
					if (Util.ShowDialog("Confirm", "Are you sure want to exit?", "Confirm", this))
					{
						RemoveObject();
						Util.uiForm = null;
						Util.siteForm.Show();
					}
					else
					{
						e.Cancel = true;
					}
				}
				else
				{
					RemoveObject();
					Util.uiForm = null;
					Util.siteForm.Show();
				}

			}
			else
			{
				// Clearing the flag here lets the next session start as connected.
				Util.isDisconnected = false;
				RemoveObject();
				Util.uiForm = null;
				Util.siteForm.Show();
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// A missing FLOW_DIRECTION leaves the window's default direction unchanged.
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

			this.Title = "Flexi Client";

			// Server details are added to the title only when accessibility is off.
			if (SystemConfiguration.UserConfig["SHOW_SERVER_INFO"].Equals("YES") && SystemConfiguration.UserConfig["ACCESSIBILITY"].Equals("NO"))
			{
				this.Title = this.Title + " - Server : " + host + ", Port : " + port;
			}

			if (SystemConfiguration.UserConfig["ACCESSIBILITY"].Equals("YES"))
			{
				title.Focusable = true;
			}
			else
			{
				title.Focusable = true;
			}

			// A Render is created only when none exists, which is after RemoveObject has cleared
			// it. Connecting runs on Task.Run so the UI stays responsive, and failures are
			// marshalled back because the dialog needs the UI thread.
			if (Util.render == null)
			{
				Util.render = new Render();
				if (!isOffline)
				{
					Task.Run(() =>
					{
						try
						{
							Util.render.ConnectWebSocket(host, port, isSecure);
							LogUtil.log("Connected to server");
						}
						catch (Exception ex)
						{
							this.Dispatcher.BeginInvoke(new Action(() =>
							{
								LogUtil.error("Unexpected error during connect: " + ex.Message);
								Util.ShowDialog("Error", "Unexpected error while connecting: " + ex.Message, "Message");
							}));
						}
					});
				}
			}

			// FONT_SIZE must be an integer string; Int32.Parse throws on anything else.
			this.FontSize = Int32.Parse(SystemConfiguration.UserConfig["FONT_SIZE"]);
			if (!AppTheme.Font.Equals("Roboto"))
				this.FontFamily = new FontFamily(AppTheme.Font);

			BrushConverter bc = new BrushConverter();
			if (AppTheme.TextFieldStyle == "Redwood")
			{
				header.Background = Brushes.White;
			}
			title.Foreground = (Brush)bc.ConvertFromString(AppTheme.HeaderTextColor.ToString());

			// Vertical gradient from BodyColor at the top to BodyColorSecond at the bottom,
			// falling back to opaque white when the second colour is empty.
			LinearGradientBrush myBrush = new LinearGradientBrush();
			myBrush.StartPoint = new Point(0, 0);
			myBrush.EndPoint = new Point(0, 1);
			myBrush.GradientStops.Add(new GradientStop(
			(Color)ColorConverter.ConvertFromString(AppTheme.BodyColor.ToString()), 0));
			if (!String.IsNullOrEmpty(AppTheme.BodyColorSecond))
			{
				myBrush.GradientStops.Add(new GradientStop(
				(Color)ColorConverter.ConvertFromString(AppTheme.BodyColorSecond.ToString()), 1));
			} else
			{
				myBrush.GradientStops.Add(new GradientStop(
				(Color)ColorConverter.ConvertFromString("#FFFFFFFF"), 1));
			}
			divBody.Background = myBrush;
			bodyContent.Height = divBody.Height;
			if (SystemConfiguration.UserConfig.Get("WINDOW_SIZE") == "Device")
			{
				// 50 equals the 25-pixel left and right margins set in the constructor for Device
				// mode.
				bodyContent.Width = divBody.ActualWidth - 50;
			}
			else
			{
				bodyContent.Width = divBody.ActualWidth - 30;
			}
			bodyList.Height = divBody.Height;
			// Starts hidden; the copilot button checks this visibility to decide whether a form
			// page is showing.
			bodyList.Visibility = Visibility.Hidden;

			lvLOV.Height = divBody.Height;
			lvLOV.Width = divBody.ActualWidth;
			lvLOV.FontSize = this.FontSize;

			lvLOV.Foreground = (Brush)bc.ConvertFromString(AppTheme.BodyTextColor.ToString());
			ListViewHeaderColor = (Brush)bc.ConvertFromString(AppTheme.BodyTextColor.ToString());

			KeyboardNavigation.SetIsTabStop(this, false);
			KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.None);
			this.Background = Brushes.Transparent;

			// The subtitle area gets zero height, so it takes no space.
			divSubTitle.Height = 0;
			// Flexipro and NewUI docks the search bar at the bottom in the theme colour and shows
			// the button container; every other style docks it at the top and hides the buttons.
			if (AppTheme.TextFieldStyle == "Flexipro" || AppTheme.TextFieldStyle.Equals("NewUI"))
			{
				header.Background = (Brush)bc.ConvertFromString(AppTheme.Color.ToString());
				btnContainer.Background = (Brush)bc.ConvertFromString(AppTheme.BodyColor.ToString());
				btnContainer.Visibility = Visibility.Visible;
				bodyList.Background = (Brush)bc.ConvertFromString(AppTheme.BodyColor.ToString());

				DockPanel.SetDock(divMenuSearch, Dock.Bottom);
				menuSearch.Background = (Brush)bc.ConvertFromString(AppTheme.Color.ToString());

				divMenuSearch.Height = 40;
				divMenuSearch.Background = (Brush)bc.ConvertFromString(AppTheme.Color.ToString());

				if (SystemConfiguration.UserConfig.Get("WINDOW_SIZE") == "Device")
				{
					hcol2.Width = new GridLength(80, GridUnitType.Star);
				}
			}
			else
			{

				btnContainer.Visibility = Visibility.Hidden;
				bodyList.Background = (Brush)bc.ConvertFromString(AppTheme.BodyColor.ToString());
				DockPanel.SetDock(divMenuSearch, Dock.Top);
			}

			// "Default" uses the linear bar over an AliceBlue footer; any other value uses the
			// circular bar over the body colour.
			if (SystemConfiguration.UserConfig.Get("PROGRESS_STYLE") == "Default")
			{
				progressBar.Style = this.FindResource("MaterialDesignLinearProgressBar") as Style;
				divFooter.Background = Brushes.AliceBlue;
			}
			else
			{
				progressBar.Style = this.FindResource("MaterialDesignCircularProgressBar") as Style;
				divFooter.Background = (Brush)bc.ConvertFromString(AppTheme.BodyColor.ToString());
			}

			// Values other than Left, Center or Right keep the alignment from the XAML.
			if (AppTheme.TitleAlignment == "Left")
			{
				title.TextAlignment = TextAlignment.Left;
			}
			else if (AppTheme.TitleAlignment == "Center")
			{
				title.TextAlignment = TextAlignment.Center;
			}
			else if (AppTheme.TitleAlignment == "Right")
			{
				title.TextAlignment = TextAlignment.Right;
			}

			// White icons stay readable when Windows is in dark mode; in light mode the XAML
			// colours are kept.
			if (Util.IsWindowsInDarkMode())
			{
				btnCopilotMenu.Foreground = Brushes.White;
				btnPersIcon.Foreground = Brushes.White;
				btnSideMenu.Foreground = Brushes.White;
				btnSetting.Foreground = Brushes.White;
			} 
			
			if (AppTheme.TextFieldStyle == "Redwood")
			{
				imageRedwood.Visibility = Visibility.Visible;
				imageRedwood.Height = 10;
			} else
			{
				imageRedwood.Visibility = Visibility.Hidden;
				imageRedwood.Height = 0;
			}

			if (SystemConfiguration.UserConfig.Get("WINDOW_SIZE") == "Device")
			{
				imgBackground.ImageSource = new BitmapImage(new Uri(SystemConfiguration.GetPathApplication() + "/MobileSkin.png"));
			} 
			// Removed again in the Closed handler set up in the constructor.
			SystemEvents.PowerModeChanged += OnPowerModeChanged;

			if (SystemConfiguration.UserConfig.Get("PING") == "YES")
			{
				dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
				dispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);
				// PING_DELAY is the interval in milliseconds.
				dispatcherTimer.Interval = TimeSpan.FromMilliseconds(Convert.ToInt32(SystemConfiguration.UserConfig.Get("PING_DELAY")));
				dispatcherTimer.Start();
			}

		}

		private void DispatcherTimer_Tick(object sender, EventArgs e)
		{
			try
			{
				Ping ping = new System.Net.NetworkInformation.Ping();
				string address = string.Empty;
				if (Regex.IsMatch(host, @"^\d+"))
					address = host;
				else
					address = System.Net.Dns.GetHostEntry(host).AddressList[0].ToString();

				// PING_TIMEOUT is the reply timeout in milliseconds. A new Ping is created on
				// every tick and disposed when it completes, and the empty catch keeps resolution
				// or send errors from escaping the timer tick on the UI thread.
				ping.SendAsync(address, Convert.ToInt32(SystemConfiguration.UserConfig.Get("PING_TIMEOUT")));
				ping.PingCompleted += new PingCompletedEventHandler(PingCompletedCallback);
			}
			catch
			{

			}
		}

		/// <summary>
		/// Static and without instance state; it only logs, so successful replies leave no trace.
		/// </summary>
		private static void PingCompletedCallback(object sender, PingCompletedEventArgs e)
		{
			((Ping)sender).Dispose();
			// If the operation was canceled, display a message to the user.
			if (e.Cancelled)
			{
				LogUtil.log("Ping canceled.");
			}

			// If an error occurred, display the exception to the user.
			if (e.Error != null)
			{
				LogUtil.log("Ping failed:" + e.Error.ToString());
			}
		}

		void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
		{
			// Only Suspend is handled. Setting isDisconnected first sends Window_Closing down the
			// teardown branch that never reads its event arguments, which are null here.
			if (e.Mode == PowerModes.Suspend)
			{
				Util.isDisconnected = true;
				Window_Closing(null, null);

			}
		}

		void Window_SourceInitialized(object sender, EventArgs e)
		{
			// The move-blocking hook is installed only in Full Screen mode.
			if (SystemConfiguration.UserConfig.Get("WINDOW_SIZE") == "Full Screen") {
				var windowInteropHelper = new WindowInteropHelper(this);
				var hwndSource = HwndSource.FromHwnd(windowInteropHelper.Handle);
				hwndSource.AddHook(WndProc);
			}
		}

		/// <summary>
		/// Windows uses the low four bits of wParam in WM_SYSCOMMAND internally, so they are masked
		/// off with 0xfff0 before comparing with SC_MOVE. Marking the message handled stops the
		/// move; every other message passes through.
		/// </summary>
		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			//Ignore window move
			if ((msg == WM_SYSCOMMAND) && ((wParam.ToInt32() & 0xfff0) == SC_MOVE))
			{
				handled = true;
			}

			return IntPtr.Zero;
		}
		#endregion

		#region Button Events
		/// <summary>
		/// On the sign-on page, or when the login flag is set, back closes the form. A "choose
		/// menu" title sets that flag, so the next back closes the form. Offline forms close;
		/// online ones send code "1" to the server.
		/// </summary>
		private void btnBack_Click(object sender, RoutedEventArgs e)
		{

			if (Util.uiForm != null)
			{
				if (Util.uiForm.title.Text.ToLower().Equals("sign on") || Util.isLoginPage)
				{
					Util.isDisconnected = false;
					Util.uiForm.Close();
				}
				else 
				{ 
					if (Util.uiForm.title.Text.ToLower().Equals("choose menu"))
					{
						Util.isLoginPage = true;
					}
					if (Util.uiForm.isOffline)
					{
						Util.uiForm.Close();
					}
					else
					{
						NETKeyListener.sendString("1", "", "");
					}
				}
			}
		}

		//LOV Next
		private void btnNext_Click(object sender, RoutedEventArgs e)
		{
			NETKeyListener.sendString("19", "", false, "");
		}

		//LOV Prev
		private void btnPrev_Click(object sender, RoutedEventArgs e)
		{
			NETKeyListener.sendString("20", "", false, "");
		}

		//Side Menu
		private void btnSideMenu_Click(object sender, RoutedEventArgs e)
		{
			// The sideMenu resource is opened with the clicked button as its anchor.
			ContextMenu contextMenu = FindResource("sideMenu") as ContextMenu;
			contextMenu.PlacementTarget = (Button)sender;
			contextMenu.IsOpen = true;

		}

		private void btnSetting_Click(object sender, RoutedEventArgs e)
		{
			// The action is picked by the button's content string; content that is not a string
			// does nothing.
			string sVal = (sender as Button).Content as string;
			if (sVal != null)
			{
				switch (sVal)
				{
					case "About":
						{
							NETKeyListener.sendString("40", "", "");
							break;
						}
					case "Clear":
						{
							// An editable FlexiText is cleared locally only, while a FlexiDate is
							// cleared and the server is sent code 57 with the field name.
							if (Util.render.currentField != null)
							{
								if (Util.render.currentField is FlexiText && !((FlexiText)Util.render.currentField).ReadOnly)
									(Util.render.currentField as FlexiText).Text = string.Empty;
								if (Util.render.currentField is FlexiDate)
								{
									(Util.render.currentField as FlexiDate).Text = "";
									NETKeyListener.sendString("57", "", Util.render.currentField.Name);
								}
							}
							break;
						}
					case "Show Message":
						{
							MessageBox.Show(Util.render.lastStatusMessage);
							break;
						}
					case "Personalization":
						{
							// A new personalization window is created on each click and shown
							// modally, so this window waits until it closes.
							Util.personalizationForm = new PersonalizationForm();
							if (SystemConfiguration.UserConfig.Get("WINDOW_SIZE") == "Full Screen")
							{
								Util.personalizationForm.WindowState = WindowState.Maximized;
								Util.personalizationForm.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
								Util.personalizationForm.MaxWidth = SystemParameters.MaximizedPrimaryScreenWidth;
								Util.personalizationForm.ResizeMode = ResizeMode.NoResize;
							} 
							else
							{
								Util.personalizationForm.ResizeMode = ResizeMode.NoResize;
							}
							Util.personalizationForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
							Util.personalizationForm.ShowDialog();

							break;
						}
					case "Exit":
						{
							if (Util.uiForm != null)
							{
								Util.uiForm.Close();
							}
							break;
						}
					default:
						break;
				}
			}
		}

		private void btnDashboard_Click(object sender, RoutedEventArgs e)
		{
			MessageBox.Show("Dashboard click");
		}

		private void btnLogout_Click(object sender, RoutedEventArgs e)
		{
			NETKeyListener.sendString("99", "", "LOGOUT");
		}

		private void btnCopilotMenu_Click(object sender, RoutedEventArgs e)
		{
			// The copilot receives the page title, or an empty name while the menu or list view is
			// visible.
			CopilotForm myCopilotForm = new CopilotForm();
			if (bodyList.Visibility == Visibility.Visible)
				myCopilotForm.pageName = "";
			else
				myCopilotForm.pageName = title.Text;
			myCopilotForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			myCopilotForm.Show();
		}
		#endregion

		/// <summary>
		/// BusyChanged can fire on any thread, so the work is marshalled to the dispatcher. Going
		/// busy disables the data grid; going idle only hides the progress bar.
		/// </summary>
		private void ClientService_BusyChanged(bool isBusy)
		{
			if (this.Dispatcher.CheckAccess())
			{
				if (isBusy && Util.render.dataGrid !=  null)
					Util.render.dataGrid.IsEnabled = false;

				progressBar.Visibility = isBusy ? Visibility.Visible : Visibility.Collapsed;
			}
			else
			{
				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					if (isBusy && Util.render.dataGrid != null)
						Util.render.dataGrid.IsEnabled = false;

					progressBar.Visibility = isBusy ? Visibility.Visible : Visibility.Collapsed;
				}));
			}

			
		}

		#region Property
		public string module
		{
			get;
			set;
		}

		public string instance_name
		{
			get;
			set;
		}

		public string cloud_name
		{
			get;
			set;
		}
		/// <summary>
		/// Win32 constants that WndProc compares against.
		/// </summary>
		private const int WM_SYSCOMMAND = 0x0112;

		private const int SC_MOVE = 0xF010;

        #endregion

        private void title_KeyDown(object sender, KeyEventArgs e)
        {
            // Tab on the title moves focus into the current field at Render priority, or, in list
            // mode, into the menu or list-of-values list.
            if (e.Key == Key.Tab && Util.render != null)
            {
				if (!Util.render.isList)
				{
					Util.render.currentField.Dispatcher.Invoke(new Action(
					() =>
					{
						Keyboard.Focus(Util.render.currentField);
						if (Util.render.currentField is FlexiText)
						{
							if (!((FlexiText)Util.render.currentField).ReadOnly)
							{
								((FlexiText)Util.render.currentField).ReadOnly = false;
								((FlexiText)Util.render.currentField).txt.IsEnabled = true;
							}
							((FlexiText)Util.render.currentField).SetFocus();
						}
						else if (Util.render.currentField is FlexiDate)
							((FlexiDate)Util.render.currentField).SetFocus();
						else if (Util.render.currentField is FlexiChoice)
							((FlexiChoice)Util.render.currentField).SetFocus();
						else
							Util.render.currentField.Focus();
					}
					), DispatcherPriority.Render);
				}
				else
				{
					bodyList.Focus();
					if (!Util.render.isLov)
					{
						Util.render.lvMenu.Focus();
					}
					else
					{
						Util.render.lvLOV.Focus();
					}
				}
			}
				
		}

		private void Window_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Dragging is allowed only in borderless Device mode with accessibility off, using the
			// left button.
			if (SystemConfiguration.UserConfig["ACCESSIBILITY"].Equals("NO")
				&& SystemConfiguration.UserConfig.Get("WINDOW_SIZE") == "Device"
				&& e.ChangedButton == MouseButton.Left)
			{
				DragMove();
			}
		}
	}
}
