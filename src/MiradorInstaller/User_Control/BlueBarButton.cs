/*
 * Button subclass whose static constructor points the default style key at its own type, so a
 * theme style supplies its look.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiradorInstaller.User_Control
{
    public class BlueBarButton : Button
    {
        static BlueBarButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BlueBarButton), new FrameworkPropertyMetadata(typeof(BlueBarButton)));
        }
    }
}
