/// <summary>
/// Store manager that takes the platform only when running inside the Unity editor, where the base
/// class simulates purchases.
/// </summary>
public class IAPEditorManager : IAPManager
{
	public override bool IsCurrentPlatform()
	{
		
		return UnityEngine.Application.isEditor;
	}
}
