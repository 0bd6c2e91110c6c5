/*
 * Button with extra dependency properties for an icon, a selected-state icon, an icon size and a
 * hover brush, all meant to be read by its default style, which the static constructor looks up by
 * this type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MiradorInstaller.User_Control
{
    internal class ImageButton : Button
    {
        /// <summary>
        /// Null by default; nothing in this class reads it, so it only takes effect through the
        /// control's style or template.
        /// </summary>
        public static readonly DependencyProperty IconSourceProperty =
            DependencyProperty.Register(
                nameof(IconSource),
                typeof(ImageSource),
                typeof(ImageButton),
                new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedIconSourceProperty =
            DependencyProperty.Register(
                nameof(SelectedIconSource),
                typeof(ImageSource),
                typeof(ImageButton),
                new PropertyMetadata(null));

        /// <summary>
        /// Defaults to 16 device-independent pixels, the same as the height default below.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty =
            DependencyProperty.Register(
                nameof(ImageWidth),
                typeof(double),
                typeof(ImageButton),
                new PropertyMetadata(16.0));

        
        public static readonly DependencyProperty ImageHeightProperty =
            DependencyProperty.Register(
                nameof(ImageHeight),
                typeof(double),
                typeof(ImageButton),
                new PropertyMetadata(16.0));

        
        /// <summary>
        /// The default hover fill is black at alpha 0x3F, about 25% opaque (63 of 255); this single
        /// brush instance is the shared default for every ImageButton.
        /// </summary>
        public static readonly DependencyProperty HoverBackgroundProperty =
            DependencyProperty.Register(
                nameof(HoverBackground),
                typeof(Brush),
                typeof(ImageButton),
                new PropertyMetadata(new SolidColorBrush(Color.FromArgb(0x3F, 0x00, 0x00, 0x00))));

        /// <summary>
        /// These CLR wrappers only forward to GetValue and SetValue; bindings and styles bypass
        /// them, so logic added inside would not run for those.
        /// </summary>
        public Brush HoverBackground
        {
            get => (Brush)GetValue(HoverBackgroundProperty);
            set => SetValue(HoverBackgroundProperty, value);
        }

        public double ImageWidth
        {
            get => (double)GetValue(ImageWidthProperty);
            set => SetValue(ImageWidthProperty, value);
        }

        public double ImageHeight
        {
            get => (double)GetValue(ImageHeightProperty);
            set => SetValue(ImageHeightProperty, value);
        }

        public ImageSource IconSource
        {
            get => (ImageSource)GetValue(IconSourceProperty);
            set => SetValue(IconSourceProperty, value);
        }

        public ImageSource SelectedIconSource
        {
            get => (ImageSource)GetValue(SelectedIconSourceProperty);
            set => SetValue(SelectedIconSourceProperty, value);
        }

        static ImageButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageButton), new FrameworkPropertyMetadata(typeof(ImageButton)));
        }
    }
}
