/*
 * Shows a user code and a link. On load it puts userCode in the text box and link in the
 * hyperlink; Copy puts the code on the clipboard, and clicking the link opens it.
 */
using System.Windows;
using System.Windows.Controls;

namespace FlexiDesktop
{
    /// <summary>
    /// Interaction logic for OAuthForm.xaml
    /// </summary>
    public partial class OAuthForm : Window
    {
        public string userCode = "";
        public string link = "";

        public OAuthForm()
        {
            InitializeComponent();
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(txtUserCode.Text);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // new Uri throws UriFormatException when link is still "" or is not a valid URI.
            lnkLabel.NavigateUri = new System.Uri(link);
            txtUserCode.Text = userCode;
        }

        private void lnkLabel_Click(object sender, RoutedEventArgs e)
        {
            // Only an absolute http or https link is started; any other value is ignored.
            if (System.Uri.TryCreate(link, System.UriKind.Absolute, out System.Uri uri)
                && (uri.Scheme == System.Uri.UriSchemeHttp || uri.Scheme == System.Uri.UriSchemeHttps))
            {
                System.Diagnostics.Process.Start(uri.AbsoluteUri);
            }
        }
    }
}
