/*
 * Drives the main settings window: it keeps the local address popup and port label in step with
 * the server proxy's status and the machine's network interfaces, reports server exits, and
 * handles menu, tab and close events. On load it registers path observers so that changes to
 * settings, status, network interfaces, the exit error and the proxy object itself each re-run the
 * matching update; interface changes are first posted through the proxy's sync context. A popup
 * rebuild calls LocalAddresses, then AddressSelectionContextFromAddresses, then adds items per
 * interface while UpdateSelection picks one through a shared selection context. The
 * updatingLocalAddressPopup flag brackets each rebuild so the selection handler saves user
 * settings only for picks made by the user. A second namespace holds TristateIcon, a Button that
 * uses its own type as its default style key.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using ServeToMe.Utility;
using ServeToMe.Server.Data;
using ServeToMe.Server.Proxy;
using Microsoft.Win32;
using AppLimit.NetSparkle;

namespace ServeToMe.MainWindow {
    public partial class MainWindow : Window {

        /// <summary>
        /// Update checker built from the appcast URL resource; the constructor, the Sparkle
        /// property and the updates menu handler all use this one instance.
        /// </summary>
        private Sparkle _sparkle = new Sparkle(
            ServeToMe.Properties.Resources.sparkleUrl);
        public Sparkle Sparkle
        {
            get { return _sparkle; }
        }

        public MainWindow() {
            // Starts the library's recurring update check with a seven-day interval before the
            // XAML components are built.
            _sparkle.StartLoop(true, TimeSpan.FromDays(7));
            InitializeComponent();
        }

        private const string NonAddressItem = "-1";     // Used as tag for non-addresses.
        private const string HostnameItem = "-2";       // Used as tag for hostname item.

        private bool updatingLocalAddressPopup = false; // Used to prevent popup from
                                                        // inappropriately changing setting

        /// <summary>
        /// Sorts adapter names by the interface index of their network interfaces.
        /// </summary>
        List<string> ListBySortingAsNumericStrings(IEnumerable<string> collection)
        {
            // Copies the input so the caller's collection is never reordered.
            var mutableCollection = new List<string>(collection);
            // Snapshot of interfaces keyed by adapter name; it supplies the InterfaceIndex that
            // orders the names.
            var cache = ServeToMe.UserSystem.NetworkMonitoring.Instance.NetworkInterfacesByAdapterName;
            // Comparison by each adapter's interface index, ascending. A name missing from the
            // cache throws; the catch then treats the pair as equal instead of failing the whole
            // sort.
            mutableCollection.Sort((firstName, secondName) =>
                {
                    int result;
                    try {
                        // Reading the first index before comparing means a missing first name also
                        // lands in the catch.
                        result = cache[firstName].InterfaceIndex;
                        result = result.CompareTo(cache[secondName].InterfaceIndex);
                    } catch {
                        result = 0;
                    }
                    return result;
                });
            return mutableCollection;
        }

        /// <summary>
        /// Picks one address string for an adapter, or null; LocalAddresses swaps implementations
        /// depending on where addresses come from.
        /// </summary>
        delegate string AddressForAdapterName(string name);

        /// <summary>
        /// One row of the popup: an adapter name with at most one IPv4 and one IPv6 address, either
        /// of which may be null.
        /// </summary>
        class LocalAddress {
            public string interfaceName = null;
            public string ipv4String = null;
            public string ipv6String = null;
        }

        /// <summary>
        /// Shared state for one popup rebuild. The three selected flags record which rule in
        /// UpdateSelection has already chosen an item, so later interfaces can only override a
        /// weaker choice.
        /// </summary>
        class LocalAddressSelectionContext {
            public string userPreferredInterfaceName = null;
            public bool userPrefersIpv6 = false;
            public string defaultInterfaceName = null;
            public bool selectedAny = false;
            public bool selectedDefault = false;
            public bool selectedUser = false;
        };

        /// <summary>
        /// Builds the address list from the server status first, falling back to the local
        /// interface snapshot when the status reports no adapters at all.
        /// </summary>
        List<LocalAddress> LocalAddresses() {
            ServerProxy serverProxy = GlobalParent.Instance.ServerProxy;
            Dictionary<string, object> ipv4Addresses = serverProxy.Status.IPv4AddressesByAdapterName;
            Dictionary<string, object> ipv6Addresses = serverProxy.Status.IPv6AddressesByAdapterName;
            // A set, so an adapter reported with both IPv4 and IPv6 addresses appears only once.
            var adapterNames = new HashSet<string>();
            if (ipv4Addresses != null) {
                adapterNames.UnionWith(ipv4Addresses.Keys);
            }
            if (ipv6Addresses != null) {
                adapterNames.UnionWith(ipv6Addresses.Keys);
            }
            var orderedAdapterNames = ListBySortingAsNumericStrings(adapterNames);
            // Takes only the first address in each adapter's list; any others never reach the
            // popup.
            AddressForAdapterName selectIpv4 = (string adapterName) =>
            {
                List<object> addresses = PlistValue<List<object>>.OrDefault(ipv4Addresses, adapterName);
                if (addresses != null && addresses.Count > 0) {
                    return (addresses[0] as string);
                }
                return null;
            };
            AddressForAdapterName selectIpv6 = (string adapterName) => {
                List<object> addresses = PlistValue<List<object>>.OrDefault(ipv6Addresses, adapterName);
                if (addresses != null && addresses.Count > 0) {
                    return (addresses[0] as string);
                }
                return null;
            };

            // No adapter names in the server status (both dictionaries null or empty), so names
            // and addresses come from the local network monitor instead.
            if (orderedAdapterNames.Count == 0) {
                var interfacesByName = ServeToMe.UserSystem.NetworkMonitoring.Instance.NetworkInterfacesByAdapterName;
                orderedAdapterNames = ListBySortingAsNumericStrings(interfacesByName.Keys);
                selectIpv4 = (string adapterName) => {
                    if (!interfacesByName.ContainsKey(adapterName)) { return null; }
                    return interfacesByName[adapterName].IPv4Address;
                };
                selectIpv6 = (string adapterName) => {
                    if (!interfacesByName.ContainsKey(adapterName)) { return null; }
                    return interfacesByName[adapterName].IPv6Address;
                };
            }
            List<LocalAddress> result = new List<LocalAddress>();
            foreach (string adapterName in orderedAdapterNames) {
                LocalAddress address = new LocalAddress();
                address.ipv4String = selectIpv4(adapterName);
                address.ipv6String = selectIpv6(adapterName);
                address.interfaceName = adapterName;
                // Adapters with neither address are dropped, so every returned entry has at least
                // one address to show.
                if (address.ipv4String != null || address.ipv6String != null) {
                    result.Add(address);
                }
            }

            return result;
        }

        void ApplyNotRunningStateToLocalAddressAndPort() {

            // With the server stopped the popup holds a single disabled "not available" item, and
            // the port label shows the same text.
            var notAvailableItem = new ComboBoxItem();
            notAvailableItem.Content = ServeToMe.Resources.STMMainWindowController.not_available;
            localAddressPopup.Items.Add(notAvailableItem);
            localAddressPopup.IsEnabled = false;
            // Opaque mid-gray (alpha first, then red, green, blue in scRGB) marks the disabled
            // state; UpdateLocalAddressAndPort restores white when running.
            localAddressPopup.Foreground = new SolidColorBrush(Color.FromScRgb(1.0F, 0.5F, 0.5F, 0.5F));
            localAddressPopup.SelectedItem = notAvailableItem;

            localPortLabel.Content = ServeToMe.Resources.STMMainWindowController.not_available;
            localPortLabel.Foreground = new SolidColorBrush(Color.FromScRgb(1.0F, 0.5F, 0.5F, 0.5F));
        }

        LocalAddressSelectionContext AddressSelectionContextFromAddresses(List<LocalAddress> addresses) {
            var result = new LocalAddressSelectionContext();
            // The user's saved interface name may also be the HostnameItem tag, which
            // UpdateLocalAddressAndPort checks separately.
            result.userPreferredInterfaceName = ServeToMe.Properties.Settings.Default.LocalAddressPreferredInterfaceName;
            result.userPrefersIpv6 = ServeToMe.Properties.Settings.Default.LocalAddressPreferIPv6;
            var adapterNames = new List<string>();
            foreach (LocalAddress addr in addresses) {
                adapterNames.Add(addr.interfaceName);
            }
            // Asks the network monitor which of the listed interfaces it prefers; its BsdName
            // becomes the default interface.
            var networkInterface = ServeToMe.UserSystem.NetworkMonitoring.Instance.PreferredInterfaceFromInterfaces(
                ServeToMe.UserSystem.NetworkMonitoring.Instance.NetworkInterfacesForNames(adapterNames));
            if (networkInterface != null) {
                result.defaultInterfaceName = networkInterface.BsdName;
            } else {
                // An empty name when no interface is preferred; UpdateSelection compares against
                // it.
                result.defaultInterfaceName = "";
            }
            // All three flags start false, so every rebuild begins with no item chosen.
            result.selectedAny = false;
            result.selectedDefault = false;
            result.selectedUser = false;
            return result;
        }

        /// <summary>
        /// Adds a disabled gray header and a selectable hostname item, returning the latter, or
        /// null when the host name lookup throws or yields null.
        /// </summary>
        ComboBoxItem AddHostnameItem() {
            // First item is hostname.
            try {
                string hostname = System.Net.Dns.GetHostName();
                if (hostname != null) {
                    // A name without the suffix gets it: "workpc" becomes "workpc.local", while
                    // "workpc.local" is left as is.
                    if (!hostname.EndsWith(".local")) {
                        hostname += ".local";
                    }
                    var nameMenuItem = new ComboBoxItem();
                    nameMenuItem.Content = ServeToMe.Resources.STMMainWindowController.Hostname;
                    nameMenuItem.Foreground = new SolidColorBrush(Color.FromScRgb(1.0F, 0.5F, 0.5F, 0.5F));
                    // The header carries the non-address tag and is disabled, so it can't be
                    // chosen as a preference.
                    nameMenuItem.Tag = NonAddressItem;
                    nameMenuItem.IsEnabled = false;
                    localAddressPopup.Items.Add(nameMenuItem);
                    var hostnameItem = new ComboBoxItem();
                    hostnameItem.Content = hostname;
                    hostnameItem.Foreground = new SolidColorBrush(Color.FromScRgb(1.0F, 0.0F, 0.0F, 0.0F));
                    // The hostname tag is what gets saved as the preferred interface name when the
                    // user picks this item.
                    hostnameItem.Tag = HostnameItem;
                    localAddressPopup.Items.Add(hostnameItem);
                    return hostnameItem;
                }
            } catch {}
            return null;
        }

        /// <summary>
        /// Adds a disabled gray header above an interface's addresses, using the localized name
        /// when present and BsdName otherwise.
        /// </summary>
        void AppendNameMenuItemForInterface(ServeToMe.UserSystem.NetworkInterface networkInterface) {
            // Interface has an address in it, so add the interface name first.
            var nameStr = networkInterface.LocalizedName != null ? networkInterface.LocalizedName : networkInterface.BsdName;
            var nameMenuItem = new ComboBoxItem();
            nameMenuItem.Content = nameStr;
            nameMenuItem.Foreground = new SolidColorBrush(Color.FromScRgb(1.0F, 0.5F, 0.5F, 0.5F));
            nameMenuItem.Tag = NonAddressItem;
            nameMenuItem.IsEnabled = false;
            localAddressPopup.Items.Add(nameMenuItem);
        }

        ComboBoxItem AddAddressItemToMenu(string title, ServeToMe.UserSystem.NetworkInterface networkInterface) {
            var addressMenuItem = new ComboBoxItem();
            addressMenuItem.Content = title;
            addressMenuItem.Foreground = new SolidColorBrush(Color.FromScRgb(1.0F, 0.0F, 0.0F, 0.0F));
            // The tag is the interface's BsdName; the selection handler saves it as the preferred
            // interface, so both address items of one interface share a tag.
            addressMenuItem.Tag = networkInterface.BsdName;
            localAddressPopup.Items.Add(addressMenuItem);
            return addressMenuItem;
        }

        /// <summary>
        /// Chooses a popup item for one interface in priority order: the user's saved interface,
        /// then the default interface, then any interface with a non-empty name. Because interfaces
        /// come in index order, a later match of a stronger rule replaces an earlier weaker pick:
        /// with interfaces A, B (default) and C (user's), A is picked as any, B replaces it, and C
        /// replaces B and locks the choice.
        /// </summary>
        void UpdateSelection(LocalAddressSelectionContext selectionContext, ServeToMe.UserSystem.NetworkInterface networkInterface,
                             ComboBoxItem ipv4Item, ComboBoxItem ipv6Item) {
            if (ipv4Item != null || ipv6Item != null) {
                // Once the user's choice is made, nothing else in this rebuild can replace it.
                if (!selectionContext.selectedUser) {
                    if (selectionContext.userPreferredInterfaceName == networkInterface.BsdName) {
                        // IPv6 is chosen only if it exists and either the user prefers it or there
                        // is no IPv4 item; e.g. IPv4 and IPv6 present with no IPv6 preference
                        // selects the IPv4 item.
                        bool preferIpv6 = (ipv6Item != null) && (selectionContext.userPrefersIpv6 || (ipv4Item == null));
                        localAddressPopup.SelectedItem = (preferIpv6 ? ipv6Item : ipv4Item);
                        selectionContext.selectedUser = true;
                    } else if (!selectionContext.selectedDefault &&
                               selectionContext.defaultInterfaceName == networkInterface.BsdName) {
                        // The default interface favors its IPv4 item whenever one exists.
                        localAddressPopup.SelectedItem = (ipv4Item != null ? ipv4Item : ipv6Item);
                        selectionContext.selectedDefault = true;
                    } else if (!selectionContext.selectedDefault &&
                               !selectionContext.selectedAny &&
                               networkInterface.BsdName != "") {
                        // Fall back to an address item with a non-"" tag if no address on the
                        // preferred interface is available.
                        localAddressPopup.SelectedItem = (ipv4Item != null ? ipv4Item : ipv6Item);
                        // Set together with the pick so no other interface can take the fallback
                        // slot; only the default or user rule can still override it.
                        selectionContext.selectedAny = true;
                    }
                }
            }
        }

        void UpdateLocalAddressAndPort() {
            // Set before clearing items, because Clear and each programmatic selection fire the
            // selection handler, which must not overwrite the saved preference.
            updatingLocalAddressPopup = true;
            localAddressPopup.Items.Clear();
            if (!GlobalParent.Instance.ServerProxy.IsRunning) {
                ApplyNotRunningStateToLocalAddressAndPort();
                // Reset on this early return too, or later user picks would be ignored.
                updatingLocalAddressPopup = false;
                return;
            }
            localAddressPopup.IsEnabled = true;
            // Opaque white marks the running state, undoing the gray set while stopped.
            localAddressPopup.Foreground = new SolidColorBrush(Color.FromScRgb(1.0F, 1.0F, 1.0F, 1.0F));

            localPortLabel.Foreground = new SolidColorBrush(Color.FromScRgb(1.0F, 1.0F, 1.0F, 1.0F));
            localPortLabel.Content = GlobalParent.Instance.ServerProxy.Settings.ServerPort.ToString();

            List<LocalAddress> addresses = LocalAddresses();

            LocalAddressSelectionContext selectionContext = AddressSelectionContextFromAddresses(addresses);

            ComboBoxItem hostnameItem = AddHostnameItem();
            // A saved hostname preference selects the hostname item at once and blocks all later
            // address rules.
            if (hostnameItem != null && selectionContext.userPreferredInterfaceName == HostnameItem) {
                localAddressPopup.SelectedItem = hostnameItem;
                selectionContext.selectedUser = true;
            }

            var networkInterfaces = ServeToMe.UserSystem.NetworkMonitoring.Instance.NetworkInterfacesByAdapterName;
            foreach (LocalAddress address in addresses) {
                ComboBoxItem ipv4Item = null;
                ComboBoxItem ipv6Item = null;
                ServeToMe.UserSystem.NetworkInterface networkInterface =
                    networkInterfaces.ContainsKey(address.interfaceName) ? networkInterfaces[address.interfaceName] : null;
                if (networkInterface != null) {
                    AppendNameMenuItemForInterface(networkInterface);
                    if (address.ipv4String != null) {
                        ipv4Item = AddAddressItemToMenu(address.ipv4String, networkInterface);
                    }
                    if (address.ipv6String != null) {
                        ipv6Item = AddAddressItemToMenu(address.ipv6String, networkInterface);
                    }
                    UpdateSelection(selectionContext, networkInterface, ipv4Item, ipv6Item);
                }
            }

            // If no rule chose anything, the last item is selected; when only the hostname items
            // were added, that is the hostname itself.
            if (this.localAddressPopup.SelectedItem == null && this.localAddressPopup.Items.Count > 0) {
                this.localAddressPopup.SelectedItem = this.localAddressPopup.Items[this.localAddressPopup.Items.Count - 1];
            }

            // From here on, selection changes come from the user and are saved.
            updatingLocalAddressPopup = false;
        }

        /// <summary>
        /// Builds a message from the proxy's exit error dictionary: a port-in-use message for the
        /// listed system error, otherwise a generic message with code, category, message text and
        /// support text.
        /// </summary>
        void ShowServerError() {
            Dictionary<string, object> errorDictionary = GlobalParent.Instance.ServerProxy.ExitErrorDictionary;
            string errorTitle = ServeToMe.Resources.STMMainWindowController.ServeToMe_Server_exited_with_error;
            string supportStr = ServeToMe.Resources.STMMainWindowController.If_you_experience_repeated_problems__follow_the_in;
            string errorCategory = PlistValue<string>.OrDefault(errorDictionary, Status.errorcategory_key());
            string errorMessage = PlistValue<string>.OrDefault(errorDictionary, Status.error_key());
            long errorCode = PlistValue<long>.OrDefault(errorDictionary, Status.exitcode_key());
            // The port comes from current settings, not from the error dictionary.
            long errorPort = GlobalParent.Instance.ServerProxy.Settings.ServerPort;
            // The category "launchd" is shown to the user as "windows-service".
            if (errorCategory == "launchd") {
                errorCategory = "windows-service";
            }
            if (errorCategory == "system" && errorCode == 48)  { // EADDRINUSE
                MessageBox.Show(string.Format(ServeToMe.Resources.STMMainWindowController.The_ServeToMe_Server_could_not_start_because_the_d, errorPort),
                                errorTitle);
            } else {
                MessageBox.Show(string.Format(ServeToMe.Resources.STMMainWindowController.The_previous_instance_of_the_ServeToMe_Server_exit, errorCode, errorCategory, errorMessage, supportStr),
                                errorTitle);
            }
        }

        /// <summary>
        /// Runs on load and whenever the settings object changes, filling in user locations if
        /// needed and stamping the current version into the settings.
        /// </summary>
        void EnsureUserSettingsUpToDate() {
            ServeToMe.UserSystem.Locations.PopulateUserLocationsIfNeeded(false);
            GlobalParent.Instance.ServerProxy.Settings.SetCurrentVersion();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // The support check runs first, so its message can appear before any observers are
            // registered.
            VerifyBonjourAndAppleApplicationSupport();
            new Utility.PathObserver(GlobalParent.Instance,
                                     "ServerProxy.Settings",
                                     delegate() {
                                         EnsureUserSettingsUpToDate();
                                     });
            EnsureUserSettingsUpToDate();
            new Utility.PathObserver(GlobalParent.Instance, "ServerProxy.Status", delegate() {
                UpdateLocalAddressAndPort();
            });
            new Utility.PathObserver(ServeToMe.UserSystem.NetworkMonitoring.Instance,
                                     "NetworkInterfacesByAdapterName",
                                     delegate {
                                         // Interface changes are posted through the proxy's sync
                                         // context rather than run directly in the observer
                                         // callback.
                                         GlobalParent.Instance.ServerProxy.PostOnSyncContext(delegate(object state) {
                                             UpdateLocalAddressAndPort();
                                         });
                                     });
            new Utility.PathObserver(GlobalParent.Instance,
                                     "ServerProxy.ExitErrorDictionary",
                                     delegate {
                                         UpdateWarningButtonVisibility();
                                     });
            new Utility.PathObserver(GlobalParent.Instance,
                                     "ServerProxy",
                                     delegate {
                                         // Shows the error only on a change from Connecting to
                                         // NotRunning with an error recorded, so an already
                                         // stopped server doesn't re-raise a dialog each time the
                                         // proxy object is replaced.
                                         if(lastKnownServerProxy != null
                                            && lastKnownServerProxy is Connecting
                                            && GlobalParent.Instance.ServerProxy is NotRunning
                                            && GlobalParent.Instance.ServerProxy.ExitErrorDictionary != null) {
                                             ShowServerError();
                                         }
                                         // Remembers the current proxy so the next change can tell
                                         // which state it left.
                                         lastKnownServerProxy = GlobalParent.Instance.ServerProxy;
                                     });
            // Fills the popup once, since the observers only fire on later changes.
            UpdateLocalAddressAndPort();
        }

        private void UpdateWarningButtonVisibility() {
            // The warning button is visible exactly while an exit error dictionary exists;
            // clicking it reshows the error.
            warningButton.Visibility = (GlobalParent.Instance.ServerProxy.ExitErrorDictionary == null)
                ? Visibility.Hidden : Visibility.Visible;
        }
        /// <summary>
        /// Proxy seen on the previous ServerProxy change; null until the first change fires.
        /// </summary>
        private ServerProxy lastKnownServerProxy = null;

        /// <summary>
        /// Non-null only while the log window is open; the menu item toggles it.
        /// </summary>
        private ServeToMe.Log.LogWindow logWindow;
        private void logWindowMenuItem_Click(object sender, RoutedEventArgs e) {
            // Clears the reference and sets the menu header back to "show", whether the window is
            // closed from its own title bar or from this menu item.
            EventHandler logWindowClosed = delegate {
                this.logWindow = null;
                (sender as MenuItem).Header = ServeToMe.Resources.STMAppDelegate.Show_log_window;
            };

            if (this.logWindow == null) {
                this.logWindow = new ServeToMe.Log.LogWindow();
                this.logWindow.Show();
                this.logWindow.Closed += logWindowClosed;
                (sender as MenuItem).Header = ServeToMe.Resources.STMAppDelegate.Hide_log_window;
            } else {
                this.logWindow.Close();
                // The handler is also called directly, so the menu header is updated right after
                // this explicit close.
                logWindowClosed(null, null);
            }

        }

        private void updatesMenuItem_Click(object sender, RoutedEventArgs e) {
            // Do everything off the UI thread
            SynchronizationContext uiContext = SynchronizationContext.Current;
            // The update check runs on a thread-pool thread; the result is posted back to the
            // captured UI context, where dialogs may be shown.
            System.Threading.ThreadPool.QueueUserWorkItem(delegate {
                    NetSparkleAppCastItem latestUpdate;
                    _sparkle.IsUpdateRequired(_sparkle.ApplicationConfig, out latestUpdate);
                    uiContext.Post((value) => {
                            // A missing appcast item or a version not newer than the installed
                            // one, compared with System.Version, shows the up-to-date message;
                            // e.g. 1.2.0 against an installed 1.2.0 counts as up to date.
                            if (latestUpdate == null ||
                                new System.Version(latestUpdate.Version) <=
                                new System.Version(_sparkle.ApplicationConfig.InstalledVersion)) {
                                MessageBox.Show(string.Format(ServeToMe.Resources.WindowsStrings.UpToDate,
                                                              _sparkle.ApplicationConfig.InstalledVersion));
                            } else {
                                _sparkle.ShowUpdateNeededUI(latestUpdate);
                            }
                        }, null);
                });
        }

        private void resetSettingsMenuItem_Click(object sender, RoutedEventArgs e) {
            GlobalParent.Instance.ServerProxy.ResetSettings();
        }

        private void closeMenuItem_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void supportMenuItem_Click(object sender, RoutedEventArgs e) {
            System.Diagnostics.Process.Start(ServeToMe.Properties.Resources.STMSupportURLDefault);
        }

        private void aboutMenuItem_Click(object sender, RoutedEventArgs e) {
            AboutWindow aboutWindow = new AboutWindow();
            aboutWindow.ShowDialog();
        }

        private void applyButton_Click(object sender, RoutedEventArgs e) {
            GlobalParent.Instance.ServerProxy.Apply();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e) {
            GlobalParent.Instance.ServerProxy.Cancel();
        }

        /// <summary>
        /// The first close while the server runs warns that it keeps running; Cancel keeps the
        /// window open, OK saves a flag so the warning never shows again.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            if (GlobalParent.Instance.ServerProxy.IsRunning &&
                !ServeToMe.Properties.Settings.Default.WarnedAboutStillRunning) {
                if (MessageBox.Show(ServeToMe.Resources.STMAppDelegate.The_ServeToMe_server_is_running_and_will_continue_,
                                    ServeToMe.Resources.STMAppDelegate.ServeToMe_server_running,
                                    MessageBoxButton.OKCancel) == MessageBoxResult.Cancel) {
                    e.Cancel = true;
                    return;
                }
                ServeToMe.Properties.Settings.Default.WarnedAboutStillRunning = true;
                ServeToMe.Properties.Settings.Default.Save();
            }
            // Settings are saved to user persistent storage on every close that isn't cancelled.
            GlobalParent.Instance.ServerProxy.Settings.SaveToUserPersistentSettings();
        }

        /// <summary>
        /// Notifies tab contents through reflection: the leaving tab's content gets a parameterless
        /// TabUnselected call, then the entering tab's content gets TabSelected, each only if such
        /// a public method exists.
        /// </summary>
        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            object deselectedContent = null;
            object selectedContent = null;
            System.Collections.IList removedItems = e.RemovedItems;
            // Only a single removed or added CustomTabItem is handled; other counts or item types
            // notify nothing.
            if (removedItems.Count == 1) {
                var deselectedTab = removedItems[0] as CustomTabItem;
                if (deselectedTab != null) {
                    deselectedContent = deselectedTab.Content;
                }
            }
            System.Collections.IList addedItems = e.AddedItems;
            if (addedItems.Count == 1) {
                var selectedTab = addedItems[0] as CustomTabItem;
                if (selectedTab != null) {
                    selectedContent = selectedTab.Content;
                }
            }
            if (deselectedContent != null) {
                var tabUnselectedMethod = deselectedContent.GetType().GetMethod("TabUnselected");
                if (tabUnselectedMethod != null) {
                    tabUnselectedMethod.Invoke(deselectedContent, null);
                }
            }
            if (selectedContent != null) {
                var tabSelectedMethod = selectedContent.GetType().GetMethod("TabSelected");
                if (tabSelectedMethod != null) {
                    tabSelectedMethod.Invoke(selectedContent, null);
                }
            }
        }

        private void localAddressPopup_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Ignores programmatic changes made during a rebuild so only user picks become the
            // saved preference.
            if (localAddressPopup.SelectedItem == null || updatingLocalAddressPopup) {
                return;
            }
            var item = localAddressPopup.SelectedItem as ComboBoxItem;
            if (item == null) {
                return;
            }
            // Only items tagged with a string are saved: address items, which carry the interface
            // BsdName, and the hostname item.
            if (!(item.Tag is string)) {
                return;
            }
            ServeToMe.Properties.Settings.Default.LocalAddressPreferredInterfaceName = item.Tag as string;
            // Reset first, then set only when the item's text parses as an IPv6 address; the
            // hostname item doesn't parse, so it leaves IPv6 off.
            ServeToMe.Properties.Settings.Default.LocalAddressPreferIPv6 = false;
            System.Net.IPAddress address;
            if(System.Net.IPAddress.TryParse((string)item.Content, out address) &&
                address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6) {
                ServeToMe.Properties.Settings.Default.LocalAddressPreferIPv6 = true;
            }
            ServeToMe.Properties.Settings.Default.Save();
        }

        private void warningButton_Click(object sender, RoutedEventArgs e) {
            ShowServerError();
        }

        /// <summary>
        /// Reads a Version value from a machine registry key; a missing key, an unreadable value or
        /// a version below 2.1 shows a warning message.
        /// </summary>
        private void VerifyBonjourAndAppleApplicationSupport() {
            Version appleAppSupportVersion = null;
            try {
                string appleAppSupportVersionStr =
                    (string)Registry.GetValue(
                                              "HKEY_LOCAL_MACHINE\\SOFTWARE\\Apple Inc.\\Apple Application Support"
                                              , "Version"
                                              , null);
                if (appleAppSupportVersionStr != null) {
                    appleAppSupportVersion = new Version(appleAppSupportVersionStr);
                }
            } catch {}
            if (appleAppSupportVersion == null || appleAppSupportVersion < new Version("2.1")) {
                MessageBox.Show(ServeToMe.Resources.WindowsStrings.AppleApplicationSupportMissing);
            }
        }
    }
}

namespace ServeToMe.Diagnostics {
    public class TristateIcon : Button {
        /// <summary>
        /// Overrides the default style key so WPF looks up a theme style for TristateIcon itself
        /// rather than reusing Button's.
        /// </summary>
        static TristateIcon() {
            DefaultStyleKeyProperty.OverrideMetadata(
                                                     typeof(TristateIcon),
                                                     new FrameworkPropertyMetadata(typeof(TristateIcon)));
        }
    }
}
