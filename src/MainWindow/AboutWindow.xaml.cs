using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using ServeToMe.Utility;

namespace ServeToMe.MainWindow
{
	/// <summary>
	/// Interaction logic for AboutWindow.xaml
	/// </summary>
	public partial class AboutWindow : Window
	{
		public AboutWindow()
		{
			InitializeComponent();
		}
		
		public string ServeToMeVersion
		{
			get {
				return string.Format("{0} {1}", ServeToMe.Resources.STMMainWindow._1_title, FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion);
			}
		}
		
		public string ServeToMeCopyright
		{
			get {
                return FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).LegalCopyright;
            }
		}
		
		public System.Windows.Media.Imaging.BitmapSource ServeToMeIcon
		{
            get {
                return Properties.Resources.ServeToMe.ToBitmapSource();
            }
        }

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			string rtfText = ServeToMe.Resources.Credits.CreditsRTF;
			
			// The RTF text is encoded as code page 1252 bytes, because TextRange.Load reads RTF
			// from a stream.
			MemoryStream styleStream = new MemoryStream(Encoding.GetEncoding(1252).GetBytes(rtfText));
			TextRange textRange = new TextRange(credits.Document.ContentStart, credits.Document.ContentEnd);
			textRange.Load(styleStream, DataFormats.Rtf);
			
			// Hyperlinks exist only after the RTF has been loaded, so they are subscribed
			// afterwards.
			Utility.FlowDocumentLinkHandler.SubscribeToAllHyperlinks(credits.Document);
		}
	}
}
