/*
 * Plays the launcher media as soon as the window loads. When playback ends, it opens SiteForm and
 * hides itself rather than closing, so this window object stays alive behind the new one.
 */
using System.Windows;
using System.Windows.Media.Animation;
using FlexiDesktop.Beans;
using FlexiDesktop.Controls;
using System.Windows.Controls;
using FlexiDesktop.Utils;

namespace FlexiDesktop
{
    /// <summary>
    /// Interaction logic for LauncherForm.xaml
    /// </summary>
    ///
    public partial class LauncherForm : Window
    {
        public LauncherForm()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            myMediaElement.LoadedBehavior = MediaState.Play;
        }
        private void myMediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            SiteForm siteForm = new SiteForm();
            siteForm.Show();
            this.Hide();
        }
    }
}
