/*
 * Callback signature carrying only event arguments, with no result.
 */
using System;

namespace com.cytera.mobile.gcs
{
	public delegate void RequestVoidHandler(EventArgs args);
}
