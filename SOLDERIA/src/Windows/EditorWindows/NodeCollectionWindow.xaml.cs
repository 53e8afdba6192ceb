/*
 * Edits a data point's node collection either as a plain list of strings or as a string-keyed
 * dictionary. The window works on copies and writes them back to the model only when OK is
 * pressed. When the window is activated it picks its mode from whichever model collection is set.
 * The two check boxes keep each other opposite, and switching mode can copy the current items into
 * the other shape. After a mode is set up only one working copy is non-null, so OK stores null
 * into the model's inactive collection. Add and Edit show a NodeListElementWindow dialog; after
 * each change the bound views are refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SOLDERIA.Models;
using SOLDERIA.Resources;
using SOLDERIA.ViewModels;
using System.Windows.Data;
using SOLDERIA.Helpers;

namespace SOLDERIA.Windows.EditorWindows
{
    /// <summary>
    /// Interaction logic for NodeCollectionWindow.xaml
    /// </summary>
    public partial class NodeCollectionWindow
    {
        /// <summary>
        /// Working copy of the dictionary shown in DictionaryView; null while list mode is active.
        /// </summary>
        private SortedDictionary<string, string> dict;
        /// <summary>
        /// Working copy of the list shown in listView; null while dictionary mode is active.
        /// </summary>
        private List<string> list;
        /// <summary>
        /// Every handler reads DataPoint.NodeCollection through this, so the DataContext must hold
        /// a DeviceEditorControlModel or the cast throws.
        /// </summary>
        private DeviceEditorControlModel ViewModel
        {
            get
            {
                return (DeviceEditorControlModel)DataContext;
            }
        }

        public NodeCollectionWindow()
        {
            InitializeComponent();
            // Appends a separator to the label text that the XAML sets.
            TypeBlock.Text += ": ";
        }

        private void SetForLst()
        {
            this.DictionaryView.Visibility = System.Windows.Visibility.Hidden;
            // Dropping the dictionary copy makes OK write null to the model's NodeDictionary.
            this.dict = null;
            this.DictionaryView.ItemsSource = null;
            this.listView.Visibility = System.Windows.Visibility.Visible;
            // An existing copy is kept, for example one just filled by MoveElement, so repeated
            // activation does not reload it from the model and edits are not lost.
            if (this.list == null)
            {
                if (this.ViewModel.DataPoint.NodeCollection.NodeCollection == null)
                {
                    // A missing model list is created empty so the copy below has a source.
                    this.ViewModel.DataPoint.NodeCollection.NodeCollection = new List<string>();
                }
                // Edits go to this copy, so the model stays unchanged until OK.
                this.list = new List<string>(this.ViewModel.DataPoint.NodeCollection.NodeCollection);
            }
            this.listView.ItemsSource = this.list;
        }

        private void SetForDict()
        {
            this.listView.Visibility = System.Windows.Visibility.Hidden;
            // Dropping the list copy makes OK write null to the model's NodeCollection.
            this.list = null;
            this.listView.ItemsSource = null;
            this.DictionaryView.Visibility = System.Windows.Visibility.Visible;
            if (this.dict == null)
            {
                if (this.ViewModel.DataPoint.NodeCollection.NodeDictionary == null)
                {
                    this.ViewModel.DataPoint.NodeCollection.NodeDictionary =
                        new SortedDictionary
                            <string, string>(new NumericStringComparer());
                }
                // The copy is ordered by its own NumericStringComparer, whatever comparer the
                // source dictionary uses.
                this.dict =
                    new SortedDictionary<string, string>(
                        this.ViewModel.DataPoint.NodeCollection.NodeDictionary,
                        new NumericStringComparer());
            }
            this.DictionaryView.ItemsSource = this.dict;
            this.DictionaryView.Items.IsLiveSorting = new bool?(true);
        }

        private void btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            // The copy for the inactive mode is null, which clears that collection in the model;
            // Cancel skips this step, so edits made in the window are discarded.
            this.ViewModel.DataPoint.NodeCollection.NodeDictionary = this.dict;
            this.ViewModel.DataPoint.NodeCollection.NodeCollection = this.list;
            this.Close();
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void AddItemButton_Click(object sender, RoutedEventArgs e)
        {
            string title = this.ViewModel.DataPoint.NodeCollection.Name;
            bool isNew = true;
            bool? isChecked = this.DictBox.IsChecked;
            // DictBox must be checked or unchecked, not indeterminate, because its value is read
            // with .Value.
            NodeListElementWindow listElementWindow = new NodeListElementWindow(title, isNew, isChecked.Value);
            isChecked = listElementWindow.ShowDialog();
            // Only a confirmed dialog (true, not false or null) changes anything.
            if (isChecked == true)
            {
                isChecked = this.DictBox.IsChecked;
                if (!isChecked.Value)
                {
                    // The list accepts duplicate values, and the new item goes to the end.
                    this.list.Add(listElementWindow.ValueString);
                    this.listView.Items.Refresh();
                }
                isChecked = this.DictBox.IsChecked;
                if (isChecked.Value)
                {
                    // Keys must be unique: an existing key is never overwritten by Add; the user
                    // gets a message instead.
                    if ((!this.dict.ContainsKey(listElementWindow.KeyString)))
                    {
                        this.dict.Add(listElementWindow.KeyString, listElementWindow.ValueString);
                        this.DictionaryView.ItemsSource = this.dict;
                    }
                    else
                    {
                        Focus();
                        MessageBox.Show(SOLDERIA.Resources.Resources.DuplicatedKey);
                    }
                    this.DictionaryView.Items.Refresh();
                    // Refreshing the default view as well makes it re-read the dictionary.
                    CollectionViewSource.GetDefaultView(this.DictionaryView.ItemsSource).Refresh();
                }
            }
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Without a node collection there is nothing to edit, so the window closes.
            if (this.ViewModel.DataPoint.NodeCollection == null)
            {
                Close();
            }
            else if (this.ViewModel.DataPoint.NodeCollection.NodeDictionary != null)
            {
                // Dictionary mode wins when both model collections are set; checking DictBox also
                // raises DictBox_Checked, which unchecks StringBox.
                DictBox.IsChecked = new bool?(true);
                SetForDict();
            }
            else if (ViewModel.DataPoint.NodeCollection.NodeCollection != null)
            {
                // Checking StringBox raises StringBox_Checked, which unchecks DictBox.
                StringBox.IsChecked = new bool?(true);
                SetForLst();
            }
        }

        private void EditItemButton_Click(object sender, RoutedEventArgs e)
        {
            string title = this.ViewModel.DataPoint.NodeCollection.Name;
            bool isNew = false;
            bool? isChecked = this.DictBox.IsChecked;
            // The dialog is built before the mode is checked and is shown only when an item is
            // selected.
            NodeListElementWindow listElementWindow = new NodeListElementWindow(title, isNew, isChecked.Value);
            isChecked = this.DictBox.IsChecked;
            string selectedValue;
            if ((!isChecked.Value))
            {
                selectedValue = this.listView.SelectedItem as string;
                if (selectedValue != null)
                {
                    listElementWindow.ValueString = selectedValue;
                    isChecked = listElementWindow.ShowDialog();
                    // If the text is unchanged, the list is left untouched.
                    if (isChecked == true
                          && (listElementWindow.ValueString != selectedValue))
                    {
                        // IndexOf finds the first equal string, so with duplicates the first one
                        // is replaced: for [a, b, a], selecting the last a and changing it to c
                        // gives [c, b, a].
                        this.list[this.list.IndexOf(selectedValue)] = listElementWindow.ValueString;
                        this.listView.Items.Refresh();
                    }
                }
            }
            isChecked = this.DictBox.IsChecked;
            if (isChecked.Value && this.DictionaryView.SelectedItem != null)
            {
                // Dictionary rows are the KeyValuePair<string, string> items of the bound
                // SortedDictionary.
                KeyValuePair<string, string> selectedItem = (KeyValuePair<string, string>)this.DictionaryView.SelectedItem;
                listElementWindow.KeyString = selectedItem.Key;
                listElementWindow.ValueString = selectedItem.Value;
                isChecked = listElementWindow.ShowDialog();
                if (isChecked == true)
                {
                    // A renamed key first removes the old entry; the indexer then stores the pair
                    // and, unlike Add, replaces any entry already under the new key. For example,
                    // in {1:x, 2:y}, renaming key 1 to 2 with value z gives {2:z}.
                    if (listElementWindow.KeyString != selectedItem.Key)
                    {
                        this.dict.Remove(selectedItem.Key);
                    }

                    this.dict[listElementWindow.KeyString] = listElementWindow.ValueString;
                    this.DictionaryView.ItemsSource = this.dict;
                    this.DictionaryView.Items.Refresh();
                    CollectionViewSource.GetDefaultView(this.DictionaryView.ItemsSource).Refresh();
                }
            }
        }

        private void RemoveItemButton_Click(object sender, RoutedEventArgs e)
        {
            if (!this.DictBox.IsChecked.Value)
            {
                string selectedValue = listView.SelectedItem as string;
                if (selectedValue != null)
                {
                    // Remove drops only the first occurrence of the selected string.
                    this.list.Remove(selectedValue);
                    this.listView.Items.Refresh();
                }
            }
            // Returns in list mode, so the dictionary code below runs only when DictBox is
            // checked.
            if (!this.DictBox.IsChecked.Value)
            {
                return;
            }
            // Nothing happens when no row is selected or the selected key is no longer in the
            // dictionary.
            if ((this.DictionaryView.SelectedItem == null) ||
                (!this.dict.ContainsKey(((KeyValuePair<string, string>)this.DictionaryView.SelectedItem).Key)))
            {
                return;
            }
            this.dict.Remove(((KeyValuePair<string, string>)this.DictionaryView.SelectedItem).Key);
            this.DictionaryView.Items.Refresh();
            CollectionViewSource.GetDefaultView(this.DictionaryView.ItemsSource).Refresh();
        }

        private void RemoveAllButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the copy for the active mode is cleared; the model changes only on OK.
            if (!this.DictBox.IsChecked.Value)
            {
                this.list.Clear();
                this.listView.Items.Refresh();
            }
            if (this.DictBox.IsChecked.Value)
            {
                this.dict.Clear();
                this.DictionaryView.Items.Refresh();
            }
        }

        /// <summary>
        /// Copies items between the two shapes: true builds dictionary entries from the list, false
        /// appends the dictionary's values to the list. Items already in the target are kept.
        /// </summary>
        private void MoveElement(bool ForDictionary)
        {
            // Values are appended in the dictionary's sorted key order and the keys are dropped,
            // so {1:a, 2:b} appends a and then b.
            if (!ForDictionary && (this.dict != null) && this.dict.Any<KeyValuePair<string, string>>())
            {
                if (this.list == null)
                {
                    this.list = new List<string>();
                }
                using (SortedDictionary<string, string>.ValueCollection.Enumerator enumerator =
                    dict.Values.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        this.list.Add(enumerator.Current);
                    }
                }
            }
            if (!ForDictionary || (this.list == null) || (!this.list.Any<string>()))
            {
                return;
            }
            // List items get sequential keys from 1 in list order, so [a, b] becomes {1:a, 2:b};
            // Add throws if one of these keys already exists.
            int key = 1;
            if (dict == null)
            {
                this.dict =
                    new SortedDictionary<string, string>(new NumericStringComparer());
            }
            using (List<string>.Enumerator enumerator = this.list.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    this.dict.Add(key.ToString(), enumerator.Current);
                    ++key;
                }
            }
        }

        private void DictBox_Checked(object sender, RoutedEventArgs e)
        {
            // The mode only switches while the window is active; otherwise the handler just syncs
            // the paired check box.
            if (this.IsActive)
            {
                // A non-null list means list mode was showing. Answering Yes fills dict, and
                // SetForDict then keeps that dict instead of loading the model's dictionary.
                if (this.list != null)
                {
                    Focus();
                    if (MessageBox.Show(SOLDERIA.Resources.Resources.CopyItemsOrNot, SOLDERIA.Resources.Resources.Question,
                            MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        this.MoveElement(true);
                    }
                }
                this.SetForDict();
            }
            // Keeps StringBox opposite to DictBox; check box events fire only when the value
            // actually changes, so the pair does not loop.
            StringBox.IsChecked = new bool?(false);
            InvalidateVisual();
        }

        private void DictBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.IsActive)
            {
                // Answering No leaves list null, so SetForLst loads it from the model, creating an
                // empty list if the model has none.
                if (dict != null && MessageBox.Show(SOLDERIA.Resources.Resources.CopyItemsOrNot, SOLDERIA.Resources.Resources.Question,
                        MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    MoveElement(false);
                }
                this.SetForLst();
            }
            StringBox.IsChecked = new bool?(true);
            InvalidateVisual();
        }

        private void StringBox_Checked(object sender, RoutedEventArgs e)
        {
            // Checking or unchecking StringBox is routed through DictBox, so DictBox's handlers do
            // the mode switch.
            DictBox.IsChecked = new bool?(false);
        }

        private void StringBox_Unchecked(object sender, RoutedEventArgs e)
        {
            DictBox.IsChecked = new bool?(true);
        }
    }
}
