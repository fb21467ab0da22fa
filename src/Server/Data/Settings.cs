using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Timers;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using ServeToMe.Utility;
using System.Security.Cryptography;
using ServeToMe.Server.Proxy;
using ServeToMe.UserSystem;
using ServeToMe.Resources;
using PlistCS;

namespace ServeToMe.Server.Data {
    /* Our Settings class is a representation of the settings plist used by the server.
     * There are a lot of things going on here that can be confusing, such as binding, write-only properties, and having access to both data on disk or on server.
     * There are two representations: an active settings file which represents the working settings for a running server, and a dictionary contained in memory.
     * These will be the same if the settings have not been altered since the server was launched.
     * When settings are changed and saved, we do not write them directly to the server system. We need a running server to be able to verify them. 
     * Instead, settings changes are saved to a file in the incoming folder; we name this file "settings.xml".
     * In normal operation, the next time the GUI obtains control of the server, the server should notice changes to this file and attempt to restart the server with the new settings.
     * A server operating with new settings needs to be able to exist as a separate state from the GUI before the GUI is aware of it and well afterwards.
     * Since server state is not always available, we need to also respect the existing settings in memory.
     */
    /* Settings must be explicitly written to file (including by the server); we only retain the written values. */
    public partial class Settings : DataNotifying {

        // Compares two version strings; unreadable or empty versions count as the lowest version.
        private static int CompareVersions(string aVersion, string anotherVersion) {
            System.Version first;
            try {
                // An empty string or any string System.Version cannot parse becomes 0.0, so "" and
                // "garbage" both sort below "4.0.0000".
                first = (aVersion == "") ? new System.Version() : new System.Version(aVersion);
            }
            catch (Exception) {
                first = new System.Version();
            }
            System.Version second;
            try {
                second = (anotherVersion == "") ? new System.Version() : new System.Version(anotherVersion);
            }
            catch (Exception) {
                second = new System.Version();
            }
            // Returns positive when anotherVersion is newer than aVersion, zero when equal and
            // negative when older. For example CompareVersions("4.0.0074", "4.0.0135") is
            // positive.
            return second.CompareTo(first);
        }

        private static string activeSettingsPath() {
            return Path.Combine(Defaults.ServeToMeAppDataPath(), "settings.xml");
        }

        public static string IncomingSettingsPath() {
            return Path.Combine(Defaults.IncomingDirectoryPath(), "settings.xml");
        }

        private static string tempIncomingSettingsPath() {
            // A fresh GUID name per call keeps a half-written file from ever sitting at the
            // incoming path the server watches.
            return Path.Combine(Defaults.IncomingDirectoryPath(), String.Format("settings_{0}.xml", Guid.NewGuid().ToString()));
        }

        private static Dictionary<string, object> defaultDictionary() {

            // Load from default path.
            Dictionary<string, object> d = PlistHelpers.DictionaryFromFileOrEmpty(Path.Combine(Defaults.AssemblyDirectory, "servetome-server-defaults.plist"));

            // Register defaults for recovery if the defaults file could not be loaded
            if(d.Count == 0)     {
                // These two fallbacks keep the port and log limit defined when the bundled
                // defaults plist is missing or unreadable; every other key is then absent from the
                // defaults.
                d[settings_port()] = 9969L;
                d[settings_max_log_entries()] = 28000L;
            }

            return d;
        }

        private static Dictionary<string, object> activeSettingsDictionary() {  // Settings from current location on disk.

            // Load from default path.
            Dictionary<string, object> d = defaultDictionary();

            // Overwrite with settings from active path.
            foreach (KeyValuePair<string, object> pair in PlistHelpers.DictionaryFromFileOrEmpty(activeSettingsPath())) {
                // Keys from the active file replace defaults one by one, so any key the active
                // file lacks keeps its default value.
                d[pair.Key] = pair.Value;
            }

            return d;
        }

        private static Settings activeSettings() {
            return new Settings(activeSettingsDictionary());
        }

        private static string userPersistentSettingsPath() { // Path to our stored settings on disk that represent in-progress changes not yet seen by the server.
            string f = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Bratavia\ServeToMe\");
            // CreateDirectory does nothing if the folder exists, so this can run on every call
            // before a read or write.
            Directory.CreateDirectory(f);
            return Path.Combine(f, @"Settings.xml");
        }

        public static void ClearUserPersistentSettings() {
            try {
                // Deleting a file that does not exist is not an error for File.Delete; the catch
                // covers locked files or missing folders so clearing never throws.
                File.Delete(userPersistentSettingsPath());
            }
            catch (Exception) {}
        }

