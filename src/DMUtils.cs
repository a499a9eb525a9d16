/*
 * Static helpers for a Unity project. They read typed values out of dictionaries of loosely typed
 * data and turn dates into '#'-separated strings and back. They also word-wrap text, group digits
 * with commas, and look up renderers, materials, shaders and textures under a GameObject. Smaller
 * helpers find enum values by name, shuffle arrays, create folders, copy Resources text assets
 * into files, and save or load PNG textures. Many helpers log through the shared Notify instance
 * and return a default, null, -1 or false instead of throwing, though casts and unchecked indexes
 * can still throw.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using UnityEngine; 

using Object = UnityEngine.Object;

public class DMUtils{
#region Dictionary Util  Functions 
	private static Notify notify;
	
	/// <summary>
	/// Builds the one logger, tagged with the class name, that every static method here writes to.
	/// </summary>
	static DMUtils() {
		notify = new Notify(typeof(DMUtils).Name);
	}
	
	/// <summary>
	/// A plain cast, so the stored object must be exactly TYPE; a boxed int read as long throws
	/// InvalidCastException. Only a missing key or a null dictionary yields inDefault.
	/// </summary>
	public static TYPE GetValueFromDict<TYPE>(IDictionary<string,object> dict,string key,TYPE inDefault) {
		if (dict == null) {
			notify.Warning("Dictionary = null ");
			return inDefault;
		}
				
		if (dict.ContainsKey(key)) {
			return (TYPE)dict[key];
		}
		return inDefault;
	}

	/// <summary>
	/// An empty string gives 0, not inDefault. Other values go through Convert.ToInt32, which
	/// rounds doubles to even (2.5 becomes 2, 3.5 becomes 4) and throws on non-numeric text or
	/// overflow.
	/// </summary>
	public static int GetIntValueFromDict(IDictionary<string,object> dict,string key,int inDefault) {
		if (dict == null) {
			notify.Warning("Dictionary = null Key = " + key);
			return inDefault;
		}
				
		if (dict.ContainsKey(key)) {
			if((dict[key]).GetType() == typeof(string) && (string)dict[key] == string.Empty) 
				return 0;
			return Convert.ToInt32(dict[key]);
		}
		return inDefault;
	}
	
	/// <summary>
	/// Same rules as the int version, with Convert.ToSingle: an empty string gives 0 and other text
	/// must parse as a number.
	/// </summary>
	public static float GetFloatValueFromDict(IDictionary<string,object> dict,string key,float inDefault) {
		if (dict == null) {
			notify.Warning("Dictionary = null Key = " + key);
			return inDefault;
		}
				
		if (dict.ContainsKey(key)) {
			if((dict[key]).GetType() == typeof(string) && (string)dict[key] == string.Empty) 
				return 0.0f;
			return Convert.ToSingle(dict[key]);
		}
		return inDefault;
	}
	
	public static uint GetUintValueFromDict(IDictionary<string,object> dict,string key,uint inDefault) {
		if (dict == null) {
			notify.Warning("Dictionary = null Key = " + key);
			return inDefault;
		}
				
		if (dict.ContainsKey(key)) {
			if((dict[key]).GetType() == typeof(string) && (string)dict[key] == string.Empty) 
				return 0;
			
			uint output = 0;
			// Unlike the int and float versions this parses the value's string form. A failure
			// such as "-1" or "1.5" logs a warning and returns inDefault instead of throwing.
			if(!uint.TryParse((dict[key]).ToString(), out output)) {
				notify.Warning("Error parsing UINT from key '" + key +"', value is " + dict[key]);	
				output = inDefault;
			}
			return output;
		}
		return inDefault;
	}	

	/// <summary>
	/// String-keyed overload: a string TYPE gets the raw text back, and every other TYPE goes
	/// through ParseForNumber.
	/// </summary>
	public static TYPE GetValueFromDict<TYPE>(IDictionary<string,string> dict,string key,TYPE inDefault) {
		if (dict == null) {
			notify.Warning("Dictionary = null Key = " + key);
			return inDefault;
		}
				
		if (dict.ContainsKey(key)) {
			Type typeToConvertTo = typeof(TYPE);
			if(typeToConvertTo.Equals(typeof(string))) {
				return (TYPE)(object)dict[key];
			}
			return ParseForNumber<TYPE>(dict[key],inDefault);
		}
		return inDefault;
	}
	
	/// <summary>
	/// Handles byte, int, uint, float, double and decimal with the current culture and
	/// NumberStyles.Number, so "1,234" parses as int 1234. Any other TYPE, null input, bad format
	/// or overflow, such as "1.5" for int, returns inDefault.
	/// </summary>
	public static TYPE ParseForNumber<TYPE>(string inString,TYPE inDefault) {

		try {
			Type typeToConvertTo = typeof(TYPE);
			
			if(typeToConvertTo.Equals(typeof(byte))) {
				return (TYPE)(object)byte.Parse(inString,NumberStyles.Number);
			}
			if(typeToConvertTo.Equals(typeof(int))) {
				return (TYPE)(object)int.Parse(inString,NumberStyles.Number);
			}
			if(typeToConvertTo.Equals(typeof(uint))) {
				return (TYPE)(object)uint.Parse(inString,NumberStyles.Number);
			}
			if(typeToConvertTo.Equals(typeof(float))) {
				return (TYPE)(object)float.Parse(inString,NumberStyles.Number);
			}
			if(typeToConvertTo.Equals(typeof(double))) {
				return (TYPE)(object)double.Parse(inString,NumberStyles.Number);
			}
			if(typeToConvertTo.Equals(typeof(decimal))) {
				return (TYPE)(object)decimal.Parse(inString,NumberStyles.Number);
			}

			return inDefault;
		} 
		catch (Exception) {
		}
		return inDefault;
	}
	
	public static bool IsNumeric(string Expression)
    {
        bool isNum;
        double retNum;

        // Uses NumberStyles.Any with the invariant culture, so the rules differ from
        // ParseForNumber, which uses the current culture.
        isNum = Double.TryParse(Convert.ToString(Expression), NumberStyles.Any, NumberFormatInfo.InvariantInfo,out retNum );
        return isNum;
    }

#endregion
	
#region  Date And Time relateed functions   

	/// <summary>
	/// Fields are unpadded and joined with '#', year first, which is the layout StringToDateTime
	/// splits back apart.
	/// </summary>
	public static String DateToString(DateTime date) {
		return  date.Year.ToString()+ "#" + date.Month.ToString() + "#" + date.Day.ToString();
	}
	
	public static String DateTimeToString(DateTime date) {
		return  DateToString(date) + "#"+ date.Hour.ToString() + "#" + date.Minute.ToString() + "#" + date.Second.ToString();
	}
	
	/// <summary>
	/// Fields left out default to year, month and day 1 and a zero time. A field that fails to
	/// parse becomes 0, which makes the month or day invalid, so the constructor throws and the
	/// current local time is returned, even when isUTC is set.
	/// </summary>
	public static DateTime StringToDateTime(String s, bool isUTC = false) {
		DateTime dt = DateTime.Now;
		String[] paramters = s.Split(new[] { '#' });
		int paramcount = paramters.Length;
		int year=1, month=1, date=1;
		int hour =0, minute =0, second =0;

		if (paramcount > 0) 	{ year 		= ParseForNumber<int>(paramters [0], 0); }
		if (paramcount > 1) 	{ month 	= ParseForNumber<int>(paramters [1], 0); }
		if (paramcount > 2) 	{ date 		= ParseForNumber<int>(paramters [2], 0); }
		if (paramcount > 3) 	{ hour 		= ParseForNumber<int>(paramters [3], 0); }
		if (paramcount > 4) 	{ minute 	= ParseForNumber<int>(paramters [4], 0); }
		if (paramcount > 5) 	{ second 	= ParseForNumber<int>(paramters [5], 0); }

		try {
			if(isUTC) {
				dt = new DateTime(year,month,date,hour,minute,second,DateTimeKind.Utc);
			}else{
				dt = new DateTime(year,month,date,hour,minute,second,DateTimeKind.Local);
			}
		}
		catch(Exception e) {
			notify.Warning("Invalid datetime format "+ s + e.Message);
			dt = DateTime.Now;
		}
		return dt;
	}
#endregion

#region Word Wrap 

	/// <summary>
	/// Breaks at the last space at or before lineLength and cuts hard at lineLength when there is
	/// none. Each line has its leading spaces trimmed and a newline appended, the last one
	/// included. "aaa bbb ccc" with 5 gives "aaa\nbbb\nccc\n", while text that already fits comes
	/// back unchanged with no newline.
	/// </summary>
	public static string Wordwrap(string str, int lineLength) {
	    if (str.Length <= lineLength) return (str);
	    var lines = new ArrayList();
	    while (true) {
	        if (str.Length <= lineLength) {
	            lines.Add(str);
	            break;
	        }
	        var found = false;
	        for (var i = lineLength; i >= 0; i--)
	            if (str.Substring(i, 1) == " ") {
	                lines.Add(str.Substring(0, i));
	                str = str.Substring(i + 1);
	                found = true;
	                break;
	            }
	        if (!found) {
	            lines.Add(str.Substring(0, lineLength));
	            str = str.Substring(lineLength);
	        }
	    }
	    var ret = string.Empty;
	    for (var i = 0; i < lines.Count; i++) {
	        var localLine = (string)lines[i];
	        localLine = localLine.TrimStart(' ');
	        ret += localLine + "\n";
	    }
	    return ret;
	}
#endregion 
 
#region adding commas to strings

	/// <summary>
	/// The integer part is grouped by the int overload, and the fraction is kept to five digits,
	/// truncated. 1234.5 gives fraction 50000, which is stripped to 5 with width 1 and yields
	/// "1,234.5"; 0.05 gives 5 with width 2 and yields "0.05".
	/// </summary>
	public static string AddCommas(float value)
	{
		float absValue = Mathf.Abs(value);
		
		int floatIntegerPart = Mathf.FloorToInt(absValue);
		float floatFractionPart = absValue - floatIntegerPart;
		
		string result = AddCommas(floatIntegerPart);
		floatFractionPart *= 100000;
		floatIntegerPart = Mathf.FloorToInt(floatFractionPart);
		int fractionDigits = 5;
		
		// Drops trailing zeros, down to a single digit, and cuts the width to match so that
		// PadLeft restores only the zeros that lead the fraction.
		for(;(floatIntegerPart%10) == 0 && floatIntegerPart >=10 ;floatIntegerPart /= 10, fractionDigits--) {
		}
		
		
		// A fraction under 0.00001 truncates to 0, and no decimal part is written.
		if(floatIntegerPart > 0) {
			result += "." + floatIntegerPart.ToString().PadLeft(fractionDigits, '0');
		}
		
		if(value < 0) {
			result = "-" + result;
		}
		
		return result;
	}
	
	/// <summary>
	/// Takes groups of three digits from the right. A group is padded to three digits only when
	/// more groups remain above it, so 1005 becomes "005" and then "1,005", while the top group
	/// stays unpadded.
	/// </summary>
	public static string AddCommas(int value)
	{
		if (value == 0) {
			return "0";
		}
		int localValue = Mathf.Abs(value);
		string result = string.Empty;

		for (; localValue > 0; localValue /= 1000) {
			string str = (localValue % 1000).ToString();
			for(;str.Length <3 && localValue >= 1000 ;str = "0" + str)
			{
			}

			if (result.Length > 0) {
				result = str + ","+ result;
			}else{
				result = str;
			}
		}
		
		if(value < 0) {
			return "-" + result;
		}
		return result;
	}
	
	public static UnityEngine.Transform FindChildTransform(UnityEngine.GameObject obj, string tname) {
		// GetComponentsInChildren includes obj itself, and the first Transform with an exactly
		// equal name in the returned order wins.
		UnityEngine.Component[] childTransforms = obj.GetComponentsInChildren(typeof(UnityEngine.Transform));
		foreach(UnityEngine.Component tr in childTransforms) {
			
			UnityEngine.Transform t = (UnityEngine.Transform) tr;
			if(t.name == tname) {
				return t;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Searches only the first Renderer under obj and matches by substring, so "Skin" also matches
	/// a material named "SkinDark". -1 means no renderer or no match.
	/// </summary>
	public static int FindMaterialIdx(UnityEngine.GameObject obj, string matName) {
		UnityEngine.Component rend = obj.GetComponentInChildren(typeof(UnityEngine.Renderer));
		
		if(rend != null) {
			
			UnityEngine.Renderer r = (Renderer)rend;
			int cnt = r.materials.Length;
			for(int i = 0;i< cnt ; i++) {
				if(r.materials[i].name.Contains(matName)) {
					return i;
				}
			}
		}
		return -1;
	}
	public static UnityEngine.Shader GetMaterialShader(UnityEngine.GameObject obj, int idx) {
		UnityEngine.Component rend = obj.GetComponentInChildren(typeof(UnityEngine.Renderer));
		
		if(rend != null) {
			
			UnityEngine.Renderer r = (Renderer)rend;
			// idx is not range-checked against the materials array.
			return r.materials[idx].shader;
		}
		notify.Warning("Missing Shader on material " + idx);
		return null;
	}
	public static void SetMaterialShader(UnityEngine.GameObject obj, int idx,String shaderName) {
		UnityEngine.Component rend = obj.GetComponentInChildren(typeof(UnityEngine.Renderer));
		
		if(rend != null) {
			
			UnityEngine.Renderer r = (Renderer)rend;
			// An unknown shader name logs a warning and leaves the material's shader as it was.
			Shader shader = Shader.Find(shaderName);
			if(shader !=null ) {
				r.materials[idx].shader = shader;
			}else{
				notify.Warning("Missing Shader " + shaderName);
			}
		}
	}
	
	/// <summary>
	/// Matches each renderer's own object name exactly, swaps the main texture of material idx, and
	/// returns the old texture so the caller can put it back. The not-found warning reads t.name.
	/// </summary>
	public static UnityEngine.Texture SetObjectTexture(UnityEngine.GameObject obj, string partName, int idx, UnityEngine.Texture  t) {
		UnityEngine.Component[] rends = obj.GetComponentsInChildren(typeof(UnityEngine.Renderer));
		foreach(UnityEngine.Component rend in rends) {
			Renderer renderer = (Renderer)rend;
			if(renderer.transform.name == partName) {
				UnityEngine.Texture oldT = renderer.materials[idx].mainTexture;
				renderer.materials[idx].mainTexture = t;
				return oldT;
			}
		}
		notify.Warning(partName + " not found in object " + obj.name + " for setting texture " + t.name);
		return null;
	}
	
	public static void SetObjectTexture(UnityEngine.GameObject obj, int idx, UnityEngine.Texture  t) {
		UnityEngine.Component rend = obj.GetComponentInChildren(typeof(UnityEngine.Renderer));
		
		if(rend != null) {
				
				UnityEngine.Renderer r = (Renderer)rend;
				r.materials[idx].mainTexture = t;
		}
	}
	
	public static void SetObjectTexture(UnityEngine.GameObject obj, int idx, string propertyName, UnityEngine.Texture  t) {
		UnityEngine.Component rend = obj.GetComponentInChildren(typeof(UnityEngine.Renderer));
		
		if(rend != null && propertyName!=null) {
				
				UnityEngine.Renderer r = (Renderer)rend;
				// Names the material does not have are skipped without any log.
				if(r.materials[idx].HasProperty(propertyName))	
					r.materials[idx].SetTexture(propertyName,t);
		}
	}
	
	public static UnityEngine.Texture GetObjectTexture(UnityEngine.GameObject obj, int idx) {
		UnityEngine.Component rend = obj.GetComponentInChildren(typeof(UnityEngine.Renderer));
		// Reads the main texture of material idx on the first Renderer found under obj.
		return ((Renderer)rend).materials[idx].mainTexture;
	}
	
		
	/// <summary>
	/// Needs an exact, case-sensitive match with the value's name. An unknown name returns the
	/// first element of Enum.GetValues rather than failing.
	/// </summary>
	public static TYPE FindEnum<TYPE>(string enumname) {
		TYPE[] enumarray = (TYPE[])Enum.GetValues(typeof(TYPE));
		
		foreach(TYPE v in enumarray) {
			if(enumname == v.ToString()) {
				return v;
			}
		}
		return enumarray[0];
	}

    public static void Shuffle<TYPE>(TYPE[] array) {
		// Makes Length swaps of two positions chosen independently by UnityEngine.Random.Range,
		// whose int upper bound is exclusive. A draw of the same index twice leaves the array
		// unchanged for that step.
		for(int i = 0;i < array.Length;i++) {
			int first = UnityEngine.Random.Range(0,array.Length);
			int second = UnityEngine.Random.Range(0,array.Length);
			
			if(first != second) {
				TYPE temp = array[first];
				array[first]= array[second];
				array[second] = temp;
			}
		}
	}

	/// <summary>
	/// True when the folder already exists or was created. A creation failure is logged and gives
	/// false.
	/// </summary>
	public static bool CheckAndCreateFolder(string fileDirPath) {
		// check and create Cache dir 
		if (!Directory.Exists(fileDirPath)) {
			try {
				Directory.CreateDirectory(fileDirPath);
				return true;
			}catch(Exception e) { 
				notify.Error("create cache dir Exception " + e);
			}
			return false;
		}
		return true;

	}

	/// <summary>
	/// Copies a Resources TextAsset to fileDirPath/fname only when that file is missing. An
	/// existing file is kept as is and never compared with the asset, and a folder, load or write
	/// failure returns false.
	/// </summary>
	public static bool CheckAndCreateCacheFiles(string fileDirPath, string resPath, string fname) {

		if (!CheckAndCreateFolder(fileDirPath)) {
			return false;
		}
		String  fileFullPath= fileDirPath + "/" + fname;
		if (!File.Exists(fileFullPath)) {
				TextAsset asset  = (TextAsset)Resources.Load(resPath);
				
				if(asset == null) {
					notify.Warning("Loading res failed from " + resPath);
					return false;
				}
								
				try {
					using (BinaryWriter binary = new BinaryWriter(File.Create(fileFullPath))) {
						binary.Write(asset.bytes);
						binary.Flush();
						binary.Close();
					} 
				} catch (Exception e) { 
					notify.Error("Save Exception " + e + " saving to " + fileFullPath); 
					return false;
				} 
				

		}

		return true;
	}
	
	public static string GetAppDataPath() {
		//All files put into iCloud backup must be  under /Documents folder.
		 // otherwise save game passes and failed in submission.
 		// https://developer.apple.com/library/ios/documentation/iPhone/Conceptual/iPhoneOSProgrammingGuide/AppDataBackup/AppDataBackup.html
		if (Application.platform == RuntimePlatform.IPhonePlayer) {	
			// Replace changes every occurrence of "Documents" in the path. Other platforms get
			// persistentDataPath unchanged.
			return Application.persistentDataPath.Replace("Documents","Library") ;
			// android default path:/Android/data/bundle.name/files
		}
		return Application.persistentDataPath;
		
	}
	
	public static string GetAppDataPathCache() {
		//All files put into iCloud backup must be  under /Documents folder.
		// otherwise save game passes and failed in submission.
		// https://developer.apple.com/library/ios/documentation/iPhone/Conceptual/iPhoneOSProgrammingGuide/AppDataBackup/AppDataBackup.html
		if (Application.platform == RuntimePlatform.IPhonePlayer) {	
			// Only the iPhone path gains "/Caches"; elsewhere this returns the same folder as
			// GetAppDataPath.
			return Application.persistentDataPath.Replace("Documents","Library") + "/Caches";
			// android default path:/Android/data/bundle.name/files
		}
		return Application.persistentDataPath;
		
	}
	
	/// <summary>
	/// Builds the path from the object upward, so a child under Parent under Root gives
	/// "Child/Parent/Root", the reverse of a top-down hierarchy path.
	/// </summary>
	public static string GetObjectFullPath(GameObject fp) {
		string path = fp.name;
		Transform trans = fp.transform.parent;
		while (trans != null) {
			path = path + '/' +  trans.name;
			trans =  trans.parent;
		}
		return path;
	}
	
	public static bool SaveTextureToFile(Texture2D texture, string fileFullPath) {

		if (texture == null) {
			return false;
		}
		try {
			// Encodes the texture as PNG and overwrites any file at the path. Any exception during
			// the encode or the write is logged and returns false.
			byte[] bytes = texture.EncodeToPNG(); 

			using (BinaryWriter binary = new BinaryWriter(File.Create(fileFullPath))) {
				binary.Write(bytes);
				binary.Flush();
				binary.Close();
				notify.Info("Texture File successfully saved to " + fileFullPath); 
			}
		} catch (Exception e) { 
			notify.Error("Save Exception " + e); 
			return false;
		} 
		return true;
	}
	
	// filepath = Application.persistentDataPath + "/val2.png"
	// This can load both PNG and JPG
	public static Texture2D LoadTextureFromFile(string fileFullPath, int w, int h) {
		if (!File.Exists(fileFullPath)) {
			notify.Info("Load texture file dosn't exist " + fileFullPath); 
			return null;
		}

		try {
			var bytes = File.ReadAllBytes(fileFullPath); 
			// LoadImage resizes the texture to the decoded image, so w and h only set the starting
			// size. Its return value is not checked.
			var tex = new Texture2D(w,h);
			tex.LoadImage(bytes);
			return tex;
		}catch(Exception e) {
			notify.Error("laod Exception " + e); 
		}
		return null;
		
	}
  
#endregion

}
