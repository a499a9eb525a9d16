/*
 * Sends one signed request to a MIGS endpoint and reports the parsed reply. The caller sets the
 * URL, parameters, optional traffic-reducer code and attached data, then calls start, which runs
 * _send as a coroutine on the MonoBehaviour given at construction. Setters called after start are
 * too late for the request, because StartCoroutine runs _send at once up to its yield. _send
 * merges the parameters with the game id, app version and app layer. It signs that JSON, posts it,
 * records any ETag, and raises onCompleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Cytera.MIGS
{
	// One MIGS request: POST form "data" (parameters as JSON) and "hash"; onCompleted gets the reply object, or null on an error.
	public class MIGSServerConnection
	{
		public delegate void onCompletedHandler(MIGSServerConnection connection, Dictionary<string, object> responseJSONObject);

		/// <summary>
		/// Raised at the end of each _send run, passing this connection so handlers can read its
		/// attached data and ETag.
		/// </summary>
		public event onCompletedHandler onCompleted;

		/// <summary>
		/// Only hosts the coroutine: destroying this object or deactivating its GameObject stops
		/// the request, and onCompleted is then never raised.
		/// </summary>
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
			// A fresh copy, so the keys added below never change the caller's dictionary; they
			// also override same-named parameters.
			Dictionary<string, object> data = new Dictionary<string, object>();
			if (mParameters != null)
			{
				foreach (KeyValuePair<string, object> pair in mParameters)
				{
					data[pair.Key] = pair.Value;
				}
			}
			data["gameId"] = mGameId;
			// An empty app version is still sent, as an empty string, while an empty app layer is
			// left out.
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
			// The hash covers the exact JSON text sent as data, followed by the private key; the
			// key itself is not in the form.
			form.AddField("hash", MIGSUtils.getMD5String(dataJSON + mPrivateKey));

			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers["Authorization"] = mAuthHeader;
			if (mTrafficReducerCode != null)
			{
				headers["If-None-Match"] = mTrafficReducerCode;
			}

			MIGSUtils.debugLog("POST " + mUrl + " data=" + dataJSON);
			WWW www = new WWW(mUrl, form.data, headers);
			// Yielding on the WWW resumes this coroutine once the request has finished, whether it
			// succeeded or failed.
			yield return www;

			Dictionary<string, object> response = null;
			if (www.error != null)
			{
				MIGSUtils.errorLog("Connection error " + mUrl + ": " + www.error);
			}
			else
			{
				MIGSUtils.debugLog("Reply " + mUrl + ": " + www.text);
				// Text that is not a JSON object also gives null, which handlers cannot tell apart
				// from a connection error.
				response = MIGSMiniJsonExtensions.dictionaryFromMIGSJson(www.text);
				if (www.responseHeaders != null)
				{
					foreach (KeyValuePair<string, string> header in www.responseHeaders)
					{
						// Header names are matched case-insensitively, so "etag" and "ETag" both
						// set the value.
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
