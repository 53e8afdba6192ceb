/*
 * Popup that hosts a Grid given to AddContent, sizes itself to that content, closes on its button
 * and can be dragged with the mouse.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SOLDERIA.Windows
{
	
	public partial class ParamControlWindow : Window
	{

		public ParamControlWindow()
		{
			this.InitializeComponent();
			this.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
		}

		private void Window_LostFocus(object sender, RoutedEventArgs e)
		{
		}
		
		public void AddContent(Grid ctrl)
		{
			this.ContentGrid.Children.Add(ctrl);
			// Makes the close button square at the grid's Height. A grid without an explicit
			// Height gives NaN here.
			this.button.Width = this.button.Height = ctrl.Height;
		}

		private void button_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void WindowMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// DragMove only works while the left mouse button is down, as it is in this handler.
			DragMove();
		}
	}
}
