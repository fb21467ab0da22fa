/*
 * Code-behind for the external connections tab: buttons open a support address and a diagnostics
 * window, and the port box passes its text to the bound setting only when that text converts to a
 * 16-bit unsigned number.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ServeToMe.MainWindow
{
    public partial class ExternalTab : System.Windows.Controls.UserControl
    {
        public ExternalTab()
        {
            InitializeComponent();
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start( Properties.Resources.STMSupportURLExternalConnections );
        }

        private void serverTestsButton_Click(object sender, RoutedEventArgs e)
        {
            Diagnostics.DiagnosticsWindow tw = new Diagnostics.DiagnosticsWindow();
            tw.Show();
        }

        private void assumedExternalTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Empty text is skipped. ToUInt16 throws on non-digits or on values above 65535,
                // such as 70000, and the catch then restores the stored port. Restoring it raises
                // this handler again, this time with valid text.
                if ( assumedExternalTextBox.Text.Length > 0 )
                {
                    System.Convert.ToUInt16( assumedExternalTextBox.Text );
                    assumedExternalTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                }
            }
            catch (Exception)
            {
                assumedExternalTextBox.Text = Server.Proxy.GlobalParent.Instance.ServerProxy.Settings.assumed_external_port.ToString();
                assumedExternalTextBox.SelectAll();
            }
        }
    }
}