        /// <summary>
        /// Removes the active, incoming and persistent settings files; each delete is independent,
        /// so one failing does not stop the others.
        /// </summary>
        public static void Reset() {
            try {
                File.Delete(activeSettingsPath());
            }
            catch (Exception) { }
            try {
                File.Delete(IncomingSettingsPath());
            }
            catch (Exception) { }
            ClearUserPersistentSettings();
        }

        public Settings(Dictionary<string, object> initialSettings) { // This is for when we don't want to use the server's settings.
            // A null argument means "use what is on disk", the defaults overlaid with the active
            // settings file.
            if (initialSettings == null)
                initialSettings = activeSettingsDictionary();
            // The copy is taken before persistent edits are applied, so _originalEntries always
            // reflects the server's view and Changed compares against it.
            _originalEntries = new Dictionary<string, object>(initialSettings); // after we do this, the plist class is the only one that needs to check for nulls.

            // If there are persistent settings to apply, do so.
            Dictionary<string, object> s = PlistHelpers.DictionaryFromFileOrEmpty(userPersistentSettingsPath());
            // Unsaved edits from a previous session replace the initial settings entirely, not key
            // by key; keys missing from that file fall back to the defaults below.
            if (s.Count > 0)
                initialSettings = s;

            // We should guarantee a value by the point we've loaded our defaults.
            Dictionary<string, object> d = defaultDictionary();

            _max_log_entries = PlistValue<long>.OrValueFromOther(initialSettings, settings_max_log_entries(),d);
            _max_video_lines = PlistValue<long>.OrValueFromOther(initialSettings, settings_max_video_lines(), d);
            _metadata_strategy = PlistValue<string>.OrValueFromOther(initialSettings, settings_metadata_strategy(), d);
            _use_upnp = PlistValue<bool>.OrValueFromOther(initialSettings, settings_use_upnp(), d);
            _register_address = PlistValue<bool>.OrValueFromOther(initialSettings, settings_register_address(), d);
            _cache_folder_contents = PlistValue<bool>.OrValueFromOther(initialSettings, settings_cache_folder_contents(), d);
            _server_identifier = PlistValue<string>.OrValueFromOther(initialSettings, settings_server_identifier(), d);
            _assumed_external_port = PlistValue<long>.OrValueFromOther(initialSettings, settings_assumed_external_port(), d);
            // Port and interface do not fall back to the defaults dictionary here; instead the
            // validators substitute the default when the value is out of range or not a current
            // adapter.
            _port = validatePort(PlistValue<long>.OrDefault(initialSettings, settings_port()));
            _adapter_interface_name = validateInterface(PlistValue<string>.OrDefault(initialSettings, settings_adapter_interface_name()));
            _version = VersionStringFromDictionary(initialSettings);
            // Assigning through the properties rather than the fields attaches the
            // CollectionChanged handlers that forward item edits as "Changed".
            sources = new ObservableCollection<Source>();
            users = new ObservableKeyedCollection<string, User>(item => item.name);

            List<object> sources_list = PlistValue<List<object>>.OrDefault(initialSettings, settings_sources());
            if (sources_list != null) {
                foreach (var aSource in sources_list) {
                    var aSourceD = aSource as Dictionary<string, object>;
                    if (aSourceD != null) {
                        try {
                            // -1 appends. A source missing name, path or type throws in
                            // InsertSource and is skipped without stopping the rest.
                            InsertSource(aSourceD, -1);
                        }
                        catch (Exception) {
                            continue; // Unreadable entry
                        }
                    }
                }
            }

            Dictionary<string, object> users_dict = PlistValue<Dictionary<string, object>>.OrDefault(initialSettings, settings_users());
            if (users_dict != null) {
                foreach (KeyValuePair<string,object> aUser in users_dict) {
                    try {
                        Dictionary<string, object> settings = aUser.Value as Dictionary<string, object>;
                        List<string> exceptionPaths = new List<string>();
                        // A user with no exceptions list, or a non-string entry, throws here and
                        // the whole user is skipped by the catch below.
                        foreach (string anException in (settings[users_exceptions()] as List<object>)) {
                            exceptionPaths.Add(anException);
                        }
                        // The stored password is already the HA1 hash, so it is copied as is and
                        // not rehashed.
                        User u = new User() {
                            name = aUser.Key,
                            password = settings[users_password()] as string,
                            defaultAccess = settings[users_default()] as bool? == true,
                            exceptionPaths = new ObservableCollection<string>(exceptionPaths),
                            enabled = true
                        };
                        users.Add(u);
                    }
                    catch (Exception) { }
                }
            }

            // Runs last because it needs both _version and the loaded user list.
            MigratePersistentSettings();
        }

