/*
 * Gives each tab an equal share of the width of the TabControl passed as the first bound value,
 * less one unit.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ServeToMe.MainWindow
{
    public class FullWidthTabSizeConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
			TabControl parentControl = values[0] as TabControl;
			
			double width = parentControl.ActualWidth / parentControl.Items.Count;
            // For example, width 301 with 3 tabs gives 100.33 and returns 99.33; a share of 1 or
            // less returns 0, so the result is never negative.
            return width <= 1 ? 0 : width - 1;
		}
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture){ throw new NotSupportedException(); }
    }
}
