/*
 * Checks the Settings rules behind the settings tabs: unapplied edits kept in the user persistent
 * file, password hashing and the regular/special user split, default users for old versions, port
 * range handling, and the three-way port mapping choice. Each test builds Settings either from the
 * files with Settings(null) after WriteActiveSettings, or straight from a dictionary.
 */
using System.Collections.Generic;
using ServeToMe.Server.Data;
using ServeToMe.Server.Proxy;
using Xunit;

namespace ServeToMe.Tests
{
    /// <summary>
    /// The settings rules under the tabs: unapplied edits, users, ports and port mapping.
    /// </summary>
    public class SettingsTests : FreshSetup
    {
        [Fact]
        public void UnappliedEditsAreSavedAndComeBackOnTheNextStart()
        {
            // Active settings supply the server port. The edited port is saved separately and
            // loaded on top of it, so the next start sees 9001 as port, 9000 as ServerPort, and
            // Changed true.
            WriteActiveSettings(9000);
            Settings settings = new Settings(null);
            Assert.False(settings.Changed);

            settings.port = 9001;
            Assert.True(settings.Changed);
            settings.SaveToUserPersistentSettings();

            Settings nextStart = new Settings(null);
            Assert.Equal(9001, nextStart.port);
            Assert.Equal(9000, nextStart.ServerPort);
            Assert.True(nextStart.Changed);
        }

        [Fact]
        public void UsersAreHashedKeptRemovedAndSplitIntoRegularAndSpecial()
        {
            WriteActiveSettings(9000);
            Settings settings = new Settings(null);
            settings.AddUser("bob", "pw", true, null);
            // The password is stored hashed, not as given.
            Assert.Equal("f521af542b91a08d42904bfe9f5ff2f2", settings.users["bob"].password);

            // A second AddUser for the same name with a null password keeps the stored hash. The
            // earlier defaultAccess of true is also kept, even though false is passed here.
            settings.AddUser("bob", null, false, null);
            Assert.Equal("f521af542b91a08d42904bfe9f5ff2f2", settings.users["bob"].password);
            Assert.True(settings.users["bob"].defaultAccess);

            settings.AddUser(Settings.username_guest(), null, true, null);
            // Guest and UPnP are special users and stay out of regularUsers. UPnP appears without
            // being added here, and it is disabled.
            Assert.Equal(new[] { "bob" }, NamesOf(settings.regularUsers));
            Assert.Equal(new[] { Settings.username_guest(), Settings.username_upnp() }, NamesOf(settings.specialUsers));
            Assert.True(settings.specialUsers[Settings.username_guest()].enabled);
            Assert.False(settings.specialUsers[Settings.username_upnp()].enabled);

            settings.RemoveUser("bob");
            Assert.Empty(settings.regularUsers);
            Assert.False(settings.users.Contains("bob"));
        }

        [Fact]
        public void AnOldVersionWithoutUsersGetsGuestAndUPnP()
        {
            // An empty version string counts as old and gets guest, with an empty password, plus
            // UPnP. Version 4.0.0135 gets no users added.
            Settings settings = new Settings(new Dictionary<string, object>() { { "version", "" } });
            Assert.Equal(new[] { Settings.username_guest(), Settings.username_upnp() }, NamesOf(settings.users));
            Assert.Equal("", settings.users[Settings.username_guest()].password);

            Settings current = new Settings(new Dictionary<string, object>() { { "version", "4.0.0135" } });
            Assert.Empty(current.users);
        }

        [Fact]
        public void PortsOutOfRangeGiveTheDefaultPort()
        {
            // 70000 is outside the port range, as is the 0 set below, so both read back as the
            // default 9969.
            Settings settings = new Settings(new Dictionary<string, object>() { { "port", 70000L } });
            Assert.Equal(9969, settings.port);
            settings.port = 0;
            Assert.Equal(9969, settings.port);
            settings.assumed_external_port = "70000";
            Assert.Equal("9969", settings.assumed_external_port);
            // A non-numeric assumed port becomes empty rather than the default.
            settings.assumed_external_port = "abc";
            Assert.Equal("", settings.assumed_external_port);
        }

        [Fact]
        public void PortMappingChoosesUPnPNoneOrAManualPort()
        {
            Settings settings = new Settings(new Dictionary<string, object>() { { "port", 9000L }, { "use_upnp", true } });
            // With use_upnp true, the mapping reads as 0.
            Assert.Equal(0, settings.PortMapping);

            // Mode 2 turns UPnP off and seeds the assumed external port from the local port, 9000.
            settings.PortMapping = 2;
            Assert.False(settings.use_upnp);
            Assert.Equal("9000", settings.assumed_external_port);
            Assert.Equal(2, settings.PortMapping);

            // Mode 1 clears the assumed port, leaving no mapping at all.
            settings.PortMapping = 1;
            Assert.Equal("", settings.assumed_external_port);
            Assert.Equal(1, settings.PortMapping);

            settings.assumed_external_port = "8080";
            // Going back to mode 0 turns UPnP on again and clears the manual 8080.
            settings.PortMapping = 0;
            Assert.True(settings.use_upnp);
            Assert.Equal("", settings.assumed_external_port);
        }

        static List<string> NamesOf(IEnumerable<Settings.User> users)
        {
            List<string> names = new List<string>();
            foreach (Settings.User user in users) names.Add(user.name);
            return names;
        }
    }
}
