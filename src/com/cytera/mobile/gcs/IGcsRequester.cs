namespace com.cytera.mobile.gcs
{
	// The side that fetches config data; the response handler subscribes to these events.
	public interface IGcsRequester
	{
		event RequestUpdateHandler UpdateCallback;
		event RequestVoidHandler UpdateCompleteCallback;
		event RequestVoidHandler StatusDoneCallback;
		event RequestTimeChangedHandler UpdateServerModifiedCallback;
		event RequestTimeChangedHandler ServerRespondedCallback;
	}
}
