using UnityEngine;

// On a letter prefab: the photo its letter node shows when the letter is opened.
public class LetterPhotoReference : MonoBehaviour
{
	public Texture Photo;
}
