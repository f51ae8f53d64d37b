/*
 * Runs a WPF chat window that sends the user's questions to a streaming knowledge service and
 * shows the conversation in a list view. On load it fills in missing user, company and service
 * settings, then fetches a greeting with optional suggestion buttons, and makes a thread id that
 * is reused for every request from this window. Sending posts a JSON body and adds the user's
 * message. It then reads the streamed reply line by line into tempMessage and collects image
 * carousel HTML from knowledge-search results. At the end it adds one answer item, either as raw
 * markdown for a rich edit control or as HTML made by MarkdownSharp plus the table converter. All
 * items live in messageList, which refreshMessage rebinds to the list view after each change; the
 * rich edit handlers fill markdown answers and size them to their content.
 */
using DevExpress.XtraRichEdit.API.Layout;
using DevExpress.XtraRichEdit.API.Native;
using FlexiDesktop.Beans;
using FlexiDesktop.Beans.Parser;
using FlexiDesktop.Utils;
using MarkdownSharp;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Net.WebSockets;
using System.Security.AccessControl;
using Microsoft.Web.WebView2.Core;
using MaterialDesignThemes.Wpf;

namespace FlexiDesktop
{
    /// <summary>
    /// Interaction logic for CopilotForm.xaml
    /// </summary>
    public partial class CopilotForm : Window
    {
        /// <summary>
        /// Holds every chat item shown in lvMessage, in display order. Items are only appended, and
        /// the list is emptied when the window closes. Because it is a plain List, it raises no
        /// change events, which is why refreshMessage rebinds it.
        /// </summary>
        List<MessageList> messageList;
        /// <summary>
        /// Page name sent as input.page_name with every question; it stays null unless the caller
        /// sets it.
        /// </summary>
        public string pageName { get; set; }
        /// <summary>
        /// Collects carousel HTML built from knowledge-search tool results during one streamed
        /// answer. Its length is reset before each stream is read, and a non-empty buffer is
        /// appended to the answer text.
        /// </summary>
        StringBuilder imageCarousel;
        public CopilotForm()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Conversation id made once per window in Window_Loaded and sent as
        /// config.configurable.thread_id with each question, so all messages from this window share
        /// it.
        /// </summary>
        string threadId;
        /// <summary>
        /// Fills defaults for an empty user name, company and chat URL first, because the greeting
        /// request and the thread id both read them.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var bc = new BrushConverter();

            // This theme background is applied first, but the dark-mode check at the end of this
            // method replaces it with a fixed dark or white brush.
            Background = (Brush)bc.ConvertFromString(AppTheme.BodyColor.ToString());
            // The footer is shown only while a reply is being streamed.
            divFooter.Visibility = Visibility.Collapsed;

            if (messageList == null)
                messageList = new List<MessageList>();
            imageCarousel = new StringBuilder();

            MessageList data = new MessageList();
            if (string.IsNullOrEmpty(Util.userName))
            {
                Util.userName = "DemoUser";
            }
            if (string.IsNullOrEmpty(Util.company))
            {
                Util.company = "Base";

            }
            if (string.IsNullOrEmpty(Util.copilotUrl))
            {
                Util.copilotUrl = "https://copilot-chat.example";
            }
            data.label = Util.userName;
            // Makes a synchronous HTTP request during load. It fills message and, when the service
            // returns suggestions, ButtonList.
            sendGreeting(ref data);
            data.header = DateTime.Now.ToString("dd-MM-yyyy");
            // "hh" is the 12-hour clock with no AM/PM marker, so 2:05 PM is shown as 02:05.
            data.datetime = DateTime.Now.ToString("hh:mm");
            // The greeting uses the left-hand visibility flags, while sent user messages use
            // RightVisibility.
            data.LeftVisibility = Visibility.Visible;
            data.RightVisibility = Visibility.Hidden;
            data.linkVisibility = Visibility.Hidden;
            data.RtbVisibility = Visibility.Hidden;
            data.MessageType1Visibility = Visibility.Hidden;
            data.MessageType2Visibility = Visibility.Visible;
            data.BtnImageVisibility = Visibility.Hidden;
            data.base64Image = null;
            messageList.Add(data);
            refreshMessage();

            // User name followed by the UTC time to the millisecond as 17 digits, so the default
            // "DemoUser" gives a 25-character id.
            threadId = Util.userName + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff");

