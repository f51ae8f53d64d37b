// Stand-in for MaterialDesignThemes.Wpf (not served by any registry here): the XAML namespace mapping and
// the theme dictionary (Themes/Generic.xaml) that gives the stand-in controls their look.
using System.Windows;
using System.Windows.Markup;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
