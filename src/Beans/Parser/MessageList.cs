using System.Collections.ObjectModel;
using System.Windows;

namespace FlexiDesktop.Beans.Parser
{
    /// <summary>
    /// One entry of the chat and copilot lists: a room in the group list, or a message in the
    /// message list. The Visibility members choose which parts of the row template show.
    /// </summary>
    public class MessageList
    {
        public string roomId { get; set; }
        public string label { get; set; }
        public string message { get; set; }
        public string datetime { get; set; }
        public string header { get; set; }
        public int headerHeight { get; set; }
        public string user { get; set; }
        public string base64Image { get; set; }
        public string markdown { get; set; }
        public ObservableCollection<ButtonItemViewModel> ButtonList { get; set; }
        public Visibility BtnImageVisibility { get; set; }
        public Visibility BtnVisibility { get; set; }
        public Visibility HeaderVisibility { get; set; }
        public Visibility LeftVisibility { get; set; }
        public Visibility RightVisibility { get; set; }
        public Visibility MessageType1Visibility { get; set; }
        public Visibility MessageType2Visibility { get; set; }
        public Visibility RtbVisibility { get; set; }
        public Visibility HtmlVisibility { get; set; } = Visibility.Collapsed;
        public Visibility linkVisibility { get; set; }
    }
}
