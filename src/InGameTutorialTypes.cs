using System;

// Tutorials of the level screen; a type's value is also its panel slot in UI_InGameTutorial.
public class InGameTutorialTypes
{
	public enum Type
	{
		None = 0
	}

	// The member with exactly this name, else None. Levels may also give the type as a number.
	public static Type stringToType(string name)
	{
		foreach (Type type in Enum.GetValues(typeof(Type)))
		{
			if (type.ToString() == name)
			{
				return type;
			}
		}
		return Type.None;
	}
}
