// Stand-in for the common part of the WPF toolkit's numeric up-down controls (IntegerUpDown,
// DoubleUpDown). Written from the program's callers: Helpers/ParamControlHelper.cs,
// ViewModels/ProjectControlModel.cs and Windows/EditorWindows/NewNodeWindow.xaml(.cs).
namespace Xceed.Wpf.Toolkit
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// A text box with an up and a down button that edits a nullable number.
    /// </summary>
    /// <remarks>
    /// The text is turned into <see cref="Value"/> on Enter and when the text box loses keyboard
    /// focus; text that does not parse is replaced by the current value again, and empty text
    /// clears the value. Typed values and steps are kept within <see cref="Minimum"/> and
    /// <see cref="Maximum"/>; a value set from code or through a binding is taken as it is, since
    /// the program uses 32767 as a marker outside the range.
    /// </remarks>
    /// <typeparam name="T">The number type.</typeparam>
    public abstract class UpDownBase<T> : Control where T : struct, IComparable<T>, IFormattable
    {
        /// <summary>
        /// Identifies the <see cref="Value"/> dependency property (two-way by default).
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value",
            typeof(T?),
            typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        /// <summary>
        /// Identifies the <see cref="Minimum"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(T?), typeof(UpDownBase<T>), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="Maximum"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(T?), typeof(UpDownBase<T>), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="Increment"/> dependency property. Each derived control sets
        /// its own default.
        /// </summary>
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
            "Increment", typeof(T?), typeof(UpDownBase<T>), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="FormatString"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register(
            "FormatString",
            typeof(string),
            typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(string.Empty, OnFormatStringChanged));

        /// <summary>
        /// Identifies the <see cref="AutoMoveFocus"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AutoMoveFocusProperty = DependencyProperty.Register(
            "AutoMoveFocus", typeof(bool), typeof(UpDownBase<T>), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="Text"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text",
            typeof(string),
            typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Identifies the <see cref="ValueChanged"/> routed event.
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged",
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>),
            typeof(UpDownBase<T>));

        private TextBox textBox;
        private ButtonBase upButton;
        private ButtonBase downButton;

        /// <summary>
        /// Initializes a new instance with its template: a text box and, on its right, an up and
        /// a down button.
        /// </summary>
        protected UpDownBase()
        {
            Template = CreateTemplate();
        }

        /// <summary>
        /// Raised whenever <see cref="Value"/> changes; the arguments carry the old and the new
        /// value, boxed (null when there is none).
        /// </summary>
        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>
        /// Gets or sets the value; null when the box is empty.
        /// </summary>
        public T? Value
        {
            get { return (T?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets the smallest value that typing or stepping may give; null for none.
        /// </summary>
        public T? Minimum
        {
            get { return (T?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        /// <summary>
        /// Gets or sets the largest value that typing or stepping may give; null for none.
        /// </summary>
        public T? Maximum
        {
            get { return (T?)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// Gets or sets the step of the up and down buttons and of the Up and Down keys.
        /// </summary>
        public T? Increment
        {
            get { return (T?)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        /// <summary>
        /// Gets or sets the .NET format string used to show the value (e.g. "G", "0.0"); empty
        /// for the general format.
        /// </summary>
        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether Left at the start and Right at the end of the text move the
        /// keyboard focus to the previous and the next control.
        /// </summary>
        public bool AutoMoveFocus
        {
            get { return (bool)GetValue(AutoMoveFocusProperty); }
            set { SetValue(AutoMoveFocusProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text shown in the box: the formatted value, or what is being typed.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Hooks up the parts of the template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (textBox != null)
            {
                textBox.LostKeyboardFocus -= TextBox_LostKeyboardFocus;
            }

            if (upButton != null)
            {
                upButton.Click -= UpButton_Click;
            }

            if (downButton != null)
            {
                downButton.Click -= DownButton_Click;
            }

            base.OnApplyTemplate();

            textBox = GetTemplateChild("PART_TextBox") as TextBox;
            upButton = GetTemplateChild("PART_UpButton") as ButtonBase;
            downButton = GetTemplateChild("PART_DownButton") as ButtonBase;

            if (textBox != null)
            {
                textBox.LostKeyboardFocus += TextBox_LostKeyboardFocus;
            }

            if (upButton != null)
            {
                upButton.Click += UpButton_Click;
            }

            if (downButton != null)
            {
                downButton.Click += DownButton_Click;
            }
        }

        /// <summary>
        /// Parses a text into a number.
        /// </summary>
        protected abstract bool TryParse(string text, IFormatProvider culture, out T result);

        /// <summary>
        /// Returns value plus increment.
        /// </summary>
        protected abstract T Add(T value, T increment);

        /// <summary>
        /// Returns value minus increment.
        /// </summary>
        protected abstract T Subtract(T value, T increment);

        /// <summary>
        /// Enter takes the typed text; Up and Down step the value; with
        /// <see cref="AutoMoveFocus"/>, Left and Right at the ends of the text move the focus.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    // Not handled here, so handlers of the program still see the key, with the
                    // value already taken from the text.
                    CommitText();
                    break;
                case Key.Up:
                    Step(true);
                    e.Handled = true;
                    break;
                case Key.Down:
                    Step(false);
                    e.Handled = true;
                    break;
                case Key.Left:
                    if (AutoMoveFocus && textBox != null && textBox.SelectionLength == 0 && textBox.CaretIndex == 0)
                    {
                        // From the control itself, so that the move leaves it rather than landing
                        // on it.
                        e.Handled = MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    }

                    break;
                case Key.Right:
                    if (AutoMoveFocus && textBox != null && textBox.SelectionLength == 0 && textBox.CaretIndex == textBox.Text.Length)
                    {
                        // From the text box, the last stop inside the control.
                        e.Handled = textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    }

                    break;
            }

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Hands keyboard focus that lands on the control itself (e.g. by Tab) on to its text box.
        /// Focus that comes back to it from its own text box (Shift+Tab) goes on to the control
        /// before it instead.
        /// </summary>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (textBox == null || !Equals(e.NewFocus, this))
            {
                return;
            }

            var oldFocus = e.OldFocus as Visual;
            if (oldFocus != null && IsAncestorOf(oldFocus))
            {
                MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
            }
            else
            {
                textBox.Focus();
                textBox.SelectAll();
            }

            e.Handled = true;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var upDown = (UpDownBase<T>)d;
            upDown.Text = upDown.Format((T?)e.NewValue);
            upDown.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        private static void OnFormatStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var upDown = (UpDownBase<T>)d;
            upDown.Text = upDown.Format(upDown.Value);
        }

        private static ControlTemplate CreateTemplate()
        {
            var textBox = new FrameworkElementFactory(typeof(TextBox), "PART_TextBox");
            textBox.SetValue(Control.HorizontalContentAlignmentProperty, new TemplateBindingExtension(Control.HorizontalContentAlignmentProperty));
            textBox.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center);
            textBox.SetBinding(TextBox.TextProperty, new Binding("Text")
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            });

            var buttons = new FrameworkElementFactory(typeof(UniformGrid));
            buttons.SetValue(UniformGrid.RowsProperty, 2);
            buttons.SetValue(UniformGrid.ColumnsProperty, 1);
            buttons.SetValue(FrameworkElement.WidthProperty, 16.0);
            buttons.SetValue(DockPanel.DockProperty, Dock.Right);
            buttons.AppendChild(CreateButton("PART_UpButton", "\u25B4"));
            buttons.AppendChild(CreateButton("PART_DownButton", "\u25BE"));

            var root = new FrameworkElementFactory(typeof(DockPanel));
            root.SetValue(DockPanel.LastChildFillProperty, true);
            root.AppendChild(buttons);
            root.AppendChild(textBox);

            return new ControlTemplate(typeof(UpDownBase<T>)) { VisualTree = root };
        }

        private static FrameworkElementFactory CreateButton(string name, string glyph)
        {
            var button = new FrameworkElementFactory(typeof(RepeatButton), name);
            button.SetValue(ContentControl.ContentProperty, glyph);
            button.SetValue(UIElement.FocusableProperty, false);
            button.SetValue(Control.PaddingProperty, new Thickness(0));
            button.SetValue(Control.FontSizeProperty, 8.0);
            return button;
        }

        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            CommitText();
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            Step(true);
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            Step(false);
        }

        /// <summary>
        /// Takes the typed text into <see cref="Value"/>, then shows the value formatted.
        /// </summary>
        private void CommitText()
        {
            string text = Text;
            if (string.IsNullOrWhiteSpace(text))
            {
                Value = null;
            }
            else
            {
                T parsed;
                if (TryParse(text.Trim(), CultureInfo.CurrentCulture, out parsed))
                {
                    Value = Clamp(parsed);
                }
            }

            Text = Format(Value);
        }

        /// <summary>
        /// Moves the value one <see cref="Increment"/> up or down, within the range; an empty box
        /// counts as zero.
        /// </summary>
        private void Step(bool up)
        {
            if (!IsEnabled)
            {
                return;
            }

            CommitText();
            T current = Value ?? default(T);
            T increment = Increment ?? default(T);
            Value = Clamp(up ? Add(current, increment) : Subtract(current, increment));
            if (textBox != null)
            {
                textBox.CaretIndex = textBox.Text.Length;
            }
        }

        private T Clamp(T value)
        {
            T? minimum = Minimum;
            T? maximum = Maximum;
            if (minimum.HasValue && value.CompareTo(minimum.Value) < 0)
            {
                return minimum.Value;
            }

            if (maximum.HasValue && value.CompareTo(maximum.Value) > 0)
            {
                return maximum.Value;
            }

            return value;
        }

        private string Format(T? value)
        {
            if (!value.HasValue)
            {
                return string.Empty;
            }

            string format = string.IsNullOrEmpty(FormatString) ? null : FormatString;
            return value.Value.ToString(format, CultureInfo.CurrentCulture);
        }
    }
}
