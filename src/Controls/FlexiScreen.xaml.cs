#region

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using CefSharp;
using CefSharp.Wpf;
using FlexiDesktop.Beans;
using FlexiDesktop.Beans.Parser;
using FlexiDesktop.Utils;
using log4net;
using Grid = FlexiDesktop.Controls.FlexiGrid;

#endregion

namespace FlexiDesktop.Controls
{
    /// <summary>
    ///     Interaction logic for FlexiScreen.xaml
    /// </summary>
    public partial class FlexiScreen
    {

    }
}
