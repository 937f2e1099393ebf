// Stand-in of the Unify wiki "ArrayPrefs2" helper (PlayerPrefsX): bools, longs and arrays stored over UnityEngine.PlayerPrefs.
using System;
using System.Text;
using UnityEngine;

public static class PlayerPrefsX
{
	// a bool is an int 0/1 under its own key, as ArrayPrefs2 does
	public static bool SetBool(string name, bool value)
	{
		PlayerPrefs.SetInt(name, value ? 1 : 0);
		return true;
	}

	public static bool GetBool(string name)
	{
		return PlayerPrefs.GetInt(name, 0) == 1;
	}

	public static bool GetBool(string name, bool defaultValue)
	{
		return PlayerPrefs.HasKey(name) ? GetBool(name) : defaultValue;
	}

	// a long is two ints under key_lowBits and key_highBits, as ArrayPrefs2 does
	public static void SetLong(string key, long value)
	{
		int lowBits, highBits;
		SplitLong(value, out lowBits, out highBits);
		PlayerPrefs.SetInt(key + "_lowBits", lowBits);
		PlayerPrefs.SetInt(key + "_highBits", highBits);
	}

	public static long GetLong(string key, long defaultValue)
	{
		int lowBits, highBits;
		SplitLong(defaultValue, out lowBits, out highBits);
		lowBits = PlayerPrefs.GetInt(key + "_lowBits", lowBits);
		highBits = PlayerPrefs.GetInt(key + "_highBits", highBits);
		ulong ret = (uint)highBits;
		ret = ret << 32;
		return (long)(ret | (ulong)(uint)lowBits);
	}

	public static long GetLong(string key)
	{
		return GetLong(key, 0);
	}

	static void SplitLong(long input, out int lowBits, out int highBits)
	{
		lowBits = (int)(uint)(ulong)input;
		highBits = (int)(uint)(input >> 32);
	}

	// arrays: a string "count|item|item..." with each item escaped
	public static bool SetIntArray(string key, int[] intArray)
	{
		if (intArray == null) intArray = new int[0];
		var items = new string[intArray.Length];
		for (int i = 0; i < intArray.Length; i++)
			items[i] = intArray[i].ToString(System.Globalization.CultureInfo.InvariantCulture);
		// Unlike ArrayPrefs2, which stores an array as Base64 of its bytes, this stub stores a
		// readable count-and-items string, so a value saved by one cannot be read by the other.
		PlayerPrefs.SetString(key, Encode(items));
		return true;
	}

	public static int[] GetIntArray(string key)
	{
		var items = Decode(PlayerPrefs.GetString(key, string.Empty));
		var ints = new int[items.Length];
		for (int i = 0; i < items.Length; i++)
			int.TryParse(items[i], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out ints[i]);
		return ints;
	}

	public static int[] GetIntArray(string key, int defaultValue, int defaultSize = 0)
	{
		if (PlayerPrefs.HasKey(key)) return GetIntArray(key);
		var ints = new int[Math.Max(0, defaultSize)];
		for (int i = 0; i < ints.Length; i++) ints[i] = defaultValue;
		return ints;
	}

	public static bool SetStringArray(string key, string[] stringArray)
	{
		PlayerPrefs.SetString(key, Encode(stringArray ?? new string[0]));
		return true;
	}

	public static string[] GetStringArray(string key)
	{
		return Decode(PlayerPrefs.GetString(key, string.Empty));
	}

	public static string[] GetStringArray(string key, string defaultValue, int defaultSize = 0)
	{
		if (PlayerPrefs.HasKey(key)) return GetStringArray(key);
		var strings = new string[Math.Max(0, defaultSize)];
		for (int i = 0; i < strings.Length; i++) strings[i] = defaultValue;
		return strings;
	}

	static string Encode(string[] items)
	{
		var sb = new StringBuilder();
		sb.Append(items.Length);
		foreach (var item in items)
			sb.Append('|').Append(Uri.EscapeDataString(item ?? string.Empty));
		return sb.ToString();
	}

	static string[] Decode(string stored)
	{
		if (string.IsNullOrEmpty(stored)) return new string[0];
		var parts = stored.Split('|');
		int count;
		if (!int.TryParse(parts[0], out count) || count != parts.Length - 1) return new string[0];
		var items = new string[count];
		for (int i = 0; i < count; i++) items[i] = Uri.UnescapeDataString(parts[i + 1]);
		return items;
	}
}
