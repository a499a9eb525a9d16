/// <summary>
/// Parameterless callback with no return value, stored by holders and invoked later.
/// </summary>
public delegate void AutomatedMovementCompleteCallback();
