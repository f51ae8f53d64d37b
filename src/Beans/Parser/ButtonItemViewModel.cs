using System.Windows.Input;

namespace FlexiDesktop.Beans.Parser
{
    /// <summary>
    /// One suggestion button under a copilot message.
    /// </summary>
    public class ButtonItemViewModel
    {
        public string ButtonText { get; set; }
        public ICommand ButtonCommand { get; set; }
        public object CommandParameter { get; set; }
    }
}
