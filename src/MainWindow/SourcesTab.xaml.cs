/*
 * Code-behind for the media sources tab, which edits the source list held in the server settings.
 * Drag-and-drop reordering and the remove button both forward their changes to the settings model.
 * Each item of the add-source combo box opens a file or folder dialog, derives a display name
 * where needed and adds the source. Every add handler then resets the combo box selection through
 * a deferred, UI-posted callback so the same item can be chosen again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ServeToMe.Server.Data;
using static ServeToMe.Server.Data.Settings;
using Microsoft.Win32;
using System.Diagnostics;
using WPF.JoshSmith.ServiceProviders.UI;
using System.IO;
using ServeToMe.Utility;

namespace ServeToMe.MainWindow
{
    public partial class SourcesTab : System.Windows.Controls.UserControl
    {
        public SourcesTab()
        {
            InitializeComponent();

            // The drag-drop manager handles dragging within the list view; on drop, the move is
            // applied to the settings by old and new index rather than to the list itself.
            var itemDragger = new ListViewDragDropManager<Server.Data.Settings.Source>(sourcesList);
            itemDragger.ProcessDrop += dragDropManager_ProcessDrop;
        }

        void dragDropManager_ProcessDrop(object sender, ProcessDropEventArgs<Server.Data.Settings.Source> e)
        {
            App.Instance.ServerProxy.Settings.MoveSource( e.OldIndex, e.NewIndex );
        }

        private void removeButton_Click(object sender, RoutedEventArgs e)
        {
            // Remove all the selected sources from the main list.
            List<Server.Data.Settings.Source> toDelete = new List<Source>();
            foreach (Server.Data.Settings.Source source in sourcesList.SelectedItems)
            {
                toDelete.Add(source);
            }

            foreach (Server.Data.Settings.Source source in toDelete)
            {
                App.Instance.ServerProxy.Settings.RemoveSource(source);
            }
        }

        /// <summary>
        /// Selected events on combo box items fire only when an item becomes selected, so an item
        /// left selected could not be picked twice. The timer runs the reset later, outside the
        /// current handler, and its elapsed callback posts the change to the UI synchronization
        /// context before touching the control.
        /// </summary>
        void ClearTheAddSourceSelection()
        {
            new SingleFireTimer(0.1, delegate(object source, System.Timers.ElapsedEventArgs x)
            {
                App.PostOnUISyncContext( delegate(object state) 
                    { addSourceComboBox.SelectedIndex = -1; } );
            }).Start();
        }

        private void AddFolder_Selected(object sender, RoutedEventArgs e)
        {
           var folderDialog = new System.Windows.Forms.FolderBrowserDialog();
           var result = folderDialog.ShowDialog();
           if (result == System.Windows.Forms.DialogResult.OK)
           {
               var folder = folderDialog.SelectedPath;
               App.Instance.ServerProxy.Settings.AddFolder(folder, null);
           }
           // Runs whether the dialog was accepted or cancelled.
           ClearTheAddSourceSelection();
        }

        private void AddPlaylistFile_Selected(object sender, RoutedEventArgs e)
        {
           var openFileDialog = new OpenFileDialog();
           openFileDialog.Filter = "Playlist Files (.m3u, .m3u8, .wpl)|*.m3u;*.m3u8;*.wpl";
           bool? result = openFileDialog.ShowDialog();
           if (result == true)
           {
               var fileName = openFileDialog.FileName;
               App.Instance.ServerProxy.Settings.AddPlaylistFile(fileName, null);
           }
           ClearTheAddSourceSelection();
        }

        private void AddITunesLibrary_Selected(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "iTunes Library XML (.xml)|*.xml";
            bool? result = openFileDialog.ShowDialog();
            if (result == true)
            {
                var fileName = openFileDialog.FileName;
                // Name the source after the folder name it comes from.
                var name = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(openFileDialog.FileName));
                App.Instance.ServerProxy.Settings.AddITunesLibrary(fileName, name);
            }
            ClearTheAddSourceSelection();
        }

        private void AddIPhotoLibrary_Selected(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Apple Photos .photoslibrary/database|Library.apdb|iPhoto AlbumData/ApertureData (.xml)|*.xml";
            bool? result = openFileDialog.ShowDialog();
            if (result == true)
            {
                var folder = Path.GetDirectoryName(openFileDialog.FileName);
                string name = Path.GetFileName(folder);
                // When the chosen file sits in a folder named database, compared
                // case-insensitively, the name comes from the folder above it. So
                // X.photoslibrary\database\Library.apdb gives X.photoslibrary, while
                // Pics\AlbumData.xml gives Pics; the full file path is still what gets added.
                if (String.Compare(name, "database", true) == 0)
                {
                    folder = Path.GetDirectoryName(folder);
                    name = Path.GetFileName(folder);
                }
                App.Instance.ServerProxy.Settings.AddIPhotoLibrary(openFileDialog.FileName, name);
            }
            ClearTheAddSourceSelection();
        }

        // On a key press of return in the text for the name of the source, commit the change to the model.
        private void sourceNameTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ((TextBox)sender).GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start( Properties.Resources.STMSupportURLMediaSources );
        }
    }
}
