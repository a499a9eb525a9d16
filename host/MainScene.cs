// The main scene's objects (host/MainScene.prefab, in the view format), as the engine player loads them.
using System;
using System.IO;
using UnityEngine;

public static class MainScene
{
	public static GameObject Create()
	{
		return EngineLoop.LoadFileIntoScene(Path.Combine(AppContext.BaseDirectory, "MainScene.prefab"));
	}
}
