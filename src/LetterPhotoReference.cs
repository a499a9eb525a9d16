using UnityEngine;

/// <summary>
/// On a letter prefab: the photo its letter node shows when the letter is opened.
/// </summary>
public class LetterPhotoReference : MonoBehaviour
{
	public Texture Photo;
}