        // Settings from before special users were stored get the guest and UPnP users enabled.
        private void MigratePersistentSettings() {
            // Applies only when the version is older than 4.0.0074 (including an empty or
            // unreadable version) and no users were loaded, so it never overrides an existing user
            // list.
            if (CompareVersions("4.0.0074", _version) < 0 && users.Count == 0) {
                AddUser(username_guest(), null, true, null);
                AddUser(username_upnp(), null, true, null);
            }
        }

        public static string VersionStringFromDictionary( Dictionary<string, object> d ) 
        {
            // A settings file without a version is inferred from need_user_locations: present and
            // false gives "4.0.0000", anything else gives "", which compares as the lowest
            // version.
            string version = PlistValue<string>.OrDefault(d, settings_version());
            if (version == null || version.Equals("")) {
                bool hasLocations = d.ContainsKey(settings_need_user_locations());
                bool need = hasLocations ? PlistValue<bool>.OrDefault(d, settings_need_user_locations()) : false;
                version = hasLocations && !need ? "4.0.0000" : "";
            }
            return version;
        }

        /* This function can pretend that the server is carrying out our changes immediately; this is safe because changes will be applied on
         * the next time the server is controlled. The server is committed to changes and does not do any kind of rollback if not past MaxControlTime.
         * The server also verifies changes since these may proceed directly from a downloaded update.
         */
        public void WriteToIncomingSettings() {

            // Write entries to plist.
            Dictionary<string, object> d = new Dictionary<string,object>();
            // In notification mode an empty dictionary is written, which overwrites the incoming
            // file with no entries rather than this instance's values.
            if (!ServerProxy.RunningFromNotificationIcon()) {  // If we're in notification mode, we don't want to erase the changes received from our previous incarnation.
                d = dictionary();
            }
            string f = tempIncomingSettingsPath();
            // Written to a temporary name first, then copied over the incoming file, so the server
            // only sees a complete file.
            Plist.writeXml(d, f); 

            // Move to incoming folder
            File.Copy( f, IncomingSettingsPath(), true );
            File.Delete(f);

            // Clear the persistent settings.
            ClearUserPersistentSettings();

            // Pretend that the server has acted on these settings already.
            UpdateSettingsFromServer( d );
        }

        public void SaveToUserPersistentSettings() {
            // Skipped when nothing differs from the server's settings, so an unchanged session
            // leaves no persistent file to override later loads.
            if (Changed) {
                Plist.writeXml(dictionary(), userPersistentSettingsPath());
            }
        }

        /* This function reflects currently saved settings, not what the server is aware of. */
        Dictionary<string, object> dictionary () {
            var d = new Dictionary<string,object>();
            d.Add(settings_port(), _port);
            Dictionary<string, object> users_dictionary = new Dictionary<string, object>();
            foreach (User aUser in _users) {
                Dictionary<string, object> user_dictionary = new Dictionary<string, object>();
                List<object> paths = new List<object>();
                foreach (string aPath in aUser.exceptionPaths) {
                    paths.Add(aPath);
                }
                user_dictionary[users_default()] = aUser.defaultAccess;
                user_dictionary[users_exceptions()] = paths;
                user_dictionary[users_password()] = aUser.password;
                users_dictionary.Add(aUser.name, user_dictionary);
            }
            d.Add(settings_users(), users_dictionary);

            List<object> sources_list = new List<object>();
            foreach (Source aSource in _sources) {
                Dictionary<string, object> sourceDictionary = new Dictionary<string,object>();
                sourceDictionary.Add(sources_name(),aSource.name);
                sourceDictionary.Add(sources_path(), aSource.path);
                sourceDictionary.Add(sources_type(), aSource.type);
                if (aSource.mappings != null)
                    sourceDictionary.Add(sources_mappings(), aSource.mappings);
                sources_list.Add(sourceDictionary);
            }
            d.Add(settings_sources(), sources_list);

            d.Add(settings_max_log_entries(), _max_log_entries);
            d.Add(settings_max_video_lines(), _max_video_lines);
            d.Add(settings_cache_folder_contents(), _cache_folder_contents);
            d.Add(settings_metadata_strategy(), _metadata_strategy);
            d.Add(settings_adapter_interface_name(), _adapter_interface_name);
            d.Add(settings_assumed_external_port(), _assumed_external_port);
            d.Add(settings_version(), _version);
            d.Add(settings_use_upnp(), _use_upnp);
            d.Add(settings_register_address(), _register_address);
            d.Add(settings_app_location(), "");
            d.Add(settings_require_https(), false);
            return d;
        }

