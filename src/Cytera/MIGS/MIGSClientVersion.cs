namespace Cytera.MIGS
{
	// Version of the MIGS client library, logged by MIGSClient at init.
	public static class MIGSClientVersion
	{
		public const string kLogTag = "[MIGS]";
		public const string kVersionNumber = "1.0.0";
		public const string kVersionDate = "2013-09-13";
	}
}
