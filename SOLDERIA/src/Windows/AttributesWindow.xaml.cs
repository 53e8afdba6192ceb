/*
 * A dialog that converts between a DataPointAttributeEnum value and five checkboxes. SetAttributes
 * ticks the boxes that match a given value: H0A ticks cb2 and cb3, and H180 ticks cb4 and cb5. OK
 * reads the boxes in a fixed priority order, stores one value in Attribute and closes with
 * DialogResult true. Cancel closes with false.
 */
using SOLDERIA.Enums;
using System.Windows;
using System.Windows.Controls;

namespace SOLDERIA.Windows {
    /// <summary>
    /// Interaction logic for AttributesWindow.xaml
    /// </summary>
    public partial class AttributesWindow : Window {
        /// <summary>
        /// Set only when OK finds at least one ticked box; otherwise it keeps its previous value.
        /// </summary>
        public DataPointAttributeEnum Attribute;

        public AttributesWindow() {
            InitializeComponent();
        }

        /// <summary>
        /// Only ticks boxes and never clears them, so call it once on a fresh window before showing
        /// it.
        /// </summary>
        public void SetAttributes(DataPointAttributeEnum attribute) {
            if (attribute == DataPointAttributeEnum.H01)
                cb1.IsChecked = true;

            if (attribute == DataPointAttributeEnum.H02)
                cb2.IsChecked = true;

            if (attribute == DataPointAttributeEnum.H08)
                cb3.IsChecked = true;

            if (attribute == DataPointAttributeEnum.H0A) {
                cb2.IsChecked = true;
                cb3.IsChecked = true;
            }

            if (attribute == DataPointAttributeEnum.H100)
                cb5.IsChecked = true;

            if (attribute == DataPointAttributeEnum.H80)
                cb4.IsChecked = true;

            if (attribute == DataPointAttributeEnum.H180) {
                cb4.IsChecked = true;
                cb5.IsChecked = true;
            }
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
            Close();
        }

        private void btn_Ok_Click(object sender, RoutedEventArgs e) {
            // In a window shown with ShowDialog, setting this already closes it, so OK with no box
            // ticked still returns true.
            DialogResult = true;

            // cb1 wins over every other box, and the pairs are tested before single boxes. For
            // example, cb2 and cb4 ticked gives H02, because neither pair is complete.
            if (cb1.IsChecked == true) {
                Attribute = DataPointAttributeEnum.H01;
                Close();
                return;
            }

            if (cb2.IsChecked == true && cb3.IsChecked == true) {
                Attribute = DataPointAttributeEnum.H0A;
                Close();
                return;
            }

            if (cb4.IsChecked == true && cb5.IsChecked == true) {
                Attribute = DataPointAttributeEnum.H180;
                Close();
                return;
            }

            if (cb2.IsChecked == true) {
                Attribute = DataPointAttributeEnum.H02;
                Close();
                return;
            }

            if (cb3.IsChecked == true) {
                Attribute = DataPointAttributeEnum.H08;
                Close();
                return;
            }

            if (cb4.IsChecked == true) {
                Attribute = DataPointAttributeEnum.H80;
                Close();
                return;
            }

            if (cb5.IsChecked == true) {
                Attribute = DataPointAttributeEnum.H100;
                Close();
                return;
            }
        }
    }
}
