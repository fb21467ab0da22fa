using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Transactions;

namespace ServeToMe.Utility
{
    class UniqueTemporaryDirectory
    {
        public const int ERROR_ALREADY_EXISTS = 183;
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool CreateDirectoryTransacted(
           string lpTemplateDirectory,
           string lpNewDirectory,
           IntPtr lpSecurityAttributes,
           IntPtr hTransaction);

        [ComImport]
        [Guid("79427A2B-F895-40e0-BE79-B57DC82ED231")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IKernelTransaction
        {
            void GetHandle(out IntPtr pHandle);
        }

        /// <summary>
        /// Creates a uniquely named directory under the temp folder and returns its path. A
        /// transacted create is tried first; any failure falls back to plain creation.
        /// </summary>
        public static string NewPath(string prefix)
        {
            var parentDirectory = Path.GetTempPath();
            string path = null;
            try
            {
                // attempting transacted write to temp folder
                using (TransactionScope scope = new TransactionScope())
                {
                    path = Path.Combine(parentDirectory, prefix + Path.GetRandomFileName());
                    IKernelTransaction ktx =
                        (IKernelTransaction)TransactionInterop.GetDtcTransaction(Transaction.Current);
                    IntPtr txHandle;
                    ktx.GetHandle(out txHandle);
                    // When the name exists, the same path is retried, since it is not regenerated
                    // inside this loop.
                    while (!CreateDirectoryTransacted(null, path, IntPtr.Zero, txHandle))
                    {
                        int errorHRCode = Marshal.GetLastWin32Error();
                        if (errorHRCode != ERROR_ALREADY_EXISTS)
                        {
                            throw new Win32Exception(errorHRCode);
                        }
                    }
                    scope.Complete();
                }
            }
            catch
            {
                // Loops until a fresh random name is created; errors from CreateDirectory just
                // lead to another attempt.
                while (true)
                {
                    path = Path.Combine(parentDirectory, prefix + Path.GetRandomFileName());
                    if (Directory.Exists(path) == false)
                    {
                        // attempting untransacted write to temp folder
                        try
                        {
                            Directory.CreateDirectory(path);
                            break;
                        }
                        catch { }
                    }
                }
            }
            return path;
        }
    }
}
