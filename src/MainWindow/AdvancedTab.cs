/*
 * Backs the advanced settings tab. It fills an interface combo box from the monitored network
 * interfaces and the saved adapter setting, and writes the chosen interface, port, caching and
 * notification-icon settings back. While the tab is shown it polls media status. Poll sends a
 * MediaStatus request, and its completion updates the label and starts a SingleFireTimer whose
 * callback calls Poll again. TabUnselected nulls both fields, and their setters cancel or dispose
 * the previous object, which ends the chain. Without a status result, the label shows the combined
 * size of the database files on disk.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Collections.Generic;
using System.Diagnostics;

using System.Runtime.CompilerServices;

using ServeToMe.Utility;
using ServeToMe.Server.Connection;
using ServeToMe.Server.Proxy;
using ServeToMe.Server.Data;
using ServeToMe.UserSystem;
using Strings = ServeToMe.Resources.STMAdvancedTabViewController;

namespace ServeToMe.MainWindow
{
	/// <summary>
	/// Interaction logic for AdvancedTab.xaml
	/// </summary>
	public partial class AdvancedTab : UserControl
	{
		public AdvancedTab ()
		{
			InitializeComponent ();
			
			// Both observers route the rebuild through PostOnSyncContext instead of touching the
			// combo box directly inside the change callback.
			new PathObserver (GlobalParent.Instance, "ServerProxy.Settings", delegate () {
				GlobalParent.Instance.ServerProxy.PostOnSyncContext (delegate (object state) {
					UpdateInterfacePopup ();
				});
			});
			
			new PathObserver (NetworkMonitoring.Instance, "NetworkInterfacesByAdapterName", delegate () {
				GlobalParent.Instance.ServerProxy.PostOnSyncContext (delegate (object state) {
					UpdateInterfacePopup ();
				});
			});
			
			UpdateInterfacePopup ();
			// Null makes the label show the on-disk database size until a polled result arrives;
			// polling only starts in TabSelected.
			UpdateMediaStatus (null);
		}
		
		void interfacesPopup_SelectionChanged (object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			ComboBoxItem item = interfacesPopup.SelectedItem as ComboBoxItem;
			// Items with a null Tag are skipped. The "All" item's empty Tag stores an empty
			// adapter name. The "Invalid" item's Tag writes back the same unmatched name.
			if (item != null && item.Tag != null)
			{
				GlobalParent.Instance.ServerProxy.Settings.adapter_interface_name = (item.Tag as string);
			}
		}
		
		void UpdateInterfacePopup ()
		{
			interfacesPopup.Items.Clear ();
			
			ComboBoxItem allItem = new ComboBoxItem ();
			allItem.Content = Strings.All;
			// An empty tag stands for all interfaces; an empty saved setting selects this item
			// below.
			allItem.Tag = "";
			interfacesPopup.Items.Add (allItem);
			
			List<NetworkInterface> interfaces = new List<NetworkInterface> (NetworkMonitoring.Instance.NetworkInterfacesByAdapterName.Values);
			// Orders by InterfaceIndex, so interfaces with indexes 12, 3 and 7 are listed as 3, 7,
			// 12.
			interfaces.Sort (delegate (NetworkInterface a, NetworkInterface b) {
				return a.InterfaceIndex.CompareTo (b.InterfaceIndex);
			});
			
			string selectedAdapterID = GlobalParent.Instance.ServerProxy.Settings.adapter_interface_name;
			ComboBoxItem selectedItem = (selectedAdapterID == "") ? allItem : null;
			
			foreach (NetworkInterface networkInterface in interfaces)
			{
				ComboBoxItem item = new ComboBoxItem ();
				item.Content = networkInterface.DisplayName;
				item.Tag = networkInterface.BsdName;
				
				if (selectedAdapterID == networkInterface.BsdName)
				{
					selectedItem = item;
				}
				
				interfacesPopup.Items.Add (item);
			}
			
			// Show remembered setting that doesn't match an existent network interface as "Invalid":
			
			if (selectedItem != null)
			{
				interfacesPopup.SelectedItem = selectedItem;
			}
			else
			{
				// No item matched. For example, a saved name "en5" with no interface of that
				// BsdName gets an extra "Invalid" item tagged "en5", so the setting is kept rather
				// than reset.
				ComboBoxItem invalidItem = new ComboBoxItem ();
				invalidItem.Content = Strings._Invalid_;
				invalidItem.Tag = selectedAdapterID;
				interfacesPopup.Items.Add (invalidItem);
				interfacesPopup.SelectedItem = invalidItem;
			}
		}
		
		public bool ShowInMenuBar
		{
			get
			{
				return ServeToMe.Properties.Settings.Default.WantNotificationIcon;
			}
			
			set
			{
				ServeToMe.Properties.Settings.Default.WantNotificationIcon = value;
				ServeToMe.Properties.Settings.Default.Save ();
				App.ApplyNotificationIconPreference ();
			}
		}
		
		public bool DisableFolderContentsCaching
		{
			get
			{
				// Inverted so the bound control reads as "disable" while the server setting means
				// "cache".
				return !(GlobalParent.Instance.ServerProxy.Settings.cache_folder_contents);
			}
			
			set
			{
				GlobalParent.Instance.ServerProxy.Settings.cache_folder_contents = !value;
			}
		}
		
		void UpdateMediaStatus (Dictionary<string, object> mediaStatus)
		{
			if (mediaStatus != null)
			{
				long queuedForProcessingCount = PlistValue<int>.OrDefault (mediaStatus, Server.Data.Status.mediastatus_queuesize_key ());
				long totalCount = PlistValue<int>.OrDefault (mediaStatus, Server.Data.Status.mediastatus_mediacount_key ());
				// Integer division by 1000000 truncates, so 2,500,000 bytes shows as 2 MB.
				long totalMegabytes = PlistValue<int>.OrDefault (mediaStatus, Server.Data.Status.mediastatus_dbsize_key ()) / 1000000;
				
				if (queuedForProcessingCount > 0)
				{
					// The processing count only appears while the queue is non-empty.
					this.mediaLabel.Content = string.Format (Strings._ld_items___ld_MB__Processing__ld_items_, totalCount, totalMegabytes, queuedForProcessingCount);
				}
				else
				{
					this.mediaLabel.Content = string.Format (Strings._ld_items___ld_MB, totalCount, totalMegabytes);
				}
			}
			else
			{
				long totalBytes = 0;
				// Missing files add nothing, and any exception while reading a file is swallowed,
				// so that file also adds nothing.
				foreach (string path in Defaults.DatabaseFilePaths ())
				{
					try
					{
						if (System.IO.File.Exists (path))
						{
							totalBytes += (new System.IO.FileInfo (path)).Length;
						}
					}
					catch 
					{
					}
				}
				totalBytes /= 1000000;
				this.mediaLabel.Content = string.Format (Strings._ld_MB, totalBytes);
			}
		}
		
		MediaStatus mediaStatusConnection
		{
			get
			{
				return _mediaStatusConnection;
			}
			
			set
			{
				// Any held connection is cancelled on replacement, including when null is
				// assigned.
				if (_mediaStatusConnection != null)
				{
					_mediaStatusConnection.Cancel ();
				}
				_mediaStatusConnection = value;
			}
		}
		
		SingleFireTimer pollingTimer
		{
			get
			{
				return _pollingTimer;
			}
			
			set
			{
				// The previous timer is disposed on any assignment, so at most one is kept by this
				// property.
				if (_pollingTimer != null)
				{
					_pollingTimer.Dispose ();
				}
				_pollingTimer = value;
			}
		}
		
		void Poll ()
		{
			mediaStatusConnection = new MediaStatus (GlobalParent.Instance.ServerProxy, delegate (Connection c, Exception e) {
				// TabUnselected sets the field to null, so a completion arriving after that is
				// dropped here.
				if (mediaStatusConnection == null)
				{
					return;
				}
				
				// Process result
				
				mediaStatusConnection = null;
				// The exception argument is not examined; a null Result makes the label fall back
				// to the on-disk size.
				UpdateMediaStatus (((MediaStatus) c).Result);
				
				// Start the next poll.
				
				double interval = 2.0;
				
				pollingTimer = new SingleFireTimer (interval, delegate (Object source, System.Timers.ElapsedEventArgs ignoredEvent) {
					System.GC.Collect ();
					GlobalParent.Instance.ServerProxy.PostOnSyncContext (delegate (object state) {
						// Stops the chain if TabUnselected cleared the timer before this posted
						// callback ran.
						if (pollingTimer == null)
						{
							return;
						}
						Poll ();
					});
				});
				pollingTimer.Start ();
			});
		}
		
		public void TabSelected ()
		{
			// The new request replaces and cancels any request still held in the field.
			Poll ();
		}

		public void TabUnselected ()
		{
			// The _pollingTimer could continue to run, but we're just going to cancel it since we're not going to be showing the user anything anyway.
			pollingTimer = null;
			mediaStatusConnection = null;
		}
		
		void clearCacheButton_Click (object sender, RoutedEventArgs e)
		{
			// A stopped server is cleared without asking.
			if (GlobalParent.Instance.ServerProxy.IsRunning)
			{
				bool allowCancel = true;
				if (!GlobalParent.Instance.ServerProxy.CancelEnabled)
				{
					allowCancel = false;
				}
				
				MessageBoxResult result = MessageBox.Show (Strings.The_server_must_be_stopped_to_clear_the_metadata_c, Strings.Clear_metadata_cache, (allowCancel) ? MessageBoxButton.OKCancel : MessageBoxButton.OK);
				
				// When cancelling isn't enabled, only OK is offered and the method still returns.
				// Clearing after the prompt only happens when OK is chosen with Cancel available.
				if ((!allowCancel) || (result == MessageBoxResult.Cancel))
				{
					return;
				}
			}
			
			GlobalParent.Instance.ServerProxy.ClearCache ();
		}
		
		void portField_TextChanged (object sender, TextChangedEventArgs e)
		{
			try
			{
				// Empty text is left alone so the field can be cleared while typing. Otherwise the
				// text must parse as a UInt16 (0–65535) before the binding is pushed; "70000" or
				// "abc" throws, and the catch restores the current port and selects it.
				if (this.portField.Text.Length > 0)
				{
					Convert.ToUInt16 (this.portField.Text);
					this.portField.GetBindingExpression (TextBox.TextProperty).UpdateSource ();
				}
			}
			catch
			{
				this.portField.Text = GlobalParent.Instance.ServerProxy.Settings.port.ToString ();
				this.portField.SelectAll ();
			}
		}
		
		void HelpButton_Click (object sender, RoutedEventArgs e)
		{
			System.Diagnostics.Process.Start (Properties.Resources.STMSupportURLAdvancedSettings);
		}
		
		/// <summary>
		/// Written only through the properties above, so replacement always cancels or disposes the
		/// old object.
		/// </summary>
		MediaStatus _mediaStatusConnection;
		SingleFireTimer _pollingTimer;
	}
}