        public bool Changed {
            get {

                // When running in notification mode, we don't obtain control of the server, so we don't want to compare these values.
                if (ServerProxy.RunningFromNotificationIcon()) {
                    return false;
                }

                Dictionary<string, object> d = dictionary();
                // Only user-editable keys are compared; keys such as server_identifier never make
                // the settings count as changed.
                foreach (string key in user_settings()) {
                    object def = PlistValue<object>.OrDefault(d, key);
                    object orig = PlistValue<object>.OrDefault(_originalEntries, key);
                    if (!PlistHelpers.ObjectEqual(def, orig)) {
                        return true;
                    }
                }
                return false;
            }
        }

        public void UpdateSettingsFromServer(Dictionary<string, object> update) {

            // reset data stores
            _originalEntries = new Dictionary<string, object>(update);
            // Raises Changed plus the user list notifications, so views bound to users reload too.
            usersChanged(null, null);

            // Notify any observers of all variables being changed. This basically reloads all GUI Status.
            NotifyPropertyChanged("sources");
            NotifyPropertyChanged("adapter_interface_name");
            NotifyPropertyChanged("app_location");
            NotifyPropertyChanged("register_address");
            NotifyPropertyChanged("require_https");
            NotifyPropertyChanged("port");
            NotifyPropertyChanged("use_upnp");
            NotifyPropertyChanged("assumed_external_port");
            NotifyPropertyChanged("PortMapping");
            NotifyPropertyChanged("max_log_entries");
            NotifyPropertyChanged("max_video_lines");
            NotifyPropertyChanged("cache_folder_contents");
            NotifyPropertyChanged("metadata_strategy");
            NotifyPropertyChanged("version");
            NotifyPropertyChanged("server_identifier");
        }

        /* Returns a valid port number or the default port if aPort is not a valid TCP port. */
        long validatePort( long aPort ) {
            // Valid TCP ports are 1 to 65535; 0, negatives and 65536 or more give the default, for
            // example 70000 becomes the defaults file port (9969 when that file is missing).
            if (aPort <= 0 || aPort >= 65536) {
                return PlistValue<long>.OrDefault(defaultDictionary(), settings_port());
            } else {
                return aPort;
            }
        }
 
        // Returns anInterface, or the default interface if it is not a current adapter.
        string validateInterface(string anInterface) {
            // The saved name is kept only if it matches an adapter present now, so a removed
            // adapter reverts to the default interface name.
            foreach (KeyValuePair<string, NetworkInterface> p in NetworkMonitoring.Instance.NetworkInterfacesByAdapterName) {
                if (p.Key == anInterface) {
                    return anInterface;
                }
            }
            return PlistValue<string>.OrDefault(defaultDictionary(), settings_adapter_interface_name());
        }

        // Returns false if we need to register a new location or update the size of our music library.
        public bool HasUserLocations {
            get {
                // True when the version is 4.0.0000 or newer; "" and unparseable versions count as
                // older and give false.
                return CompareVersions("4.0.0000", _version) >= 0;
            }
        }

        public void SetCurrentVersion() {
            // Only the field is set, so no change notification is raised until something else
            // triggers one.
            _version = "4.0.0135";
        }

        public bool ServerHasUserLocations {
            get {
                string v = Settings.VersionStringFromDictionary(_originalEntries);
                return CompareVersions("4.0.0000", v) >= 0;
            }
        }

        /// <summary>
        /// 0 means UPnP, 1 means no port forwarding, 2 means a manual external port. UPnP wins over
        /// a set external port when reading.
        /// </summary>
        public int PortMapping {
            get {
                if (use_upnp) {
                    return 0;
                }
                if (assumed_external_port.Equals("") || assumed_external_port.Equals("0")) {
                    return 1;
                }
                return 2;
            }
            set {
                if (value == 0) {
                    use_upnp = true;
                    assumed_external_port = "";
                }
                else if (value == 1) {
                    use_upnp = false;
                    assumed_external_port = "";
                }
                else {
                    use_upnp = false;
                    // Choosing manual forwarding seeds the external port with the current local
                    // port, for example 9969 gives "9969".
                    assumed_external_port = String.Format("{0}", port);
                }
            }
        }

        public int ServerPort {
            get {
                if (_originalEntries.ContainsKey(settings_port())) {
                    // Reads the port from the server's baseline, not from the edited value, so it
                    // shows the port the server is actually using.
                    return (int)PlistValue<long>.OrDefault(_originalEntries, settings_port());
                }
                return (int)PlistValue<long>.OrDefault(Settings.defaultDictionary(), settings_port());
            }
        }

