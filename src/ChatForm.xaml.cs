/*
 * A chat window that lists the rooms for the current mode and shows the messages of the selected
 * room. getData rebuilds the room list and reselects the room whose id is held in
 * rocketChat.roomId. Selecting a room stores its id and calls refreshMessage, which reloads the
 * history and restarts a five-second polling timer. In chatbot mode no history is fetched, and
 * messageList instead grows with the local exchanges that the send handler adds. The RocketChat
 * instance carries the mode, roomId and session state, and is shared with ChatCreateForm.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FlexiDesktop.Beans.Parser;
using System.Text.Json.Nodes;
using FlexiDesktop.Utils;

namespace FlexiDesktop
{
    public partial class ChatForm : Window
    {
        /// <summary>
        /// Rows for the room list. getData clears and reuses the same instance, then rebinds it.
        /// </summary>
        private List<MessageList> groupList;
        /// <summary>
        /// Rows for the message pane. In channel and user modes it is rebuilt on each refresh; in
        /// chatbot mode it keeps growing with each exchange.
        /// </summary>
        private List<MessageList> messageList;
        private RocketChat rocketChat;
        /// <summary>
        /// This is a System.Timers timer, so Elapsed runs off the UI thread. It is stopped while
        /// the room list reloads and restarted after each refresh outside chatbot mode.
        /// </summary>
        private Timer timer;

        public ChatForm()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            rocketChat = new RocketChat(SystemConfiguration.UserConfig["MESSAGING_URL"], "https://chatbot.service.example/");
            // Login happens before the mode is set. The mode is then forced to chatbot, so a
            // FastAPI session is opened on every load.
            rocketChat.Login(Util.userName, Util.password);
            rocketChat.mode = "chatbot";
            if (rocketChat.mode == "chatbot")
            {
                rocketChat.createFastAPISession();
            }
            // The timer polls every 5000 ms. It is enabled here, but getData stops it right away,
            // and it stays stopped until a room is refreshed in a mode other than chatbot.
            timer = new Timer(5000);
            timer.AutoReset = true;
            timer.Enabled = true;
            timer.Elapsed += Timer_Elapsed;
            divFooter.Visibility = Visibility.Hidden;
            getData();
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed fires on a pool thread, so the refresh is marshalled to the UI thread. The
            // null check skips a tick that was queued before Window_Closing cleared rocketChat.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                if (rocketChat != null)
                {
                    refreshMessage();
                }
            }));
        }
        
        private void getData()
        {
            divFooter.Visibility = Visibility.Visible;
            // get group from rocketchat
            if (groupList == null)
            {
                groupList = new List<MessageList>();
            }
            else
            {
                groupList.Clear();
            }
            JsonArray jsonArray = null;
            if (rocketChat.mode == "channel")
            {
                jsonArray = rocketChat.getChannel();
            }else if(rocketChat.mode == "user")
            {
                jsonArray = rocketChat.getIM();
            }else
            {
                // Chatbot mode fetches nothing, so the loop below adds no rows and the list holds
                // only the bot entry.
                jsonArray = new JsonArray();
            }
            // pos records the list index of the entry that matches the current roomId. Only
            // chatbot mode adds a row ahead of the loop, and that mode fetches no rows, so i lines
            // up with the list index.
            int pos = -1;
            // Polling stops while the list is rebuilt and resumes only when a room is selected and
            // refreshed.
            timer.Stop();
            gridMessage.Visibility = Visibility.Hidden;
            if (rocketChat.mode == "chatbot")
            {
                gridMessage.Visibility = Visibility.Visible;
                MessageList newMessageList = new MessageList();
                // This is a fixed entry for the bot, shown with the image button instead of the
                // normal button.
                newMessageList.roomId = "ChatBot";
                newMessageList.label = "Chatbot";
                newMessageList.message = "";
                newMessageList.BtnImageVisibility = Visibility.Visible;
                newMessageList.BtnVisibility = Visibility.Hidden;
                groupList.Add(newMessageList);
            }
            for (int i = 0; i < jsonArray.Count; i++)
            {
                JsonNode jsonNode = jsonArray[i].AsObject();
                MessageList newGroupList = new MessageList();
                newGroupList.roomId = (jsonNode["_id"]).ToString();
                if(!string.IsNullOrEmpty(rocketChat.roomId) && newGroupList.roomId == rocketChat.roomId)
                {
                    pos = i;
                }
                // msg label
                if (jsonNode["name"] != null)
                {
                    newGroupList.label = (jsonNode["name"]).ToString();
                }
                else
                {
                    // Rooms without a name take the second entry of usernames as their label, so
                    // that array needs at least two entries.
                    JsonArray arrUser = jsonNode["usernames"].AsArray();
                    newGroupList.label = (arrUser[1]).ToString();

                }
                // get last message
                if (jsonNode["lastMessage"] != null)
                {
                    JsonNode jsnLastMsg = jsonNode["lastMessage"].AsObject();
                    newGroupList.message = (jsnLastMsg["msg"]).ToString();
                    // Only the first ten characters of the timestamp are kept, as the date.
                    newGroupList.datetime = (jsnLastMsg["ts"]).ToString().Substring(0, 10);
                }
                else
                {
                    newGroupList.message = "";
                }
                newGroupList.BtnImageVisibility = Visibility.Hidden;
                newGroupList.BtnVisibility = Visibility.Visible;
                groupList.Add(newGroupList);
            }
            // ItemsSource is set to null first so the ListView rebinds, because the same List
            // instance raises no change notifications.
            lvGroup.ItemsSource = null;
            lvGroup.ItemsSource = groupList;
            if(messageList != null)
            {
                // The previous room's messages are dropped so they do not carry over into the new
                // list.
                messageList.Clear();
            }
            if(pos > -1)
            {
                // Setting the index raises SelectionChanged, which loads that room's messages. If
                // nothing matches, no entry is selected and, outside chatbot mode, the message
                // grid stays hidden.
                lvGroup.SelectedIndex = pos;
            }
            divFooter.Visibility = Visibility.Hidden;
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnSideMenu_Click(object sender, RoutedEventArgs e)
        {
            DrawerHost.IsLeftDrawerOpen = true;
        }

        private void btnChannel_Click(object sender, RoutedEventArgs e)
        {
            // roomId is cleared before getData, so no entry is preselected after a mode switch.
            rocketChat.mode = "channel";
            rocketChat.roomId = "";
            getData();
        }

        private void btnUser_Click(object sender, RoutedEventArgs e)
        {
            rocketChat.mode = "user";
            rocketChat.roomId = "";
            getData();
        }

        private void btnChatbot_Click(object sender, RoutedEventArgs e)
        {
            rocketChat.mode = "chatbot";
            rocketChat.roomId = "";
            getData();
        }

        private void lvGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lvGroup.SelectedItem != null)
            {
                MessageList selectedItem = lvGroup.SelectedItem as MessageList;
                rocketChat.roomId = selectedItem.roomId;
                // In chatbot mode, selecting the entry only records its id; the conversation is
                // driven by the send handler.
                if(rocketChat.mode != "chatbot")
                {
                    refreshMessage();
                }
            }
        }

        private void refreshMessage()
        {
            divFooter.Visibility = Visibility.Visible;
            // get lastest message rocketchat
            if (messageList == null)
            {
                messageList = new List<MessageList>();
            }
            else if (rocketChat.mode != "chatbot")
            {
                messageList.Clear();
            }
            if (rocketChat.mode != "chatbot")
            {
                JsonArray jsonArray = rocketChat.getMessageHistory(rocketChat.roomId);
                // header holds the date of the last day header shown. It starts empty, so the
                // first message always opens a new day.
                string header = "";
                for (int i = 0; i < jsonArray.Count; i++)
                {
                    JsonNode jsonNode = jsonArray[i].AsObject();
                    MessageList newMessageList = new MessageList();
                    newMessageList.message = (jsonNode["msg"]).ToString();
                    bool isDate = false;
                    // A message with the same date as the previous one hides its header. For
                    // example, dates A, A, B show headers on the first and third messages, with
                    // height 23, while the second gets height 0.
                    if ((jsonNode["ts"]).ToString().Substring(0, 10).Equals(header))
                    {
                        isDate = true;
                    }
                    else
                    {
                        header = (jsonNode["ts"]).ToString().Substring(0, 10);
                    }

                    newMessageList.datetime = (jsonNode["ts"]).ToString().Substring(0, 10);
                    // Characters 11 to 15 of the timestamp are kept as hours and minutes.
                    string time = (jsonNode["ts"]).ToString().Substring(11, 5);
                    newMessageList.HeaderVisibility = Visibility.Hidden;
                    if (!isDate)
                    {
                        newMessageList.HeaderVisibility = Visibility.Visible;
                        // cahnge datetime fomrat
                        newMessageList.header = DateTime.Parse(newMessageList.datetime).ToString("dd MMMM yyyy");
                        newMessageList.headerHeight = 23;
                    }
                    else
                    {
                        newMessageList.headerHeight = 0;
                    }
                    newMessageList.LeftVisibility = Visibility.Visible;
                    newMessageList.RightVisibility = Visibility.Hidden;
                    newMessageList.MessageType1Visibility = Visibility.Visible;
                    newMessageList.MessageType2Visibility = Visibility.Hidden;
                    // Channel rows use the first message layout, and user rows use the second.
                    if (rocketChat.mode != "channel")
                    {
                        newMessageList.MessageType2Visibility = Visibility.Visible;
                        newMessageList.MessageType1Visibility = Visibility.Hidden;
                    }
                    JsonNode jsonNodeuser = jsonNode["u"].AsObject();
                    if (jsonNodeuser["name"] != null)
                    {
                        newMessageList.user = (jsonNodeuser["name"]).ToString();
                    }
                    else
                    {
                        newMessageList.user = (jsonNodeuser["username"]).ToString();
                    }
                    // In user mode, the signed-in user's own messages move to the right side. Only
                    // the local name is lowercased for the comparison.
                    if ((jsonNodeuser["username"]).ToString() == rocketChat.userName.ToLower() && rocketChat.mode != "channel")
                    {
                        newMessageList.LeftVisibility = Visibility.Hidden;
                        newMessageList.RightVisibility = Visibility.Visible;
                    }
                    newMessageList.datetime = time;
                    messageList.Add(newMessageList);
                }
            }
            // inject data into lstview
            lvMessage.Dispatcher.BeginInvoke(new System.Action(() =>
            {       
                // BeginInvoke queues this rebind, so it runs after the method returns. ItemsSource
                // is set to null first to force the ListView to read the list again.
                lvMessage.ItemsSource = null;
                lvMessage.ItemsSource = messageList;
                gridMessage.Visibility = Visibility.Visible;
            }));
            if (rocketChat.mode != "chatbot")
            {
                // Restarting the timer here keeps polling alive after any refresh, whether manual
                // or from a tick. Chatbot mode never restarts it.
                timer.Start();
            }
            divFooter.Visibility = Visibility.Hidden;
        }

        private void btnAddRoom_Click(object sender, RoutedEventArgs e)
        {
            ChatCreateForm chatCreateForm = new ChatCreateForm();
            chatCreateForm.rocketChat = rocketChat;
            chatCreateForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // ShowDialog blocks until the dialog closes. The dialog may leave a new roomId on the
            // shared instance, which getData then tries to preselect.
            chatCreateForm.ShowDialog();
            getData();
        }

        private void btnSendMessage_Click(object sender, RoutedEventArgs e)
        {
            divFooter.Visibility = Visibility.Visible;
            if (rocketChat.mode == "chatbot")
            {
                if (messageList == null)
                {
                    messageList = new List<MessageList>();
                }
                // The user's text and the bot's reply are appended locally as a pair. The user's
                // row is placed on the left and the bot's on the right.
                MessageList newMessageList = new MessageList();
                newMessageList.roomId = rocketChat.sessionName;
                newMessageList.label = Util.userName;
                newMessageList.message = txtMessage.Text;
                newMessageList.header = DateTime.Now.ToString("dd-MM-yyyy");
                newMessageList.datetime = DateTime.Now.ToString("hh:mm");
                newMessageList.LeftVisibility = Visibility.Visible;
                newMessageList.RightVisibility = Visibility.Hidden;
                newMessageList.MessageType1Visibility = Visibility.Hidden;
                newMessageList.MessageType2Visibility = Visibility.Visible;
                messageList.Add(newMessageList);

                newMessageList = new MessageList();
                // The FastAPI call is synchronous, so the window waits here until the reply
                // arrives.
                string resMsg = rocketChat.sendFastAPIMessage(txtMessage.Text);
                newMessageList.roomId = rocketChat.sessionName;
                newMessageList.label = "Bot";
                newMessageList.message = resMsg;
                newMessageList.header = DateTime.Now.ToString("dd-MM-yyyy");
                newMessageList.datetime = DateTime.Now.ToString("hh:mm");
                newMessageList.LeftVisibility = Visibility.Hidden;
                newMessageList.RightVisibility = Visibility.Visible;
                newMessageList.MessageType1Visibility = Visibility.Hidden;
                newMessageList.MessageType2Visibility = Visibility.Visible;
                messageList.Add(newMessageList);
            }
            else
            {
                // Other modes post to the selected room, and refreshMessage below reloads the
                // history from the server so the new message appears.
                rocketChat.sendMessage(false, rocketChat.roomId, txtMessage.Text);
            }
            refreshMessage();
            // The input box is cleared only after the send and the refresh have finished.
            txtMessage.Text = "";
            divFooter.Visibility = Visibility.Hidden;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Polling stops and the RocketChat reference is dropped, so a tick already queued on
            // the dispatcher does nothing.
            timer.Stop();
            timer = null;
            rocketChat = null;
            if (messageList != null)
            {
                messageList.Clear();
            }
            if(messageList != null)
            {
                groupList.Clear();
            }
        }

        private void txtMessage_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter sends the message. The click handler ignores its arguments, so nulls are
                // passed.
                btnSendMessage_Click(null, null);
            }
        }
    }
}
