// Stand-in for the XAML namespace mapping of the WPF toolkit library: the program's XAML reaches
// its controls through xmlns:xctk="http://schemas.xceed.com/wpf/xaml/toolkit".
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
