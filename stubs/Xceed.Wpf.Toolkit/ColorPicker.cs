// Stand-in for the WPF toolkit's ColorPicker control. Written from the program's caller,
// Windows/ColorPickerWindow.xaml(.cs), which sets and reads SelectedColor.
namespace Xceed.Wpf.Toolkit
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;

    /// <summary>
    /// Picks a colour with a red, a green and a blue slider under a preview swatch.
    /// </summary>
    public class ColorPicker : Control
    {
        /// <summary>
        /// Identifies the <see cref="SelectedColor"/> dependency property (two-way by default).
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor",
            typeof(Color?),
            typeof(ColorPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        private Border preview;
        private RangeBase red;
        private RangeBase green;
        private RangeBase blue;

        /// <summary>
        /// Set while the sliders are being moved to the selected colour, so that they do not
        /// write it back.
        /// </summary>
        private bool updatingSliders;

        static ColorPicker()
        {
            // The sliders take the focus; the control itself is no stop of its own.
            FocusableProperty.OverrideMetadata(typeof(ColorPicker), new FrameworkPropertyMetadata(false));
        }

        /// <summary>
        /// Initializes a new instance with its template: the swatch and the three sliders.
        /// </summary>
        public ColorPicker()
        {
            Template = CreateTemplate();
        }

        /// <summary>
        /// Gets or sets the selected colour; null when none is selected.
        /// </summary>
        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        /// <summary>
        /// Hooks up the parts of the template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            foreach (RangeBase slider in new[] { red, green, blue })
            {
                if (slider != null)
                {
                    slider.ValueChanged -= Slider_ValueChanged;
                }
            }

            base.OnApplyTemplate();

            preview = GetTemplateChild("PART_Preview") as Border;
            red = GetTemplateChild("PART_Red") as RangeBase;
            green = GetTemplateChild("PART_Green") as RangeBase;
            blue = GetTemplateChild("PART_Blue") as RangeBase;

            ShowSelectedColor();

            foreach (RangeBase slider in new[] { red, green, blue })
            {
                if (slider != null)
                {
                    slider.ValueChanged += Slider_ValueChanged;
                }
            }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPicker)d).ShowSelectedColor();
        }

        private static ControlTemplate CreateTemplate()
        {
            var swatch = new FrameworkElementFactory(typeof(Border), "PART_Preview");
            swatch.SetValue(FrameworkElement.HeightProperty, 32.0);
            swatch.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 0, 5));
            swatch.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            swatch.SetValue(Border.BorderBrushProperty, Brushes.Gray);

            var root = new FrameworkElementFactory(typeof(StackPanel));
            root.SetValue(FrameworkElement.MinWidthProperty, 220.0);
            root.AppendChild(swatch);
            root.AppendChild(CreateSliderRow("PART_Red", "R"));
            root.AppendChild(CreateSliderRow("PART_Green", "G"));
            root.AppendChild(CreateSliderRow("PART_Blue", "B"));

            return new ControlTemplate(typeof(ColorPicker)) { VisualTree = root };
        }

        private static FrameworkElementFactory CreateSliderRow(string name, string caption)
        {
            var label = new FrameworkElementFactory(typeof(TextBlock));
            label.SetValue(TextBlock.TextProperty, caption);
            label.SetValue(FrameworkElement.WidthProperty, 16.0);
            label.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            label.SetValue(DockPanel.DockProperty, Dock.Left);

            var slider = new FrameworkElementFactory(typeof(Slider), name);
            slider.SetValue(RangeBase.MinimumProperty, 0.0);
            slider.SetValue(RangeBase.MaximumProperty, 255.0);
            slider.SetValue(RangeBase.SmallChangeProperty, 1.0);
            slider.SetValue(RangeBase.LargeChangeProperty, 16.0);
            slider.SetValue(Slider.IsSnapToTickEnabledProperty, true);
            slider.SetValue(Slider.TickFrequencyProperty, 1.0);

            var row = new FrameworkElementFactory(typeof(DockPanel));
            row.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 0, 2));
            row.AppendChild(label);
            row.AppendChild(slider);
            return row;
        }

        /// <summary>
        /// Shows the selected colour in the swatch and on the sliders.
        /// </summary>
        private void ShowSelectedColor()
        {
            Color? color = SelectedColor;
            if (preview != null)
            {
                preview.Background = color.HasValue ? new SolidColorBrush(color.Value) : null;
            }

            if (red == null || green == null || blue == null)
            {
                return;
            }

            updatingSliders = true;
            try
            {
                red.Value = color.HasValue ? color.Value.R : 0;
                green.Value = color.HasValue ? color.Value.G : 0;
                blue.Value = color.HasValue ? color.Value.B : 0;
            }
            finally
            {
                updatingSliders = false;
            }
        }

        /// <summary>
        /// Makes the sliders' colour the selected one, keeping the alpha of the previous selection
        /// (opaque when there was none).
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (updatingSliders || red == null || green == null || blue == null)
            {
                return;
            }

            Color? current = SelectedColor;
            byte alpha = current.HasValue ? current.Value.A : (byte)255;
            SelectedColor = Color.FromArgb(alpha, (byte)red.Value, (byte)green.Value, (byte)blue.Value);
        }
    }
}
