using System;
using System.Collections.Generic;

namespace ServeToMe.Utility
{
    /// <summary>
    /// Typed reads from a plist dictionary. A missing dictionary, key or value, or a value of
    /// another type, gives the default; plist integers are long, so numbers convert between widths.
    /// </summary>
    public static class PlistValue<T>
    {
        static bool TryGet(Dictionary<string, object> dictionary, string key, out T result)
        {
            result = default(T);
            object value;
            if (dictionary == null || key == null || !dictionary.TryGetValue(key, out value) || value == null)
            {
                return false;
            }
            if (value is T)
            {
                result = (T)value;
                return true;
            }
            if (typeof(T).IsPrimitive && value.GetType().IsPrimitive)
            {
                try
                {
                    result = (T)Convert.ChangeType(value, typeof(T));
                    return true;
                }
                catch { }
            }
            return false;
        }

        public static T OrDefault(Dictionary<string, object> dictionary, string key)
        {
            T result;
            TryGet(dictionary, key, out result);
            return result;
        }

        public static T OrValueFromOther(Dictionary<string, object> dictionary, string key, Dictionary<string, object> other)
        {
            T result;
            if (TryGet(dictionary, key, out result))
            {
                return result;
            }
            return OrDefault(other, key);
        }
    }
}
