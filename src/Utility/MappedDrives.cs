using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ServeToMe.Utility
{
    public static class MappedDrives
    {
        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);

        /// <summary>
        /// Each mapped network drive letter ("Z:") with the UNC path it stands for, so the service
        /// can reach the share without the user's drive mappings.
        /// </summary>
        public static Dictionary<string, object> DriveLetterToUNCPathMappings()
        {
            Dictionary<string, object> mappings = new Dictionary<string, object>();
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.DriveType != DriveType.Network)
                {
                    continue;
                }
                try
                {
                    string letter = drive.Name.TrimEnd('\\');
                    StringBuilder remoteName = new StringBuilder(260);
                    int length = remoteName.Capacity;
                    if (WNetGetConnection(letter, remoteName, ref length) == 0)
                    {
                        mappings[letter] = remoteName.ToString();
                    }
                }
                catch { }
            }
            return mappings;
        }
    }
}
