/*
 * A value converter that turns a PopupButton's user into a sorted, comma-joined list of the source
 * names that user can access, or a localized "None" when there are none. ConvertBack returns null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows;

using ServeToMe.Server.Proxy;

using Settings = ServeToMe.Server.Data.Settings;

namespace ServeToMe.MainWindow
{
	public class UserToAllowListConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Throws if value isn't a PopupButton or its DataContext isn't a Settings.User.
			Settings.User user = (Settings.User) ((PopupButton) value).DataContext;
			
			List<string> accessSourceNames = new List<string> ();
			foreach (Settings.Source source in GlobalParent.Instance.ServerProxy.Settings.sources)
			{
				// Exception paths invert defaultAccess. With defaultAccess true, a listed path
				// gives true != true, so that source is excluded; an unlisted path is included.
				if (user.exceptionPaths.Contains (source.path) != user.defaultAccess)
				{
					accessSourceNames.Add (source.name);
				}
			}
			
			if (accessSourceNames.Count == 0)
			{
				return Resources.STMAccessButtonCell.None;
			}
			
			accessSourceNames.Sort ();
			return string.Join (",", accessSourceNames.ToArray ());
		}

		public object ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Do not use.
			return null;
		}

		#endregion
	}
}
