/*
 * Callback signature taking a string-keyed data map, returning bool.
 */
using System;
using System.Collections.Generic;

namespace com.cytera.mobile.gcs
{
	public delegate bool RequestUpdateHandler(IDictionary<string, object> data, EventArgs args);
}