        public string ServerAdapterInterfaceName {
            get {
                if (_originalEntries.ContainsKey(Settings.settings_adapter_interface_name())) {
                    return (string)_originalEntries[Settings.settings_adapter_interface_name()];
                }
                Dictionary<string, object> d = Settings.defaultDictionary();
                if (d.ContainsKey(Settings.settings_adapter_interface_name())) {
                    return (string)d[Settings.settings_adapter_interface_name()];
                }
                return "";
            }
        }

        void sourcesChanged(object o, PropertyChangedEventArgs args) {
            NotifyPropertyChanged("Changed");
            NotifyPropertyChanged("sources");
        }

        public ObservableCollection<Source> sources {
            get {
                return _sources;
            }
            set {
                _sources = value;
                // The handler attaches to items added later only; items already in the collection
                // when it is assigned get no item handler.
                _sources.CollectionChanged += delegate(object sender, NotifyCollectionChangedEventArgs e) {
                    if (e.OldItems != null) {
                        foreach (INotifyPropertyChanged item in e.OldItems) {
                            item.PropertyChanged -= sourcesChanged;
                        }
                    }
                    if (e.NewItems != null) {
                        foreach (INotifyPropertyChanged item in e.NewItems) {
                            item.PropertyChanged += sourcesChanged;
                        }
                    }
                };
                NotifyPropertyChanged("Changed"); // when we write it
                NotifyPropertyChanged("sources");
            }
        }

        void usersChanged(object o, PropertyChangedEventArgs args) {
            NotifyPropertyChanged("Changed");
            NotifyPropertyChanged("users");
            NotifyPropertyChanged("specialUsers");
            NotifyPropertyChanged("regularUsers");
        }

        public ObservableKeyedCollection<string, User> users {
            get {
                return _users;
            }
            set {
                _users = value;
                _users.CollectionChanged += delegate(object sender, NotifyCollectionChangedEventArgs e) {
                    if (e.OldItems != null) {
                        foreach (INotifyPropertyChanged item in e.OldItems) {
                            item.PropertyChanged -= usersChanged;
                        }
                    }
                    if (e.NewItems != null) {
                        foreach (INotifyPropertyChanged item in e.NewItems) {
                            item.PropertyChanged += usersChanged;
                        }
                    }
                };
                // Raises the notifications for all three user views, since the filtered lists are
                // computed from the full list.
                usersChanged(null, null);
            }
        }

        /// <summary>
        /// Built lazily and kept between reads so bindings hold one collection; each read adds new
        /// non-special users and drops ones no longer in _users.
        /// </summary>
        public ObservableKeyedCollection<string, User> regularUsers {
            get {
                if (_regularUsers == null)
                    _regularUsers = new ObservableKeyedCollection<string, User>(item => item.name);

                foreach (User u in _users) {
                    if (u.name != Settings.username_guest() && u.name != Settings.username_upnp() && !_regularUsers.Contains(u.name)) {
                        _regularUsers.Add(u);
                    }
                }

                // Remove items no longer enabled.
                List<string> items = new List<string>();
                foreach (User u in _regularUsers) {
                    items.Add(u.name);
                }
                foreach (string name in items) {
                    if (!_users.Contains(name)) {
                        _regularUsers.Remove(name);
                    }
                }

                return _regularUsers;
            }
        }

        /// <summary>
        /// Always holds exactly the guest and UPnP users. When one is missing from _users a
        /// placeholder is kept here with enabled false, reused across reads so edits to it survive.
        /// </summary>
        public ObservableKeyedCollection<string, User> specialUsers {
            get {
                if (_specialUsers == null)
                    _specialUsers = new ObservableKeyedCollection<string, User>(item => item.name);

                List<string> names = new List<string>();
                names.Add(Settings.username_guest());
                names.Add(Settings.username_upnp());

                foreach (string username in names) {
                    User u = _users.Contains(username) ? _users[username] : null;
                    if (u == null) {
                        u = _specialUsers.Contains(username) ? _specialUsers[username] : null;
                        if (u == null) {
                            u = new User();
                            u.name = username;
                            u.exceptionPaths = new ObservableCollection<string>();
                            u.defaultAccess = false;
                        }
                        u.enabled = false;
                    }
                    // Replaces the stored entry only when a different object now applies, for
                    // example after the user is added to _users.
                    if (_specialUsers.Contains(username)) {
                        if (_specialUsers[username] == u) {
                            continue;
                        }
                        else {
                            _specialUsers.Remove(username);
                        }
                    }
                    _specialUsers.Add(u);
                }

                return _specialUsers;
            }
        }

