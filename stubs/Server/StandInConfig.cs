// Stand-in for the game's accounts/config server: the config endpoints (last-updated, and the sections of the config data the game ships).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json.Nodes;

sealed class StandInConfig
{
	const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
	readonly string dataFile;
	DateTime lastModified;
	bool lastModifiedSet;

	public StandInConfig(string resourcesDir)
	{
		// The same file seeds the game's config cache (Resources GCS/GCS, the converted form
		// section -> group -> property -> {type, values: language -> value}).
		dataFile = Path.Combine(resourcesDir, "GCS", "GCS.json");
		if (!File.Exists(dataFile))
		{
			dataFile = Path.Combine(resourcesDir, "GCS", "GCS.txt");
		}
	}

	public DateTime LastModified
	{
		get
		{
			if (lastModifiedSet)
			{
				return lastModified;
			}
			DateTime time = File.Exists(dataFile) ? File.GetLastWriteTimeUtc(dataFile) : DateTime.UtcNow;
			return new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second);
		}
		set
		{
			lastModified = value;
			lastModifiedSet = true;
		}
	}

	public StandInReply Answer(string endpoint)
	{
		JsonObject result = new JsonObject { ["meta"] = new JsonObject { ["dateLastModified"] = LastModified.ToString(TimeFormat, CultureInfo.InvariantCulture) } };
		if (endpoint.StartsWith("getconfig/"))
		{
			result["sections"] = Sections();
		}
		JsonObject response = new JsonObject { ["timestamp"] = DateTime.UtcNow.ToString(TimeFormat, CultureInfo.InvariantCulture), ["status"] = "OK", ["message"] = "" };
		return new StandInReply(new JsonObject { ["response"] = response, ["result"] = result });
	}

	// The data file back in the server's form: sections of property groups of properties, each
	// with its values as a list of {language, value}.
	JsonArray Sections()
	{
		JsonArray sections = new JsonArray();
		JsonObject data = File.Exists(dataFile) ? JsonNode.Parse(File.ReadAllText(dataFile)) as JsonObject : null;
		if (data == null)
		{
			return sections;
		}
		foreach (KeyValuePair<string, JsonNode> section in data)
		{
			JsonArray groups = new JsonArray();
			foreach (KeyValuePair<string, JsonNode> group in (JsonObject)section.Value)
			{
				JsonArray properties = new JsonArray();
				foreach (KeyValuePair<string, JsonNode> property in (JsonObject)group.Value)
				{
					JsonArray values = new JsonArray();
					JsonObject valueMap = property.Value["values"] as JsonObject;
					if (valueMap != null)
					{
						foreach (KeyValuePair<string, JsonNode> value in valueMap)
						{
							values.Add(new JsonObject { ["language"] = value.Key, ["value"] = value.Value == null ? null : value.Value.DeepClone() });
						}
					}
					JsonObject prop = new JsonObject { ["code"] = property.Key, ["values"] = values };
					if (property.Value["type"] != null)
					{
						prop["type"] = property.Value["type"].DeepClone();
					}
					properties.Add(prop);
				}
				groups.Add(new JsonObject { ["code"] = group.Key, ["properties"] = properties });
			}
			sections.Add(new JsonObject { ["code"] = section.Key, ["propertyGroups"] = groups });
		}
		return sections;
	}
}
