using System;
using System.Threading;
using System.Windows;

namespace ServeToMe.MainWindow
{
	/// <summary>
	/// Interaction logic for ProgressWindow.xaml
	/// </summary>
	public partial class ProgressWindow : Window
	{
		public ProgressWindow()
		{
			this.InitializeComponent();
		}
		
		public delegate void ProgressWindowDelegate();
		
		/// <summary>
		/// Blocks the caller in a modal dialog until aDelegate finishes on a pool thread. The close
		/// is posted to the UI thread, and ShowDialog is already pumping messages by the time that
		/// post is handled. An exception from aDelegate still closes the window and is then thrown
		/// to the caller.
		/// </summary>
		public static void ShowProgressWindow(string label, ProgressWindowDelegate aDelegate)
		{
			ProgressWindow window = new ProgressWindow();
			window.label.Content = label;
			Exception delegateError = null;
			ThreadPool.QueueUserWorkItem((state) => {
				try {
					aDelegate.Invoke();
				} catch (Exception ex) {
					delegateError = ex;
				}
				App.PostOnUISyncContext((state2) => { window.Close(); });
			});
			try {
				window.ShowDialog();
			} catch (InvalidOperationException) {
				// The window is probably shown modally already, so just ignore this attempt
			}
			if (delegateError != null) {
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(delegateError).Throw();
			}
		}
	}
}
