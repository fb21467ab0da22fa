/*
 * A ComboBox that looks up its default style by its own type, so a theme can restyle it apart from
 * plain combo boxes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ServeToMe.MainWindow
{
    internal class BorderlessComboBox : ComboBox
    {
        static BorderlessComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BorderlessComboBox), new FrameworkPropertyMetadata(typeof(BorderlessComboBox)));
        }
    }
}
