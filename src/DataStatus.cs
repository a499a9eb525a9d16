/// <summary>
/// Seven data stages, from development and QA through staging and hotfix to live.
/// </summary>
public enum DataStatus
{
	DataStaus_DevFeat,
	DataStaus_DevTune,
	DataStatus_QAFeat,
	DataStatus_QATune,
	DataStatus_Staged,
	DataStatus_Hotfix,
	DataStatus_live
}
