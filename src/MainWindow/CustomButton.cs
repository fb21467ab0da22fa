/*
 * Two controls that differ from Button and ComboBox only by using their own type as default style
 * key, so each gets its own theme style.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ServeToMe.MainWindow
{
	public class HighlightedButton : Button
	{
		static HighlightedButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(HighlightedButton), new FrameworkPropertyMetadata(typeof(HighlightedButton)));
		}
	}
	
	
	internal class PopupButton : ComboBox
	{
		static PopupButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupButton), new FrameworkPropertyMetadata(typeof(PopupButton)));
		}
	}
}