        public static string MD5String(string preHash) {
            byte[] bytes = UTF8Encoding.UTF8.GetBytes(preHash);
            // Lowercase hex of the MD5 digest, always 32 characters.
            byte[] hashBytes = MD5.Create().ComputeHash(bytes);
            StringBuilder hashBuilder = new StringBuilder();
            for (int i = 0; i < hashBytes.Length; i++) {
                hashBuilder.Append(hashBytes[i].ToString("x2"));
            }
            return hashBuilder.ToString();
        }
        static string http_realm { get { return "serveToMe"; } }

        public static string HA1String(string username, string password) {
            // Follows the HTTP Digest HA1 form, MD5 of "username:realm:password"; changing the
            // realm string makes every stored hash invalid.
            return MD5String(username + ":" + Settings.http_realm + ":" + password);
        }

        // adds or overwrites user.
        public void AddUser(string username, string password, bool defaultAccess, List<string> exceptionPaths) {

            // A null password leaves an existing hash and access settings unchanged; a new user
            // then gets an empty hash.
            string passwordHash = (password == null) ? "" : HA1String(username, password);

            // Create or modify a user. If new, add. Otherwise, modifications are done in-place and the user object automatically updates the persistent settings.
            User u = null;
            // Special users are looked up in the special list so a disabled placeholder that was
            // edited is reused instead of a fresh one.
            if (username == Settings.username_guest() || username == Settings.username_upnp()) {
                u = _specialUsers != null && _specialUsers.Contains(username) ? _specialUsers[username] : null;
            }
            else {
                u = _users.Contains(username) ? _users[username] : null;
            }

            if (u == null) {
                u = new User();
                u.name = username;
            }
            if (password != null) {
                u.password = passwordHash;
                u.defaultAccess = defaultAccess;
                if (exceptionPaths == null)
                    u.exceptionPaths = new ObservableCollection<string>();
                else
                    u.exceptionPaths = new ObservableCollection<string>(exceptionPaths);
            }
            else {
                if (u.password == null) {
                    u.password = passwordHash;
                }
                if (u.exceptionPaths == null) {
                    u.exceptionPaths = new ObservableCollection<string>();
                }
            }

            u.enabled = true;

            // Any different object under the same name is replaced, so at most one user per name
            // exists in _users.
            if (_users.Contains(username) && _users[username] != u)
                _users.Remove(username);
            if(!_users.Contains(username))
                _users.Add(u);

            usersChanged(null, null);
        }

        public void RemoveUser(string username) {
            _users.Remove(username);
            usersChanged(null, null);
        }

        // EFFECTIVE_SETTINGS

        // Name of network interface being used.
        private string _adapter_interface_name;
        public string adapter_interface_name {
            get { return _adapter_interface_name; }
            set {
                _adapter_interface_name = value;
                NotifyPropertyChanged("Changed");
                NotifyPropertyChanged("adapter_interface_name");
            }
        }

        private string _app_location;
        public string app_location {
            get { return _app_location; }
            set {
                _app_location = value;
                NotifyPropertyChanged("Changed");
                NotifyPropertyChanged("app_location");
            }
        }

        // Whether to send address and port to name server.
        private bool _register_address;
        public bool register_address {
            get { return _register_address; }
            set {
                _register_address = value;
                NotifyPropertyChanged("Changed");
                NotifyPropertyChanged("register_address");
            }
        }

        // Whether to require https.
        private bool _require_https;
        public bool require_https {
            get { return _require_https; }
            set {
                _require_https = value;
                NotifyPropertyChanged("Changed");
                NotifyPropertyChanged("require_https");
            }
        }

        // Whether to use upnp
        private bool _use_upnp;
        public bool use_upnp {
            get { return _use_upnp; }
            set {
                _use_upnp = value;
                NotifyPropertyChanged("Changed");
                NotifyPropertyChanged("use_upnp");
                NotifyPropertyChanged("PortMapping");
            }
        }

        // Port number.
        private long _port;
        public long port {
            get { return _port; }
            set {
                _port = validatePort(value);
                NotifyPropertyChanged("Changed");
                NotifyPropertyChanged("port");
            }
        }

