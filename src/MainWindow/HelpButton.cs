/*
 * A Button that uses its own type as default style key, so a theme can style it separately.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ServeToMe.MainWindow
{
	public class HelpButton : Button
	{
		static HelpButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(HelpButton), new FrameworkPropertyMetadata(typeof(HelpButton)));
		}
	}
}
