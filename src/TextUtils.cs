/*
 * Static shortcuts into GameSpecificConnector.TextsConfig for looking up localized text, plus
 * helpers that format numbers, percents, Roman numerals and highlight tags for display. Name and
 * description lookups add a suffix to the key through KeyName and KeyDesc, so GetName("sword")
 * looks up "sword.name".
 */
using System;
using System.Collections.Generic;

namespace Infrastructure;

public static class TextUtils
{
	public static readonly string KeyName = "{0}.name";

	public static readonly string KeyDesc = "{0}.desc";

	/// <summary>
	/// Does the same lookup as GetTextOrReturnKey.
	/// </summary>
	public static string GetTextNoErrorTemp(string key, params object[] format)
	{
		return GameSpecificConnector.TextsConfig.GetTextOrReturnKey(key, format);
	}

	public static string GetText(string key, params object[] format)
	{
		return GameSpecificConnector.TextsConfig.GetText(key, format);
	}

	public static string GetName(string key, params object[] format)
	{
		return GameSpecificConnector.TextsConfig.GetText(string.Format(KeyName, key), format);
	}

	public static string GetDesc(string key, params object[] format)
	{
		return GameSpecificConnector.TextsConfig.GetText(string.Format(KeyDesc, key), format);
	}

	public static string GetTextOrReturnKey(string key, params object[] format)
	{
		return GameSpecificConnector.TextsConfig.GetTextOrReturnKey(key, format);
	}

	public static string GetTextOrDefault(string key, string defaultValue, params object[] format)
	{
		return GameSpecificConnector.TextsConfig.GetTextOrDefault(key, defaultValue, format);
	}

	public static bool HasName(string key)
	{
		return GameSpecificConnector.TextsConfig.HasKey(string.Format(KeyName, key));
	}

	public static bool HasDesc(string key)
	{
		return GameSpecificConnector.TextsConfig.HasKey(string.Format(KeyDesc, key));
	}

	public static bool HasKey(string key)
	{
		return GameSpecificConnector.TextsConfig.HasKey(key);
	}

	public static bool HasKeyAndId(string key, string id)
	{
		return GameSpecificConnector.TextsConfig.HasKeyAndId(key, id);
	}

	public static string GetTextFromKeyAndId(string key, string id, params object[] format)
	{
		return GameSpecificConnector.TextsConfig.GetTextFromKeyAndId(key, id, format);
	}

	/// <summary>
	/// Turns highlight tags into Unity rich-text color tags: "&lt;highlight&gt;5&lt;/highlight&gt;"
	/// becomes "&lt;color=#85E29B&gt;5&lt;/color&gt;".
	/// </summary>
	public static string FormatTextHighlight(string text, string colorFormat = "#85E29B")
	{
		return text.Replace("<highlight>", "<color=" + colorFormat + ">").Replace("</highlight>", "</color>");
	}

	public static string FormatHighlight(this string text, string colorFormat = "#85E29B")
	{
		return FormatTextHighlight(text, colorFormat);
	}

	/// <summary>
	/// Returns the child names of the config entry at parentKey.
	/// </summary>
	public static string[] GetTextSubkeys(string parentKey)
	{
		return GameSpecificConnector.TextsConfig.Config.GetValue<ConfigEntity>(parentKey).ChildNames;
	}

	public static string GetRandomNameFromPool(string poolName)
	{
		return GameSpecificConnector.TextsConfig.GetRandomNameFromPool(poolName);
	}

	public static List<string> GetRandomNamePool(string poolName)
	{
		return GameSpecificConnector.TextsConfig.GetRandomNamePool(poolName);
	}

	/// <summary>
	/// Takes a fraction: 0.125 gives "12.5" and 0.5 gives "50", using the current culture's decimal
	/// separator.
	/// </summary>
	public static string GetPercentValueTextWithoutSign(float value)
	{
		return (value * 100f).ToString("0.#");
	}

	public static string GetPercentValueText(float value)
	{
		return GetPercentValueTextWithoutSign(value) + "%";
	}

	/// <summary>
	/// Only 1 to 10 are converted; other numbers come back as digits. For 4 an "I" and then a "V"
	/// are added and number becomes -1, so no more "I"s follow; 7 gives "V" and then two "I"s.
	/// </summary>
	public static string GetRomanNumberText(int number)
	{
		if (number <= 0 || number > 10)
		{
			return number.ToString();
		}
		string text = "";
		if (number >= 9)
		{
			if (number == 9)
			{
				text += "I";
			}
			return text + "X";
		}
		if (number >= 4)
		{
			if (number == 4)
			{
				text += "I";
			}
			text += "V";
			number -= 5;
		}
		if (number > 0)
		{
			for (int i = 0; i < number; i++)
			{
				text += "I";
			}
		}
		return text;
	}

	/// <summary>
	/// Keeps about four significant digits: 56.7 stays "56.7", 1234 gives "1.23K", 12345 gives
	/// "12.3K", 123456 gives "123K" and 2500000 gives "2.5M"; negative values take the first
	/// branch.
	/// </summary>
	public static string GetNumberLimitedDigits4(float number)
	{
		if (number < 100f)
		{
			return number.ToString("0.#");
		}
		if (number < 1000f)
		{
			return number.ToString("0");
		}
		if (number < 10000f)
		{
			return (number / 1000f).ToString("0.##") + "K";
		}
		if (number < 100000f)
		{
			return (number / 1000f).ToString("0.#") + "K";
		}
		if (number < 1000000f)
		{
			return (number / 1000f).ToString("0") + "K";
		}
		// In this custom format string, "M" is copied into the output as a literal after the
		// number.
		return (number / 1000000f).ToString("0.#M");
	}

	/// <summary>
	/// Three-digit variant: 5.4 gives "5.4", 56.7 gives "57", 4560 gives "4.6K", 45600 gives "46K"
	/// and 4560000 gives "4.6M".
	/// </summary>
	public static string GetNumberLimitedDigits3(float number)
	{
		if (number < 10f)
		{
			return number.ToString("0.#");
		}
		if (number < 1000f)
		{
			return number.ToString("0");
		}
		if (number < 10000f)
		{
			return (number / 1000f).ToString("0.#") + "K";
		}
		if (number < 1000000f)
		{
			return (number / 1000f).ToString("0") + "K";
		}
		if (number < 10000000f)
		{
			return (number / 1000000f).ToString("0.#") + "M";
		}
		return (number / 1000000f).ToString("0") + "M";
	}
}
