// Stand-in for the PlayerPrefsX helper (int arrays in PlayerPrefs), kept as comma-separated text.
using System;
using UnityEngine;

public class PlayerPrefsX
{
	public static bool SetIntArray(string key, int[] intArray)
	{
		PlayerPrefs.SetString(key, string.Join(",", intArray));
		return true;
	}

	public static int[] GetIntArray(string key, int defaultValue, int defaultSize)
	{
		if (!PlayerPrefs.HasKey(key))
		{
			int[] defaults = new int[defaultSize];
			Array.Fill(defaults, defaultValue);
			return defaults;
		}
		string text = PlayerPrefs.GetString(key);
		return text.Length == 0 ? new int[0] : Array.ConvertAll(text.Split(','), int.Parse);
	}
}
