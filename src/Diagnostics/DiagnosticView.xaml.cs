/*
 * Shows one diagnostic row: a plain section heading, a shaded information block, or a check that
 * runs a supplied block and shows whether it passed, warned or failed. RunBlock runs the block,
 * usually off the UI thread. The block reports through the three Set methods, which record the
 * result in state at once and post the icon and text changes to the UI context. Clicking a check
 * toggles IsSelected, which swaps the heading brush, and then asks the hosting DiagnosticsWindow
 * to collapse the other rows and redo the layout from each row's DesiredHeight.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using System.ServiceProcess;

using ServeToMe.Resources;
using ServeToMe.Server.Data;
using ServeToMe.Utility;
using ServeToMe.Properties;

namespace ServeToMe.Diagnostics
{
    public partial class DiagnosticView : UserControl
    {
        /// <summary>
        /// Row heights in pixels: a heading is 6 taller than a collapsed check (42 + 6 = 48), and a
        /// selected check grows to 165.
        /// </summary>
        const double collapsedHeight = 42.0;
        const double titleHeight = collapsedHeight + 6.0;
        const double expandedHeight = 165.0;
        
        string state; // should be equal to Enum state from TristateIcon
        string supportURL;

        // block that updates its text box and own visual state enumeration
        public delegate void DiagnosticBlock(DiagnosticView view);
        DiagnosticBlock block;

        bool _isSelected;
        /// <summary>
        /// Holds the brush that is not currently shown. It starts null, so the first selection
        /// clears the heading background and keeps the original brush for when the row is
        /// deselected.
        /// </summary>
        Brush labelContentSwappedBrush;

        double desiredHeight;

        public DiagnosticView(string title)
        {
            // error/warning/block-free view that is simply a non-selectable combined title + message
            // for separating off regions within bigger diagnostic areas
            
            InitializeComponent();

            labelContent.Background = null;
            allContent.Background = null;

            helpButton.Visibility = System.Windows.Visibility.Hidden;
            // With the scroll viewer hidden, the mouse handler returns early, so heading and
            // information views can never be selected.
            scrollViewer.Visibility = System.Windows.Visibility.Hidden;

            label.Text = title;
            // Headings use a font 3 points larger, a 12 pixel left margin and 4 extra pixels at
            // the top.
            label.FontSize += 3;
            label.Margin = new Thickness(12, label.Margin.Top + 4, label.Margin.Right, label.Margin.Bottom);

            desiredHeight = titleHeight;
            state = (string)resultIcon.Content;
        }

        public DiagnosticView(string title, double infoHeight)
        {
            // error/warning/block-free view that is simply a non-selectable combined title + message
            // for separating off regions within bigger diagnostic areas
            
            InitializeComponent();

            labelContent.Background = new SolidColorBrush(Color.FromScRgb(1, 0.6f, 0.6f, 0.6f));

            helpButton.Visibility = System.Windows.Visibility.Hidden;
            scrollViewer.Visibility = System.Windows.Visibility.Hidden;

            label.Text = title;

            desiredHeight = infoHeight;
            // The shaded label grows by the extra height; for 140 that is 140 - 42 = 98 pixels.
            labelContent.Height += (infoHeight - collapsedHeight);
            state = (string)resultIcon.Content;
        }

        public DiagnosticView(string title, string aSupportURL, DiagnosticBlock aBlock)
        {
            InitializeComponent();

            label.Text = title;
            
            desiredHeight = collapsedHeight;

            block = aBlock;

            // The icon's initial content is the starting state that RunBlock checks if the block
            // reports nothing.
            state = (string)resultIcon.Content;

            supportURL = aSupportURL;
        }

        public void SetSuccessWithMessage(string message)
        {
            state = "success";
            // The state is copied so that the posted delegate shows this result even if state
            // changes before the UI thread runs it. State itself is set at once, so RunBlock can
            // read it as soon as the block returns.
            string temp = state;
            App.PostOnUISyncContext(delegate(object state1)
            {
                resultIcon.Content = temp;
                // The current title is formatted into the localized yes template.
                label.Text = string.Format(STMDiagnosticViewController.___Yes_, label.Text);
                
                textBlock.Text = message;
            });
        }

        public void SetWarningWithMessage(string message)
        {
            state = "warning";
            string temp = state;
            App.PostOnUISyncContext(delegate(object state1)
            {
                resultIcon.Content = temp;
                textBlock.Text = message;
            });
        }

        public void SetFailureWithMessage(string message)
        {
            state = "failure";
            string temp = state;
            App.PostOnUISyncContext(delegate(object state1)
            {
                resultIcon.Content = temp;
                label.Text = string.Format(STMDiagnosticViewController.___No_, label.Text);
                textBlock.Text = message;
            });

        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Setting the same value returns early, so the brush swap stays in step with the
                // selection.
                if (_isSelected == value) return;

                // perform swap on background brush
                System.Windows.Media.Brush temp = labelContent.Background;
                labelContent.Background = labelContentSwappedBrush;
                labelContentSwappedBrush = temp;

                _isSelected = value;
            }
        }
        
        public bool RunBlock()
        {
            // Heading and information views have no block and count as passed, so the run
            // continues past them.
            if (block == null) return true;

            App.PostOnUISyncContext(delegate(object state1)
            {
                resultIcon.Content = "spinner";
            });

            try
            {
                // run the pass/warning/fail-determining block
                block(this);
            }
            catch (Exception ex)
            {
                // An exception thrown by the block becomes a failure that shows the exception's
                // message.
                SetFailureWithMessage(ex.Message);
            }
            
            // If the block reported nothing, state still holds the icon's initial content; when
            // that is empty, the row is marked failed with no message. Success and warning return
            // true. Any other value returns false, which stops the run in DiagnosticsWindow.
            if (state.Equals(""))
            {
                SetFailureWithMessage("");
                return false;
            }
            else if (state.Equals("success") || state.Equals("warning")) return true;
            else return false;
        }

        public double DesiredHeight
        {
            get
            {

                // While the row is selected it always uses the expanded height, whatever height it
                // was built with.
                if (IsSelected) return expandedHeight;
                return desiredHeight;

            }
        }

        void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the support address through the shell; the help button is hidden on heading
            // and information views.
            Process.Start(supportURL);
        }

        void labelContent_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // ignore toggle if no content
            if (scrollViewer.Visibility == Visibility.Hidden) return;

            IsSelected = !IsSelected;

            // The relayout happens only when the host window is a DiagnosticsWindow; in any other
            // host the click just swaps the brush.
            var diagnosticsWindow = Window.GetWindow(this) as DiagnosticsWindow;
            if (diagnosticsWindow != null)
            {
                diagnosticsWindow.RelayoutAfterViewSelection(this);
            }
        }
    }
}
