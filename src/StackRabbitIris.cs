/*
 * Starts the shared IrisEffect's iris or wipe with this game's fixed durations, after choosing the
 * tile texture shown behind it. Each entry point sets the texture first and then starts the
 * transition, which is given target and callbackMethod. The texture the effect had before any of
 * these calls is kept as the default and put back by later calls.
 */
using UnityEngine;

// The game's iris and wipe transitions over IrisEffect, with the tile pattern behind the closed iris.
public static class StackRabbitIris
{
	public enum PatternType
	{
		Default,
		/// <summary>
		/// Leaves whatever texture the previous transition used.
		/// </summary>
		DoNotSet
	}

	public const float IRIS_DURATION = 1.0f;
	public const float WIPE_DURATION = 0.75f;
	private const string PATTERN_PATH = "IrisPatterns/";

	private static Texture2D defaultPattern = null;

	public static void GoIris(IrisEffect.IrisDirection direction, GameObject target, string callbackMethod, PatternType pattern = PatternType.Default)
	{
		SetPattern(pattern);
		IrisEffect.Instance.GoIris(direction, IRIS_DURATION, target, callbackMethod);
	}

	public static void GoIris(IrisEffect.IrisDirection direction, LevelType levelType, GameObject target, string callbackMethod)
	{
		SetPattern(levelType);
		IrisEffect.Instance.GoIris(direction, IRIS_DURATION, target, callbackMethod);
	}

	public static void GoWipe(IrisEffect.IrisDirection direction, GameObject target, string callbackMethod, PatternType pattern = PatternType.Default)
	{
		SetPattern(pattern);
		IrisEffect.Instance.GoWipe(direction, WIPE_DURATION, target, callbackMethod);
	}

	public static void GoWipe(IrisEffect.IrisDirection direction, LevelType levelType, GameObject target, string callbackMethod)
	{
		SetPattern(levelType);
		IrisEffect.Instance.GoWipe(direction, WIPE_DURATION, target, callbackMethod);
	}

	private static void SetPattern(PatternType pattern)
	{
		KeepDefaultPattern();
		if (pattern == PatternType.Default)
		{
			IrisEffect.Instance.TileTexture = defaultPattern;
		}
	}

	private static void SetPattern(LevelType levelType)
	{
		KeepDefaultPattern();
		// The enum value's name completes the resource path after IrisPatterns/; a missing texture
		// gives null and falls back to the default below.
		Texture2D levelPattern = Resources.Load(PATTERN_PATH + levelType) as Texture2D;
		IrisEffect.Instance.TileTexture = (levelPattern != null) ? levelPattern : defaultPattern;
	}

	// The pattern the iris came with is the default one.
	private static void KeepDefaultPattern()
	{
		// Only the first call captures the texture, before any call here has replaced it on the
		// effect.
		if (defaultPattern == null)
		{
			defaultPattern = IrisEffect.Instance.TileTexture;
		}
	}
}
