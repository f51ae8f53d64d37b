/*
 * A dialog that creates a chat room through the RocketChat instance its owner passes in. In
 * channel mode it asks for a channel name; in any other mode it lists usernames for a direct chat.
 * The caller must set rocketChat before showing the dialog, because both loading and creating read
 * its mode. The room id chosen here is left on that shared instance for the caller to use.
 */
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Controls;

namespace FlexiDesktop
{
    /// <summary>
    /// Interaction logic for ChatCreateForm.xaml
    /// </summary>
    public partial class ChatCreateForm : Window
    {
        /// <summary>
        /// This is shared with the opening window and must be assigned before the window loads, or
        /// Window_Loaded throws a NullReferenceException.
        /// </summary>
        public Utils.RocketChat rocketChat;
        public ChatCreateForm()
        {
            InitializeComponent();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (rocketChat.mode == "channel")
            {
                lblChannel.Visibility = Visibility.Visible;
                txtChannel.Visibility = Visibility.Visible;
                lblUser.Visibility = Visibility.Hidden;
                cboUser.Visibility = Visibility.Hidden;
                txtChannel.Focus();
            }
            else
            {
                lblChannel.Visibility = Visibility.Hidden;
                txtChannel.Visibility = Visibility.Hidden;
                lblUser.Visibility = Visibility.Visible;
                cboUser.Visibility = Visibility.Visible;
                JsonArray jsonArray = rocketChat.getUser();
                for (int i = 0; i < jsonArray.Count; i++)
                {
                    // Each array element is read as an object, and its username field becomes one
                    // combo box entry. An empty array leaves the box empty.
                    JsonNode jsonNode = jsonArray[i].AsObject();
                    cboUser.Items.Add((jsonNode["username"]).ToString());
                }
                cboUser.Focus();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            if(rocketChat.mode == "channel")
            {
                rocketChat.roomId = txtChannel.Text;
                // The argument that is not used is passed as an empty string: the username here,
                // and the channel name in the branch below.
                rocketChat.createRoom(txtChannel.Text, "");
            }else
            {
                rocketChat.roomId = txtChannel.Text;
                rocketChat.createRoom("", cboUser.Text);
            }
            Close();
        }
    }
}
