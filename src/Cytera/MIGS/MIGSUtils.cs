/*
 * Static helpers for the MIGS client: random IDs, MD5 and SHA-1 hex digests of UTF-8 text, tagged
 * logging through Unity's Debug.Log, typed reads from string-keyed object dictionaries, and a
 * version-string check. The dictionary getters share one pattern: a null dictionary returns the
 * type's default, and a missing key or a failed cast or conversion is caught, logged through
 * errorLog, and also yields the default. Debug logging depends on MIGSClient's debug flag, while
 * error and info logs always print.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Cytera.MIGS
{
public class MIGSUtils
	{
		//
		// Get Random Universally Unique ID
		//
		public static string getUUID()
		{
			return System.Guid.NewGuid().ToString();
		}
		
		//
		// Calculate MD5 Hash of a UTF-8 string and return as hex String
		//

		public static string getMD5String(string input)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(input);
			MD5CryptoServiceProvider md5Service = new MD5CryptoServiceProvider();
			byte[] hash = md5Service.ComputeHash(bytes);
			// MD5 yields 16 bytes, so the result is always 32 lowercase hex characters.
			return _getStringFromByteArray(hash);			
		}
		
		public static string getSHA1String(string input)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(input);
			SHA1CryptoServiceProvider sha1hash = new SHA1CryptoServiceProvider();
			byte[] hash = sha1hash.ComputeHash(bytes);
			// SHA-1 yields 20 bytes, so the result is always 40 lowercase hex characters.
			return _getStringFromByteArray(hash);
		}
	
		private static string _getStringFromByteArray(byte[] array)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < array.Length; i++)
			{
				// "x2" keeps each byte two digits wide, e.g. byte 10 becomes "0a", so the output
				// length is twice the input length.
				sb.Append(array[i].ToString("x2"));
			}
			return sb.ToString();
		}
		

		//
		// Log as DEBUG (if debug log is enabled on MIGSClient)
		//
		public static void debugLog(string str)
		{
			// The flag is read on every call, so toggling it takes effect immediately.
			if (MIGSClient.getShowDebugLog())
				Debug.Log(MIGSClientVersion.kLogTag + " " + str);
		}
		
		//
		// Log as ERROR
		//
		public static void errorLog(string str)
		{
			Debug.Log(MIGSClientVersion.kLogTag + " " + str);
		}
		
		//
		// Log as INFO
		//
		public	static void infoLog(string str)
		{
			Debug.Log(MIGSClientVersion.kLogTag + " " + str);
		}
		
		//
		// Get value from Dictionary as boolean
		//
		public static bool getBoolFromDictionary(Dictionary<string, object> dictionary, string key)
		{
			bool retVal = false;
			if (dictionary != null)
			{
				try {
					// This is an unboxing cast, so the stored value must be a real bool; a string
					// "true" throws and the method returns false.
					retVal = (bool) dictionary[key];
				} catch (Exception ex) {
					errorLog ("getBoolFromDictionary key=" + key + " exception: " + ex);
				}
			}
			return retVal;
		}
		
		//
		// Get value from Dictionary as int
		//	
		public static int getIntFromDictionary(Dictionary<string, object> dictionary, string key)
		{
			int retVal = 0;
			if (dictionary != null)
			{
				try {
					object val = dictionary [key];
					// Convert accepts any numeric type or numeric string; doubles round to even,
					// e.g. 2.5 gives 2 and 3.5 gives 4, and out-of-range values throw and give 0.
					retVal = System.Convert.ToInt32(val);
				} catch (Exception ex) {
					errorLog ("getIntFromDictionary key=" + key + " exception: " + ex);
				}
			}
			return retVal;
		}
		
		//
		// Get value from Dictionary as double
		//	
		public static double getDoubleFromDictionary(Dictionary<string, object> dictionary, string key)
		{
			double retVal = 0.0;
			if (dictionary != null)
			{
				try {
					object val = dictionary [key];
					
					retVal = System.Convert.ToDouble(val);
				} catch (Exception ex) {
					errorLog ("getDoubleFromDictionary key=" + key + " exception: " + ex);
				}
			}
			return retVal;
		}
		
		//
		// Get value from Dictionary as string
		//
		public static string getStringFromDictionary(Dictionary<string, object> dictionary, string key)
		{
			string retVal = null;
			if (dictionary != null)
			{
				try {
					// A stored null passes the cast and returns null; a non-string value throws
					// and also returns null.
					retVal = (string) dictionary[key];
				} catch (Exception ex) {
					errorLog ("getStringFromDictionary key=" + key + " exception: " + ex);
				}
			}
			return retVal;
		}
		
		//
		// Get value from Dictionary as Dictionary
		//
		public static Dictionary<string, object> getDictionaryFromDictionary(Dictionary<string, object> dictionary, string key)
		{
			Dictionary<string, object> retVal = null;
			if (dictionary != null)
			{
				try {
					retVal = (Dictionary<string, object>) dictionary[key];
				} catch (Exception ex) {
					errorLog ("getDictionaryFromDictionary key=" + key + " exception: " + ex);
				}
			}
			return retVal;
		}
		
		//
		// Convert List of objects to List of Dictionary
		//
		public static List<Dictionary<string, object> > getListFromDictionary(Dictionary<string, object> dictionary, string key)
		{
			List<Dictionary<string, object> > retVal = null;
			if (dictionary != null)
			{
				try {
					List<object> _arrayList = (List<object>) dictionary [key];
					// The list is created before the elements are cast, so a non-dictionary
					// element returns the entries before it rather than null, e.g. [d1, 5, d2]
					// gives [d1].
					retVal = new List<Dictionary<string, object>>();
					foreach(object myObject in _arrayList)
					{
						Dictionary<string, object> myDictionary = (Dictionary<string, object>) myObject;
						retVal.Add(myDictionary);
					}
				} catch (Exception ex) {
					errorLog ("getListFromDictionary key=" + key + " exception: " + ex);
				}
			}
			return retVal;
		}
		
		//
		// Validate a version string using regex test:
		// 3.23.11
		// 3.23
		// 4
		//
		public	static bool validateVersionString(string versionString)
		{
			string regEx = "^(\\d+\\.)?(\\d+\\.)?(\\d+)$";
			Regex myRegex = new Regex(regEx, RegexOptions.IgnoreCase);
			return myRegex.IsMatch(versionString);
		}
		
		
	}
}
