// Stand-in for the PlistCS library (its Plist class), which no registry serves here: only the
// members this project calls. Reading and writing are handed on to the plist-cil package; values
// come back as Dictionary<string, object>, List<object>, long, double, bool, string, DateTime and
// byte[].
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Claunia.PropertyList;

namespace PlistCS
{
    public static class Plist
    {
        /// <summary>
        /// XML and binary plists are both read, whatever the type asked for.
        /// </summary>
        public static object readPlist(Stream stream, plistType type)
        {
            return FromPropertyList(PropertyListParser.Parse(stream));
        }

        public static object readPlist(byte[] data)
        {
            return FromPropertyList(PropertyListParser.Parse(data));
        }

        public static void writeXml(object value, string path)
        {
            File.WriteAllText(path, ToPropertyList(value).ToXmlPropertyList());
        }

        static object FromPropertyList(NSObject value)
        {
            if (value is NSDictionary)
            {
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                foreach (KeyValuePair<string, NSObject> pair in (NSDictionary)value)
                {
                    dictionary[pair.Key] = FromPropertyList(pair.Value);
                }
                return dictionary;
            }
            if (value is NSArray)
            {
                List<object> list = new List<object>();
                foreach (NSObject item in (NSArray)value)
                {
                    list.Add(FromPropertyList(item));
                }
                return list;
            }
            NSNumber number = value as NSNumber;
            if (number != null)
            {
                if (number.isBoolean()) return number.ToBool();
                if (number.isInteger()) return number.ToLong();
                return number.ToDouble();
            }
            if (value is NSString) return ((NSString)value).Content;
            if (value is NSDate) return ((NSDate)value).Date;
            if (value is NSData) return ((NSData)value).Bytes;
            return null;
        }

        /// <summary>
        /// A plist has no null, so null entries of dictionaries and lists are left out.
        /// </summary>
        static NSObject ToPropertyList(object value)
        {
            if (value is IDictionary<string, object>)
            {
                NSDictionary dictionary = new NSDictionary();
                foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)value)
                {
                    if (pair.Value != null) dictionary.Add(pair.Key, ToPropertyList(pair.Value));
                }
                return dictionary;
            }
            if (value is string) return new NSString((string)value);
            if (value is byte[]) return new NSData((byte[])value);
            if (value is bool) return new NSNumber((bool)value);
            if (value is DateTime) return new NSDate((DateTime)value);
            if (value is double || value is float) return new NSNumber(Convert.ToDouble(value));
            if (value is IList)
            {
                NSArray array = new NSArray();
                foreach (object item in (IList)value)
                {
                    if (item != null) array.Add(ToPropertyList(item));
                }
                return array;
            }
            return new NSNumber(Convert.ToInt64(value));
        }
    }
}
