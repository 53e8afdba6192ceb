// Stand-in for the WPF toolkit's IntegerUpDown control. Written from the program's callers:
// Helpers/ParamControlHelper.cs, ViewModels/ProjectControlModel.cs,
// Windows/EditorWindows/NewNodeWindow.xaml(.cs) and HeaderEditorWindow.xaml.
namespace Xceed.Wpf.Toolkit
{
    using System;
    using System.Globalization;
    using System.Windows;

    /// <summary>
    /// An up-down box for a nullable <see cref="int"/>; it steps by 1 unless told otherwise.
    /// </summary>
    public class IntegerUpDown : UpDownBase<int>
    {
        static IntegerUpDown()
        {
            IncrementProperty.OverrideMetadata(typeof(IntegerUpDown), new FrameworkPropertyMetadata((int?)1));
        }

        /// <inheritdoc />
        protected override bool TryParse(string text, IFormatProvider culture, out int result)
        {
            return int.TryParse(text, NumberStyles.Integer | NumberStyles.AllowThousands, culture, out result);
        }

        /// <inheritdoc />
        protected override int Add(int value, int increment)
        {
            return ToInt((long)value + increment);
        }

        /// <inheritdoc />
        protected override int Subtract(int value, int increment)
        {
            return ToInt((long)value - increment);
        }

        private static int ToInt(long value)
        {
            return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, value));
        }
    }
}
