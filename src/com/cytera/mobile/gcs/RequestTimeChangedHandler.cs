/*
 * Callback signature given a server time that returns a bool.
 */
using System;

namespace com.cytera.mobile.gcs
{
	public delegate bool RequestTimeChangedHandler(DateTime time, EventArgs args);
}
