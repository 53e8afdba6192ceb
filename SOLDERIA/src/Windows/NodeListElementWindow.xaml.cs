/*
 * Edits a key/value pair in a small dialog. KeyString and ValueString follow the two text boxes
 * through their TextChanged handlers. Window_Activated copies the properties back into the boxes,
 * so values set by a caller after construction appear when the window is shown. OK returns
 * DialogResult true; Cancel returns false and sets IsCanceled.
 */
using System.Windows;
using System.Windows.Input;

namespace SOLDERIA.Windows
{
	/// <summary>
	/// Interaction logic for NodeListElementWindow.xaml
	/// </summary>
	public partial class NodeListElementWindow : Window
	{
		public bool IsCanceled = false;

        public NodeListElementWindow()
        {
            this.InitializeComponent();
        }
		
		public NodeListElementWindow(string title, bool isnew, bool forDict)
            : this()
        {
			Title = title;

			if (isnew)
			{
				this.keyText.Text = string.Empty;
				this.valueText.Text = string.Empty;
			}

			// Outside dictionary use, the key label is collapsed and the first grid row shrinks to
			// a height of 1.
			if (!forDict)
			{
				this.keyBlock.Visibility = Visibility.Collapsed;
				this.keyText.Visibility = Visibility.Visible;
				this.MainGrid.RowDefinitions[0].Height = new GridLength(1);
			}
			
			keyText.Text = KeyString;
			valueText.Text = ValueString;
			keyText.Focus();
		}

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
			DialogResult = true;
			Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            IsCanceled = true;
            DialogResult = false;
			Close();
        }

		public string KeyString
		{
			get;
			set;
		}

		public string ValueString
		{
			get;
			set;
		}								

		private void keyText_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
				valueText.Focus();
		}

		/// <summary>
		/// Enter in the value box acts like OK. It passes null sender and arguments, which
		/// OkButton_Click ignores.
		/// </summary>
		private void valueText_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
				OkButton_Click(null, null);
		}

		private void keyText_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			KeyString = keyText.Text;
		}

		private void valueText_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			ValueString = valueText.Text;
		}

		/// <summary>
		/// Runs on every activation and resets both boxes from the properties, which the
		/// TextChanged handlers keep equal to the text.
		/// </summary>
		private void Window_Activated(object sender, System.EventArgs e)
		{
			keyText.Text = KeyString;
			valueText.Text = ValueString;
			keyText.Focus();
		}
	}
}
