using System.Collections.Generic;
using MiniJSON;

namespace Cytera.MIGS
{
	// The JSON conversions MIGS uses, over MiniJSON.
	public static class MIGSMiniJsonExtensions
	{
		// Null when the text is not a JSON object.
		public static Dictionary<string, object> dictionaryFromMIGSJson(this string json)
		{
			return Json.Deserialize(json) as Dictionary<string, object>;
		}

		public static string toMIGSJson(this object obj)
		{
			return Json.Serialize(obj);
		}
	}
}
