using System.Collections.Generic;
using Infrastructure.MiniJSON;
using UnityEngine;

namespace Infrastructure;

public class JsonConfigParser
{
	public static string JsonConfig => ResourceLoader<TextAsset>.GetResource("Data", "JsonConfig").text;

	/// <summary>
	/// Every string is flattened into one entry list, so later strings append after earlier ones; a
	/// string that fails to parse is logged and skipped, and the rest still load.
	/// </summary>
	public static ConfigEntity ParseConfig(IEnumerable<string> jsonStrings)
	{
		List<KeyValuePair<string, object>> entries = new List<KeyValuePair<string, object>>();
		foreach (string jsonString in jsonStrings)
		{
			try
			{
				Dictionary<string, object> parsedJson = (Dictionary<string, object>)Json.Deserialize(jsonString);
				if (parsedJson == null)
				{
					Debug.LogError("parsedJson is null after deserializing.");
				}
				IterateJson(parsedJson, delegate(string key, object val)
				{
					entries.Add(new KeyValuePair<string, object>(key, val));
				});
			}
			catch (System.Exception ex)
			{
				Debug.LogError("Error parsing file starting with: " + jsonString.Substring(0, System.Math.Min(100, jsonString.Length)));
				Debug.LogException(ex);
			}
		}
		// The result is a root entity with no parent, and an empty name and path.
		return new ConfigEntity(null, "", "", entries);
	}

	/// <summary>
	/// Keys are visited in the order stored under "~ORDER~", and nested objects get dotted paths
	/// such as "a.b.c".
	/// </summary>
	private static void IterateJson(Dictionary<string, object> parsedJson, System.Action<string, object> action, string parents = "")
	{
		if (parsedJson == null)
		{
			Utils.LogException("parsedJson is null: " + parents);
		}
		_ = parsedJson["~ORDER~"];
		foreach (string item in parsedJson["~ORDER~"] as List<string>)
		{
			object obj = parsedJson[item];
			string text = parents;
			if (!string.IsNullOrEmpty(text))
			{
				text += ".";
			}
			string text2 = item;
			// A "~!" prefix is removed, and the key is first reported with a null value before its
			// real value.
			if (text2.StartsWith("~!"))
			{
				text2 = text2.Substring(2);
				action.Invoke(text + text2, null);
			}
			text += text2;
			if (obj is Dictionary<string, object>)
			{
				IterateJson((Dictionary<string, object>)obj, action, text);
				continue;
			}
			// Scalars, empty lists and lists whose first item is not an object go out as plain
			// values.
			if (!(obj is List<object> list) || list.Count <= 0 || !(list[0] is Dictionary<string, object>))
			{
				action.Invoke(text, obj);
				continue;
			}
			// Each object in a list becomes its own entry list with paths relative to that object;
			// non-object items are logged and dropped.
			List<List<KeyValuePair<string, object>>> list2 = new List<List<KeyValuePair<string, object>>>();
			List<object> list3 = obj as List<object>;
			for (int i = 0; i < list3.Count; i++)
			{
				if (!(list3[i] is Dictionary<string, object> parsedJson2))
				{
					Debug.LogException(new LoggedException("Config error - list of json objects has a non-object value: {0}[{1}]", new object[2] { text, i }));
					continue;
				}
				List<KeyValuePair<string, object>> subEntityEntries = new List<KeyValuePair<string, object>>();
				IterateJson(parsedJson2, delegate(string subEntityKey, object subEntityVal)
				{
					subEntityEntries.Add(new KeyValuePair<string, object>(subEntityKey, subEntityVal));
				});
				list2.Add(subEntityEntries);
			}
			action.Invoke(text, list2);
		}
	}
}
