/// <summary>
/// Server stages, from development through QA and staging to production.
/// </summary>
public enum ServerStatus
{
	ServerStatus_Dev,
	ServerStatus_QAFunc,
	ServerStatus_QALoad,
	ServerStatus_Staging,
	ServerStatus_Prod
}