        // Port number for NAT.
        private long _assumed_external_port;
        /// <summary>
        /// Stored as a number but exposed as text; 0 is shown as an empty string.
        /// </summary>
        public string assumed_external_port { // can be an empty string or "0" for no port forwarding
            get {
                if (_assumed_external_port == 0)
                    return "";
                return String.Format("{0}", _assumed_external_port);
            }
            set {
                long newPort = 0;
                if (!newPort.Equals("")) {
                    try {
                        // Text that cannot be converted leaves newPort at 0, which turns
                        // forwarding off rather than failing.
                        newPort = System.Convert.ToInt64(value);
                    }
                    catch (Exception) {
                    }
                }
                if (newPort == 0) {
                    _assumed_external_port = 0;
                }
                else {
                    // Non-zero values go through the same 1 to 65535 check as the local port, so
                    // out-of-range text becomes the default port.
                    _assumed_external_port = validatePort(newPort);
                }
                NotifyPropertyChanged("Changed");
                NotifyPropertyChanged("assumed_external_port");
                NotifyPropertyChanged("PortMapping");
            }
        }

        // Maximum number of log entries to keep.
        private long _max_log_entries;
        public long max_log_entries {
            get { return _max_log_entries; }
            set { _max_log_entries = value; NotifyPropertyChanged("Changed"); NotifyPropertyChanged("max_log_entries"); }
        }
        
        // Maximum number of lines to put in a video's name.
        private long _max_video_lines;
        public long max_video_lines {
            get { return _max_video_lines; }
            set { _max_video_lines = value; NotifyPropertyChanged("Changed"); NotifyPropertyChanged("max_video_lines"); }
        }

        /* caching folder lists knocks ~2 seconds off navigation depending on what is to be listed; 
         * It may be less useful later if we find an additional way to get the same speed boost, but for now it enables us to ref() at item offer time. */
        private bool _cache_folder_contents;
        public bool cache_folder_contents {
            get { return _cache_folder_contents; }
            set {
                _cache_folder_contents = value; NotifyPropertyChanged("Changed"); NotifyPropertyChanged("cache_folder_contents");
            }
        }

        private string _metadata_strategy;
        public string metadata_strategy {
            get { return _metadata_strategy; }
            set {
                _metadata_strategy = value; NotifyPropertyChanged("Changed"); NotifyPropertyChanged("metadata_strategy");
            }
        }

        private string _version;
        public string version {
            get { return _version; }
            set { _version = value; NotifyPropertyChanged("Changed"); NotifyPropertyChanged("version"); }
        }

        // Used temporarily to identify a server.
        private string _server_identifier;
        public string server_identifier {
            get { return _server_identifier; }
            set { _server_identifier = value; NotifyPropertyChanged("Changed"); NotifyPropertyChanged("server_identifier"); }
        }

        // Original settings from loading the current state.
        private Dictionary<string, object> _originalEntries;
        
        // Items to share.
        private ObservableCollection<Source> _sources;

        // Users to grant access.
        private ObservableKeyedCollection<string, User> _users;
        private ObservableKeyedCollection<string, User> _regularUsers;

        /// <summary>
        /// Read and written directly by AddUser, which checks it for null since it exists only
        /// after specialUsers has been read.
        /// </summary>
        public ObservableKeyedCollection<string, User> _specialUsers;

        // Escaped key names. Must match server code (stmserve).
        public static string settings_sources() { return "sources"; }
        public static string settings_users() { return "users"; }
        public static string settings_adapter_interface_name() { return "adapter_interface_name"; }
        public static string settings_app_location() { return "app_location"; }
        public static string settings_register_address() { return "register_address"; }
        public static string settings_require_https() { return "require_https"; }
        public static string settings_use_upnp() { return "use_upnp"; }
        public static string settings_assumed_external_port() { return "assumed_external_port"; }
        public static string settings_port() { return "port"; }
        public static string settings_max_log_entries() { return "max_log_entries"; }
        public static string settings_max_video_lines() { return "max_video_lines"; }
        public static string settings_cache_folder_contents() { return "cache_folder_contents"; }
        public static string settings_metadata_strategy() { return "metadata_strategy"; }
        public static string settings_version() { return "version"; }
        public static string settings_need_user_locations() { return "need_user_locations"; }
        public static string settings_server_identifier() { return "server_identifier"; }
        public static string settings_show_hidden_items() { return "show_hidden_items"; }
        public static string settings_user_stopped() { return "user_stopped"; }
        public static string settings_ssl_key_pair() { return "ssl_key_pair"; }
        public static string settings_ssl_certificate() { return "ssl_certificate"; }
        public static string settings_last_nominal_address() { return "last_nominal_address"; }
        public static string settings_last_actual_address() { return "last_actual_address"; }
        public static string settings_last_registration_date() { return "last_registration_date"; }

