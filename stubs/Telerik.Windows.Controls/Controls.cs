// Stand-in for Telerik UI for WPF, which no registry here serves. It holds only what the installer
// uses, built on the plain WPF controls.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows.Controls
{
    public class Theme
    {
    }

    public class Windows11Palette
    {
        public enum ColorVariation
        {
            Dark
        }
    }

    public class Windows11Theme : Theme
    {
        public Windows11Theme(Windows11Palette.ColorVariation variation)
        {
        }
    }

    public static class StyleManager
    {
        /// <summary>
        /// The theme that the controls are meant to take; the stand-in draws them as plain WPF does.
        /// </summary>
        public static Theme ApplicationTheme { get; set; }
    }

    /// <summary>
    /// Draws its Value as the WPF progress bar does.
    /// </summary>
    public class RadCircularProgressBar : ProgressBar
    {
    }

    public class Label : System.Windows.Controls.Label
    {
    }
}
