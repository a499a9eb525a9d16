/*
 * Declares what a response handler exposes: a settable requester, a read-only last-modified time
 * and updating flag, a write-only lock flag, and three language-aware lookups by section and
 * property code.
 */
using System;
using System.Collections.Generic;

namespace com.cytera.mobile.gcs
{
	// The side that caches config data and answers queries on it.
	public interface IGcsResponseHandler
	{
		IGcsRequester requester { set; }
		DateTime lastModified { get; }
		bool isUpdating { get; }
		bool lockStatus { set; }
		object queryValue(string sectionCode, string propertyCode, bool enforceType, string language);
		IDictionary<string, object> queryGroupByPropertyValue(string sectionCode, string propertyCode, object propertyValue, string language);
		IDictionary<string, object> querySection(string sectionCode, string language);
	}
}
