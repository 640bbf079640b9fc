/*
 * Reads and writes single PlayerPrefs values, choosing the int, float or string accessor from the
 * value's runtime type.
 */
using UnityEngine;

// Legacy key/value store of older save games (int, float and string values in PlayerPrefs)
public static class LoadAndSave
{
    public static T LoadValue<T>(string key, T defaultValue)
    {
        object value = defaultValue;
        // Ints and floats are detected from the default's runtime type. Strings are detected from
        // T, so a null string default still reads from PlayerPrefs. Any other type returns the
        // default unchanged.
        if (defaultValue is int)
        {
            value = PlayerPrefs.GetInt(key, (int)value);
        }
        else if (defaultValue is float)
        {
            value = PlayerPrefs.GetFloat(key, (float)value);
        }
        else if (typeof(T) == typeof(string))
        {
            value = PlayerPrefs.GetString(key, (string)value);
        }
        return (T)value;
    }

    public static void SaveValue<T>(string key, T value)
    {
        object boxed = value;
        if (boxed is int)
        {
            PlayerPrefs.SetInt(key, (int)boxed);
        }
        else if (boxed is float)
        {
            PlayerPrefs.SetFloat(key, (float)boxed);
        }
        else
        {
            // Any other type is stored as its ToString text, and null as an empty string.
            PlayerPrefs.SetString(key, boxed == null ? string.Empty : boxed.ToString());
        }
    }
}
