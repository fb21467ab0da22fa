/*
 * Code-behind for the users tab. Add, change-password and double-click open a username and
 * password window, and delete removes the selected user from the settings. A user's access to each
 * source is its default access flag inverted by that user's list of exception paths. SourceAllowed
 * exposes one user and source pair as a toggle and is rebuilt each time a row's exceptions popup
 * opens. Two check boxes add or remove the accounts named by username_guest and username_upnp.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ServeToMe.Server.Data;
using static ServeToMe.Server.Data.Settings;
using ServeToMe.Utility;

namespace ServeToMe.MainWindow
{
    public partial class UsersTab : System.Windows.Controls.UserControl
    {
        public UsersTab()
        {
            InitializeComponent();
        }

        private void addUserButton_Click(object sender, RoutedEventArgs e)
        {
            // A null name opens the window for a new user; the other handlers pass the selected
            // user's name.
            UsernameAndPasswordWindow ap = new UsernameAndPasswordWindow( null );
            ap.Show();
        }

        private void changePasswordButton_Click(object sender, RoutedEventArgs e)
        {
            User user = (User) usersList.SelectedItem;
            if (user == null) return;
             
            UsernameAndPasswordWindow ap = new UsernameAndPasswordWindow( user.name );
            ap.Show();
        }

        private void deleteUserButton_Click(object sender, RoutedEventArgs e)
        {
            User user = (User)usersList.SelectedItem;
            if (user == null) return;

            App.Instance.ServerProxy.Settings.RemoveUser(user.name);
        }

        public class SourceAllowed : DataNotifying
        {
            User _user;
            Source _source;
            public SourceAllowed(User user, Source source)
            {
                _user = user;
                _source = source;
            }

            public Boolean Selected
            {
                get
                {
                    // Selected is the default access flag inverted by the exception list: with
                    // default access true, a listed path gives false; with it false, a listed path
                    // gives true.
                    Boolean result = _user.exceptionPaths.Contains(_source.path);
                    if (_user.defaultAccess == true)
                    {
                        return !result;
                    }
                    else
                    {
                        return result;
                    }
                }
                set
                {
                    // The assigned value is not read: each set toggles the path's membership,
                    // which always flips Selected. The only caller here assigns the negation, so
                    // the outcome matches.
                    if (_user.exceptionPaths.Contains(_source.path) == true)
                    {
                        _user.exceptionPaths.Remove(_source.path);
                    }
                    else
                    {
                        _user.exceptionPaths.Add(_source.path);
                    }

                    NotifyPropertyChanged("Selected");
                }
            }

            public String Name { get { return _source.name; } }
            public String Path { get { return _source.path; } }
        }

        private void userRowExceptionsComboBox_DropDownOpened(object sender, EventArgs e)
        {
            var combobox = (PopupButton)sender;
            User user = (User)combobox.DataContext;

            // Items are rebuilt from the current sources at each opening, so added or removed
            // sources appear; clearing first keeps old items from piling up.
            combobox.Items.Clear();
            foreach (Source source in App.Instance.ServerProxy.Settings.sources)
            {
                combobox.Items.Add(new SourceAllowed(user,source));
            }
        }

        /// <summary>
        /// Holds each default-access combo box that has already raised its first SelectionChanged.
        /// </summary>
        List<ComboBox> initializedComboBoxes;
        private void userRowDefaultComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initializedComboBoxes == null)
            {
                // Don't clear the restrictions from a user at initialization.
                initializedComboBoxes = new List<ComboBox>();
            }

            ComboBox comboBox = (ComboBox) sender;
            // The first change for each combo box is recorded and skipped here, because it is the
            // one raised as the initial value is set, so stored exceptions survive loading. Later
            // changes clear the exceptions, because flipping default access would otherwise invert
            // the access to every source.
            if (!initializedComboBoxes.Contains(comboBox))
            {
                initializedComboBoxes.Add(comboBox);
                return;
            }

            var user = comboBox.DataContext as User;
            if (user == null) return;
            user.exceptionPaths.Clear();
        }

        private void usersList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            User user = (User)usersList.SelectedItem;
            if (user == null)
            {
                return;
            }

            UsernameAndPasswordWindow ap = new UsernameAndPasswordWindow(user.name);
            ap.Show();
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start( Properties.Resources.STMSupportURLUserSettings );
        }

        private void userRowExceptionsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var combobox = (PopupButton)sender;
            if (combobox.SelectedIndex == -1) return;
            // Guards against no selection, including the reset below re-entering this handler with
            // -1.
            if (combobox.SelectedIndex >= combobox.Items.Count) return;

            var option = (SourceAllowed)combobox.Items[combobox.SelectedIndex];
            option.Selected = !option.Selected;
            combobox.DataContext = combobox.DataContext;
            // Resetting to -1 lets the same source be picked again to toggle it back.
            combobox.SelectedIndex = -1;
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            var checkbox = sender as CheckBox;
            if (checkbox == null) return;
            var tag = checkbox.Tag as string;
            if (tag == null) return;

            // Each check box toggles its account by presence: an existing account is removed and a
            // missing one is added with an empty exception list. A tag matching neither name does
            // nothing.
            if (tag == Settings.username_guest())
            {
                if (App.Instance.ServerProxy.Settings.users.Contains(Settings.username_guest()))
                {
                    App.Instance.ServerProxy.Settings.RemoveUser(Settings.username_guest());
                }
                else
                {
                    App.Instance.ServerProxy.Settings.AddUser(Settings.username_guest(), null, true, new List<string>());
                }
            }
            else
            if (tag == Settings.username_upnp())
            {
                if (App.Instance.ServerProxy.Settings.users.Contains(Settings.username_upnp()))
                {
                    App.Instance.ServerProxy.Settings.RemoveUser(Settings.username_upnp());
                }
                else
                {
                    App.Instance.ServerProxy.Settings.AddUser(Settings.username_upnp(), null, true, new List<string>());
                }
            }
        }

    }
}
