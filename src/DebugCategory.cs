/// <summary>
/// Categories for debug output; Default, valued zero, is its only member.
/// </summary>
public enum DebugCategory
{
	Default
}
