/*
 * Registers a URI scheme at startup, then configures log4net, makes sure a theme list file exists
 * in the application data folder and applies the theme from it. If any step of that theme work
 * throws, a default UI is applied instead. A static constructor preloads a DevExpress theme before
 * any App instance exists. Session switch notifications are subscribed to last, after theme setup
 * has either succeeded or fallen back.
 */
using FlexiDesktop.Utils;
using log4net.Config;
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using static FlexiDesktop.Utils.Util;

namespace FlexiDesktop
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private readonly PaletteHelper _paletteHelper = new PaletteHelper();

        static App()
        {
            // Wait() blocks the static constructor until the theme resources have finished
            // preloading, so they are ready before the first App instance is created.
            DevExpress.Xpf.Core.ThemeManager.PreloadThemeResourceAsync("Office2019Colorful").Wait();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Runs after base startup processing has finished, whether or not theme setup later
            // succeeds.
            Util.RegisterUriScheme();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                XmlConfigurator.Configure();
                string pathToFile = Path.Combine(SystemConfiguration.GetApplicationData(), "Themes.txt");
                // Only a file whose text contains "Flexipro" nowhere is deleted, so it is
                // rewritten below. Any file that contains that text is kept as it is, edits and
                // all.
                if (File.Exists(pathToFile) && !File.ReadAllText(pathToFile).Contains("Flexipro"))
                {
                    File.Delete(pathToFile);
                }
                if (!File.Exists(pathToFile))
                {
                    // Makes sure the file exists. The writer below then replaces its contents,
                    // because append is false.
                    new FileStream(pathToFile, FileMode.OpenOrCreate).Close();
                    StreamWriter themeTxt = new StreamWriter(pathToFile, false);
                    // Each line is one comma-separated theme record that begins with the theme
                    // name. The second field is Y for Default and Flexipro and N for every other
                    // row.
                    themeTxt.WriteLine("Default,Y,Roboto,false,#FF1780CB,#FFFFFFFF,#FF000000,#FF000000,#FF1780CB,#FFFFFFFF,Horizontal,Left,false,Underline,Magnifier,Sharp Corner,Label with Asterik,Grid,Top,Center,5,#FFFFFFFF,#FFFFFFFF,#FF000000,#FF008000,#FFFF0000,#FF000000,Compact");
                    themeTxt.WriteLine("Redwood,N,Roboto,false,#FFD3D3D3,#FFFFFCF8,#FF000000,#FF000000,#FFD3D3D3,#FF070707,Vertical,Left,false,Redwood,Magnifier,Sharp Corner,None,List(Redwood),Top,Left,5,#FFFFFCF8,#FFFFFFFF,#FF000000,#FF008000,#FFFF0000,#FF000000,Compact");
                    themeTxt.WriteLine("MOH,N,Roboto,false,#FF0A4C2C,#FFF3F3F3,#FFFFFFFF,#FF424141,#FFD6CFA4,#FFFFFFFF,Horizontal,Left,false,Custom,Magnifier,Rounded Corner,Label with Asterik,Grid,Top,Left,5,#FFF3F3F3,#FFFFFFFF,#FF000000,#FF008000,#FFFF0000,#FF000000,Compact");
                    themeTxt.WriteLine("Preset,N,Roboto,false,#FFA020F0,#FFFFFFFF,#FF000000,#FF000000,#FFFF0000,#FFFFFFFF,Vertical,Left,false,Transparent,Magnifier,Sharp Corner,Yellow Background,List,Top,Left,5,#FFFFFFFF,#FFFFFFFF,#FF000000,#FF008000,#FFFF0000,#FF000000,Compact");
                    themeTxt.WriteLine("Flexipro,Y,Proxima Nova,True,#FF26305F,#FFF7F8FA,#FFFFFFFF,#FF000000,#FF26305F,#FFFFFFFF,Vertical,Left,false,Flexipro,Magnifier,Sharp Corner,None,Grid,Top,Left,5,#FFFFFCF8,#FFFFFFFF,#FF000000,#FF008000,#FFFF0000,#FF000000,Compact");
                    themeTxt.WriteLine("Custom,N,Roboto,true,#FFFF0000,#FFFFFFFF,#FF000000,#FF000000,#FFFF0000,#FFFFFFFF,Horizontal,Left,false,Transparent,Magnifier,Sharp Corner,Yellow Background,List,Top,Left,5,#FFFFFFFF,#FFFFFFFF,#FF000000,#FF008000,#FFFF0000,#FF000000,Compact");
                    themeTxt.WriteLine("Theme 1,N,Roboto,False,#FF3098D9,#FFFAFAFA,#FFFFFFFF,#FF808080,#FF3098D9,#FFFFFFFF,Vertical,Left,False,Transparent,Arrow,Rounded Corner,Label with Asterik,Grid,Top,Center,5,#FFFAFAFA,#FFFFFFFF,#FF000000,#FF008000,#FFFF0000,#FF000000,Compact");
                    themeTxt.WriteLine("Theme 2,N,Roboto,True,#FF3098D9,#FFFAFAFA,#FF000000,#FF000000,#FF3098D9,#FFFFFFFF,Vertical,Left,False,Transparent,Magnifier,Rounded Corner,Label with Asterik,Grid,Top,Center,5,#FFFAFAFA,#FFFFFFFF,#FF000000,#FF008000,#FFFF0000,#FF000000,Compact");
                    // Flushes and closes the writer before setupTheme runs, so the rows are on
                    // disk by then.
                    themeTxt.Flush();
                    themeTxt.Close();
                }
                // Runs on every start, whether the file was just written or already existed.
                Util.setupTheme();
            }
            catch
            {
                // Any exception from logging configuration, file access or setupTheme ends up
                // here.
                Util.setupDefaultUI();
            }

            // Subscribed outside the try block, so it happens even when theme setup fell back.
            // SystemEvents is static, so it keeps a reference to this App for as long as the
            // process runs.
            SystemEvents.SessionSwitch += new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
        }

        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            switch (e.Reason)
            {
                case SessionSwitchReason.SessionLock:
                    break;
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
        }
    }
}
