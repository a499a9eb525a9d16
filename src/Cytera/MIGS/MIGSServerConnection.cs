using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Cytera.MIGS
{
	/// <summary>
	/// One request to the MIGS server: a POST whose form field "data" holds the parameters as JSON
	/// (with the game id), and "hash" the MD5 of that JSON and the private key. The Authorization
	/// header carries the environment's key, If-None-Match the traffic reducer code. The reply
	/// runs as a coroutine on the given MonoBehaviour and reaches onCompleted on the main thread,
	/// with the parsed JSON object, or null on a connection error or a reply that isn't one.
	/// </summary>
	public class MIGSServerConnection
	{
		public delegate void onCompletedHandler(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject);

		public event onCompletedHandler onCompleted;

		private MonoBehaviour mGameObject;
		private string mAuthHeader;
		private string mPrivateKey;
		private string mAppVersion;
		private string mAppLayer;
		private string mGameId;
		private string mUrl;
		private Dictionary<string, object> mParameters;
		private string mTrafficReducerCode;
		private Dictionary<string, object> mAttachedData;
		private string mETagValue;

		public MIGSServerConnection(MonoBehaviour gameObject, string authHeader, string privateKey, string appVersion, string appLayer, string gameId)
		{
			mGameObject = gameObject;
			mAuthHeader = authHeader;
			mPrivateKey = privateKey;
			mAppVersion = appVersion;
			mAppLayer = appLayer;
			mGameId = gameId;
		}

		public void setUrl(string url)
		{
			mUrl = url;
		}

		public void setParameters(Dictionary<string, object> parameters)
		{
			mParameters = parameters;
		}

		// Null sends the request without a code.
		public void setTrafficReducerCode(string code)
		{
			mTrafficReducerCode = code;
		}

		public void setAttachedData(Dictionary<string, object> attachedData)
		{
			mAttachedData = attachedData;
		}

		public Dictionary<string, object> getAttachedData()
		{
			return mAttachedData;
		}

		// The ETag of the reply, or null when it had none.
		public string getETagValue()
		{
			return mETagValue;
		}

		public void start()
		{
			mGameObject.StartCoroutine(_send());
		}

		private IEnumerator _send()
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			if (mParameters != null)
			{
				foreach (KeyValuePair<string, object> pair in mParameters)
				{
					data[pair.Key] = pair.Value;
				}
			}
			data["gameId"] = mGameId;
			if (mAppVersion != null)
			{
				data["appVersion"] = mAppVersion;
			}
			if (!string.IsNullOrEmpty(mAppLayer))
			{
				data["appLayer"] = mAppLayer;
			}
			string dataJSON = MIGSMiniJsonExtensions.toMIGSJson(data);

			WWWForm form = new WWWForm();
			form.AddField("data", dataJSON);
			form.AddField("hash", MIGSUtils.getMD5String(dataJSON + mPrivateKey));

			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers["Authorization"] = mAuthHeader;
			if (mTrafficReducerCode != null)
			{
				headers["If-None-Match"] = mTrafficReducerCode;
			}

			MIGSUtils.debugLog("POST " + mUrl + " data=" + dataJSON);
			WWW www = new WWW(mUrl, form.data, headers);
			yield return www;

			Dictionary<string, object> response = null;
			if (www.error != null)
			{
				MIGSUtils.errorLog("Connection error " + mUrl + ": " + www.error);
			}
			else
			{
				MIGSUtils.debugLog("Reply " + mUrl + ": " + www.text);
				response = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(www.text);
				if (www.responseHeaders != null)
				{
					foreach (KeyValuePair<string, string> header in www.responseHeaders)
					{
						if (string.Equals(header.Key, "ETag", StringComparison.OrdinalIgnoreCase))
						{
							mETagValue = header.Value;
						}
					}
				}
			}

			if (onCompleted != null)
			{
				onCompleted(this, response);
			}
		}
	}
}
