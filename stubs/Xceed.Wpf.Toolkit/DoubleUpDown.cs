// Stand-in for the WPF toolkit's DoubleUpDown control. Written from the program's callers:
// Helpers/ParamControlHelper.cs and ViewModels/ProjectControlModel.cs.
namespace Xceed.Wpf.Toolkit
{
    using System;
    using System.Globalization;
    using System.Windows;

    /// <summary>
    /// An up-down box for a nullable <see cref="double"/>; it steps by 1 unless told otherwise.
    /// </summary>
    public class DoubleUpDown : UpDownBase<double>
    {
        /// <summary>
        /// Steps are rounded to this many decimals, so that 0.1 + 0.2 gives 0.3.
        /// </summary>
        private const int StepDecimals = 12;

        static DoubleUpDown()
        {
            IncrementProperty.OverrideMetadata(typeof(DoubleUpDown), new FrameworkPropertyMetadata((double?)1.0));
        }

        /// <inheritdoc />
        protected override bool TryParse(string text, IFormatProvider culture, out double result)
        {
            return double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, culture, out result);
        }

        /// <inheritdoc />
        protected override double Add(double value, double increment)
        {
            return Math.Round(value + increment, StepDecimals);
        }

        /// <inheritdoc />
        protected override double Subtract(double value, double increment)
        {
            return Math.Round(value - increment, StepDecimals);
        }
    }
}
