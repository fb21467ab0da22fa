using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;

using ServeToMe.Utility;
using ServeToMe.Server.Proxy;
using ServeToMe.Server.Data;

namespace ServeToMe.MainWindow
{
	/// <summary>
	/// Interaction logic for UsernameAndPasswordWindow.xaml
	/// </summary>
	
	public partial class UsernameAndPasswordWindow : Window
	{
		/// <summary>
		/// A null username is treated as empty, which means a new user is being created.
		/// </summary>
		public UsernameAndPasswordWindow (string existingUsername)
		{
			originalUsername = existingUsername;
			if (originalUsername == null)
			{
				originalUsername = "";
			}
			
			InitializeComponent ();
			
			usernameField.Text = originalUsername;
			if (usernameField.Text != "")
			{
				usernameField.SelectAll ();
				// Placeholder only; the real password is never loaded, and it is cleared as soon
				// as the field takes focus.
				passwordField.Password = "12345678";
			}
			// Starts disabled when editing, because nothing has changed until the password field
			// is focused.
			applyButton.IsEnabled = CanApply;
		}
		
		void cancelButton_Click (object sender, RoutedEventArgs e)
		{
			Close ();
		}

		void applyButton_Click (object sender, RoutedEventArgs e)
		{
			if (!CanApply)
			{
				return;
			}
			
			// Reserved internal account names are refused even though CanApply passed.
			if (usernameField.Text == Settings.username_guest ()
			 || usernameField.Text == Settings.username_upnp ()
			 || usernameField.Text == Settings.username_bypass ())
			{
				MessageBox.Show (string.Format(ServeToMe.Resources.STMUsernameAndPasswordWindowController.The_username______is_reserved_and_cannot_be_used_, this.usernameField.Text), ServeToMe.Resources.STMUsernameAndPasswordWindowController.Username_unavailable);
				return;
			}
			
			// Keep the old access settings if we're changing the password of an
			// existing user. If we're creating a new user, then just default to
			// no sources being allowed.
			
			bool newUserAccess = false;
			List<string> newUserExceptionFilePaths = new List<string> ();
			
			// Looked up before any removal, so a rename keeps the old user's access and exception
			// paths.
			Settings.User oldUser = ((GlobalParent.Instance.ServerProxy.Settings.users.Contains (originalUsername))) ? GlobalParent.Instance.ServerProxy.Settings.users [originalUsername] : null;
			if (oldUser != null)
			{
				newUserAccess = oldUser.defaultAccess;
				newUserExceptionFilePaths = new List<string> (oldUser.exceptionPaths);
			}
			
			// If the username has changed, then remove the user first.
			
			if (this.usernameField.Text != this.originalUsername && GlobalParent.Instance.ServerProxy.Settings.users.Contains (originalUsername))
			{
				// Must run before AddUser; otherwise the old name would stay alongside the new
				// one.
				GlobalParent.Instance.ServerProxy.Settings.RemoveUser (originalUsername);
			}
			
			// The AddUser method is smart, it will happily update an existing user.

			GlobalParent.Instance.ServerProxy.Settings.AddUser (this.usernameField.Text, this.passwordField.Password, newUserAccess, newUserExceptionFilePaths);
			// The window closes without checking whether AddUser succeeded.
			Close ();
		}
		
		bool CanApply
		{
			get
			{
				if (this.usernameField.Text == "")
				{
					return false;
				}
				
				// The same name with an untouched password means nothing changed, so Apply stays
				// disabled.
				if ((this.usernameField.Text == this.originalUsername) && (!passwordFieldHasReceivedFocus))
				{
					// This is unchanged success, but we want a disabled Apply button because they didn't change anything.
					return false;
				}
				
				// Renaming onto an existing user is blocked so that account is not overwritten.
				if ((this.usernameField.Text != this.originalUsername) && GlobalParent.Instance.ServerProxy.Settings.users.Contains(this.usernameField.Text))
				{
					// They're trying to change to a name that already exists.
					return false;
				}
				
				return true;
			}
		}
			
		// The existing password isn't available to this window. To indicate that
		// you don't have to type a new password unless you want to, we fill in
		// the password field with "12345678". Don't take this as an indication
		// that your shiny new passwords are only 8 characters long.
		
		// We want to ensure that you *do* type a new password if you want to change it, 
		// so as soon as you give the field keyboard focus, we clear it and disable
		// the Apply button until it's filled in again.
		
		void passwordField_GotKeyboardFocus (object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			// Clearing on focus forces a deliberate entry; an empty password is still accepted by
			// CanApply.
			passwordField.Password = "";
			passwordFieldHasReceivedFocus = true;
			applyButton.IsEnabled = CanApply;
		}
		
		void usernameField_KeyDown (object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Skip to the password field when the user hits the Enter key
			
			if (e.Key == Key.Return)
			{
				passwordField.Focus ();
			}
		}
		
		void passwordField_KeyDown (object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == Key.Return && CanApply)
			{
				// Enter applies only when CanApply holds; the null arguments are never read.
				applyButton_Click (null, null);
			}
		}
		
		void usernameField_TextChanged (object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			applyButton.IsEnabled = CanApply;
		}
		
		// An empty originalUsername indicates that we're creating a new user.
		
		string originalUsername;
		bool passwordFieldHasReceivedFocus;
	}
}
