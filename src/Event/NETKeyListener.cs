/*
 * Turns keyboard events from form controls into JSON messages for the server, and holds the static
 * helpers that build and send those messages. The key handlers read field order and focus from
 * Util.render (pageFields, currentField and previousCursorControlName) and call the sendString
 * overloads. Those overloads build a payload through getPayload and pass the serialized text to
 * sendString(string), which logs a masked copy, hands it to ClientService.SendMessage and restarts
 * the network stopwatch, or drops it while ClientService.IsBusy. The static sortValue and Util.seq
 * feed getPayload, so they must be set before the call that builds the payload. Negotiation,
 * attachment, personalization and debugger messages have their own payload shapes but go out
 * through the same send path.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows;
using System.Windows.Input;
using FlexiDesktop.Client;
using FlexiDesktop.Controls;
using FlexiDesktop.Utils;
using FlexiDesktop.Beans.Parser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FlexiDesktop.Event
{
    /// <summary>
    /// Each instance holds only the scannedValue flag. Everything else it reads or writes is static
    /// or lives in Util, so all instances share the scanner buffer and the payload state.
    /// </summary>
    public class NETKeyListener
    {
        /// <summary>
        /// Every constructor call resets this to 0, and all instances share it.
        /// </summary>
        public static int state;
        /// <summary>
        /// These constants are JSON property names and action_type values used when building
        /// payloads.
        /// </summary>
        private const string actionType = "action_type";
        private const string interfaceV = "INTERFACE";
        private const string content = "content";
        private const string source = "source";
        private const string target = "target";
        private const string sessionId = "session_id";
        private const string attachmentV = "ATTACHMENT";
        private const string deviceType = "device_type";
        /// <summary>
        /// When true and the buffered scanner data holds no newline, Enter sends that data as one
        /// scan value instead of the field text.
        /// </summary>
        public bool scannedValue = false;
        /// <summary>
        /// Holds a value only during one sendTableSort call; getPayload adds it as sort_value while
        /// it is non-empty.
        /// </summary>
        private static String sortValue = "";
        /// <summary>
        /// Read and cleared only in sendSourceTextInternal.
        /// </summary>
        private static bool password = false;

        /// <summary>
        /// Util.scannedData is static and shared, so replacing it here discards any scanner input
        /// that an earlier listener had buffered.
        /// </summary>
        public NETKeyListener() {
            state = 0;
            scannedValue = false;
            Util.scannedData = new StringBuilder();
        }

        /// <summary>
        /// Handles key presses that must reach the server before the control acts on them: Ctrl
        /// shortcuts, function keys, and Up or Down between fields.
        /// </summary>
        public void keyDown(object sender, KeyEventArgs keyevent) {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) {
                // Ctrl+C and Ctrl+V are left to the control so that copy and paste keep working.
                // Ctrl+K clears a FlexiText locally without marking the key handled. Any other
                // Ctrl+letter is consumed and sent as action "48" with the key name as target; for
                // example, Ctrl+S sends target "S" with an empty value.
                if (keyevent.Key != Key.C && keyevent.Key != Key.V && keyevent.Key >= Key.A && keyevent.Key <= Key.Z) {
                    if (keyevent.Key == Key.K) {
                        if (sender is FlexiText) {
                            ((FlexiText) sender).Text = "";
                        }
                    } else {
                        if (sender is FlexiText) {
                            var text = ((FlexiText) sender).Text;
                        }
                        sendString("48", "", keyevent.Key.ToString());
                        keyevent.Handled = true;
                    }
                }
            }

            // WPF reports F10 as a system key (Key is Key.System and SystemKey holds F10), so the
            // F1 to F12 range test below would never match it. That is why F10 is checked on its
            // own.
            if (keyevent.SystemKey == Key.F10) {
                sendString("48", "", Key.F10.ToString());
                keyevent.Handled = true;
            } else if (keyevent.Key >= Key.F1 && keyevent.Key <= Key.F12) {
                sendString("48", "", keyevent.Key.ToString());
                keyevent.Handled = true;
            } else if (Key.Up.Equals(keyevent.Key)) {
                if (sender is FlexiText text) {
                    // The neighbour is found by its position in pageFields, matched on Name. The
                    // test index > 0 excludes both the first field and a name that is not found
                    // (-1). Action "99" carries the current text as value and the neighbour's name
                    // as target.
                    int index = Util.render.pageFields.FindIndex(x => (x.Name == text.Name));
                    if (index > 0) {
                        object objectAtPreviousIndex = Util.render.pageFields[index - 1];
                        if (objectAtPreviousIndex != null) {
                            sendString("99", text.Text, ((FrameworkElement) objectAtPreviousIndex).Name);
                        }
                    }
                } else if (sender is FlexiChoice choice) {
                    // Works like the FlexiText case, but the value is the combo's selected value,
                    // or an empty string when nothing is selected.
                    int index = Util.render.pageFields.FindIndex(x => (x.Name == choice.Name));
                    if (index > 0) {
                        object objectAtPreviousIndex = Util.render.pageFields[index - 1];
                        if (objectAtPreviousIndex != null) {
                            sendString("99", choice.combo.SelectedValue?.ToString() ?? "",
                                ((FrameworkElement) objectAtPreviousIndex).Name);
                        }
                    }
                }
            } else if (Key.Down.Equals(keyevent.Key)) {
                if (sender is FlexiText text) {
                    int index = Util.render.pageFields.FindIndex(x => (x.Name == text.Name));
                    // The test index + 1 < Count stops at the last field: with three fields and
                    // focus at index 2, Down sends nothing.
                    if (index >= 0 && index + 1 < Util.render.pageFields.Count) {
                        object objectAtNextIndex = Util.render.pageFields[index + 1];
                        if (objectAtNextIndex != null) {
                            sendString("99", text.Text, ((FrameworkElement) objectAtNextIndex).Name);
                        }
                    }
                } else if (sender is FlexiChoice choice) {
                    int index = Util.render.pageFields.FindIndex(x => (x.Name == choice.Name));
                    if (index >= 0 && index + 1 < Util.render.pageFields.Count) {
                        object objectAtNextIndex = Util.render.pageFields[index + 1];
                        if (objectAtNextIndex != null) {
                            sendString("99", choice.combo.SelectedValue?.ToString() ?? "",
                                ((FrameworkElement) objectAtNextIndex).Name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Main handler for key releases on FlexiText controls. Modifier combinations are checked
        /// first, and each returns early once handled; only then is the plain key dispatched
        /// through the final switch. Reordering these blocks changes which combination wins.
        /// </summary>
        public void keyUp(object sender, KeyEventArgs keyevent) {
            try {
                // These keys change no text, but they mark the FlexiText dirty so that
                // sendSourceTextInternal sends its text on the next flush.
                switch (keyevent.Key) {
                    case Key.Pause:
                    case Key.Capital:
                    case Key.End:
                    case Key.Home:
                    case Key.Snapshot:
                    case Key.Insert:
                    case Key.Delete:
                    case Key.NumLock:
                    case Key.Scroll:
                    case Key.LeftShift:
                    case Key.RightShift:
                    case Key.LeftCtrl:
                    case Key.RightCtrl:
                    case Key.LeftAlt:
                        if (sender is FlexiText) {
                            ((FlexiText) sender).dirty = true;
                        }
                        break;
                }

                // The modifier checks use Keyboard.IsKeyDown, which gives the current keyboard
                // state rather than keyevent.Key. They therefore describe what is still held when
                // this key is released.
                if (Keyboard.IsKeyDown(Key.Escape)) {
                    // Sends action "1" with an empty value and target, and skips all further
                    // handling.
                    sendString("1", "", "");
                    return;
                } else if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) {
                    // Ctrl+Shift combinations are left to the block further down.
                    if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift)) {
                        if (keyevent.Key != Key.C && keyevent.Key != Key.V) {
                            if ((keyevent.Key >= Key.A && keyevent.Key <= Key.Z) ||
                                (keyevent.Key >= Key.F1 && keyevent.Key <= Key.F12)) {
                                // On a FlexiText, Ctrl+L sends action "28" with the field text and
                                // name. It first speaks a notice when the ACCESSIBILITY setting is
                                // YES. On any other sender, Ctrl+L falls through without sending.
                                if (keyevent.Key == Key.L) {
                                    if (sender is FlexiText text) {
                                        if (SystemConfiguration.UserConfig["ACCESSIBILITY"].Equals("YES")) {
                                            Util.speechSynthesizer.Speak("Opening " + ((FrameworkElement) sender).Name +
                                                                         " list");
                                        }

                                        sendString("28", text.Text ?? "",
                                            ((FrameworkElement) sender).Name);
                                        keyevent.Handled = true;
                                        return;
                                    }
                                } else {
                                    if (sender is FlexiText) {
                                        var text = ((FlexiText) sender).Text;
                                    }

                                    // Other Ctrl+letters and Ctrl+function keys go out as action
                                    // "48" with the key name, as they do in keyDown.
                                    sendString("48", "", keyevent.Key.ToString());
                                    keyevent.Handled = true;
                                    return;
                                }
                            }
                            // Ctrl+Return copies the text of the field before the current one into
                            // the current field, then submits it as action "15" targeted at the
                            // sender. On the first field (index 0) nothing is copied or sent, but
                            // the key is still marked handled.
                            if (keyevent.Key == Key.Return && Util.render.currentField != null &&
                                Util.render.currentField is FlexiText) {
                                int index = Util.render.pageFields.IndexOf(Util.render.currentField);
                                if (index > 0) {
                                    object
                                        objectAtPreviousIndex =
                                            Util.render.pageFields[
                                                index -
                                                1];
                                    // Only a FlexiText predecessor is copied; any other control
                                    // type is ignored.
                                    if (objectAtPreviousIndex is FlexiText) {
                                        ((FlexiText) Util.render.currentField).Text =
                                            ((FlexiText) objectAtPreviousIndex).Text;
                                        LogUtil.log("Key up for enter key");
                                        sendString("15", ((FlexiText) objectAtPreviousIndex).Text,
                                            ((FrameworkElement) sender).Name);
                                    }
                                }

                                keyevent.Handled = true;
                                return;
                            }
                        }
                    }
                }

                // Ctrl+Shift shortcuts act on Util.render.currentField rather than on the sender.
                // They do nothing when that field is read-only or is not a FlexiText.
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) {
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) {
                        if (Util.render.currentField != null) {
                            if (Util.render.currentField is FlexiText &&
                                !((FlexiText) Util.render.currentField).ReadOnly) {
                                // A selects all, K clears the inner text box, C copies the field
                                // text to the clipboard, Q opens the personalization dialog, and V
                                // replaces the whole field with the clipboard's plain text.
                                if (keyevent.Key == Key.A) {
                                    ((FlexiText) Util.render.currentField).txt.SelectAll();
                                } else if (keyevent.Key == Key.K) {
                                    ((FlexiText) Util.render.currentField).txt.Text = "";
                                } else if (keyevent.Key == Key.C) {
                                    Clipboard.SetText(((FlexiText) Util.render.currentField).Text);
                                } else if (keyevent.Key == Key.Q) {
                                    // Each Ctrl+Shift+Q creates a new PersonalizationForm and
                                    // stores it in Util.personalizationForm; ShowDialog blocks
                                    // this handler until the form closes. When WINDOW_SIZE is
                                    // "Full Screen", the dialog is maximized and capped to the
                                    // primary screen's maximized size.
                                    Util.personalizationForm = new PersonalizationForm();
                                    if (SystemConfiguration.UserConfig.Get("WINDOW_SIZE") == "Full Screen") {
                                        Util.personalizationForm.WindowState = WindowState.Maximized;
                                        Util.personalizationForm.MaxHeight =
                                            SystemParameters.MaximizedPrimaryScreenHeight;
                                        Util.personalizationForm.MaxWidth =
                                            SystemParameters.MaximizedPrimaryScreenWidth;
                                        Util.personalizationForm.ResizeMode = ResizeMode.NoResize;
                                    } else {
                                        Util.personalizationForm.ResizeMode = ResizeMode.NoResize;
                                    }

                                    Util.personalizationForm.WindowStartupLocation =
                                        WindowStartupLocation.CenterScreen;
                                    Util.personalizationForm.ShowDialog();
                                }
                                else if (keyevent.Key == Key.V) {
                                    ((FlexiText) Util.render.currentField).Text =
                                        Clipboard.GetText(TextDataFormat.Text);

                                }
                            }

                            // Returns whenever a current field exists, even if no shortcut
                            // matched, so a Ctrl+Shift press never reaches the plain-key switch
                            // below.
                            return;
                        }
                    }
                }

                // Several branches cast the sender to FlexiText, so this switch relies on the
                // handler being attached to FlexiText controls.
                switch (keyevent.Key) {
                    case Key.Back:
                        keyevent.Handled = true;
                        break;
                    case Key.Escape:
                        break;
                    case Key.Tab:
                        LogUtil.log("Press Tab key");
                        // An editable field submits its text as action "15". A read-only field
                        // moves on instead: it sends "99" with its text and the next field's name,
                        // but only when that next field is a FlexiText.
                        if (!((FlexiText) sender).ReadOnly) {
                            sendString("15", ((FlexiText) sender).Text, ((FrameworkElement) sender).Name);
                        } else {
                            int index = Util.render.pageFields.FindIndex(x => (x.Name == ((FrameworkElement) sender).Name));
                            if (index >= 0 && index + 1 < Util.render.pageFields.Count) {
                                object objectAtNextIndex = Util.render.pageFields[index + 1];
                                if (objectAtNextIndex != null) {
                                    if (objectAtNextIndex is FlexiText text) {
                                        sendString("99", ((FlexiText) sender).Text, text.Name);
                                    }
                                }
                            }
                        }

                        keyevent.Handled = true;
                        break;

                    case Key.Clear:
                        break;
                    case Key.LineFeed:
                        break;

                    case Key.Return:
                        // notify the server of the input data
                        if (keyevent.Key == Key.Return || keyevent.Key == Key.Return) {
                            LogUtil.log("Press Enter key");
                            // Enter with buffered scanner data takes one of three routes. Data
                            // with a newline is split into lines. Single-line data with
                            // scannedValue set is sent as one scan value. Otherwise the field text
                            // is sent as typed input.
                            if (Util.scannedData.Length > 0) {
                                // Scanner input that holds newlines is split and each line is sent
                                // as its own value with scan set. Util.seq is cleared before every
                                // line, so none of these sends carries a seq. A trailing newline
                                // yields an empty last element, which is also sent. The first line
                                // goes now; the others wait in Render.scannedData, which
                                // ClientService sends one per server reply.
                                if (Util.scannedData.ToString().IndexOf('\n') >= 0) {
                                    LogUtil.error("Scanned Value : " + Util.scannedData.ToString());
                                    // For example, "A1\nB2" becomes ["A1","B2"]: "A1" is sent now,
                                    // and the payload for "B2" is queued.
                                    string[] scannedValueArray = Util.scannedData.ToString().Split('\n');
                                    for (int i = 0; i < scannedValueArray.Length; i++) {
                                        Util.seq = null;
                                        if (i == 0) sendString("15", scannedValueArray[i], true, "");
                                        else Util.render.scannedData.Enqueue(getPayload("15", "", scannedValueArray[i], true).ToString());
                                    }
                                } else if (scannedValue) {
                                    // This local string shadows the scannedValue field for the
                                    // rest of the block.
                                    string scannedValue = "";
                                    // When SEND_DATASTREAM_INDICATOR is YES, DATASTREAM_VALUE is
                                    // read as a numeric character code, and that character is
                                    // placed before the data. A non-numeric setting throws, and
                                    // the outer catch reports the error and closes the form.
                                    if ((SystemConfiguration.UserConfig["SEND_DATASTREAM_INDICATOR"] +
                                         string.Empty) == ("YES")) {
                                        scannedValue +=
                                            Convert.ToChar(Convert.ToInt16(
                                                SystemConfiguration.UserConfig["DATASTREAM_VALUE"])).ToString();
                                    }
                                    if(!string.IsNullOrEmpty(Util.scannedData.ToString())){
                                        scannedValue += Util.scannedData.ToString();
                                    } else {
                                        scannedValue += ((FlexiText) sender).Text;
                                    }
                                    // Sent with scan set and an empty target, so no field name
                                    // accompanies the scanned value.
                                    sendString("15", scannedValue, true, "");
                                } else {
                                    sendString("15", ((FlexiText) sender).Text, ((FlexiText) sender).Name);
                                }
                            } else {
                                sendString("15", ((FlexiText) sender).Text, ((FlexiText) sender).Name);
                            }
                        } else {
                            sendString("15", ((FlexiText) sender).Text, ((FlexiText) sender).Name);
                        }

                        // The buffer is emptied after every Enter, whichever route was taken, so
                        // the next scan starts fresh.
                        Util.scannedData.Length = 0;
                        keyevent.Handled = true;
                        break;
                    // Unlike in keyDown, these arrow cases move only to a neighbouring FlexiText;
                    // other control types are skipped without sending.
                    case Key.Up:
                        int index_prev_1 = Util.render.pageFields.FindIndex(x => (x.Name == ((FrameworkElement) sender).Name));
                        if (index_prev_1 > 0) {
                            object objectAtPreviousIndex = Util.render.pageFields[index_prev_1 - 1];
                            if (objectAtPreviousIndex != null && objectAtPreviousIndex is FlexiText previousText) {
                                sendString("99", ((FlexiText) sender).Text, previousText.Name);
                            }
                        }

                        break;
                    case Key.Down:
                        int index_next_1 = Util.render.pageFields.FindIndex(x => (x.Name == ((FrameworkElement) sender).Name));
                        if (index_next_1 >= 0 && index_next_1 + 1 < Util.render.pageFields.Count) {
                            object objectAtNextIndex = Util.render.pageFields[index_next_1 + 1];
                            if (objectAtNextIndex != null) {
                                if (objectAtNextIndex is FlexiText nextText) {
                                    sendString("99", ((FlexiText) sender).Text, nextText.Name);
                                }
                            }
                        }

                        break;
                    case Key.PageUp:
                        break;
                    case Key.PageDown:
                        break;
                    case Key.End:
                        break;
                    case Key.Home:
                        break;
                    case Key.Left:
                        break;
                    case Key.Right:
                        break;
                    default:
                        // Function keys are consumed here so the control does not act on them;
                        // they are sent in keyDown.
                        if (keyevent.Key >= Key.F1 && keyevent.Key <= Key.F12) {
                            keyevent.Handled = true;
                        }
                        break;
                }
            } catch (SocketException se) {
                Util.ShowDisconnected();
                Util.render.lastErrorMessage = se.Message;
                Util.uiForm.Close();
            } catch (Exception e) {
                Util.ShowDialog("Error", e.Message, "Message");
                Util.render.lastErrorMessage = e.Message;
                Util.uiForm.Close();
            }
        }

        /// <summary>
        /// For choice controls only Tab and Return matter. Both submit the selected value, or an
        /// empty string when none is selected, as action "15".
        /// </summary>
        public void Flexichoice_KeyUp(object sender, KeyEventArgs keyevent) {
            switch (keyevent.Key) {
                case Key.Tab:
                case Key.Return:
                    sendString("15", ((FlexiChoice) sender).combo.SelectedValue?.ToString() ?? "",
                        ((FlexiChoice) sender).Name);
                    keyevent.Handled = true;
                    break;
            }
        }


        /// <summary>
        /// Return and Tab are consumed without sending anything to the server; the other listed
        /// keys pass through unchanged.
        /// </summary>
        public void Fleximultitext_KeyUp(object sender, KeyEventArgs keyevent) {
            switch (keyevent.Key) {
                case Key.Return:
                    keyevent.Handled = true;
                    break;
                case Key.Tab:
                    keyevent.Handled = true;
                    break;
                case Key.Back:
                    break;
                case Key.LineFeed:
                    break;
                case Key.Clear:
                    break;
            }
        }

        public static void sendSourceText(object obj) {
            sendSourceTextInternal(obj);
        }

        //Function functions: Send The content of the input box and the press event to the server to execute different methods on the server according to the pressed button
        public static void sendString(string action, string value, string name) {
            // Normalizes the target name, captures login credentials and chooses the payload shape
            // before sending. A null or empty name becomes "". In names containing LOGIN, and in
            // the stored previous control name, underscores become dots. For example,
            // LOGIN_PASSWORD becomes LOGIN.PASSWORD, which the lower-case check below then matches
            // as login.password.
            try {
                if (String.IsNullOrEmpty(name)) {
                    name = "";
                }

                if (name.Contains("LOGIN")) {
                    name = name.Replace("_", ".");
                }

                if (!String.IsNullOrEmpty(Util.render.previousCursorControlName) &&
                    Util.render.previousCursorControlName.Contains("LOGIN")) {
                    Util.render.previousCursorControlName =
                        Util.render.previousCursorControlName.Replace("_", ".");
                }

                // The typed user name and password are kept in Util.userName and Util.password as
                // they are sent. Only the log copy is masked.
                if (name.ToLower().Equals("textuser") || name.ToLower().Equals("login.username")) {
                    Util.userName = value;
                }

                if (((name ?? "").ToLower().Equals("textpswd")) || (name.ToLower().Equals("login.password"))) {
                    Util.password = value;
                }

                JObject payload = null;
                // A date control with no recorded previous control sends no source property at
                // all. Any other control sends source, which is empty when unknown.
                if ((Util.render.currentField is FlexiDate) || (Util.render.currentField is FlexiDateCustom)) {
                    if (string.IsNullOrEmpty(Util.render.previousCursorControlName)) {
                        payload = getPayload(action, name, value, false, true);
                    } else {
                        payload = getPayload(action, name, value, false);
                    }
                } else {
                    payload = getPayload(action, name, value, false);
                }


                // A CLEAR action always rebuilds the full payload, overriding the date-field
                // choice above.
                if (action.Equals("CLEAR")) {
                    payload = getPayload(action, name, value, false);
                }

                sendString(payload.ToString());

                // Exceptions from any step are only logged; the progress indicator is not shown in
                // that case.
                Util.uiForm.ShowProgress(true);
            } catch (Exception e) {
                LogUtil.error("Error when send value to server " + e.Message);
            }
        }

        /// <summary>
        /// Sends one file reference as an ATTACHMENT message. The file details go into the nested
        /// content object. The top-level value carries the current field's text for a FlexiText or
        /// its choice text for a FlexiChoice, and is empty otherwise.
        /// </summary>
        public static void sendAttachment(string filePath, string fileType, string fileName, string value,
            string name) {
            // Dots become underscores here, the reverse of the LOGIN rewrite in sendString. The
            // stored previous control name is rewritten in place, so later payloads also see the
            // underscore form.
            name = name.Replace(".", "_");
            Util.render.previousCursorControlName = Util.render.previousCursorControlName.Replace(".", "_");


            string outputValue = string.Empty;
            if (Util.render.currentField != null) {
                if (Util.render.currentField is FlexiText text) {
                    outputValue = text.Text;
                } else if (Util.render.currentField is FlexiChoice choice) {
                    outputValue = choice.Text;
                }
            }

            var content = new JObject(
                new JProperty("file_path", filePath),
                new JProperty("file_type", fileType),
                new JProperty("file_name", fileName),
                new JProperty("action_name", "UPLOAD"),
                new JProperty("value", value),
                new JProperty(target, name),
                new JProperty(source, (string.IsNullOrEmpty(Util.render.previousCursorControlName) ? "" : Util.render.previousCursorControlName)),
                new JProperty("session_id", Util.sessionId),
                new JProperty("render_time", Util.renderTime),
                new JProperty("network_time", Util.networkTime));
            // seq is included only when it is set.
            if (Util.seq != null) {
                content["seq"] = Util.seq;
            }

            var payload = new JObject(
                new JProperty(actionType, attachmentV),
                new JProperty("value", outputValue),
                new JProperty(NETKeyListener.content, content)
            );
            // device_info is added only once a server version is known, that is, when
            // Util.serverVersion is not empty.
            if (!Util.serverVersion.Equals("")) {
                payload["device_info"] = new JObject(new JProperty(deviceType, "WINDOW_DESKTOP"),
                    new JProperty("version_number", Util.versionNumber));
            }

            sendString(payload.ToString());
            Util.uiForm.ShowProgress(true);
        }

        /// <summary>
        /// Multi-file variant: each file is read fully into memory and sent base64-encoded inside a
        /// contents array. Here the routing fields sit at the top level rather than in a content
        /// object.
        /// </summary>
        public static void sendAttachment(string[] files, string value, string name) {
            name = name.Replace(".", "_");
            Util.render.previousCursorControlName = Util.render.previousCursorControlName.Replace(".", "_");

            string outputValue = string.Empty;
            if (Util.render.currentField != null) {
                if (Util.render.currentField is FlexiText text) {
                    outputValue = text.Text;
                } else if (Util.render.currentField is FlexiChoice choice) {
                    outputValue = choice.Text;
                }
            }

            var contentsArray = new JArray();
            for (int index = 0; index < files.Length; index++) {
                // Base64 grows the data by a third; for example, a 3000-byte file becomes a
                // 4000-character value. A missing or unreadable path throws out of this method,
                // since nothing here catches it.
                using (var fileStream = File.OpenRead(files[index])) {
                    var fileInfo = new FileInfo(files[index]);
                    var data = new Byte[fileStream.Length];
                    fileStream.Read(data, 0, Convert.ToInt32(fileStream.Length));

                    fileStream.Close();

                    contentsArray.Add(
                        new JObject(
                            new JProperty("file_path", files[index]),
                            new JProperty("file_type", fileInfo.Extension),
                            new JProperty("file_name", fileInfo.Name),
                            new JProperty("value", System.Convert.ToBase64String(data))
                        )
                    );
                }
            }

            var payload = new JObject(
                new JProperty("action_name", "UPLOAD"),
                new JProperty("value", outputValue),
                new JProperty(actionType, attachmentV),
                new JProperty(target, name),
                new JProperty(source, string.IsNullOrEmpty(Util.render.previousCursorControlName) ? "" : Util.render.previousCursorControlName),
                new JProperty("session_id", Util.sessionId),
                new JProperty("render_time", Util.renderTime),
                new JProperty("network_time", Util.networkTime),
                new JProperty("seq", Util.seq),
                new JProperty("contents", contentsArray)
            );
            
            if (Util.seq != null) {
                payload["seq"] = Util.seq;
            }

            if (!Util.serverVersion.Equals("")) {
                payload["device_info"] = new JObject(new JProperty(deviceType, "WINDOW_DESKTOP"),
                    new JProperty("version_number", Util.versionNumber));
            }

            sendString(payload.ToString());
            Util.uiForm.ShowProgress(true);
        }

        //Function functions: Overloaded sendString function
        public static void sendString(string action, string value) {
            // Builds a payload with value and source but without a target.
            if (!String.IsNullOrEmpty(Util.render.previousCursorControlName) &&
                Util.render.previousCursorControlName.Contains("LOGIN")) {
                Util.render.previousCursorControlName =
                    Util.render.previousCursorControlName.Replace("_", ".");
            }

            sendString(getPayload(action, "", value, false, false, true).ToString());
        }

        /// <summary>
        /// Sends only the action and the session id: getPayload skips target, value and source.
        /// </summary>
        public static void sendAction(string action) {
            sendString(getPayload(action, "", "", false, true, true, true).ToString());
        }

        /// <summary>
        /// Same as the three-argument form, but it sets scan and sends at once, without the
        /// date-field rule, credential capture or progress display. name must not be null, since
        /// Contains is called on it directly.
        /// </summary>
        public static void sendString(string action, string value, bool scan, string name) {
            if (name.Contains("LOGIN")) {
                name = name.Replace("_", ".");
            }

            if (!String.IsNullOrEmpty(Util.render.previousCursorControlName) &&
                Util.render.previousCursorControlName.Contains("LOGIN")) {
                Util.render.previousCursorControlName =
                    Util.render.previousCursorControlName.Replace("_", ".");
            }

            sendString(getPayload(action, name, value, scan).ToString());
        }

        /// <summary>
        /// Personalization messages carry action, value, scan and target, but no session id, seq or
        /// device_info, unlike the payloads from getPayload.
        /// </summary>
        public static void sendStringPers(string action, string value, bool scan, string name) {
            sendString(new JObject(
                new JProperty(actionType, "PERSONALIZATION"),
                new JProperty(content, new JObject(
                    new JProperty("action", action),
                    new JProperty("value", value),
                    new JProperty("scan", scan),
                    new JProperty(target, name)))).ToString());
            Util.uiForm.ShowProgress(true);
        }

        /// <summary>
        /// Handles handshake and reroute messages. A NEGOTIATION call with a stored reroute payload
        /// resends that payload unchanged, clears it and returns. The device details below are
        /// gathered only when no reroute is pending.
        /// </summary>
        public static void sendNegotiation(string actionTypeV, string action, string value, string host, int port,
            Content contentP) {
            if (actionTypeV.Equals("NEGOTIATION") && !string.IsNullOrEmpty(Util.reroutePayload)) {
                sendString(Util.reroutePayload);
                Util.reroutePayload = "";
                return;
            }

            string hostName = Dns.GetHostName(); // Retrive the Name of HOST
            // The first IPv4 address of this host is used; if there is none, device_ip is empty.
            IPAddress[] adrList = Dns.GetHostAddresses(hostName);
            string hostIP = string.Empty;
            for (int i = 0; i < adrList.Length; i++) {
                if (adrList[i].AddressFamily == AddressFamily.InterNetwork) {
                    hostIP = adrList[i].ToString();
                    break;
                }
            }

            string osName = string.Empty;
            string osVersion = string.Empty;
            string model = string.Empty;
            string make = string.Empty;

            // WMI queries supply the OS name and version and the manufacturer and model. If
            // several objects are returned, the last one wins.
            ManagementObjectSearcher osSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
            foreach (ManagementObject managementObject in osSearcher.Get()) {
                osName = managementObject["Caption"].ToString();
                osVersion = managementObject["Version"].ToString();
            }

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem");
            foreach (ManagementObject managementObject in searcher.Get()) {
                make = (managementObject["Manufacturer"]?.ToString());
                model = (managementObject["Model"]?.ToString());
            }


            // The host and port from contentP take precedence over the arguments whenever they are
            // non-empty.
            JObject payload = new JObject(
                new JProperty(actionType, actionTypeV),
                new JProperty(content, new JObject(
                    new JProperty("device_ip", hostIP),
                    new JProperty("device_name", Environment.MachineName ?? ""),
                    new JProperty("device_id", Environment.MachineName ?? ""),
                    new JProperty("device_model", make + " " + model),
                    new JProperty(deviceType, "Desktop"),
                    new JProperty("device_os_version", osVersion),
                    new JProperty("version", Util.GetRunningVersion()?.ToString() ?? ""),
                    new JProperty("device_os", osName),
                    new JProperty("device_hostname", hostName),
                    new JProperty("host", string.IsNullOrEmpty(contentP.host) ? host : contentP.host),
                    new JProperty("port", string.IsNullOrEmpty(contentP.port) ? port.ToString() : contentP.port)

                ))
            );

            var payLoadObj = (JObject) payload["content"];
            // The payload is sent only when an action is given. It is serialized at this point, so
            // the reroute fields added below are not in the sent message.
            if (!String.IsNullOrEmpty(action)) {
                payLoadObj.Add("action", action);
                payLoadObj.Add("value", value);

                if (!String.IsNullOrEmpty(Util.oracleBMC)) {
                    payLoadObj.Add("cookie", "X-Oracle-BMC-LBS-Route=" + Util.oracleBMC);
                }

                sendString(payload.ToString());
            }

            // For re_route, in any letter case, the credentials and cookie from contentP are
            // added, and the whole payload is stored in Util.reroutePayload. The next NEGOTIATION
            // call picks it up and sends it.
            if (actionTypeV.ToLower().Equals("re_route")) {
                payLoadObj.Add("auth_type", contentP.auth_type);
                payLoadObj.Add("username", contentP.username);
                payLoadObj.Add("password", contentP.password);
                payLoadObj.Add("company", contentP.company);
                payLoadObj.Add("reroute_cookie", contentP.reroute_cookie);
                payLoadObj.Add("new_cookie", contentP.reroute_cookie);
                Util.reroutePayload = payload.ToString();
            }
            
        }

        //Function functions: Overloaded sendString function
        public static void sendStringPers(string content) {
            // content must be the inner members of a JSON object. The message uses single quotes,
            // which JObject.Parse in maskSecretsForLog accepts.
            sendString("{'action_type': 'PERSONALIZATION', 'content': {" + content + "}}");
        }

        //Function functions: Forms related Send string
        public static void sendTableSort(string action, string value, string sort_value, string name) {
            // sortValue is static and read by getPayload, so it must be set before the payload is
            // built and cleared right after. An empty or whitespace-only sort_value adds no
            // property.
            sortValue = sort_value.Trim();
            sendString(getPayload(action, name, value, false).ToString());
            sortValue = "";
            Util.uiForm.ShowProgress(true);
        }

        /// <summary>
        /// All messages leave through this method. A null string is ignored. A message sent while
        /// ClientService.IsBusy is dropped rather than queued, leaving only a log line. After
        /// sending, the network stopwatch restarts so it measures time from this send. Every
        /// exception is swallowed.
        /// </summary>
        public static void sendString(string s) {
            try {
                if (s == null) {
                    return;
                }

                if (ClientService.IsBusy) {
                    LogUtil.log("Ignored send while busy waiting for server reply: " + maskSecretsForLog(s));
                    return;
                }

                LogUtil.log("Send value to server : " + maskSecretsForLog(s));
                ClientService.SendMessage(s);
                Util.swNetworkTime.Reset();
                Util.swNetworkTime.Start();

                Util.uiForm.ShowProgress(true);
            } catch { }
        }

        /// <summary>
        /// Parses the message and masks content.password, and also content.value when the target is
        /// the password field. For example, target login.password with value "abc" is logged with
        /// "******". Text that does not parse as a JSON object is returned unmasked.
        /// </summary>
        private static string maskSecretsForLog(string s) {
            try {
                var json = JObject.Parse(s);
                if (json[content] is JObject body) {
                    if (body["password"] != null) {
                        body["password"] = "******";
                    }
                    string targetName = ((string) body[target] ?? "").ToLower();
                    if (targetName.Equals("textpswd") || targetName.Equals("login.password")) {
                        body["value"] = "******";
                    }
                }
                return json.ToString();
            } catch {
                return s;
            }
        }

        //Function: Send input to the server
        public static void sendSourceTextInternal(object obj) {
            // Only a dirty FlexiText is flushed. A Tag of "readOnly" returns early and leaves
            // dirty set.
            if (obj is FlexiText text && text.dirty) {
                if ("readOnly".Equals(text.Tag)) {
                    return;
                }

                // First sends the single character whose code is FLEXI_CLEAR_FIELD, then the field
                // text as a raw string that is not wrapped in JSON.
                sendKeyInternal(Convert.ToInt16(SystemConfiguration.UserConfig.Get("FLEXI_CLEAR_FIELD")));
                sendString(text.Text);
                if (password) {
                    password = false;
                }

                // Clearing dirty means the same text is not sent again until another key marks the
                // field.
                text.dirty = false;
            }
        }

        /// <summary>
        /// Flushes pending text before the key, so the server receives them in that order.
        /// </summary>
        public static void sendKey(object obj, int i) {
            sendSourceTextInternal(obj);
            sendKeyInternal(i);
        }

        /// <summary>
        /// Writes raw bytes straight to the websocket, bypassing the busy check, logging and
        /// exception handling of sendString(string). Codes 13 (carriage return) and 9 (tab) both go
        /// out as CR LF. Any other code is sent as one ASCII character, and codes above 127 become
        /// '?' under ASCII encoding.
        /// </summary>
        public static void sendKeyInternal(int i) {
            byte[] data = null;
            if (i == 13 || i == 9) {
                data = Encoding.ASCII.GetBytes("\r\n");
                ClientService.webSocketClient.Send(data);
            } else {
                data = Encoding.ASCII.GetBytes(((char) i).ToString());
                ClientService.webSocketClient.Send(data);
            }

            data = null;
        }

        /// <summary>
        /// content is spliced in as it is, so it must already be valid JSON for the message to
        /// parse.
        /// </summary>
        public static void sendStringDebugger(string content) {
            sendString("{\"action_type\": \"DEBUGGER\", \"content\": " + content + "}");
        }

        /// <summary>
        /// Builds the INTERFACE payload used by most sends. content always holds action and
        /// session_id. Target, value and source are added unless skipped, while sort_value, seq and
        /// scan are added only when set. For example, sendAction passes all three skip flags, so
        /// its content holds just action and session_id, plus seq when set.
        /// </summary>
        private static JObject getPayload(string action, string name, string value, bool scan,
            bool isSkipSource = false, bool isSkipName = false, bool isSkipValue = false) {
            var content = new JObject(
                new JProperty("action", action),
                new JProperty(sessionId, Util.sessionId));
            if (!isSkipName) {
                content.Add(target, name);
            }

            if (!isSkipValue) {
                content.Add("value", value);
            }

            if (!isSkipSource) {
                // source is the name of the previously focused control, or empty when none is
                // recorded.
                content.Add(source, string.IsNullOrEmpty(Util.render.previousCursorControlName)
                    ? ""
                    : Util.render.previousCursorControlName);
            }

            if (!String.IsNullOrEmpty(sortValue)) {
                content.Add("sort_value", sortValue);
            }

            if (Util.seq != null) {
                content.Add("seq", Util.seq);
            }

            if (scan) {
                content.Add("scan", scan);
            }

            var payload = new JObject(
                new JProperty(actionType, interfaceV),
                new JProperty("render_time", Util.renderTime),
                new JProperty("network_time", Util.networkTime),
                new JProperty(NETKeyListener.content, content)
            );
            // Same rule as in sendAttachment: device_info appears only when a server version is
            // known.
            if (!Util.serverVersion.Equals("")) {
                payload["device_info"] = new JObject(new JProperty(deviceType, "WINDOW_DESKTOP"),
                    new JProperty("version_number", Util.versionNumber));
            }

            return payload;
        }
    }
}
