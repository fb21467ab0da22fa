/*
 * Reads property-list files into dictionaries, compares such dictionaries by content, and renders
 * them as indented text. DictionaryEqual and ObjectEqual call each other to follow nested
 * dictionaries and lists. ToString and AppendValue recurse the same way, adding four spaces per
 * level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PlistCS;

namespace ServeToMe.Utility
{
    public static class PlistHelpers
    {
        /// <summary>
        /// A missing or unreadable file, or one whose root is not a dictionary, gives an empty
        /// dictionary.
        /// </summary>
        public static Dictionary<string, object> DictionaryFromFileOrEmpty(string path)
        {
            // Every exception from reading or parsing is swallowed, so callers cannot tell a
            // missing file from a corrupt one.
            try
            {
                Dictionary<string, object> dictionary = Plist.readPlist(File.ReadAllBytes(path)) as Dictionary<string, object>;
                if (dictionary != null)
                {
                    return dictionary;
                }
            }
            catch { }
            // A new instance is returned each time, so a caller may fill it without affecting
            // anything else.
            return new Dictionary<string, object>();
        }

        public static bool DictionaryEqual(Dictionary<string, object> first, Dictionary<string, object> second)
        {
            // Two nulls are equal, and a null against a non-null is not.
            if (first == null || second == null)
            {
                return first == second;
            }
            // With equal counts and unique keys, finding every key of first in second proves the
            // key sets are the same.
            if (first.Count != second.Count)
            {
                return false;
            }
            foreach (KeyValuePair<string, object> pair in first)
            {
                object other;
                if (!second.TryGetValue(pair.Key, out other) || !ObjectEqual(pair.Value, other))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares nested dictionaries and lists by content; numbers compare by value whatever
        /// their width.
        /// </summary>
        public static bool ObjectEqual(object first, object second)
        {
            if (first == null || second == null)
            {
                return first == second;
            }
            // A dictionary against a list, or against a scalar, falls through to Equals. That is
            // reference equality for these collection types.
            if (first is Dictionary<string, object> && second is Dictionary<string, object>)
            {
                return DictionaryEqual((Dictionary<string, object>)first, (Dictionary<string, object>)second);
            }
            List<object> firstList = first as List<object>;
            List<object> secondList = second as List<object>;
            if (firstList != null && secondList != null)
            {
                if (firstList.Count != secondList.Count)
                {
                    return false;
                }
                // Order matters: lists match only item by item at the same position.
                for (int i = 0; i < firstList.Count; i++)
                {
                    if (!ObjectEqual(firstList[i], secondList[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
            if (first.Equals(second))
            {
                return true;
            }
            // An int 1 and a long 1 fail Equals because their types differ, but both convert to
            // 1.0 here and so match. Booleans are kept out so that true never equals 1.
            if (first.GetType().IsPrimitive && second.GetType().IsPrimitive && !(first is bool) && !(second is bool))
            {
                return Convert.ToDouble(first) == Convert.ToDouble(second);
            }
            return false;
        }

        /// <summary>
        /// One "key = value" line per entry, nested dictionaries and lists indented below their key.
        /// </summary>
        public static string ToString(Dictionary<string, object> dictionary, int indent)
        {
            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in dictionary)
            {
                AppendValue(builder, pair.Key + " = ", pair.Value, indent);
            }
            return builder.ToString();
        }

        static void AppendValue(StringBuilder builder, string prefix, object value, int indent)
        {
            // Each indent level is four spaces, and every line ends with CRLF.
            builder.Append(' ', indent * 4).Append(prefix);
            Dictionary<string, object> dictionary = value as Dictionary<string, object>;
            List<object> list = value as List<object>;
            if (dictionary != null)
            {
                // A nested dictionary leaves its key line empty after " = ". For {"b" = {"c" = x}}
                // the output is "b = " followed by "    c = x".
                builder.Append("\r\n").Append(ToString(dictionary, indent + 1));
            }
            else if (list != null)
            {
                builder.Append("\r\n");
                foreach (object item in list)
                {
                    // List items get an empty prefix, so each one appears on its own line one
                    // level deeper, with no key.
                    AppendValue(builder, "", item, indent + 1);
                }
            }
            else
            {
                // Append(object) writes the value's ToString, and a null value writes nothing,
                // leaving "key = ".
                builder.Append(value).Append("\r\n");
            }
        }
    }
}
