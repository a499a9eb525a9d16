/// <summary>
/// Parameterless callback; DogBone invokes one when its flight ends, just before destroying itself.
/// </summary>
public delegate void CharacterCallback();
