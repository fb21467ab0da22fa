/*
 * Shows the rows of an SQLite log database in a sortable, searchable list and polls for new rows
 * while the window is visible. OpenLogFile replaces the shared connection and calls Refresh.
 * Refresh checks the newest rowid on the calling thread, reads up to 5000 matching rows on a pool
 * thread, then posts the new list and the next poll to the UI thread. Header clicks, level
 * changes, search entry and the open, save and clear buttons call Refresh with a null source,
 * which always requeries. The connection, sort key, sort direction and search text are read by
 * that pool thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Documents;
using System.IO;
using ServeToMe.MainWindow;
using System.Data.SQLite;
using System.Timers;

namespace ServeToMe.Log
{
	/// <summary>
	/// Interaction logic for LogWindow.xaml
	/// </summary>
	public partial class LogWindow : Window
	{
		/// <summary>
		/// The list binds through this property; each refresh assigns a new list instead of
		/// changing the current one.
		/// </summary>
		public static readonly DependencyProperty CurrentDataProperty = 
			DependencyProperty.Register("CurrentData", typeof(List<Row>), typeof(LogWindow), new PropertyMetadata(new List<Row>()));
		
		private List<Row> CurrentData
		{
			get
			{
				return (List<Row>)GetValue(CurrentDataProperty);
			}
			set
			{
				SetValue(CurrentDataProperty, value);
			}
		}
		
		private DateTime unixEpoch;
		private string sqlitePath;
		private SQLiteConnection db;
		/// <summary>
		/// The highest rowid seen. A timer-driven refresh is skipped while no row newer than this
		/// exists.
		/// </summary>
		private ulong lastRefreshRowId = 0;
		private Utility.SingleFireTimer refreshTimer = null;
		private string sortKey = "rowid";
		private GridViewColumn _lastColumnClicked = null;
		private ListSortDirection _lastDirection = ListSortDirection.Ascending;
		private string searchValue = null;
		
		public LogWindow()
		{
			// Log timestamps are stored as microseconds after this instant.
			unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
			
			InitializeComponent();
			_lastColumnClicked = timestampColumn;
		}
		
		/// <summary>
		/// The database file itself plus its shared-memory and write-ahead-log companions; saving
		/// and clearing both cover all three.
		/// </summary>
		private static List<string> SqliteDatabaseSuffixes()
		{
			return new List<string>() { "", "-shm", "-wal" };
		}
		
		private void helpButton_Click(object sender, RoutedEventArgs e)
		{
			Process.Start(Properties.Resources.STMSupportURLLogfile);
		}
		
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			OpenLogFile(Server.Proxy.Defaults.LogFilePath());
		}
		
		/// <summary>
		/// If opening fails, db stays null and Refresh only keeps re-arming the timer until another
		/// file is opened.
		/// </summary>
		private void OpenLogFile(string path)
		{
			// Update Ui
			logLevelPopup.SelectedIndex = Properties.Settings.Default.ServerLogLevel;
			
			if (sqlitePath != null && db != null) {
				db.Close();
			}
			
			sqlitePath = path;
			try {
				db = new SQLiteConnection(string.Format("Data Source={0};", sqlitePath));
				db.Open();
			} catch (Exception) {
				db = null;
			}
			
			// A null source skips the newest-rowid check, so the new file is always queried.
			Refresh(null, null);
		}
		
		private void Refresh(object source, ElapsedEventArgs e)
		{
			// A hidden window arms no new timer, so polling stops until something calls Refresh
			// again.
			if (!IsVisible) {
				return;
			}
			
			if (refreshTimer != null) {
				refreshTimer.Dispose();
			}
			
			if (db == null) {
				App.PostOnUISyncContext((object state2) => {
					RestartRefreshTimer();
				});
				return;
			}
			
			// An empty table leaves this at 0, and the check below then never skips the query.
			ulong newestRowId = 0;
			try {
				using (SQLiteCommand newestRowIdCommand = new SQLiteCommand("SELECT rowid FROM entries ORDER BY rowid DESC LIMIT 1", db)) {
					using (SQLiteDataReader newestRowIdReader = newestRowIdCommand.ExecuteReader()) {
						while (newestRowIdReader.Read()) {
							newestRowId = Convert.ToUInt64(newestRowIdReader.GetValue(0));
						}
					}
				}
			} catch (Exception) { // Probably the file has zero bytes.
				App.PostOnUISyncContext((object state2) => {
					CurrentData = new List<Row>();
					RestartRefreshTimer();
				});
				return;
			}
			
			// Only calls with a source can be skipped. For example, with lastRefreshRowId 120 and
			// newest row 120 nothing is read; once row 121 exists the full query runs.
			if (source != null && newestRowId > 0 && newestRowId <= lastRefreshRowId) {
				App.PostOnUISyncContext((object state2) => {
					RestartRefreshTimer();
				});
				return;
			}
			lastRefreshRowId = newestRowId;
			
			// The sort key, direction and search text are read when this work item runs, not when
			// it is queued.
			ThreadPool.QueueUserWorkItem(new WaitCallback(state => {
				List<Row> newData = new List<Row>();
				
				string searchClause = "";
				string searchPattern = null;
				// The search text is bound as a parameter rather than placed in the SQL; any % or
				// _ it contains still act as LIKE wildcards.
				if (searchValue != null && searchValue != "") {
					searchClause = "(message LIKE @search OR context LIKE @search) AND ";
					searchPattern = "%" + searchValue + "%";
				}
				
				int limit = 5000;
				// Level setting 0 shows every level at or above 0, and any other setting shows
				// only that level. The direction is inverted because rows are inserted at the
				// front below: with Ascending the query takes the 5000 highest keys in descending
				// order, and the list ends up ascending.
				string queryString = string.Format("SELECT timestamp,level,context,message,rowid FROM entries WHERE {4} (level {0} {1}) ORDER BY {2}{3} LIMIT {5}", Properties.Settings.Default.ServerLogLevel == 0 ? ">=" : "==", Properties.Settings.Default.ServerLogLevel, sortKey, _lastDirection == ListSortDirection.Descending ? "" : " DESC", searchClause, limit);
				try {
					using (SQLiteCommand command = new SQLiteCommand(queryString, db)) {
						if (searchPattern != null) {
							command.Parameters.AddWithValue("@search", searchPattern);
						}
						using (SQLiteDataReader reader = command.ExecuteReader()) {
							while (reader.Read()) {
								Row row = new Row();
								// For example, 1500000 microseconds becomes 1.5 seconds after the
								// epoch, shown in round-trip "o" format.
								ulong microseconds = Convert.ToUInt64(reader.GetValue(0));
								DateTime timestamp = unixEpoch.AddSeconds(microseconds / 1000000.0);
								row.timestamp = timestamp.ToString("o");
								row.level = reader.GetValue(1).ToString();
								row.context = Convert.ToUInt32(reader.GetValue(2)).ToString();
								row.message = reader.GetValue(3).ToString();
								row.id = Convert.ToUInt64(reader.GetValue(4));
								// Inserting at index 0 reverses the reader's order.
								newData.Insert(0, row);
							}
						}
					}
				} catch (Exception) {
					// The next poll queries again, since these rows were not all read.
					lastRefreshRowId = 0;
				}
				
				GC.Collect();
				
				// CurrentData is a dependency property, so it must be set on the UI thread that
				// owns the window.
				App.PostOnUISyncContext((object state2) => {
					CurrentData = newData;
					RestartRefreshTimer();
				});
			}));
		}

		/// <summary>
		/// Arms the next poll on the UI thread. A refresh queued before this one may have armed a
		/// timer already, so that one is disposed and only one chain of polls runs.
		/// </summary>
		private void RestartRefreshTimer()
		{
			if (refreshTimer != null) {
				refreshTimer.Dispose();
			}
			refreshTimer = new Utility.SingleFireTimer(5, Refresh);
			refreshTimer.Start();
		}

		/// <summary>
		/// Clicking the same column toggles the direction, and clicking a new column starts at
		/// Ascending. The padding header to the right of the columns is ignored. The timestamp
		/// column sorts by rowid, and a column not listed here keeps the previous sort key.
		/// </summary>
		private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e) {
			GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
			if (headerClicked == null) {
				return;
			}
			
			GridViewColumn column = headerClicked.Column;
			if (headerClicked.Role != GridViewColumnHeaderRole.Padding) {
				if (column != _lastColumnClicked) {
					_lastDirection = ListSortDirection.Ascending;
					_lastColumnClicked = column;
				} else if (_lastDirection == ListSortDirection.Ascending) {
					_lastDirection = ListSortDirection.Descending;
				} else {
					_lastDirection = ListSortDirection.Ascending;
				}
				
				if (column == timestampColumn) {
					sortKey = "rowid";
				} else if (column == contextColumn) {
					sortKey = "context";
				} else if (column == levelColumn) {
					sortKey = "level";
				} else if (column == messageColumn) {
					sortKey = "message";
				}
				Refresh(null, null);
			}
		}

		/// <summary>
		/// The combo item's Tag holds the level number, which is saved to settings and read by the
		/// next query.
		/// </summary>
		private void logLevelPopup_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ComboBoxItem item = logLevelPopup.SelectedItem as ComboBoxItem;
			if (item == null) {
				return;
			}
			
			Properties.Settings.Default.ServerLogLevel = Convert.ToInt32(item.Tag);
			Properties.Settings.Default.Save();
			
			Refresh(null, null);
		}
		
		/// <summary>
		/// When the server is running, it is first asked to vacuum the log, and the archive is
		/// written in that action's completion handler. Otherwise the archive is written at once.
		/// Database files that do not exist are left out of the zip.
		/// </summary>
		private void saveButton_Click(object sender, RoutedEventArgs e)
		{
			Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
			dlg.FileName = "servetome_server_log";
			dlg.DefaultExt = ".zip";
			dlg.Filter = "ZIP Archives (.zip)|*.zip";

			Nullable<bool> result = dlg.ShowDialog();
			if (result == true) {
				Server.Connection.Connection.CompletionHandler writeArchive = (action, error) => {
					using (Utility.FileZipper zipper = new Utility.FileZipper(dlg.FileName, FileMode.Create)) {
						List<string> optionalSqlite = new List<string>() { Server.Proxy.Defaults.LogFilePath(), Server.Proxy.Defaults.MetadataPath() };
						foreach (string path in optionalSqlite) {
							foreach (string suffix in SqliteDatabaseSuffixes()) {
								string file = path + suffix;
								if (File.Exists(file)) {
									zipper.AddFile(file);
								}
							}
						}
					}
					Refresh(null, null);
				};
				
				if (Server.Proxy.GlobalParent.Instance.ServerProxy.IsRunning) {
					new Server.Connection.Action(Server.Proxy.GlobalParent.Instance.ServerProxy, "vacuum_log", writeArchive);
				} else {
					writeArchive(null, null); // We don't need to vacuum the file in this case.
				}
			}
		}
		
		/// <summary>
		/// A zip is expanded into a new temporary folder, and the file that has the default log
		/// file's name is opened from it.
		/// </summary>
		private void openButton_Click(object sender, RoutedEventArgs e)
		{
			Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
			dlg.DefaultExt = ".zip";
			dlg.Filter = "ServeToMe Log Files (.zip, .sqlite)|*.zip;*.sqlite";

			Nullable<bool> result = dlg.ShowDialog();
			if (result == true) {
				if (dlg.FileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)) {
					string containingFolder = Utility.UniqueTemporaryDirectory.NewPath("ServeToMeLogFile");
					using (Utility.FileZipper zipper = new Utility.FileZipper(dlg.FileName, FileMode.Open)) {
						zipper.Expand(containingFolder);
					}
					OpenLogFile(System.IO.Path.Combine(containingFolder, System.IO.Path.GetFileName(Server.Proxy.Defaults.LogFilePath())));
				} else {
					OpenLogFile(dlg.FileName); // Presume it's an sqlite file
				}
			}
		}
		
		/// <summary>
		/// When another file is being viewed, the first click only switches back to the server log.
		/// When the server is running, it clears the log itself. Otherwise the connection is
		/// closed, the three database files are deleted and the path is reopened.
		/// </summary>
		private void clearButton_Click(object sender, RoutedEventArgs e)
		{
			if (sqlitePath == null || !sqlitePath.Equals(Server.Proxy.Defaults.LogFilePath())) {
				// Show the server log
				OpenLogFile(Server.Proxy.Defaults.LogFilePath());
				return;
			}
			
			if (Server.Proxy.GlobalParent.Instance.ServerProxy.IsRunning) {
				new Server.Connection.Action(Server.Proxy.GlobalParent.Instance.ServerProxy, "clear_log", (action, error) => {
					if (error != null) {
						MessageBox.Show(string.Format(ServeToMe.Resources.STMLogWindowController.Action____failed_with_error___, ((Server.Connection.Action)action).Verb), error.Message);
					}
				});
			} else {
				if (db != null) {
					// The connection is closed before the deletes so the files are not held open.
					db.Close();
				}
				db = null;
				
				foreach (string suffix in SqliteDatabaseSuffixes()) {
					string file = Server.Proxy.Defaults.LogFilePath() + suffix;
					if (File.Exists(file)) {
						try {
							// Failed deletes are ignored, and the path is reopened regardless.
							File.Delete(file);
						} catch (Exception) {}
					}
				}
				
				OpenLogFile(sqlitePath);
			}
		}
		
		private void searchField_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			Refresh(null, null);
		}

		private void searchField_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return) {
				Refresh(null, null);
			}
		}

		/// <summary>
		/// Only stores the text; the query runs on Return or when the field loses focus.
		/// </summary>
		private void searchField_TextChanged(object sender, TextChangedEventArgs e)
		{
			searchValue = searchField.Text;
		}
		
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			refreshTimer.Dispose();
			refreshTimer = null;
			// Closing the connection releases the database file.
			if (db != null) {
				db.Close();
				db = null;
			}
		}
		
		/// <summary>
		/// One displayed log entry: display strings plus the entry's rowid.
		/// </summary>
		private class Row
		{
			public string timestamp { get; set; }
			public string level { get; set; }
			public string context { get; set; }
			public string message { get; set; }
			public ulong id { get; set; }
		}
	}
	
}
