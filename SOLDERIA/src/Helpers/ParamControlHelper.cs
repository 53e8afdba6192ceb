/*
 * Builds WPF editor controls for a DeviceNode parameter and maps list and enum entries to
 * positions. CreateParamControl chooses the control from ParamTypeEnum and, for floats, from the
 * display format. Each creator styles its control from application resources, binds it to the
 * node's EditValue and then locks it using the ApplicationManager role flags and the node's
 * attribute. A value of 32767 hides up-down and timestamp controls through shared change handlers,
 * and it makes GetDictionaryIndex return -1. TranslateListIndex and TranslateBackListIndex convert
 * between positions in an enum's description list that either count or skip entries described as
 * "NULL".
 */
namespace SOLDERIA.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using SOLDERIA.Converters;
    using SOLDERIA.Enums;
    using SOLDERIA.Models;
    using Xceed.Wpf.Toolkit;
    public static class ParamControlHelper
    {
        // Textbox creator
        private static object CreateTextBoxControl(DeviceNode node)
        {
            // Creates the editor for T_STRING nodes and for T_FLOAT nodes shown as TIME. Height,
            // font size and font weight come from application resources; FindResource throws if a
            // key is missing, and the casts require those resources to be a double and a
            // FontWeight.
            TextBox textBox = new TextBox();
            textBox.Height = (double)System.Windows.Application.Current.FindResource("DefaultTextBoxHeight");
            textBox.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            textBox.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            textBox.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            textBox.FontSize = (double)System.Windows.Application.Current.FindResource("DefaultFontSize");
            textBox.FontWeight = (FontWeight)System.Windows.Application.Current.FindResource("DefaultFontWeight");
            Binding myBinding = new Binding("EditValue");
            myBinding.Source = node;
            myBinding.Mode = BindingMode.TwoWay;
            // With the Explicit trigger, edits stay in the TextBox until something calls
            // UpdateSource on this binding expression, so typing alone never changes EditValue.
            myBinding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;

            // Only TIME nodes whose OId is "9003" or "9004" get a converter; any other TIME node
            // binds EditValue with no conversion.
            if (node.DisplayFormat == (int)AttributeDisplayFormat.TIME)
            {
                if (node.OId == "9003")
                {
                    myBinding.Converter = new FloatToTimeConverter();
                }

                if (node.OId == "9004")
                {
                    myBinding.Converter = new FloatToShortDateConverter();
                }
            }

            textBox.SetBinding(TextBox.TextProperty, myBinding);
            // The three lock rules only ever set IsReadOnly to true, so any rule that matches
            // wins. Non-specialists cannot edit H02, H100 or H180 nodes, non-users cannot edit
            // anything, and H02 and H0A nodes are read-only for everyone.
            if (!ApplicationManager.Instance.IsSpecialist)
            {
                if (node.NodeAttribute == DataPointAttributeEnum.H02 || node.NodeAttribute == DataPointAttributeEnum.H100 || node.NodeAttribute == DataPointAttributeEnum.H180)
                {
                    textBox.IsReadOnly = true;
                }
            }
            if (!ApplicationManager.Instance.IsUser)
            {
                textBox.IsReadOnly = true;
            }
            if (node.NodeAttribute == DataPointAttributeEnum.H02 || node.NodeAttribute == DataPointAttributeEnum.H0A)
            {
                textBox.IsReadOnly = true;
            }

            // adding number format for text boxes
            if (node.DisplayFormat == (int)AttributeDisplayFormat.TWOS_DIGIT_WITH_SIGN)
            {
                // Text is assigned after SetBinding, so this formatted ParamValue replaces the
                // text the binding just displayed; because of the Explicit trigger it reaches
                // EditValue only on UpdateSource. Formatting uses the current culture, so 3.14159
                // becomes "3.14" and 5 becomes "5.00".
                textBox.Text = string.Format("{0:0.00}", node.ParamValue);
            }
            else if (node.DisplayFormat == (int)AttributeDisplayFormat.ONE_DIGIT_WITH_SIGN)
            {
                // One decimal place, so 2.46 shows as "2.5".
                textBox.Text = string.Format("{0:0.0}", node.ParamValue);
            }
            else if (node.DisplayFormat == (int)AttributeDisplayFormat.FOUR_DIGITS_WITH_TWO_SIGNS)
            {
                textBox.Text = string.Format("{0:0.00}", node.ParamValue);
            }
            else if (node.DisplayFormat == (int)AttributeDisplayFormat.NO_SIGN)
            {
                textBox.Text = string.Format("{0:0.00}", node.ParamValue);
            }
            else if (node.DisplayFormat == (int)AttributeDisplayFormat.HEX_KEYS)
            {
                // HEX_KEYS only limits typing to 16 characters; the text stays as the binding set
                // it.
                textBox.MaxLength = 16;
            }

            if (node.DisplayFormat == (int)AttributeDisplayFormat.TIME)
            {
                // Five characters fit "HH:MM" or "DD.MM". ParamValue.ToString uses the current
                // culture, so the fractional separator may be a comma or a dot. The code splits on
                // both, and when both appear the dot split is the one kept.
                textBox.MaxLength = 5;
                var val = node.ParamValue.ToString();
                string[] timeValue = null;
                if (val.Contains(","))
                {
                    timeValue = val.Split(',');
                }

                if (val.Contains("."))
                {
                    timeValue = val.Split('.');
                }

                // For 9003, each part is padded to two digits and the parts are joined with a
                // colon. For example, 12 gives "12:00", 7.3 splits into "7" and "3" and gives
                // "07:03", and 8.45 gives "08:45".
                if (node.OId == "9003")
                {
                    if (timeValue == null)
                    {
                        if (val.Length == 1)
                        {
                            val = "0" + val;
                        }

                        textBox.Text = val + ":00";
                    }
                    else if (timeValue.Count() > 0)
                    {
                        if (timeValue.Count() == 1)
                        {
                            var myVal = timeValue[0];
                            if (myVal.Length == 1)
                            {
                                myVal = "0" + myVal;
                            }

                            textBox.Text = myVal + ":00";
                        }

                        if (timeValue.Count() == 2)
                        {
                            var myVal1 = timeValue[0];
                            var myVal2 = timeValue[1];
                            if (myVal1.Length == 1)
                            {
                                myVal1 = "0" + myVal1;
                            }

                            if (myVal2.Length == 1)
                            {
                                myVal2 = "0" + myVal2;
                            }

                            textBox.Text = myVal1 + ":" + myVal2;
                        }
                    }
                    else
                    {
                        textBox.Text = "00:00";
                    }
                }

                // 9004 needs a separator: 3.7 gives "03.07" and 12.25 gives "12.25". A value with
                // no separator, such as 5, shows "01.01".
                if (node.OId == "9004")
                {
                    if (timeValue != null && timeValue.Count() > 1)
                    {
                        if (timeValue.Count() == 2)
                        {
                            var myVal1 = timeValue[0];
                            var myVal2 = timeValue[1];
                            if (myVal1.Length == 1)
                            {
                                myVal1 = "0" + myVal1;
                            }

                            if (myVal2.Length == 1)
                            {
                                myVal2 = "0" + myVal2;
                            }

                            textBox.Text = myVal1 + "." + myVal2;
                        }
                    }
                    else
                    {
                        textBox.Text = "01.01";
                    }
                }
            }

            return textBox;
        }

        // DoubleUpDown creator
        private static object CreateDoubleUpDownControl(DeviceNode node)
        {
            // Creates the editor for T_FLOAT nodes that are not TIME, using the Xceed
            // DoubleUpDown. As with the text box, the binding is Explicit, so changes reach
            // EditValue only when UpdateSource is called.
            DoubleUpDown upDown = new DoubleUpDown();
            upDown.Height = (double)System.Windows.Application.Current.FindResource("DefaultTextBoxHeight");
            upDown.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            upDown.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            upDown.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            upDown.AutoMoveFocus = true;
            upDown.Focusable = true;
            upDown.IsTabStop = true;
            upDown.FormatString = "G";
            Binding myBinding = new Binding("EditValue");
            myBinding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
            myBinding.Source = node;
            myBinding.StringFormat = "{0:0.0}";
            myBinding.Mode = BindingMode.TwoWay;
            // ParamMinValue goes to Minimum and ParamMaxValue goes to Maximum. Parsing uses the
            // invariant culture, so a dot is the decimal separator here.
            var min = double.Parse(node.ParamMinValue.ToString(), System.Globalization.CultureInfo.InvariantCulture);
            var max = double.Parse(node.ParamMaxValue.ToString(), System.Globalization.CultureInfo.InvariantCulture);
            upDown.Minimum = min;
            upDown.Maximum = max;
            // Each spin or arrow step changes the value by 0.1, and Minimum and Maximum bound the
            // range.
            upDown.Increment = 0.1;
            
            
            // FormatString replaces the default "G" for three display formats. ONE_DIGIT_WITH_SIGN
            // shows 1.26 as "1.3", and the two-digit formats show it as "1.26"; any other format
            // keeps "G".
            if (node.DisplayFormat == (int)AttributeDisplayFormat.ONE_DIGIT_WITH_SIGN)
            {
                upDown.FormatString = "0.0";
            }
            else if(node.DisplayFormat == (int)AttributeDisplayFormat.FOUR_DIGITS_WITH_TWO_SIGNS || node.DisplayFormat == (int)AttributeDisplayFormat.NO_SIGN || node.DisplayFormat == (int)AttributeDisplayFormat.TWOS_DIGIT_WITH_SIGN )
            {
                upDown.FormatString = "0.00";
            }
            
            upDown.SetBinding(DoubleUpDown.ValueProperty, myBinding);
            // The handler is shared with the IntegerUpDown and hides this control whenever its
            // value becomes 32767.
            upDown.ValueChanged += ParamControlHelper_ValueChanged;
            // These are the same lock rules as the text box, but they disable the whole control,
            // including its spinner buttons, instead of making it read-only.
            if (!ApplicationManager.Instance.IsSpecialist)
            {
                if (node.NodeAttribute == DataPointAttributeEnum.H02 || node.NodeAttribute == DataPointAttributeEnum.H100 || node.NodeAttribute == DataPointAttributeEnum.H180)
                {
                    upDown.IsEnabled = false;
                }
            }

            if (!ApplicationManager.Instance.IsUser)
            {
                upDown.IsEnabled = false;
            }

            if (node.NodeAttribute == DataPointAttributeEnum.H02 || node.NodeAttribute == DataPointAttributeEnum.H0A)
            {
                upDown.IsEnabled = false;
            }

            return upDown;
        }

        /// <summary>
        /// The type of the boxed new value decides which control type is hidden: a double value
        /// hides a DoubleUpDown and an int value hides an IntegerUpDown. Hidden keeps the control's
        /// layout space, and nothing here makes the control visible again.
        /// </summary>
        private static void ParamControlHelper_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue is double && ((double)e.NewValue == 32767))
            {
                (sender as DoubleUpDown).Visibility = Visibility.Hidden;
            }

            if (e.NewValue is int && ((int)e.NewValue == 32767))
            {
                (sender as IntegerUpDown).Visibility = Visibility.Hidden;
            }
        }

        // Integer updown creator
        private static object CreateIntegerUpDownControl(DeviceNode node)
        {
            // Creates the editor for T_INT nodes with an Xceed IntegerUpDown, which is bound like
            // the DoubleUpDown with an Explicit trigger and steps by 1.
            IntegerUpDown upDown = new IntegerUpDown();
            upDown.Height = (double)System.Windows.Application.Current.FindResource("DefaultTextBoxHeight");
            upDown.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            upDown.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            upDown.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            upDown.AutoMoveFocus = true;
            upDown.FormatString = "G";
            upDown.IsTabStop = true;
            upDown.Focusable = true;
            Binding myBinding = new Binding("EditValue");
            myBinding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
            myBinding.Source = node;
            myBinding.Mode = BindingMode.TwoWay;
            // Convert.ToInt32 rounds fractional numbers to the nearest integer with ties going to
            // even, so 2.5 becomes 2. It throws OverflowException for values outside the int
            // range.
            upDown.Minimum = Convert.ToInt32(node.ParamMinValue);
            upDown.Maximum = Convert.ToInt32(node.ParamMaxValue);
            upDown.Increment = 1;
            upDown.SetBinding(IntegerUpDown.ValueProperty, myBinding);
            upDown.ValueChanged += ParamControlHelper_ValueChanged;
            if (!ApplicationManager.Instance.IsSpecialist)
            {
                if (node.NodeAttribute == DataPointAttributeEnum.H02 || node.NodeAttribute == DataPointAttributeEnum.H100 || node.NodeAttribute == DataPointAttributeEnum.H180)
                {
                    upDown.IsEnabled = false;
                }
            }

            if (!ApplicationManager.Instance.IsUser)
            {
                upDown.IsEnabled = false;
            }

            if (node.NodeAttribute == DataPointAttributeEnum.H02 || node.NodeAttribute == DataPointAttributeEnum.H0A)
            {
                upDown.IsEnabled = false;
            }

            return upDown;
        }

        // ComboBox creator
        public static object CreateComboBoxControl(DeviceNode node)
        {
            // Creates the editor for T_LIST nodes, with items taken from the node's
            // NodeCollection. Unlike the other editors, its bindings use PropertyChanged, so a
            // selection takes effect at once.
            ComboBox comboBox = new ComboBox();
            comboBox.Height = (double)System.Windows.Application.Current.FindResource("DefaultTextBoxHeight");
            comboBox.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            comboBox.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            comboBox.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            comboBox.FontSize = (double)System.Windows.Application.Current.FindResource("DefaultFontSize");
            comboBox.FontWeight = (FontWeight)System.Windows.Application.Current.FindResource("DefaultFontWeight");

            // With NodeDictionary, the items are key/value pairs and SelectedValuePath is "Key",
            // but EditValue is bound to SelectedIndex. EditValue therefore holds a position in the
            // dictionary's sorted key order, not a key, and selecting an item writes that position
            // back immediately.
            if (node.NodeCollection != null)
            {
                if (node.NodeCollection.NodeDictionary != null)
                {
                   Binding myItemssource = new Binding("NodeCollection.NodeDictionary");
                    myItemssource.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    myItemssource.Source = node;
                    myItemssource.Mode = BindingMode.TwoWay;
                    comboBox.SelectedValuePath = "Key";
                    comboBox.SetBinding(ComboBox.ItemsSourceProperty, myItemssource);

                    Binding myBinding = new Binding("EditValue");
                    myBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    myBinding.Source = node;
                    myBinding.Mode = BindingMode.TwoWay;

                    comboBox.SetBinding(Selector.SelectedIndexProperty, myBinding);
             
                }
                else if (node.NodeCollection.NodeCollection != null)
                {
                    Binding myItemssource = new Binding("NodeCollection.NodeCollection");
                    myItemssource.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    myItemssource.Source = node;
                    myItemssource.Mode = BindingMode.OneWay;
                    comboBox.SetBinding(ComboBox.ItemsSourceProperty, myItemssource);
                    Binding myBinding = new Binding("EditValue");
                    myBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                    myBinding.Source = node;
                    myBinding.Mode = BindingMode.OneWay;

                    comboBox.SetBinding(Selector.SelectedIndexProperty, myBinding);
                }
            }

            if (!ApplicationManager.Instance.IsUser)
            {
                comboBox.IsHitTestVisible = true;
            }

            if (!ApplicationManager.Instance.IsSpecialist)
            {
                if (node.NodeAttribute == DataPointAttributeEnum.H02 || node.NodeAttribute == DataPointAttributeEnum.H100 || node.NodeAttribute == DataPointAttributeEnum.H180)
                {
                    comboBox.IsHitTestVisible = true;
                }
            }

            // H02 and H0A nodes are locked by turning off hit testing, so the combo box no longer
            // receives mouse clicks.
            if (node.NodeAttribute == DataPointAttributeEnum.H02 || node.NodeAttribute == DataPointAttributeEnum.H0A)
            {
                var myObj = GetFirstChildOfType<System.Windows.Controls.Primitives.ToggleButton>(comboBox);
                comboBox.IsHitTestVisible = false;
            }

            return comboBox;
        }

        // get child of element
        public static T GetFirstChildOfType<T>(DependencyObject dependencyObject) where T : DependencyObject
       {
            if (dependencyObject == null)
            {
                return null;
            }

            // Searches the visual tree depth first: each child is tested before its own
            // descendants, and the first match in child order is returned. A null start or no
            // match returns null.
            for (var i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(dependencyObject); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(dependencyObject, i);

                var result = (child as T) ?? GetFirstChildOfType<T>(child);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        // Text control creator
        public static object CreateTextControl(DeviceNode node)
        {
            // Creates the editor for TIMESTAMP nodes. Unlike CreateTextBoxControl, it also centres
            // text vertically, honours node.IsReadOnly and picks a date converter from the display
            // format.
            TextBox textBox = new TextBox();
            textBox.Height = (double)System.Windows.Application.Current.FindResource("DefaultTextBoxHeight");
            textBox.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            textBox.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            textBox.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            textBox.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            textBox.FontSize = (double)System.Windows.Application.Current.FindResource("DefaultFontSize");
            textBox.FontWeight = (FontWeight)System.Windows.Application.Current.FindResource("DefaultFontWeight");
            // The handler is attached before SetBinding, so it also sees the first text the
            // binding puts in and can hide the box straight away.
            textBox.TextChanged += new TextChangedEventHandler(ParamControlHelper_TextChanged);
            // The node's own read-only flag is applied first; the role and attribute rules below
            // can only add to it, never clear it.
            if (node.IsReadOnly)
            {
                textBox.IsReadOnly = true;
            }

            Binding myBinding = new Binding("EditValue");
            myBinding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
            myBinding.Source = node;
            myBinding.Mode = BindingMode.TwoWay;

            // DATETIME and JUST_DATE each get their own converter; every other format binds
            // EditValue as it is.
            if (node.DisplayFormat == (int)AttributeDisplayFormat.DATETIME)
            {
                myBinding.Converter = new DateValueConverter();
            }

            if (node.DisplayFormat == (int)AttributeDisplayFormat.JUST_DATE)
            {
                myBinding.Converter = new DateOnlyValueConverter();
            }

            textBox.SetBinding(TextBox.TextProperty, myBinding);
            if (!ApplicationManager.Instance.IsSpecialist)
            {
                if (node.NodeAttribute == DataPointAttributeEnum.H02 || node.NodeAttribute == DataPointAttributeEnum.H100 || node.NodeAttribute == DataPointAttributeEnum.H180)
                {
                    textBox.IsReadOnly = true;
                }
            }
            if (!ApplicationManager.Instance.IsUser)
            {
                textBox.IsReadOnly = true;
            }
            if (node.NodeAttribute == DataPointAttributeEnum.H02 || node.NodeAttribute == DataPointAttributeEnum.H0A)
            {
                textBox.IsReadOnly = true;
            }

            return textBox;
        }

        /// <summary>
        /// Hides the text box when its text is exactly "32767" or "32767.0"; other spellings such
        /// as "32767,0" or "32767.00" leave it visible.
        /// </summary>
        private static void ParamControlHelper_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox.Text == "32767" || textBox.Text == "32767.0")
            {
                textBox.Visibility = Visibility.Hidden;
            }
        }

        // build param element
        public static object CreateParamControl(ParamTypeEnum paramType, ref DeviceNode node)
        {
            // Chooses the editor by parameter type. TIME floats use the text box because they are
            // shown as "HH:MM" or "DD.MM" strings. Any other ParamTypeEnum value returns null,
            // which callers must handle.
            object result;
            switch (paramType)
            {
                case ParamTypeEnum.T_FLOAT:
                    {
                        if (node.DisplayFormat == (int)AttributeDisplayFormat.TIME)
                        {
                            result = CreateTextBoxControl(node);
                        }
                        else
                        {
                            result = CreateDoubleUpDownControl(node);
                        }
                        break;
                    }

                case ParamTypeEnum.T_INT:
                    {
                        result = CreateIntegerUpDownControl(node);

                        break;
                    }

                case ParamTypeEnum.T_LIST:
                    {
                        result = CreateComboBoxControl(node);
                        break;
                    }

                case ParamTypeEnum.T_STRING:
                    {
                        result = CreateTextBoxControl(node);
                        break;
                    }

                case ParamTypeEnum.TIMESTAMP:
                    {
                        result = CreateTextControl(node);
                        break;
                    }

                default:
                    {
                        result = null;
                        break;
                    }
            }

            return result;
        }

        public static IEnumerable<string> GetDescriptions(Type type)
        {
            // Collects DescriptionAttribute texts in the order Enum.GetNames returns the names,
            // which is by underlying value. Members without a description add nothing, so a
            // position in this list can differ from the member's position in the enum. A type that
            // is not an enum makes Enum.GetNames throw ArgumentException.
            var descs = new List<string>();

            var names = Enum.GetNames(type);
            foreach (var name in names)
            {
                var field = type.GetField(name);
                foreach (DescriptionAttribute desc in field.GetCustomAttributes(typeof(DescriptionAttribute), true))
                {
                    descs.Add(desc.Description);
                }
            }

            return descs;
        }

        public static string GetEnumDescription(Enum value)
        {
            // Returns the first DescriptionAttribute text on the value's enum member, or the
            // member name when it has none.
            var fi = value.GetType().GetField(value.ToString());

            var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes != null && attributes.Any())
            {
                return attributes.First().Description;
            }

            return value.ToString();
        }

        // translate value index
        public static int GetDictionaryIndex(this SortedDictionary<string, string> dictionary, int key)
        {
            // Returns the position, in sorted key order, of the first entry whose value equals the
            // value stored under key. For example, {"1":"Off","2":"On","3":"Off"} with key 3
            // returns 0, because "1" comes first and also holds "Off". A missing key, an empty
            // dictionary or any exception returns -1.
            try
            {
                int index = 0;

                // in case it is default value return -1 to disable control
                if (key.ToString() == "32767" || key.ToString().Replace(",", ".") == "32767.0")
                {
                    return -1;
                }

                var keyString = key.ToString();

                // The ContainsKey test runs on the first pass, so a missing key returns -1 before
                // any values are compared.
                foreach (var val in dictionary.Keys)
                {
                    if (!dictionary.ContainsKey(keyString))
                    {
                        return -1;
                    }

                    try
                    {
                        if (dictionary[val] == dictionary[keyString])
                        {
                            return index;
                        }
                    }
                    catch(KeyNotFoundException)
                    {
                    }
                    index++;
                }
            }
            catch
            {
                return -1;
            }

            return -1;
        }

        /// <summary>
        /// Looks for an exact match first, and otherwise returns the first entry that contains key
        /// as an ordinal, case-sensitive substring. For example, ["Auto", "Manual mode"] with
        /// "Manual" returns 1. No match returns -1.
        /// </summary>
        public static int GetListIndex(this List<string> list, string key)
        {
            if (list.IndexOf(key) != -1)
            {
                return list.IndexOf(key);
            }

            int index = 0;
            foreach (var mykey in list)
            {
                if (mykey.Contains(key))
                {
                    return index;
                }

                index++;
            }

            return -1;
        }

        /// <summary>
        /// Uses the same lookup as GetListIndex but returns the matching entry itself, or
        /// string.Empty when nothing matches.
        /// </summary>
        public static string GetListValue(this List<string> list, string key)
        {
            if (list.IndexOf(key) != -1)
            {
                return key;
            }

            foreach (var mykey in list)
            {
                if (mykey.Contains(key))
                {
                    return mykey;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Converts a position in the enum's full description list into a position that skips
        /// "NULL" entries, subtracting one for each "NULL" at or before index. For example,
        /// descriptions ["A", "NULL", "B", "C"] with index 2 give 1. An index past the list throws
        /// ArgumentOutOfRangeException, and a type that is not an enum returns -1.
        /// </summary>
        public static int TranslateListIndex(int index, Type type)
        {
            if (type.IsEnum)
            {
                var descs = GetDescriptions(type).ToList();
                for (var i = index; i > -1; i--)
                {
                    if (descs[i] == "NULL")
                    {
                        index--;
                    }
                }

                return index;
            }

            return -1;
        }

        /// <summary>
        /// Reverses TranslateListIndex. It walks the descriptions until it has seen index + 1
        /// entries that are not "NULL", counts the "NULL" entries it passes, and returns the
        /// full-list position of the last entry seen. For example, ["A", "NULL", "B", "C"] with
        /// index 1 stops at "B" with counter 2 and niltracker 1 and returns 2. An index of -1
        /// returns -1; an index beyond the number of non-"NULL" entries runs past the list and
        /// throws.
        /// </summary>
        public static int TranslateBackListIndex(int index, Type type)
        {
            var counter = 0;
            var niltracker = 0;
            if (type.IsEnum)
            {
                var descs = GetDescriptions(type).ToList();
                var i = 0;
                while (index + 1 > counter)
                {
                    if (descs[i] == "NULL")
                    {
                        niltracker++;
                    }
                    else
                    {
                        counter++;
                    }

                    i++;
                }
                return counter + niltracker - 1;
            }

            return -1;
        }
    }
}
