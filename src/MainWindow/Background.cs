/*
 * Background user control whose constructor only loads its XAML-defined content.
 */
namespace ServeToMe.MainWindow {
    using System.Windows;
    using System.Windows.Controls;
    
    
    /// <summary>
    /// Background
    /// </summary>
    public partial class Background : System.Windows.Controls.UserControl {
        
        public Background() {
            this.InitializeComponent();
        }
    }
}
