/*
 * Turns JSON text into one flat list of dotted-key entries wrapped in a ConfigEntity. ParseConfig
 * deserializes each string and hands the object to IterateJson, which walks keys in the order
 * listed under "~ORDER~" and reports every leaf through a callback. Entries from all strings go
 * into one list in input order, and duplicate keys are kept as separate entries. A list of objects
 * is not flattened: it becomes one entry holding a list of per-element entry lists.
 */
using System.Collections.Generic;
using Infrastructure.MiniJSON;
using UnityEngine;

namespace Infrastructure;

public class JsonConfigParser
{
	public static string JsonConfig => ResourceLoader<TextAsset>.GetResource("Data", "JsonConfig").text;

	public static ConfigEntity ParseConfig(IEnumerable<string> jsonStrings)
	{
		List<KeyValuePair<string, object>> entries = new List<KeyValuePair<string, object>>();
		foreach (string jsonString in jsonStrings)
		{
			// A string that fails to parse or cast is logged with at most its first 100 characters
			// and skipped, so the other strings still contribute.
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
		return new ConfigEntity(null, "", "", entries);
	}

	private static void IterateJson(Dictionary<string, object> parsedJson, System.Action<string, object> action, string parents = "")
	{
		if (parsedJson == null)
		{
			Utils.LogException("parsedJson is null: " + parents);
		}
		// Example: {"a":{"b":1}} with no parent yields ("a.b", 1); under parent "p" it yields
		// ("p.a.b", 1).
		foreach (string item in parsedJson["~ORDER~"] as List<string>)
		{
			object value = parsedJson[item];
			string path = parents;
			if (!string.IsNullOrEmpty(path))
			{
				path += ".";
			}
			string key = item;
			// A "~!" prefix is stripped, and the bare path is first reported with a null value;
			// "~!x":{"y":2} emits ("x", null) and then ("x.y", 2).
			if (key.StartsWith("~!"))
			{
				key = key.Substring(2);
				action.Invoke(path + key, null);
			}
			path += key;
			if (value is Dictionary<string, object>)
			{
				IterateJson((Dictionary<string, object>)value, action, path);
				continue;
			}
			if (!(value is List<object> items) || items.Count <= 0 || !(items[0] is Dictionary<string, object>))
			{
				action.Invoke(path, value);
				continue;
			}
			List<List<KeyValuePair<string, object>>> subEntities = new List<List<KeyValuePair<string, object>>>();
			for (int i = 0; i < items.Count; i++)
			{
				if (!(items[i] is Dictionary<string, object> subJson))
				{
					Debug.LogException(new LoggedException("Config error - list of json objects has a non-object value: {0}[{1}]", new object[2] { path, i }));
					continue;
				}
				List<KeyValuePair<string, object>> subEntityEntries = new List<KeyValuePair<string, object>>();
				// Each element is walked with no parent, so its keys are relative to the element
				// and do not start with path.
				IterateJson(subJson, delegate(string subEntityKey, object subEntityVal)
				{
					subEntityEntries.Add(new KeyValuePair<string, object>(subEntityKey, subEntityVal));
				});
				subEntities.Add(subEntityEntries);
			}
			action.Invoke(path, subEntities);
		}
	}
}
