using UnityEngine;
using System.Collections;

// The cut-scene of a player's first level, seen through its own camera.
public class IntroManager : MonoBehaviour
{
	public Camera gameCamera;
	public Camera introCamera;
	public GameObject objectToDestory;

	public float introDuration = 4.0f;
	// level_tut_02 opens with the short intro.
	public float shortIntroDuration = 1.5f;
	public float outroDuration = 3.0f;
	public string dogIntroAnimation = string.Empty;

	private Player player;
	private Dog dog;

	public void onPrefabsLoaded()
	{
		player = FindObjectOfType(typeof(Player)) as Player;
		dog = FindObjectOfType(typeof(Dog)) as Dog;

		// The rabbit holds its first intro frame until startIntro.
		if (player)
		{
			player.playIntro(true);
		}
		_useIntroCamera(true);
	}

	public void startIntro(bool fullIntro, CharacterCallback introFinished)
	{
		StartCoroutine(_intro(fullIntro, introFinished));
	}

	public void startOutro(CharacterCallback outroFinished, CharacterCallback focusOnDog)
	{
		StartCoroutine(_outro(outroFinished, focusOnDog));
	}

	private IEnumerator _intro(bool fullIntro, CharacterCallback introFinished)
	{
		_useIntroCamera(true);
		if (player)
		{
			player.playIntro(false);
		}
		if (dog)
		{
			dog.playIntro();
			if (fullIntro && dogIntroAnimation != string.Empty)
			{
				dog.playIntroAnim(dogIntroAnimation);
			}
		}

		yield return new WaitForSeconds(fullIntro ? introDuration : shortIntroDuration);

		_useIntroCamera(false);
		if (introFinished != null)
		{
			introFinished();
		}
	}

	private IEnumerator _outro(CharacterCallback outroFinished, CharacterCallback focusOnDog)
	{
		// The intro camera stays on after the outro: the results iris centres on the dog through it.
		_useIntroCamera(true);
		if (dog)
		{
			dog.playOutro();
		}
		if (focusOnDog != null)
		{
			focusOnDog();
		}

		yield return new WaitForSeconds(outroDuration);

		if (outroFinished != null)
		{
			outroFinished();
		}
	}

	private void _useIntroCamera(bool val)
	{
		if (introCamera)
		{
			introCamera.enabled = val;
		}
		if (gameCamera)
		{
			gameCamera.enabled = !val;
		}
	}
}
