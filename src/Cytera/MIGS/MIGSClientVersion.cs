namespace Cytera.MIGS
{
	/// <summary>
	/// Version of the MIGS client library, written to the log by MIGSClient at init.
	/// </summary>
	public static class MIGSClientVersion
	{
		public const string kLogTag = "[MIGS]";
		public const string kVersionNumber = "1.0.0";
		public const string kVersionDate = "2013-09-13";
	}
}
