using System;

namespace ServeToMe.Utility
{
    public static class ShellPinvoke
    {
        /// <summary>
        /// Shell folder ids (CSIDL values); Environment.SpecialFolder uses the same numbers.
        /// </summary>
        public enum SpecialFolderCSIDL
        {
            CSIDL_MYVIDEO = 0x000e,
            CSIDL_COMMON_MUSIC = 0x0035,
            CSIDL_COMMON_PICTURES = 0x0036,
            CSIDL_COMMON_VIDEO = 0x0037,
        }

        public static string GetFolderPath(SpecialFolderCSIDL csidl)
        {
            // The framework asks the shell (SHGetFolderPath) for the same id.
            return Environment.GetFolderPath((Environment.SpecialFolder)csidl);
        }
    }
}
