/*
 * Finds a byte pattern in a MemoryStream's contents with the Boyer-Moore-Horspool method, skipping
 * ahead by a table built from the pattern.
 */
using System.IO;

namespace ServeToMe.Utility
{
    public static class BoyerMooreHorspool
    {
        /// <summary>
        /// Returns the position of the first occurrence of pattern in the stream's contents at or
        /// after offset, or -1.
        /// </summary>
        public static long Search(MemoryStream stream, byte[] pattern, long offset)
        {
            // GetBuffer returns the underlying array, which can be longer than the data written,
            // so the search is bounded by Length instead.
            byte[] data = stream.GetBuffer();
            long length = stream.Length;
            int last = pattern.Length - 1;
            int[] shift = new int[256];
            for (int i = 0; i < shift.Length; i++)
            {
                shift[i] = pattern.Length;
            }
            // The last pattern byte is left out of the table. For pattern "abc", 'a' maps to 2,
            // 'b' to 1 and every other byte to 3.
            for (int i = 0; i < last; i++)
            {
                shift[pattern[i]] = last - i;
            }
            // Each window is compared right to left. It then moves by the shift for the data byte
            // under the pattern's last position.
            for (long position = offset; position + last < length; position += shift[data[position + last]])
            {
                int j = last;
                while (j >= 0 && data[position + j] == pattern[j])
                {
                    j--;
                }
                if (j < 0)
                {
                    return position;
                }
            }
            return -1;
        }
    }
}
