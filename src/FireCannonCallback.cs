/// <summary>
/// Parameterless callback type with no result; any matching void method or lambda fits.
/// </summary>
public delegate void FireCannonCallback();
