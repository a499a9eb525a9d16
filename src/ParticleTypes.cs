/*
 * Maps particle types to index ranges and packs particle parameters into a Color. The red channel
 * holds a range index scaled by 1/255, green holds a hue over 360, and blue holds a brightness
 * over 100. setTexture looks up the range through getParticleRange and writes either its first or
 * its last index.
 */
using UnityEngine;

public class ParticleTypes : MonoBehaviour
{
	public enum Type
	{
		NONE = 0,
		VeggieMatter,
		CratePiece,
		Spin,
		Exclamation,
		Starburst,
		Skull,
		Smoke,
		FlatStar,
		Star,
		VeggieStem,
		Square,
		SleepZ,
		Sweat,
		DarkSmoke,
		SquareOutline,
		Dot
	}

	/// <summary>
	/// Returns false, with both outputs left at -1, for NONE or any value without a case; Square
	/// and SquareOutline both start at 43.
	/// </summary>
	private static bool getParticleRange(ParticleTypes.Type type, out int start, out int end)
	{
		start = -1;
		end = -1;
	
		switch(type)
		{
			case ParticleTypes.Type.VeggieMatter:
				start = 0;
				end = start+2;
				break;
			case ParticleTypes.Type.CratePiece:
				start = 48;
				end = start+3;
				break;
			case Type.Spin:
				start = 41;
				end = start;
				break;
			case Type.Exclamation:
				start = 35;
				end = start+1;
				break;
			case Type.Starburst:
				start = 13;
				end = start+1;
				break;
			case Type.Skull:
				start = 27;
				end = start+1;
				break;
			case Type.Smoke:
				start = 16;
				end = start+4;
				break;
			case Type.FlatStar:
				start = 15;
				end = start;
				break;
			case Type.Star:
				start = 8;
				end = start+4;
				break;
			case Type.VeggieStem:
				start = 4;
				end = start+2;
				break;
			case Type.Square:
				start = 43;
				end = start+2;
				break;
			case Type.SleepZ:
				start = 33;
				end = start+1;
				break;
			case Type.Sweat:
				start = 32;
				end = start;
				break;
			case Type.DarkSmoke:
				start = 24;
				end = start+2;
				break;
			case Type.SquareOutline:
				start = 43;
				end = start;
				break;
			case Type.Dot:
				start = 46;
				end = start;
				break;
		}
		
		if (start == -1 || end == -1)
		{
			return false;
		}
		else
		{
			return true;
		}
	}

	// Returns the new color of the texture coords
	public static Color setTexture(ParticleTypes.Type type, bool setStart, Color originalColor)
	{
		int start = -1;
		int end = -1;
		
		// A type with no range returns the color unchanged.
		if (ParticleTypes.getParticleRange(type, out start, out end))
		{
			if (setStart)
			{
				// Example: CratePiece with setStart false gives end 51, so red becomes 51/255 =
				// 0.2.
				originalColor.r = start/255.0f;
			}
			else
			{
				originalColor.r = end/255.0f;
			}
		}
		
		return originalColor;		
	}

	// Returns the new color of the hue and brightness
	public static Color setHueAndBrightness(int hue, int brightness, Color originalColor)
	{
		// Example: hue 180 and brightness 50 give green 0.5 and blue 0.5; inputs outside 0–360 and
		// 0–100 are not clamped.
		originalColor.g = hue/360.0f;
		originalColor.b = brightness/100.0f;
		
		return originalColor;
	}
}
