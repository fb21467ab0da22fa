/*
 * Reaches the app's internal Locations class through reflection to check two things: the sources a
 * fresh setup shares from the user's Music, Videos and Pictures folders and iTunes library, and
 * which escape sequences its regex for old settings folders captures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using ServeToMe.Server.Data;
using ServeToMe.Server.Proxy;
using Xunit;

namespace ServeToMe.Tests
{
    public class LocationsTests : FreshSetup
    {
        [Fact]
        public void AFreshSetupSharesTheUsersMediaFoldersAndITunesLibrary()
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            foreach (string folder in new[] { "Music/iTunes", "Videos", "Pictures" })
            {
                Directory.CreateDirectory(Path.Combine(home, folder));
            }
            File.WriteAllText(Path.Combine(home, "Music/iTunes/iTunes Library.xml"), "<plist/>");

            // Locations is internal to the app, so the test calls it through reflection.
            Type locations = typeof(GlobalParent).Assembly.GetType("ServeToMe.UserSystem.Locations");
            List<string> shared = UiContext.Run(() =>
            {
                // The false argument fills the method's only parameter; the shared sources are
                // then read back from the proxy's settings on the same UI thread.
                locations.GetMethod("PopulateUserLocationsIfNeeded").Invoke(null, new object[] { false });
                List<string> sources = new List<string>();
                foreach (Settings.Source source in GlobalParent.Instance.ServerProxy.Settings.sources)
                {
                    sources.Add(source.type + " " + source.name + " " + source.path);
                }
                return sources;
            });
            // The sources are compared as an ordered list of "type name path" strings: the three
            // folders first, then the iTunes library, whose expected path joins iTunes and the
            // file name with a literal backslash.
            Assert.Equal(new List<string>() {
                "folder Music Folder " + Path.Combine(home, "Music"),
                "folder Videos Folder " + Path.Combine(home, "Videos"),
                "folder Pictures Folder " + Path.Combine(home, "Pictures"),
                "itunes iTunes Library " + Path.Combine(home, "Music", "iTunes\\iTunes Library.xml") }, shared);
        }

        [Fact]
        public void OldSettingsFoldersTakeOnlyUnescapedBackslashUAsUnicode()
        {
            // The parse itself cannot run here: its lambdas share a class with the WPF progress
            // window's, so the test reads the escape rule it applies.
            Type locations = typeof(GlobalParent).Assembly.GetType("ServeToMe.UserSystem.Locations");
            Regex escapes = (Regex)locations.GetField("_regex", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            List<string> values = new List<string>();
            // In this verbatim string the path parts have doubled backslashes and only the last
            // has a single backslash before u, so the one match expected is the unescaped
            // sequence, with its four hex digits in the Value group.
            foreach (Match match in escapes.Matches(@"[""C:\\Users\\ulrich\\Music"",""D:\\Caf\u00e9""]"))
            {
                values.Add(match.Groups["Value"].Value);
            }
            Assert.Equal(new List<string>() { "00e9" }, values);
        }
    }
}
