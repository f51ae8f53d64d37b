/*
 * Manages the client's single WebSocket connection to the server and dispatches every server reply
 * to the WPF UI. Connect resets per-attempt state, issues an HTTP GET to collect routing cookies
 * into a fresh cookie container, optionally resolves a proxy from a PAC file, loads a client
 * certificate with a fallback to a backup one, and then starts the socket with a 15 second bound.
 * CreateClient wires the socket's message, disconnect and open streams to OnMessage, OnClose and
 * OnOpen. OnMessage marshals each reply onto the UI dispatcher and branches on action_type.
 * OnClose decides which dialog, reconnect form or backup-certificate retry follows a drop. The
 * static fields are shared by all of these, and SendMessage and Close do nothing until Connect has
 * assigned webSocketClient.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.IO;
using Newtonsoft.Json;
using System.Windows.Threading;
using Websocket.Client;
using FlexiDesktop.Utils;
using System.Net.WebSockets;
using FlexiDesktop.Event;
using System.Windows.Input;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using RestSharp;
using System.Reactive;

namespace FlexiDesktop.Client
{
    public static class ClientService
    {
        /// <summary>
        /// Becomes true once the backup certificate has been started in Connect or tried in
        /// OnClose; OnClose checks it so a protocol-error close retries with the backup folder at
        /// most once.
        /// </summary>
        private static bool _isSecondCertificate=false;
        /// <summary>
        /// The one live client. It is replaced by Connect and by the OnClose backup retry, and set
        /// to null by Close, so SendMessage and Close both treat null as "not connected" and return
        /// early.
        /// </summary>
        public static WebsocketClient webSocketClient { get; set; }
        /// <summary>
        /// Volatile because SetBusy is reached from the sender's thread, from OnMessage on the UI
        /// dispatcher, and from OnClose on whatever thread the socket library raises disconnections
        /// on.
        /// </summary>
        private static volatile bool _isBusy = false;
        /// <summary>
        /// Written only by the server-certificate callback when it rejects a certificate, cleared
        /// at the start of each Connect, and read by OnClose to show why the TLS handshake failed.
        /// </summary>
        private static string _sslErrorMessage;

        // Shared cookie jar so server-side routing cookies (X-Oracle-BMC-LBS-Route) are
        // persisted across the pre-warm GET and the WS handshake. Reset per Connect() invocation.
        private static CookieContainer _cookieContainer;

        // Canonical WS URL and its http(s) equivalent, kept for reconnects and for
        // re-reading the routing cookies.
        private static Uri _connectedUri;
        private static Uri _connectedHttpUri;

        // Server-cert validation hooked once for the life of the process.
        private static bool _certValidationHooked = false;
        /// <summary>
        /// Raised only when the flag actually flips, with the new value: true when a message is
        /// sent, false when a non-ping reply arrives or the socket closes.
        /// </summary>
        public static event Action<bool> BusyChanged;

        /// <summary>
        /// Passed as the first argument of Util.ShowDialog, with "message" as the third, for every
        /// error dialog in this class.
        /// </summary>
        private const string error = "Error";
        private const string message = "Message";

        /// <summary>
        /// The equality guard suppresses duplicate events; two SendMessage calls before any reply
        /// raise BusyChanged(true) only once.
        /// </summary>
        private static void SetBusy(bool value)
        {
            if (_isBusy == value) return;
            _isBusy = value;
            BusyChanged?.Invoke(value);
        }

        public static bool IsBusy => _isBusy;

        public static event Action DroppedWhileBusy;

        /// <summary>
        /// This class never raises DroppedWhileBusy by itself; callers that discard input while
        /// IsBusy is true announce it through this method.
        /// </summary>
        public static void NotifyDroppedWhileBusy()
        {
            DroppedWhileBusy?.Invoke();
        }

        /// <summary>
        /// Written by Connect after a successful backup start and by OnClose after a backup
        /// attempt; nothing in this class resets it to false.
        /// </summary>
        public static bool isSecondCertificate
        {
            get
            {
                return _isSecondCertificate;
            }
            set
            {
                _isSecondCertificate = value;
            }

        }

        /// <summary>
        /// Upper bound for StartBlocking; the routing-cookie prefetch before it has its own
        /// separate 5000 ms request timeout.
        /// </summary>
        private const int ConnectTimeoutMs = 15000;

        /// <summary>
        /// Set once by EnsureTlsProtocolConfigured so the process-wide protocol setting is assigned
        /// only on the first Connect.
        /// </summary>
        private static bool _tlsProtocolConfigured;

        /// <summary>
        /// Runs the library's Start on a threadpool thread and waits for whichever finishes first,
        /// the start or a 15000 ms delay. If the delay wins, a TimeoutException is thrown, and
        /// every caller turns that into a "timed out" dialog. If the start finishes first, any
        /// exception it raised is rethrown.
        /// </summary>
        private static void StartBlocking(WebsocketClient client)
        {
            var startTask = Task.Run(() => client.Start());
            var timeoutTask = Task.Delay(ConnectTimeoutMs);
            var firstCompleted = Task.WhenAny(startTask, timeoutTask).GetAwaiter().GetResult();
            if (firstCompleted != startTask)
                throw new TimeoutException($"Connection attempt timed out after {ConnectTimeoutMs}ms.");
            // GetAwaiter().GetResult() rethrows the start's own exception unwrapped rather than as
            // an AggregateException, so the callers' specific catch clauses see the real type.
            startTask.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Forces TLS 1.2 and TLS 1.3 for all .NET HTTP/WebSocket clients in this process.
        /// Idempotent; safe to call before every connect.
        /// </summary>
        private static void EnsureTlsProtocolConfigured()
        {
            if (_tlsProtocolConfigured) return;
            ServicePointManager.SecurityProtocol =
                SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            _tlsProtocolConfigured = true;
        }

        /// <summary>
        /// Must be called before SendMessage. Failures to start are not thrown to the caller: each
        /// is reported by a dialog invoked on uiForm's dispatcher, after which uiForm is removed,
        /// closed and set to null. The order matters: the cookie container must exist before the
        /// prefetch fills it and before the socket factory reads it.
        /// </summary>
        public static void Connect(string host, int port, bool isSecure)
        {
            // The callback also checks this flag: a close before OnOpen ran is treated as a failed
            // connect, not as a dropped session.
            EnsureTlsProtocolConfigured();
            // Set again by OnOpen; OnClose offers the quick reconnect only for a socket that opened.
            Util.IsConnectedToNetwork = false;
            // Set again by the certificate check of this attempt only.
            _sslErrorMessage = null;

            var url = new Uri((isSecure == true ? "wss://" : "ws://") + host + ":" + port);
            _connectedUri = url;
            // A new container for each attempt keeps cookies from a previous server out of this
            // handshake. The socket factory reads this static field when it runs, not when
            // CreateClient is called.
            _cookieContainer = new CookieContainer();

            // Issue a cheap HTTP GET first to collect any routing cookies into the cookie
            // container, which the WS handshake will then replay.
            PrefetchRoutingCookie(url);

            // Starts as the configured proxy URL and is replaced below when that URL points at a
            // PAC file.
            string proxyUrl = FlexiDesktop.Utils.Util.proxyUrl;

            if (FlexiDesktop.Utils.Util.proxyUrlFlag == true && !string.IsNullOrEmpty(FlexiDesktop.Utils.Util.proxyUrl))
            {
                // A PAC file is recognised only by ".pac" appearing anywhere in the configured
                // URL; it is downloaded synchronously on the calling thread.
                if (FlexiDesktop.Utils.Util.proxyUrl.Contains(".pac") == true)
                {
                    using (WebClient wc = new WebClient())
                    {
                        using (MemoryStream ms = new MemoryStream(wc.DownloadData(FlexiDesktop.Utils.Util.proxyUrl)))
                        {
                            string pacContent = new StreamReader(ms).ReadToEnd();
                            int proxyStart = pacContent.IndexOf("\"PROXY") + 7;
                            string[] proxyInfo = pacContent.Substring(proxyStart, pacContent.IndexOf(';', proxyStart) - proxyStart).Split(':');

                            string ip = proxyInfo[0];
                            string proxyports = proxyInfo[1];
                            string[] proxyParts = proxyports.Split(';');
                            string proxyPort = proxyParts[0];
                            proxyUrl = "http://" + ip + ":" + proxyPort;

                            // Stored back so that later connects and the OnClose backup retry
                            // (which reads Util.proxyUrl) use the resolved host and port; the
                            // stored URL no longer contains ".pac", so no later download happens.
                            FlexiDesktop.Utils.Util.proxyUrl = proxyUrl;
                        }
                    }
                }
            }

            // Either setting being non-empty selects the certificate path; the settings' own
            // values are not used as the file path, only the password is.
            if (!string.IsNullOrEmpty(FlexiDesktop.Utils.Util.certificateFile) ||
                !string.IsNullOrEmpty(FlexiDesktop.Utils.Util.certificatePassword))
            {
                X509Certificate2 x509Certificate2;
                // The certificate is taken from the application-data CertificateFile folder, and
                // only its first file (GetFiles()[0]) is used.
                DirectoryInfo dInfo = new DirectoryInfo(Path.Combine(SystemConfiguration.GetApplicationData(), @"CertificateFile"));

                try
                {
                    // An empty folder makes GetFiles()[0] throw, and a wrong password makes the
                    // constructor throw; both land in the bare catch below, which tries the backup
                    // certificate. MachineKeySet puts the private key in the machine key store
                    // rather than the user profile.
                    x509Certificate2 = new X509Certificate2(dInfo.GetFiles()[0].FullName,
                            FlexiDesktop.Utils.Util.DecryptCipherTextToPlainText(FlexiDesktop.Utils.Util.certificatePassword), X509KeyStorageFlags.MachineKeySet);
                    webSocketClient = CreateClient(url, proxyUrl, x509Certificate2);
                    // Run the blocking Start() on a threadpool thread, with a 15s timeout,
                    // so a wedged connect does not hang the UI thread.
                    StartBlocking(webSocketClient);

                    LogUtil.debug("connect with certificate");
                }
                catch (TimeoutException)
                {
                    FlexiDesktop.Utils.Util.uiForm.Dispatcher.Invoke(() =>
                    {
                        Util.ShowDialog(error, "Could not connect to server (timed out)", message);
                        FlexiDesktop.Utils.Util.uiForm.RemoveObject();
                        FlexiDesktop.Utils.Util.uiForm.Close();
                        FlexiDesktop.Utils.Util.uiForm = null;
                    });
                }
                catch
                {
                    try
                    {
                        LogUtil.debug("connect with backup certificate");
                        // The backup password comes from the CERTIFICATE_FILE_PASSWORD2 user
                        // setting, not from Util.certificatePassword. A missing folder makes
                        // GetFiles throw, which ends in the "Invalid certificate password" dialog
                        // below.
                        dInfo = new DirectoryInfo(Path.Combine(SystemConfiguration.GetApplicationData(), @"CertificateFile_Backup"));
                        if (dInfo.GetFiles().Length != 0)
                        {
                            x509Certificate2 = new X509Certificate2(dInfo.GetFiles()[0].FullName,
                           FlexiDesktop.Utils.Util.DecryptCipherTextToPlainText(SystemConfiguration.UserConfig["CERTIFICATE_FILE_PASSWORD2"]), X509KeyStorageFlags.MachineKeySet);
                            // GetExpirationDateString returns a local-time string that
                            // Convert.ToDateTime parses with the current culture. An expired
                            // backup throws, which is caught below and reported as an invalid
                            // password.
                            if (Convert.ToDateTime(x509Certificate2.GetExpirationDateString()) > DateTime.Now)
                            {
                                webSocketClient = CreateClient(url, proxyUrl, x509Certificate2);
                                StartBlocking(webSocketClient);
                                // Set only after StartBlocking returned, so it records that the
                                // backup certificate really opened this connection.
                                isSecondCertificate = true;
                            }
                            else
                            {
                                throw new CryptographicException("The backup certificate has expired");
                            }
                        }
                        else
                        {
                            // Reached when the backup folder exists but holds no file.
                            FlexiDesktop.Utils.Util.uiForm.Dispatcher.Invoke(() =>
                            {
                                Util.ShowDialog(error, "Invalid certificate password", message);
                                FlexiDesktop.Utils.Util.uiForm.RemoveObject();
                                FlexiDesktop.Utils.Util.uiForm.Close();
                                FlexiDesktop.Utils.Util.uiForm = null;
                            });

                            return;
                        }
                    }
                    catch (TimeoutException)
                    {
                        FlexiDesktop.Utils.Util.uiForm.Dispatcher.Invoke(() =>
                        {
                            Util.ShowDialog(error, "Could not connect to server (timed out)", message);
                            FlexiDesktop.Utils.Util.uiForm.RemoveObject();
                            FlexiDesktop.Utils.Util.uiForm.Close();
                            FlexiDesktop.Utils.Util.uiForm = null;
                        });
                        return;
                    }
                    catch
                    {
                        FlexiDesktop.Utils.Util.uiForm.Dispatcher.Invoke(() =>
                        {
                            Util.ShowDialog(error, "Invalid certificate password", message);
                            FlexiDesktop.Utils.Util.uiForm.RemoveObject();
                            FlexiDesktop.Utils.Util.uiForm.Close();
                            FlexiDesktop.Utils.Util.uiForm = null;
                        });
                        return;
                    }
                }
            }
            else
            {
                // Without any certificate setting, the socket is started with no client
                // certificate; the server-certificate callback is still installed by the factory.
                webSocketClient = CreateClient(url, proxyUrl, null);
                try
                {
                    StartBlocking(webSocketClient);
                }
                catch (TimeoutException)
                {
                    FlexiDesktop.Utils.Util.uiForm.Dispatcher.Invoke(() =>
                    {
                        Util.ShowDialog(error, "Could not connect to server (timed out)", message);
                        FlexiDesktop.Utils.Util.uiForm.RemoveObject();
                        FlexiDesktop.Utils.Util.uiForm.Close();
                        FlexiDesktop.Utils.Util.uiForm = null;
                    });
                }
                catch (Exception ex)
                {
                    LogUtil.error("Error connecting to server: " + ex.Message);
                    FlexiDesktop.Utils.Util.uiForm.Dispatcher.Invoke(() =>
                    {
                        Util.ShowDialog(error, "Could not connect to server", message);
                        FlexiDesktop.Utils.Util.uiForm.RemoveObject();
                        FlexiDesktop.Utils.Util.uiForm.Close();
                        FlexiDesktop.Utils.Util.uiForm = null;
                    });
                }
            }
        }

        /// <summary>
        /// Builds a client whose factory is called by the library each time it opens a
        /// ClientWebSocket. Each call applies the tenant header, proxy, routing cookie and client
        /// certificate, so changes to those Util values reach later sockets. Automatic reconnection
        /// is disabled: a drop reaches OnClose once, and reconnection is left to ReconnectForm. The
        /// client itself is passed as the sender to the three handlers.
        /// </summary>
        private static WebsocketClient CreateClient(Uri url, string proxyUrl, X509Certificate2 clientCertificate)
        {
            Func<ClientWebSocket> factory = () =>
            {
                var ws = new ClientWebSocket();

                // The tenant header is sent only when a company is configured.
                if (!string.IsNullOrEmpty(FlexiDesktop.Utils.Util.company))
                    ws.Options.SetRequestHeader("MULTI_TENANT", FlexiDesktop.Utils.Util.company);

                if (FlexiDesktop.Utils.Util.proxyUrlFlag == true && !string.IsNullOrEmpty(proxyUrl))
                {
                    // The proxy password is stored encrypted in Util and decrypted here for each
                    // socket the factory creates.
                    ws.Options.Proxy = new WebProxy(proxyUrl)
                    {
                        Credentials = new NetworkCredential(FlexiDesktop.Utils.Util.proxyUser,
                            FlexiDesktop.Utils.Util.DecryptCipherTextToPlainText(FlexiDesktop.Utils.Util.proxyPassword))
                    };
                }

                // The routing value learned from a prefetch, a handshake or a RE_ROUTE message is
                // sent as an explicit Cookie header, in addition to whatever the container
                // supplies for this URL.
                if (!string.IsNullOrEmpty(FlexiDesktop.Utils.Util.oracleBMC))
                    ws.Options.SetRequestHeader("Cookie", $"X-Oracle-BMC-LBS-Route={FlexiDesktop.Utils.Util.oracleBMC}");

                // Cookies harvested by the pre-warm GET (and any later refresh) get
                // added to the WS handshake.
                ws.Options.Cookies = _cookieContainer;

                // Installing the callback inside the factory guarantees it is in place before the
                // first TLS handshake of the process.
                EnsureServerCertificateValidation();

                if (clientCertificate != null)
                    ws.Options.ClientCertificates.Add(clientCertificate);

                return ws;
            };

            var client = new WebsocketClient(url, factory) { IsReconnectionEnabled = false };

            // Websocket.Client reports the first successful open through ReconnectionHappened as
            // well, so OnOpen runs for the initial connection too, not only for reconnects.
            client.MessageReceived.Subscribe(msg => OnMessage(client, msg));
            client.DisconnectionHappened.Subscribe(info => OnClose(client, info));
            client.ReconnectionHappened.Subscribe(info => OnOpen(client, info));

            return client;
        }

        /// <summary>
        /// Issue a one-shot HTTP GET to the WS url before opening the WebSocket, so that
        /// routing cookies set in the response are stored in the cookie container and
        /// replayed on the WS handshake.
        /// </summary>
        private static void PrefetchRoutingCookie(Uri wsUrl)
        {
            var scheme = wsUrl.Scheme.Equals("wss", StringComparison.OrdinalIgnoreCase) ? "https" : "http";
            var httpUri = new UriBuilder(wsUrl) { Scheme = scheme, Port = wsUrl.Port }.Uri;
            _connectedHttpUri = httpUri;

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(httpUri);
                request.Method = "GET";
                request.CookieContainer = _cookieContainer;
                // 5000 ms keeps a slow or unreachable server from delaying Connect much before the
                // socket's own 15000 ms bound starts.
                request.Timeout = 5000;
                // A redirect is not followed, so the cookies read afterwards belong to this host's
                // own response.
                request.AllowAutoRedirect = false;

                if (FlexiDesktop.Utils.Util.proxyUrlFlag == true && !string.IsNullOrEmpty(FlexiDesktop.Utils.Util.proxyUrl))
                {
                    request.Proxy = new WebProxy(FlexiDesktop.Utils.Util.proxyUrl)
                    {
                        Credentials = new NetworkCredential(FlexiDesktop.Utils.Util.proxyUser,
                            FlexiDesktop.Utils.Util.DecryptCipherTextToPlainText(FlexiDesktop.Utils.Util.proxyPassword))
                    };
                }

                // HttpWebRequest stores Set-Cookie headers from the response into the assigned
                // container, so the response body is never read; it is only disposed.
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    ExtractRoutingCookie(httpUri);
                }
            }
            catch (WebException wex) when (wex.Response is HttpWebResponse)
            {
                // Any HTTP response, including 4xx, may have set routing cookies. Harvest.
                ExtractRoutingCookie(httpUri);
            }
            catch (Exception ex)
            {
                // Timeouts, DNS failures and refused connections end here and are only logged;
                // Connect carries on and the socket handshake runs without a prefetched cookie.
                LogUtil.debug("Routing cookie prefetch failed (continuing without it): " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the container's cookies for the given URI, logs all of them, and copies the value
        /// of every cookie whose name contains the routing name into Util.oracleBMC, so if several
        /// match, the last one wins. Returns quietly before Connect has created the container or
        /// the URI was set.
        /// </summary>
        private static void ExtractRoutingCookie(Uri url)
        {
            if (_cookieContainer == null || url == null) return;

            var cookies = _cookieContainer.GetCookies(url);
            LogUtil.debug($"ExtractRoutingCookie: {cookies.Count} cookie(s) found for {url} : " +
                string.Join(", ", cookies.Cast<Cookie>().Select(c => c.Name + "=" + c.Value)));

            foreach (Cookie cookie in cookies.Cast<Cookie>().Where(c => c.Name.Contains("X-Oracle-BMC-LBS-Route")))
            {
                FlexiDesktop.Utils.Util.oracleBMC = cookie.Value;
            }
        }

        /// <summary>
        /// Installs the process-wide ServicePointManager callback once. Error-free certificates are
        /// accepted. When hostVerifier is false, every policy error is accepted without recording
        /// anything. Otherwise the first matching reason, in the order not-available, name
        /// mismatch, chain errors, is recorded and the certificate is rejected. e.g.
        /// NameMismatch|ChainErrors records the mismatch message.
        /// </summary>
        private static void EnsureServerCertificateValidation()
        {
            if (_certValidationHooked) return;
            ServicePointManager.ServerCertificateValidationCallback = delegate (object sender,
                System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                System.Security.Cryptography.X509Certificates.X509Chain chain,
                System.Net.Security.SslPolicyErrors sslPolicyErrors)
            {
                if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
                    return true;

                if (FlexiDesktop.Utils.Util.hostVerifier == false)
                    return true;

                if ((sslPolicyErrors & System.Net.Security.SslPolicyErrors.RemoteCertificateNotAvailable) != 0)
                    _sslErrorMessage = "SSL Error: Server did not provide a certificate.";
                else if ((sslPolicyErrors & System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
                    _sslErrorMessage = "There is mismatch between the host name and the server certificate";
                else if ((sslPolicyErrors & System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors) != 0)
                    _sslErrorMessage = "SSL Error: Certificate chain is untrusted or expired.";
                else
                    _sslErrorMessage = $"SSL Error: Unknown issue ({sslPolicyErrors}).";

                return false;
            };
            _certValidationHooked = true;
        }

        /// <summary>
        /// The busy flag is raised before sending and is lowered only by a non-ping reply in
        /// OnMessage or by OnClose. The call returns without raising it when no client exists.
        /// </summary>
        public static void SendMessage(string data)
        {
            if (webSocketClient == null) return;
            SetBusy(true);
            webSocketClient.Send(data);
        }

        /// <summary>
        /// Sends a normal closure (1000), which OnClose treats as a finished session unless
        /// Util.reroutePayload is set.
        /// </summary>
        public static void Close()
        {
            Close(WebSocketCloseStatus.NormalClosure, "Closing");
        }

        /// <summary>
        /// Stop runs on a threadpool thread and is awaited synchronously, so the caller waits until
        /// it returns or fails. The finally block disposes the client and clears the field even
        /// when Stop throws, so the next Connect starts from nothing.
        /// </summary>
        public static void Close(WebSocketCloseStatus closeStatus, string closeReason)
        {
            if (webSocketClient == null) return;
            try
            {
                Task.Run(() => webSocketClient.Stop(closeStatus, closeReason)).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                LogUtil.error("Error while closing socket: " + ex.Message);
            }
            finally
            {
                webSocketClient.Dispose();
                webSocketClient = null;
            }
        }

        /// <summary>
        /// Raised on the socket library's thread; all handling is run synchronously on uiForm's
        /// dispatcher at Render priority. Dispatcher.Invoke rethrows exceptions from the handler,
        /// including a null content or nested content in any branch, so they reach the catch below.
        /// That catch logs the error and shows it asynchronously.
        /// </summary>
        public static void OnMessage(Object sender, ResponseMessage e)
        {
            try
            {
                FlexiDesktop.Utils.Util.uiForm.Dispatcher.Invoke(() =>
                {
                    // The reply clears the busy flag before a queued scan is sent, or the send is dropped.
                    if (e.Text.Equals("ping") == false)
                    {
                        LogUtil.log("Start retrieve data from server");
                        SetBusy(false);
                    }

                    // Each reply, including "ping", drains at most one queued scan. e.g. with
                    // three queued scans, three replies are needed to send them all. An empty
                    // queue ends the first-scan state instead.
                    if (Util.render.scannedData.Count > 0)
                    {
                        NETKeyListener.sendString((string)Util.render.scannedData.Dequeue());
                    }
                    else
                    {
                        Util.render.isFirstScan = false;
                    }

                    // A "ping" reply stops here: it does not clear the busy flag, restart the
                    // render timer or get parsed.
                    if (e.Text.Equals("ping") == false)
                    {
                        Util.swRenderTime.Reset();
                        Util.swRenderTime.Start();

                        // A reply containing this server error text ends processing after the busy
                        // flag was cleared and a queued scan was sent; it is not parsed.
                        if (e.Text.Contains("Invalid JSON messaage"))
                        {
                            return;
                        }
                    
                        FlexiDesktop.Beans.Parser.Action action = JsonConvert.DeserializeObject<FlexiDesktop.Beans.Parser.Action>(e.Text);
                        LogUtil.log("Finish retrieve data from server : " + (action?.action_type ?? ""));
                        Mouse.OverrideCursor = Cursors.Wait;

                        if (action != null)
                        {
                            //Get network time
                            Util.networkTime = Util.swNetworkTime.ElapsedMilliseconds - action.content.proc_time;
                            Util.swNetworkTime.Stop();

                            // Any reply other than DEBUGGER closes an open debugger window, so
                            // that window is kept only while consecutive replies are debugger
                            // replies.
                            if (action.action_type.Equals("DEBUGGER") == false)
                            {
                                if(Util.debuggerForm != null)
                                {
                                    Util.debuggerForm.Close();
                                    Util.debuggerForm = null;
                                }
                            }                              

                            if (action.action_type.Equals("INTERFACE"))
                            {
                                // INTERFACE replies are handled only when content.action is null;
                                // any other INTERFACE reply is ignored here apart from the timing
                                // and cursor steps.
                                if (action.content.action == null)
                                {
                                    // The OAuth window stays open while the server still sends
                                    // "Please Wait" messages and is closed by the first interface
                                    // message without that text.
                                    if ((action.content.message ?? "").IndexOf("Please Wait") < 0 && Util.oAuthForm != null)
                                    {
                                        Util.oAuthForm.Close();
                                        Util.oAuthForm = null;
                                    }

                                    if ((action.content.type ?? "").Equals("loading_dialog"))
                                    {
                                        Mouse.OverrideCursor = Cursors.Wait;

                                        // One WaitForm is created lazily and reused: it is shown
                                        // for loading_dialog replies and hidden, not closed, by
                                        // any other interface reply.
                                        if (Util.waitForm == null)
                                        {
                                            Util.waitForm = new WaitForm();
                                            Util.waitForm.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                        }
                                        Util.waitForm.Show();
                                    }
                                    else
                                    {
                                        Mouse.OverrideCursor = Cursors.Arrow;
                                        if (Util.waitForm != null)
                                        {
                                            Util.waitForm.Hide();
                                        }
                                    }

                                    Util.serverVersion = "";
                                    Util.renderFlag = "1";
                                    Util.uiForm.module = action.content.module ?? "";
                                    Util.uiForm.instance_name = action.content.instance_name ?? "";
                                    Util.uiForm.cloud_name = action.content.cloud_name ?? "";

                                    // The title gets the site and cloud names once: the appended
                                    // text contains "Cloud", so later replies fail the Contains
                                    // check and the names are not added again.
                                    if (SystemConfiguration.UserConfig["SHOW_SERVER_INFO"].Equals("YES") &&
                                        SystemConfiguration.UserConfig["ACCESSIBILITY"].Equals("NO") &&
                                        Util.uiForm.Title.Contains("Cloud") == false &&
                                        string.IsNullOrEmpty(Util.uiForm.cloud_name) == false)
                                    {
                                        Util.uiForm.Title = Util.uiForm.Title +
                                            ", Site name: " +
                                            Util.uiForm.instance_name +
                                            ", Cloud name: " +
                                            Util.uiForm.cloud_name;
                                    }
  
                                    Util.sessionId = action.content.session_id;
                                    Util.seq = action.content.seq;
                                  
                                    // The access token is kept from the first reply that supplies
                                    // one; later replies cannot overwrite it while it is
                                    // non-empty.
                                    if (string.IsNullOrEmpty(Util.accessToken))
                                    {
                                        Util.accessToken = action.content.access_token ?? "";
                                    }

                                    // A null type is normalised to "" so ParseJsonContent receives
                                    // a non-null value.
                                    action.content.type = action.content.type ?? "";
                                    Util.render.ParseJsonContent(action.content);

                                    // Render time covers the span from the stopwatch restart above
                                    // through ParseJsonContent.
                                    Util.renderTime = Util.swRenderTime.ElapsedMilliseconds;
                                    Util.swRenderTime.Stop();
                                }
                            }
                            else if (action.action_type.Equals("OFFLINE"))
                            {
                                if (action.content != null && action.content.message != null)
                                    System.Windows.MessageBox.Show(action.content.message);
                            }
                            else if (action.action_type.Equals("PERSONALIZATION"))
                            {
                                // Validation replies are ignored. Branches are tested in order:
                                // LOV data (action 2, only while isLov is set), E or W status, S
                                // status, then actions 10 and 19 and finally the personalization
                                // forms. Status wins over action codes: e.g. action "10" with
                                // status "S" never reaches the DFF branch.
                                if ((action.content.type ?? "").Equals("validation") == false)
                                {
                                    if (Util.isLov && (action.content.action ?? "").Equals("2"))
                                    {
                                        Util.isLov = false;
                                        Util.lovForm.showData(e.Text);
                                    }
                                    else if ((action.content.return_status ?? "").Equals("E") || (action.content.return_status ?? "").Equals("W"))
                                    {
                                        Util.ShowDialog(message, action.content.return_message, message);
                                    }
                                    else if ((action.content.return_status ?? "").Equals("S"))
                                    {
                                        // With status S, only action 7 (default value) does
                                        // anything; it goes to the barcode personalization form
                                        // when it exists, otherwise to the plain personalization
                                        // form.
                                        if ((action.content.action ?? "").Equals("7"))
                                        {
                                            if (Util.barPersonalizationForm != null) Util.barPersonalizationForm.ShowDefaultValue(action.content.value); else FlexiDesktop.Utils.Util.personalizationForm.ShowDefaultValue(action.content.value);
                                        }
                                    }
                                    //Dff Form
                                    else if ((action.content.action ?? "").Equals("10"))
                                    {
                                        if (Util.dffForm != null)
                                        {
                                            Util.dffForm.json = e.Text;
                                            Util.dffForm.ShowData();
                                        }
                                    }
                                    else if ((action.content.action ?? "").Equals("19"))
                                    {
                                        if (Util.barcodeFieldForm != null)
                                        {
                                            Util.barcodeFieldForm.json = e.Text;
                                            Util.barcodeFieldForm.ShowData();
                                        }
                                    }
                                    else
                                    {
                                        // The nested content.type chooses between the barcode and
                                        // plain personalization forms; a null nested type throws
                                        // and ends in the error dialog.
                                        if (action.content.content.type.Equals("Barcode"))
                                        {
                                            // This blocks the dispatcher thread, and so the whole
                                            // UI, for 500 ms before the barcode form is updated.
                                            System.Threading.Thread.Sleep(500);

                                            if (Util.barPersonalizationForm != null)
                                            {
                                                Util.barPersonalizationForm.action = action;
                                                Util.barPersonalizationForm.currentProperty = null;
                                                Util.barPersonalizationForm.json = e.Text;
                                                Util.barPersonalizationForm.ShowPersonalization();
                                            }
                                        }
                                        else
                                        {
                                            if (Util.personalizationForm != null)
                                            {
                                                Util.personalizationForm.action = action;
                                                Util.personalizationForm.currentProperty = null;
                                                Util.personalizationForm.json = e.Text;
                                                Util.personalizationForm.ShowPersonalization();
                                            }
                                        }
                                    }
                                }
                            }
                            else if (action.action_type.Equals("SOUND"))
                            {
                                if ((action.content.type ?? "").Equals("sound"))
                                {
                                    Util.PlaySound(action.content.content.sound_name, action.content.content.content);
                                }
                            }
                            else if (action.action_type.Equals("MESSAGE"))
                            {
                                if ((action.content.type ?? "").Equals("message"))
                                {
                                    Util.ShowDialog(action.content.content.title,
                                        action.content.content.content,
                                        message);

                                    // The check is case-insensitive through ToLower, so "Unknown
                                    // Company" also marks the session disconnected and closes the
                                    // main form after the dialog.
                                    if (action.content.content.content.ToLower().IndexOf("unknown company") >= 0)
                                    {
                                        Util.isDisconnected = true;
                                        Util.uiForm.Close();
                                    }
                                }
                            }
                            else if (action.action_type.Equals("OAUTH"))
                            {
                                // A new OAuthForm is created for every OAUTH reply, and the Util
                                // reference moves to it; an earlier one is no longer referenced
                                // from Util.
                                FlexiDesktop.Utils.Util.oAuthForm = new OAuthForm();
                                Util.oAuthForm.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                Util.oAuthForm.userCode = action.content.content.user_code;
                                Util.oAuthForm.link = action.content.content.link;
                                FlexiDesktop.Utils.Util.oAuthForm.Show();
                            }
                            else if (action.action_type.Equals("OAUTH_SSO"))
                            {
                                // The server-supplied link is handed to the shell, which opens it
                                // with the default handler for its scheme.
                                System.Diagnostics.Process.Start(action.content.content.link);
                            }
                            else if (action.action_type.Equals("NEGOTIATION"))
                            {
                                LogUtil.log("Reply Negotiation with company:" + Util.company);
                                // The negotiation is answered with the configured company and the
                                // main form's host and port, passing the server's content back.
                                NETKeyListener.sendNegotiation("NEGOTIATION", "MULTI_TENANT", Util.company, Util.uiForm.host, Util.uiForm.port, action.content);
                            }
                            else if (action.action_type.Equals("DOWNLOAD_FILE"))
                            {
                                Microsoft.Win32.SaveFileDialog saveFile = new Microsoft.Win32.SaveFileDialog();
                                saveFile.FileName = action.content.filename;
                                saveFile.DefaultExt = action.content.extension;
                                // Nothing is written if the save dialog is cancelled; on OK the
                                // base64 payload is decoded and written, replacing any existing
                                // file.
                                var result = saveFile.ShowDialog();
                                if (result == true)
                                {
                                    File.WriteAllBytes(saveFile.FileName, Convert.FromBase64String( action.content.base64));
                                    System.Windows.MessageBox.Show("File has been saved", "Download File", System.Windows.MessageBoxButton.OK);
                                }
                            }
                            else if(action.action_type.Equals("DOWNLOAD_MULTIPLE"))
                            {
                                System.Windows.Forms.FolderBrowserDialog fb = new System.Windows.Forms.FolderBrowserDialog();

                                if (fb.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                                {
                                    // Each file's name is resolved against the chosen folder.
                                    // Names that would land outside the folder are logged and
                                    // skipped, and the remaining files are still written.
                                    for (int i = 0; i < action.content.files.Length; i++)
                                    {
                                        string targetPath = ResolveDownloadPath(fb.SelectedPath, action.content.files[i].filename);
                                        if (targetPath == null)
                                        {
                                            LogUtil.error("Skipped file outside the selected folder: " + action.content.files[i].filename);
                                            continue;
                                        }
                                        File.WriteAllBytes(targetPath, Convert.FromBase64String(action.content.files[i].base64));
                                    }

                                    System.Windows.MessageBox.Show("All files has been saved", "Download Multiple", System.Windows.MessageBoxButton.OK);
                                }
                            }else if (action.action_type.Equals("DEBUGGER"))
                            {
                                if (FlexiDesktop.Utils.Util.debuggerForm == null)
                                {
                                    FlexiDesktop.Utils.Util.debuggerForm = new DebuggerForm();
                                    FlexiDesktop.Utils.Util.debuggerForm.action = action;
                                    Util.debuggerForm.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                    // ShowDialog is queued with BeginInvoke so its modal loop does
                                    // not run inside this Invoke. Later DEBUGGER replies update
                                    // the open form through parseData instead of creating another.
                                    Util.debuggerForm.Dispatcher.BeginInvoke(
                                        new Action(delegate ()
                                        {
                                            FlexiDesktop.Utils.Util.debuggerForm.ShowDialog();
                                        }));
                                }
                                else
                                {
                                    FlexiDesktop.Utils.Util.debuggerForm.action = action;
                                    FlexiDesktop.Utils.Util.debuggerForm.parseData();
                                }
                            }
                            else if (action.action_type.Equals("WEB_MENU"))
                            {
                                System.Diagnostics.Process.Start(action.content.web_url);
                            }
                            else if (action.action_type.Equals("RE_ROUTE"))
                            {
                                ReRoute(action.content);
                            }

                            // Reached after every handled action type, restoring the cursor that
                            // was set to Wait after parsing.
                            Mouse.OverrideCursor = Cursors.Arrow;
                        }
                    }
                }, DispatcherPriority.Render);
            }
            catch (Exception ex)
            {
                LogUtil.error("Error retrieve data from server : " + ex.Message);
                // uiForm may already be null here, which is why the null-conditional is used;
                // BeginInvoke lets the socket thread return without waiting for the dialog.
                FlexiDesktop.Utils.Util.uiForm?.Dispatcher.BeginInvoke(
                   new Action(delegate ()
                   {
                       Util.ShowDialog(error, ex.Message, message);
                   }));
            }
        }

        /// <summary>
        /// Returns the full target path only when it stays inside the folder, otherwise null. The
        /// trailing separator keeps C:\dl from matching C:\dl2\x. e.g. folder C:\dl with "..\a.txt"
        /// resolves to C:\a.txt, which lacks the C:\dl\ prefix. A rooted name such as "D:\a.txt"
        /// replaces the folder in Path.Combine and is rejected the same way.
        /// </summary>
        private static string ResolveDownloadPath(string folder, string fileName)
        {
            string baseDir = Path.GetFullPath(folder);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
        }

        /// <summary>
        /// Marks the session as connected, which OnClose later reads to tell a dropped session from
        /// a failed connect, and ends any reconnect in progress.
        /// </summary>
        public static void OnOpen(object sender, ReconnectionInfo e)
        {
            Util.IsConnectedToNetwork = true;
            Util.isReconnecting = false;

            // Capture the routing cookie picked up during the handshake.
            ExtractRoutingCookie(_connectedHttpUri);
        }
        
        /// <summary>
        /// Clearing the connected flag here happens after OnClose already read it, so it does not
        /// change which dialog OnClose chooses.
        /// </summary>
        private static void OnError(Exception ex)
        {
            Util.IsConnectedToNetwork = false;
            LogUtil.error("Unexpected socket error : " + (ex?.Message ?? "unknown"));
        }

        /// <summary>
        /// Runs on the socket library's thread. After logging, it marks the session disconnected,
        /// clears the busy flag and then checks several independent conditions: no close frame,
        /// close code 4000, protocol error, a recorded certificate error, and a normal closure.
        /// More than one can match. Each one queues its UI work with BeginInvoke; only the
        /// protocol-error branch starts a new client directly on this thread.
        /// </summary>
        public static void OnClose(Object sender, DisconnectionInfo e)
        {
            LogUtil.error("Closing web socket - Type: " + e.Type +
                ", CloseStatus: " + (e.CloseStatus?.ToString() ?? "null (no close frame received - likely abnormal disconnect)") +
                ", Description: " + (e.CloseStatusDescription ?? "null") +
                ", Exception: " + (e.Exception?.ToString() ?? "none"));

            Util.isDisconnected = true;
            SetBusy(false);
            // Whether the socket had been open is read before the error paths below clear it:
            // a drop after it was open offers the quick reconnect.
            bool wasConnectedToNetwork = Util.IsConnectedToNetwork;

            if (e.Type == DisconnectionType.Error)
            {
                OnError(e.Exception);
            }
            else if (e.Type == DisconnectionType.Lost)
            {
                LogUtil.error("Connection lost (no explicit exception - detected via keepalive/read failure)");
                Util.IsConnectedToNetwork = false;
            }

            // A null CloseStatus means no close frame arrived, so the socket failed or was lost
            // rather than being closed by either side.
            if (e.CloseStatus == null && (e.Type == DisconnectionType.Error || e.Type == DisconnectionType.Lost))
            {
                // The socket never opened in this attempt; the connect failed.
                if (wasConnectedToNetwork == false)
                {
                    // A failed reconnect attempt leaves the outcome to ReconnectForm.
                    if (Util.isReconnecting == false)
                    {
                        Util.uiForm.Dispatcher.BeginInvoke(
                        new Action(delegate ()
                        {
                            Util.ShowDialog(error, "Could not connect to server", message);
                            FlexiDesktop.Utils.Util.uiForm.RemoveObject();
                            FlexiDesktop.Utils.Util.uiForm.Close();
                            FlexiDesktop.Utils.Util.uiForm = null;
                        }));
                    }
                }
                else
                {
                    // The socket had opened earlier, so this is a dropped session.
                    Util.uiForm.Dispatcher.BeginInvoke(
                    new Action(delegate ()
                    {
                        // The reconnect form copies host, port and isSecure from uiForm before
                        // uiForm is closed and nulled below.
                        ReconnectForm reconnectForm = null;

                        if (SystemConfiguration.UserConfig["RECONNECT"].Equals("YES"))
                        {
                            Util.isReconnecting = true;
                            reconnectForm = new ReconnectForm();
                            reconnectForm.server = Util.uiForm.host;
                            reconnectForm.port = Util.uiForm.port;
                            reconnectForm.isSecure = Util.uiForm.isSecure;
                        }

                        Util.ShowDialog("Information", "Disconnected from server", message);
                        Util.uiForm.RemoveObject();
                        Util.uiForm.Close();
                        Util.uiForm = null;

                        // Shown only after the main form is closed, so the reconnect window is
                        // left as the only one.
                        if (Util.isReconnecting)
                        {
                            reconnectForm.Show();
                        }
                    }));
                }
            }
            // Casting the nullable status to int? lets an application-defined code be compared; a
            // null status never matches. The server's close description is shown as the error
            // text.
            if((int?)e.CloseStatus == 4000)
            {
                Util.uiForm.Dispatcher.BeginInvoke(
                    new Action(delegate ()
                    {
                        Util.ShowDialog(error, e.CloseStatusDescription, message);
                        if (Util.uiForm != null)
                        {
                            Util.uiForm.RemoveObject();
                            Util.uiForm.Close();
                            Util.uiForm = null;
                        }
                    }));
            }

            // Retries once with the backup certificate when the backup was not used yet and its
            // folder exists. If that folder does not exist, nothing happens here and the flag
            // stays false.
            if (e.CloseStatus == WebSocketCloseStatus.ProtocolError)
            {
                var errorMessage = "Could not make a connection";
                if (!isSecondCertificate)
                {
                    DirectoryInfo dInfo = new DirectoryInfo(Path.Combine(SystemConfiguration.GetApplicationData(), @"CertificateFile_Backup"));
                    if (dInfo.Exists)
                    {
                        if (dInfo.GetFiles().Length != 0)
                        {
                            try
                            {
                                // Uses the same folder, password setting and expiry test as the
                                // backup path in Connect, with the saved socket URL and the
                                // possibly PAC-resolved proxy.
                                X509Certificate2 x509Certificate2 = new X509Certificate2(dInfo.GetFiles()[0].FullName,
                              Util.DecryptCipherTextToPlainText(SystemConfiguration.UserConfig["CERTIFICATE_FILE_PASSWORD2"]), X509KeyStorageFlags.MachineKeySet);
                                if (Convert.ToDateTime(x509Certificate2.GetExpirationDateString()) > DateTime.Now)
                                {
                                    webSocketClient = CreateClient(_connectedUri, Util.proxyUrl, x509Certificate2);
                                    StartBlocking(webSocketClient);
                                    LogUtil.debug("connect with backup certificate");
                                }
                                else
                                {
                                    throw new CryptographicException(errorMessage);
                                }
                            }
                            catch (Exception ed)
                            {
                                // The dialog shows the thrown message, e.g. "Could not make a
                                // connection" for an expired backup.
                                errorMessage = ed.Message;
                                Util.uiForm.Dispatcher.BeginInvoke(
                                    new Action(delegate ()
                                    {
                                        Util.ShowDialog(error, errorMessage, message);
                                        if (Util.uiForm != null)
                                        {
                                            Util.uiForm.RemoveObject();
                                            Util.uiForm.Close();
                                            Util.uiForm = null;
                                        }
                                    }));
                            }
                        }
                        else
                        {
                            // An empty backup folder gets a more specific message when a
                            // certificate file is configured.
                            if (!string.IsNullOrEmpty(Util.certificateFile))
                            {
                                errorMessage = "Incorrect certificate was set. Please select correct certificate file path in settings";
                            }
                            Util.uiForm.Dispatcher.BeginInvoke(
                                    new Action(delegate ()
                                    {
                                        Util.ShowDialog(error, errorMessage, message);
                                        if (Util.uiForm != null)
                                        {
                                            Util.uiForm.RemoveObject();
                                            Util.uiForm.Close();
                                            Util.uiForm = null;
                                        }
                                    }));
                        }
                        // Set whether the retry succeeded or failed, so a later protocol-error
                        // close does not try the backup again.
                        isSecondCertificate = true;
                    }
                }

            
            }

            // Shows the reason recorded by the certificate callback during this attempt, then
            // removes and closes the main form.
            if ((e.Exception is System.Security.Authentication.AuthenticationException ||
        !string.IsNullOrEmpty(_sslErrorMessage)) &&
        !string.IsNullOrEmpty(_sslErrorMessage))
            {
                Util.uiForm.Dispatcher.BeginInvoke(
                                       new Action(delegate ()
                                       {
                                           Util.ShowDialog(error, _sslErrorMessage, message);

                                           if (Util.uiForm != null)
                                           {
                                               Util.uiForm.RemoveObject();
                                               Util.uiForm.Close();
                                               Util.uiForm = null;
                                           }
                                       }));
            }

            // If the close was clean (1000) and there's no pending reroute payload,
            // we're done — close the form.
            if (e.CloseStatus == WebSocketCloseStatus.NormalClosure && string.IsNullOrEmpty(Util.reroutePayload))
            {
                Util.uiForm.Dispatcher.BeginInvoke(
                        new Action(delegate ()
                        {
                            if (Util.uiForm != null)
                            {
                                Util.uiForm.Close();
                            }
                            Util.uiForm = null;
                        }));
            }
        }

        /// <summary>
        /// Extracts the routing value from the server's cookie string, e.g. "NAME=abc123; Path=/;
        /// Secure", where NAME is the routing cookie, gives "abc123". The prefix is matched
        /// case-insensitively. An entry with no '=' or with an empty value stops the scan and
        /// leaves Util.oracleBMC unchanged. The value is updated before the new connection is
        /// started at the end of this method.
        /// </summary>
        public static void ReRoute(FlexiDesktop.Beans.Parser.Content content)
        {
            // The cookie string carries several attributes after "X-Oracle-BMC-LBS-Route="
            // that aren't safe to replay as a Cookie request header. Keep the value only.
            foreach (var part in content.reroute_cookie.Split(';'))
            {
                var trimmed = part.Trim();
                if (trimmed.StartsWith("X-Oracle-BMC-LBS-Route", StringComparison.OrdinalIgnoreCase))
                {
                    var eq = trimmed.IndexOf('=');
                    if (eq < 0 || eq >= trimmed.Length - 1) break;
                    FlexiDesktop.Utils.Util.oracleBMC = trimmed.Substring(eq + 1);
                    break;
                }
            }

            // The uiForm check comes after the cookie value is stored, so a missing form still
            // leaves the new route in Util.oracleBMC.
            if (Util.uiForm == null)
                throw new InvalidOperationException("UI form is not initialized.");

            // The RE_ROUTE negotiation is sent with an empty tenant key, unlike the NEGOTIATION
            // reply, which passes "MULTI_TENANT".
            NETKeyListener.sendNegotiation("RE_ROUTE", "", Util.company, Util.uiForm.host, Util.uiForm.port, content);
            // A fresh Render replaces the previous one, so its scan queue and first-scan state
            // start empty before it connects to the same host, port and security setting.
            Util.render = new Render();
            Util.render.ConnectWebSocket(Util.uiForm.host, Util.uiForm.port, Util.uiForm.isSecure);
            Util.uiForm.Show();
        }
    }


}