            txtMessage.Focus();
            if (Util.IsWindowsInDarkMode())
            {

                this.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF303030"));

            }
            else
            {
                this.Background = new SolidColorBrush(Colors.White);

            }
        }
        /// <summary>
        /// Fills data.message with a greeting for the current company. It sends a GET to
        /// /public/name/{company}/greetings on the greeting service, with the master key as bearer
        /// token. On status 200 the JSON greetings text has {USER} replaced, so "Hello {USER}"
        /// becomes "Hello DemoUser", and each suggestion becomes a button. Any other status code
        /// falls back to fixed text.
        /// </summary>
        private void sendGreeting(ref MessageList data)
        {
            var client = new RestClient(Util.aiGreetingUrl);

            RestRequest request = new RestRequest("/public/name/" + Util.company + "/greetings", Method.Get);
            request.AddHeader("Authorization", "Bearer " + Util.aiMasterKey);
            var response = client.Execute<object>(request);
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var obj = JsonConvert.DeserializeObject<dynamic>(response.Content);
                data.message = obj.greetings;
                data.message = data.message.Replace("{USER}", Util.userName);
                if (obj.suggestions != null)
                {
                    data.ButtonList = new ObservableCollection<ButtonItemViewModel>();

                    // Each suggestion's text member serves as the button label, the command
                    // parameter and the question that is sent.
                    foreach (var item in obj.suggestions)
                    {
                        ButtonItemViewModel buttonData = new ButtonItemViewModel();
                        buttonData.ButtonText = item.text;
                        // Clicking a suggestion puts its text in the input box and runs the normal
                        // send path. The foreach variable is new on each iteration, so each button
                        // keeps its own text.
                        buttonData.ButtonCommand = new RelayCommand(() =>
                        {
                            txtMessage.Text = item.text;
                            btnSendMessage_Click(null, null);
                        });
                        buttonData.CommandParameter = item.text;
                        data.ButtonList.Add(buttonData);
                    }
                }
            }
            else
            {
                // The fallback text depends on whether the lowercase company name contains a
                // particular marker; both texts insert the user name.
                if(Util.company.ToLower().Contains("zalvonix"))
                {
                    data.message = "Hi " + Util.userName + " ! \r\n I’m here to help you find what you need. You can choose from the following options:\r\n• Location Inquiry – Check inventory locations or storage details\r\n• LPN Inquiry – Look up License Plate Numbers and related info\r\n• Work Order Batch Details – View batch and processing details\r\nJust tell me which option you’d like to use!";

                }
                else
                {
                    data.message = "Hi " + Util.userName + " I'm your virtual FlexiPro Assistant -  Here to help you with anything you need related to FlexiPro solution. Whether you have a quick question or need step-by-step guidance, I'm just a message away. How can I assist you today?";
                }
            }
        }
        /// <summary>
        /// Rebinds lvMessage on the UI thread and scrolls to the last item. ItemsSource is set to
        /// null first because assigning the same List instance again would leave the property
        /// unchanged, and appended items would not appear.
        /// </summary>
        void refreshMessage()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // UI operations
                lvMessage.ItemsSource = null;
                lvMessage.ItemsSource = messageList;
                if (lvMessage.Items.Count > 0)
                {
                    lvMessage.ScrollIntoView(lvMessage.Items[lvMessage.Items.Count - 1]);
                }
            });
        }

        /// <summary>
        /// Sends the text in txtMessage and shows the streamed reply. Input is disabled and the
        /// footer shown while waiting. The user's message is added before the request is awaited,
        /// the reply builds up in tempMessage, and it then becomes one answer item. Both the
        /// success path and the catch block re-enable input and clear tempMessage. The Enter key
        /// and the suggestion buttons also call this with null arguments, which it never reads.
        /// </summary>
        private async void btnSendMessage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only an empty string is rejected; a message of only spaces is still sent.
                if (string.IsNullOrEmpty(txtMessage.Text))
                {
                    MessageBox.Show("Please input message");
                    return;
                }

                // Blocks further sends until this reply finishes or fails.
                gridMessage.IsEnabled = false;
                divFooter.Visibility = Visibility.Visible;

                var client = new RestClient(Util.copilotUrl);

                RestRequest request = new RestRequest("/knowledge/stream", Method.Post);



                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Accept", "application/json");
                request.AddHeader("Authorization", "Bearer " + Util.aiMasterKey);
                // Builds the request body as nested dynamic objects. input holds the question and
                // its context, config.configurable holds the thread id with empty checkpoint
                // fields, and kwargs carries an empty additionalProp1 object.
                dynamic valuesToSend = new ExpandoObject();

                valuesToSend.input = new ExpandoObject();
                valuesToSend.input.question = txtMessage.Text;
                valuesToSend.input.company = Util.company;
                valuesToSend.input.username = Util.userName;
                // The same fixed category value is sent with every question.
                valuesToSend.input.category = "Coupa";
                valuesToSend.input.page_name = pageName;
                // Stays an empty array when there are no page parameters.
                valuesToSend.input.parameter = new string[0];
                if (Util.PageParameters.Count > 0)
                    valuesToSend.input.parameter = Util.PageParameters.AllKeys.SelectMany(key => Util.PageParameters.GetValues(key).Select(value => new { key, value })).ToArray();

                valuesToSend.config = new ExpandoObject();
                valuesToSend.config.configurable = new ExpandoObject();
                valuesToSend.config.configurable.checkpoint_id = "";
                valuesToSend.config.configurable.checkpoint_ns = "";
                valuesToSend.config.configurable.thread_id = threadId;

                valuesToSend.kwargs = new ExpandoObject();
                valuesToSend.kwargs.additionalProp1 = new ExpandoObject();
                string jsonString = JsonConvert.SerializeObject(valuesToSend);
                request.AddJsonBody(jsonString);
                // The user's own message is shown before the reply is requested.
                MessageList data = new MessageList();
                data.label = Util.userName;
                data.message = txtMessage.Text;
                data.header = DateTime.Now.ToString("dd-MM-yyyy");
                data.datetime = DateTime.Now.ToString("hh:mm");
                data.linkVisibility = Visibility.Hidden;
                data.LeftVisibility = Visibility.Hidden;
                data.RtbVisibility = Visibility.Hidden;
                data.RightVisibility = Visibility.Visible;
                data.MessageType1Visibility = Visibility.Hidden;
                data.MessageType2Visibility = Visibility.Visible;
                messageList.Add(data);
                refreshMessage();

                // Reads the response body as a stream so text can appear as it arrives. A null
                // stream leaves only an error text in tempMessage, and that text then becomes the
                // answer.
                var responseknowledge = await client.DownloadStreamAsync(request);
                {
                    tempMessage.Visibility = Visibility.Visible;
                    tempMessage.Height = 100;
                    // Clears carousel HTML left from the previous question.
                    imageCarousel.Length = 0;
                    if (responseknowledge == null)
                    {
                        tempMessage.Text = "Failed to download stream, please contact Quavenix";
                    }
                    else
                    {
                        StreamReader reader = new StreamReader(responseknowledge);

                        // Reads the reply one line at a time. Only lines containing "data:" are
                        // parsed, and their first five characters are cut off, which expects the
                        // line to start with that prefix.
                        while (!reader.EndOfStream)
                        {
                            string line = await reader.ReadLineAsync();

                            if (line.Contains("data:"))
                            {
                                try
                                {
                                    // Check if the response is a JSON array
                                    if (Newtonsoft.Json.Linq.JToken.Parse(line.Substring(5)).Type == Newtonsoft.Json.Linq.JTokenType.Array)
                                    {
                                        foreach (dynamic item in JsonConvert.DeserializeObject<List<ExpandoObject>>(line.Substring(5), new Newtonsoft.Json.Converters.ExpandoObjectConverter()))
                                        {
                                            var fields = item as IDictionary<string, Object>;
                                            if (fields.ContainsKey("type") == true)
                                            {
                                                // A text chunk's content is either a plain string or
                                                // a list whose first element has a text member.
                                                // Either form is appended to tempMessage on its
                                                // dispatcher.
                                                if (item.type.Equals("AIMessageChunk"))
                                                {
                                                    if (item.content is string)
                                                    {
                                                        if (!string.IsNullOrEmpty(item.content))
                                                        {
                                                            tempMessage.Dispatcher.Invoke(() =>
                                                            {
                                                                tempMessage.AppendText($"{item.content}");
                                                                tempMessage.ScrollToEnd();
                                                            });
                                                        }

                                                    }
                                                    else if (item.content.Count > 0)
                                                    {


                                                        fields = item.content[0] as IDictionary<string, Object>;
                                                        if (fields.ContainsKey("text"))
                                                        {
                                                            if (tempMessage.CheckAccess())
                                                            {
                                                                tempMessage.AppendText($"{item.content[0].text}");

                                                                tempMessage.ScrollToEnd();
                                                            }
                                                            else
                                                            {
                                                                // We are on a different thread, use Dispatcher to update UI
                                                                tempMessage.Dispatcher.Invoke(() =>
                                                                {
                                                                    tempMessage.AppendText($"{item.content[0].text}");
                                                                    tempMessage.ScrollToEnd();
                                                                });
                                                            }

                                                        }
                                                    }
                                                }
                                                // When a list chunk was handled above, fields now
                                                // refers to content[0]; otherwise it is still the
                                                // item itself. Knowledge-search tool entries found
                                                // here are turned into a carousel instead of text.
                                                if (fields.ContainsKey("name") == true)
                                                {
                                                    var isKnowledgeSearch = item.name.Equals("knowledge_search");
                                                    if (isKnowledgeSearch && item.type.Equals("tool"))
                                                    {
                                                        // Splitting on "<img" leaves the text before the
                                                        // first tag plus one piece per image tag. Pieces
                                                        // without a quoted http or https src are skipped.
                                                        string[] links = item.content.Split(new[] { "<img" }, StringSplitOptions.None);
                                                        bool firstSlide = true;

                                                        if (links.Length > 0)
                                                        {
                                                            // Each qualifying tool entry appends one complete
                                                            // carousel block, always with the same element id.
                                                            imageCarousel.AppendLine("<div id=\"mycarousel\" class=\"carousel slide\" data-bs-ride=\"carousel\">");
                                                            imageCarousel.AppendLine("  <div class=\"carousel-inner\">");

                                                            for (int i = 0; i < links.Length; i++)
                                                            {
                                                                // Only the first slide built is marked active.
                                                                string activeClass = firstSlide ? " active" : "";
                                                                // The 500 ms match timeout throws on a slow match,
                                                                // and the catch below then skips the whole line.
                                                                TimeSpan matchTimeout = TimeSpan.FromMilliseconds(500);
                                                                var regex = new Regex(@"src=""(https?://[^\s""]+)""", RegexOptions.None, matchTimeout);

                                                                var match = regex.Match(links[i]);
                                                                if (match.Success)
                                                                {
                                                                    imageCarousel.AppendLine($"    <div class=\"carousel-item{activeClass}\">");
                                                                    // Slide numbers follow the piece index. When piece 0
                                                                    // is plain text with no src, the first slide is
                                                                    // labeled "Slide 2".
                                                                    imageCarousel.AppendLine($"      <img src=\"{match.Groups[1].Value}\" class=\"d-block w-100\" alt=\"Slide {i + 1}\">");
                                                                    imageCarousel.AppendLine($"    </div>");
                                                                    firstSlide = false;
                                                                }
                                                            }

                                                            imageCarousel.AppendLine("  </div>");
                                                            imageCarousel.AppendLine("  <button class=\"carousel-control-prev\" type=\"button\" data-bs-target=\"#mycarousel\" data-bs-slide=\"prev\">");
                                                            imageCarousel.AppendLine("    <span class=\"carousel-control-prev-icon\" aria-hidden=\"true\"></span>");
                                                            imageCarousel.AppendLine("    <span class=\"visually-hidden\">Previous</span>");
                                                            imageCarousel.AppendLine("  </button>");
                                                            imageCarousel.AppendLine("  <button class=\"carousel-control-next\" type=\"button\" data-bs-target=\"#mycarousel\" data-bs-slide=\"next\">");
                                                            imageCarousel.AppendLine("    <span class=\"carousel-control-next-icon\" aria-hidden=\"true\"></span>");
                                                            imageCarousel.AppendLine("    <span class=\"visually-hidden\">Next</span>");
                                                            imageCarousel.AppendLine("  </button>");
                                                            imageCarousel.AppendLine("</div>");
                                                        }
                                                    }

                                                }
                                            }
                                        }
                                    }

                                }
                                catch
                                {

                                }
                            }
                            // Waits 20 ms after every line read, so a reply of 200 lines takes at
                            // least 4 seconds.
                            await Task.Delay(20);
                        }
                    }

                }

                // Built after the stream ends, from whatever text tempMessage holds.
                MessageList answer = new MessageList();
                answer.label = "AI";
                answer.header = DateTime.Now.ToString("dd-MM-yyyy");
                answer.datetime = DateTime.Now.ToString("hh:mm");
                answer.linkVisibility = Visibility.Hidden;
                answer.RightVisibility = Visibility.Hidden;
                answer.MessageType1Visibility = Visibility.Hidden;
                answer.MessageType2Visibility = Visibility.Visible;
                // An answer that mentions "click" or "link" is stored as raw markdown for the rich
                // edit view. Any carousel is not attached to it. Every other answer is converted
                // to HTML with its tables rewritten, and shown rendered.
                if (tempMessage.Text.ToLower().Contains("click") || tempMessage.Text.ToLower().Contains("link"))
                {
                    answer.markdown = tempMessage.Text;
                    answer.LeftVisibility = Visibility.Hidden;
                    answer.RtbVisibility = Visibility.Visible;
                }
                else
                {
                    Markdown m = new Markdown();
                    if (imageCarousel.Length > 0)
                    {
                        // Carousel HTML is joined to the text before markdown conversion.
                        tempMessage.Text += "\r\n \r\n" + imageCarousel.ToString();
                    }
                    // MarkdownSharp turns the text into HTML, and runs of lines containing "|" are
                    // then replaced by HTML tables.
                    answer.message = ConvertMarkdownTable(m.Transform(tempMessage.Text));
                    answer.LeftVisibility = Visibility.Collapsed;
                    // HtmlVisibility is set only on this path.
                    answer.HtmlVisibility = Visibility.Visible;
                    answer.RtbVisibility = Visibility.Hidden;
                }

                messageList.Add(answer);
                refreshMessage();
                tempMessage.Visibility = Visibility.Collapsed;
                // The streamed text has already been copied into answer, so the buffer can be reset
                // for the next answer.
                tempMessage.Text = "";
                tempMessage.Height = 0;
                // The input box is cleared only on success; after a failure the typed text stays
                // so it can be sent again.
                txtMessage.Text = "";
                gridMessage.IsEnabled = true;
                divFooter.Visibility = Visibility.Collapsed;
            }
            catch
            {
                // The input is enabled again and the progress bar and the partial answer are
                // cleared, so the message can be sent again.
                tempMessage.Visibility = Visibility.Collapsed;
                tempMessage.Text = "";
                tempMessage.Height = 0;
                gridMessage.IsEnabled = true;
                divFooter.Visibility = Visibility.Collapsed;
                MessageBox.Show("Error when processing message, please try again");
            }
        }

        /// <summary>
        /// Empties the shared chat list when the window closes.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (messageList != null)
                messageList.Clear();
        }

        /// <summary>
        /// Enter sends through the same handler as the button. Modifier keys are not checked, so
        /// Shift+Enter also sends.
        /// </summary>
        private void txtMessage_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                btnSendMessage_Click(null, null);
            }
        }
        /// <summary>
        /// Only absolute http and https links are opened, through Process.Start; other schemes are
        /// ignored. Handled is set in every case, so no link navigates inside the window.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Uri uri = e.Uri;
            if (uri != null && uri.IsAbsoluteUri &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(uri.AbsoluteUri);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Resizes a rich edit control to fit its content after each change. The work is queued at
        /// Render priority and then again through the control's own BeginInvoke. The page
        /// information for the caret position is converted from document units to pixels using the
        /// control's DPI. Its Y value plus 50 becomes the height, and the view is scrolled back to
        /// the top.
        /// </summary>
        private void RichEditControl_ContentChanged(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                DevExpress.Xpf.RichEdit.RichEditControl edit = (DevExpress.Xpf.RichEdit.RichEditControl)sender;

                // Keep background transparent (preserves the MD chat look)
                edit.Views.SimpleView.BackColor = System.Drawing.Color.Transparent;

                // sizing logic
                var currentDocument = edit.Document;
                var currentDocumentLayout = edit.DocumentLayout;

                edit.BeginInvoke(() =>
                {
                    var subDocument = currentDocument.CaretPosition.BeginUpdateDocument();
                    // Uses the position one before the caret, or 0 when the caret is at the start,
                    // so it never goes below zero.
                    var pos = subDocument.CreatePosition(
                        currentDocument.CaretPosition.ToInt() == 0 ? 0 : currentDocument.CaretPosition.ToInt() - 1);

                    double docHeightPx = 0;
                    docHeightPx = DevExpress.Office.Utils.Units
                        .DocumentsToPixels(PageLayoutHelper.GetInformationAboutCurrentPage(currentDocumentLayout, pos), edit.DpiX, edit.DpiY)
                        .Y;

                    // Adds 50 pixels on top of the measured height.
                    edit.Height = docHeightPx + 50;
                    edit.VerticalScrollValue = 0;

                    // Closes the update opened with BeginUpdateDocument; the two calls must stay
                    // paired.
                    currentDocument.CaretPosition.EndUpdateDocument(subDocument);
                });
            }), DispatcherPriority.Render);
        }
        /// <summary>
        /// Fills a rich edit control from the markdown field of its bound MessageList, which is set
        /// only for answers that mention "click" or "link". It also turns on skin color adjustment
        /// in the draft, simple and print layout views.
        /// </summary>
        private void RichEditControl_Loaded(object sender, RoutedEventArgs e)
        {
            ((DevExpress.Xpf.RichEdit.RichEditControl)sender).Text = ((MessageList)((FrameworkElement)sender).DataContext).markdown;
            ((DevExpress.Xpf.RichEdit.RichEditControl)sender).Views.DraftView.AdjustColorsToSkins = true;
            ((DevExpress.Xpf.RichEdit.RichEditControl)sender).Views.SimpleView.AdjustColorsToSkins = true;
            ((DevExpress.Xpf.RichEdit.RichEditControl)sender).Views.PrintLayoutView.AdjustColorsToSkins = true;
        }

        /// <summary>
        /// Replaces each run of lines containing "|" with an HTML table. The pattern is not
        /// anchored to the line start, so a match begins at the first "|" on a line and takes each
        /// following line that starts with "|"; every matched line must end in "\n". A match slower
        /// than 100 ms throws, and in the send handler that lands in its catch.
        /// </summary>
        public static string ConvertMarkdownTable(string input)
        {
            var markdownRegex = new Regex(
                @"((\|.*\n)+)",
                RegexOptions.Multiline, TimeSpan.FromMilliseconds(100) // Adjust the timeout as needed
            );
            return markdownRegex.Replace(input, match => ConvertTableToHtml(match.Value));
        }

        private static string ConvertTableToHtml(string markdownTable)
        {
            var lines = markdownTable.Split('\n', '\u0001');
            var htmlBuilder = new StringBuilder();

            // Wrap the table in a div with overflow-auto
            htmlBuilder.AppendLine("<div style='overflow: auto; margin: 1em 0;'>");

            // Add table styles inline
            htmlBuilder.AppendLine("<table border='1' cellpadding='5' cellspacing='0' style='border-collapse: collapse; width: 100%; max-width: 200px;'>");

            // Stays false until the first non-separator line is written, so that line's cells
            // become th and every later line's cells become td.
            bool isFirstDataRow = false;  // Flag to track the first data row

            foreach (var line in lines)
            {
                if (!line.Trim().StartsWith("|---")) // Skip separator row
                {
                    // Each cell's text is trimmed and inserted as it is.
                    var cells = line.Split('|', '\u0001');

                    htmlBuilder.AppendLine("<tr>");
                    int index = 0;

                    foreach (var cell in cells)
                    {
                        var cellContent = cell.Trim();

                        if (index != 0 && index != cells.Length - 1)
                        {
                            if (!isFirstDataRow)
                            {
                                // Render the first non-separator row as table headers (th)
                                htmlBuilder.Append($"<th>{cellContent}</th>");
                            }
                            else
                            {
                                // Render subsequent rows as table body cells (td)
                                htmlBuilder.Append($"<td>{cellContent}</td>");
                            }
                        }
                        index++;
                    }

                    // Rows end without a line break, unlike the table and div tags.
                    htmlBuilder.Append("</tr>");
                    isFirstDataRow = true;  // Mark that the first data row has been processed
                }
            }

            htmlBuilder.AppendLine("</table>");
            htmlBuilder.AppendLine("</div>");

            return htmlBuilder.ToString();
        }
    }
}
