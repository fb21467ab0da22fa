/*
 * Creates a new directory, named by a prefix plus a random name, under the user's temp path and
 * returns its path. It first creates the directory inside a TransactionScope, using the kernel
 * transaction handle of the ambient transaction. If anything there throws, it falls back to plain
 * Directory.CreateDirectory with fresh random names.
 */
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

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// COM view of a transaction that hands out its kernel transaction handle, which
        /// CreateDirectoryTransacted needs.
        /// </summary>
        [ComImport]
        [Guid("79427A2B-F895-40e0-BE79-B57DC82ED231")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IKernelTransaction
        {
            void GetHandle(out IntPtr pHandle);
        }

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
                    // Transaction.Current is the transaction of the enclosing scope, and its
                    // handle ties the directory creation to that transaction.
                    IKernelTransaction ktx =
                        (IKernelTransaction)TransactionInterop.GetDtcTransaction(Transaction.Current);
                    IntPtr txHandle;
                    ktx.GetHandle(out txHandle);
                    // When the name exists, a new random name is tried.
                    while (!CreateDirectoryTransacted(null, path, IntPtr.Zero, txHandle))
                    {
                        int errorCode = Marshal.GetLastWin32Error();
                        if (errorCode != ERROR_ALREADY_EXISTS)
                        {
                            throw new Win32Exception(errorCode);
                        }
                        path = Path.Combine(parentDirectory, prefix + Path.GetRandomFileName());
                    }
                    // The directory becomes permanent only when Complete runs and the scope ends.
                    // An exception before that leaves the scope without Complete, so the
                    // transaction is rolled back and the fallback starts over.
                    CloseHandle(txHandle);
                    Marshal.ReleaseComObject(ktx);
                    scope.Complete();
                }
            }
            catch
            {
                // Loops until a fresh random name is created. An error from CreateDirectory leads
                // to another attempt only when the name was taken meanwhile; any other is thrown.
                while (true)
                {
                    // Any path from the transacted attempt is replaced here, so the returned path
                    // is always one this loop created.
                    path = Path.Combine(parentDirectory, prefix + Path.GetRandomFileName());
                    if (Directory.Exists(path) == false)
                    {
                        // attempting untransacted write to temp folder
                        try
                        {
                            Directory.CreateDirectory(path);
                            break;
                        }
                        catch
                        {
                            if (!File.Exists(path) && !Directory.Exists(path))
                                throw;
                        }
                    }
                }
            }
            return path;
        }
    }
}