        // User-editable settings we coordinate between GUI and server.
        public static HashSet<string> user_settings() {
            // A new set is built per call, so callers such as visible_settings may add to it
            // without affecting others.
            return new HashSet<string>{
                Settings.settings_sources(),
                Settings.settings_users(),
                Settings.settings_adapter_interface_name(),
                Settings.settings_app_location(),
                Settings.settings_register_address(),
                Settings.settings_require_https(),
                Settings.settings_use_upnp(),
                Settings.settings_assumed_external_port(),
                Settings.settings_port(),
                Settings.settings_max_log_entries(),
                Settings.settings_max_video_lines(),
                Settings.settings_cache_folder_contents(),
                Settings.settings_metadata_strategy(),
                Settings.settings_version()
            };
        }

        public static HashSet<string> visible_non_user_settings() {
            return new HashSet<string> {
                Settings.settings_server_identifier()
            };
        }

        public static HashSet<string> visible_settings() {
            var s = user_settings();
            foreach (string d in visible_non_user_settings())
                s.Add(d);
            return s;
        }

        // Strings that are used to escape variable entry.
        public static string sources_name() { return "name"; }
        public static string sources_path() { return "path"; }
        public static string sources_type() { return "type"; }
        public static string sources_mappings() { return "mappings"; }
        public static string sources_bookmark() { return "bookmark"; }
        public static string source_types_folder() { return "folder"; }
        public static string source_types_playlist() { return "playlist"; }
        public static string source_types_itunes() { return "itunes"; }
        public static string source_types_iphoto() { return "iphoto"; }
        public static string users_password() { return "password"; }
        public static string users_default() { return "default"; }
        public static string users_exceptions() { return "exceptions"; }
        public static string username_guest() { return "guest"; }
        public static string username_upnp() { return "upnp-mediaserver"; }
        public static string username_bypass() { return "auth-bypass"; }

        public void InsertSource(Dictionary<string, object> source, int atIndex) {
            if (atIndex == -1) {
                atIndex = _sources.Count;
            }
            Source s = new Source();
            s.name = (string)source[Settings.sources_name()];
            s.path = (string)source[Settings.sources_path()];
            s.type = (string)source[Settings.sources_type()];
            // A missing or non-dictionary mappings entry is replaced by the current drive
            // mappings. The casts of name, path and type throw if a key is missing or not a
            // string.
            if ( source.ContainsKey(Settings.sources_mappings()) && source[Settings.sources_mappings()] is Dictionary<string,object> ) {
                s.mappings = source[Settings.sources_mappings()] as Dictionary<string,object>;
            }
            else {
                s.mappings = MappedDrives.DriveLetterToUNCPathMappings();
            }
            _sources.Insert(atIndex, s);
            NotifyPropertyChanged("Changed");
            NotifyPropertyChanged("sources");
        }

        void AddSource(string path, string name, string type) {
            // Must be an existing item.
            if (name == null) {
                // GetFileName returns "" for a path ending in a separator, so the full path is
                // used as the name then.
                name = Path.GetFileName(path);
            }
            if (name == null || name == "") {
                name = path;
            }
            Dictionary<string, object> d = new Dictionary<string, object>();
            d.Add(Settings.sources_path(), path);
            d.Add(Settings.sources_name(), name);
            d.Add(Settings.sources_type(), type);
            d.Add(Settings.sources_mappings(), MappedDrives.DriveLetterToUNCPathMappings());
            InsertSource(d, -1);
        }

        public void RemoveSource(Source s) {
            _sources.Remove(s);
            NotifyPropertyChanged("Changed");
            NotifyPropertyChanged("sources");
        }

        public void MoveSource(int oldIndex, int newIndex) {
            _sources.Move(oldIndex, newIndex);
            NotifyPropertyChanged("Changed");
            NotifyPropertyChanged("sources");
        }

        public void AddFolder(string path, string nameToUseInBrowseList = null) {
            AddSource(path, nameToUseInBrowseList == null ? Path.GetFileNameWithoutExtension(path) : nameToUseInBrowseList, Settings.source_types_folder());
        }

        public void AddPlaylistFile(string path, string name) {
            AddSource(path, name == null ? Path.GetFileNameWithoutExtension(path) : name, Settings.source_types_playlist());
        }

        public void AddITunesLibrary(string path, string name) {
            // A library is named after its containing folder rather than the file inside it.
            AddSource(path, name == null ? Path.GetFileName(Path.GetDirectoryName(path)) : name, Settings.source_types_itunes());
        }

        public void AddIPhotoLibrary(string path, string name) {
            AddSource(path, name == null ? Path.GetFileNameWithoutExtension(Path.GetDirectoryName(path)) : name, Settings.source_types_iphoto());
        }
    }
}
