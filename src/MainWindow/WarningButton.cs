/*
 * Button subclass whose static constructor makes default style lookup use WarningButton's own key
 * instead of Button's.
 */
using System.Windows;
using System.Windows.Controls;

namespace ServeToMe.MainWindow
{
    public class WarningButton : Button
    {
        #region Constructors

        static WarningButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WarningButton), new FrameworkPropertyMetadata(typeof(WarningButton)));
        }

        #endregion

    }
}
