using UnityEngine;

// The scenery around the board in the game scene: the ground, the background art and the screen-shape pieces.
public class GameSet : MonoBehaviour
{
	// Colliders on layer GroundCollision that the grid measures cell heights against.
	public Collider[] groundColliders = new Collider[0];
	public GameObject normalGround;
	public GameObject barnFrontGround;

	// Three per map, one for each band of its levels: index = map * 3 + band.
	public GameObject[] backgrounds = new GameObject[0];

	// Moved to the board's centre on every level.
	public Transform boardAnchor;

	public GameObject[] widescreenOnly = new GameObject[0];
	public GameObject[] tallScreenOnly = new GameObject[0];

	private bool barnFront = false;
	private bool groundChosen = false;

	public void EnableGroundCollider(bool val)
	{
		for (int i = 0; i < groundColliders.Length; i++)
		{
			if (groundColliders[i])
			{
				groundColliders[i].enabled = val;
			}
		}
	}

	// Shows this level's ground; true when it differs from the last level's (its colliders then stay on).
	public bool prepareGround(LevelReader levelReader)
	{
		bool wantBarnFront = levelReader.getIsBossFight() && barnFrontGround != null;
		bool changed = groundChosen && wantBarnFront != barnFront;
		barnFront = wantBarnFront;
		groundChosen = true;

		if (normalGround)
		{
			normalGround.SetActive(!barnFront);
		}
		if (barnFrontGround)
		{
			barnFrontGround.SetActive(barnFront);
		}
		if (changed)
		{
			EnableGroundCollider(true);
		}
		return changed;
	}

	public void init(Grid grid)
	{
		if (boardAnchor)
		{
			boardAnchor.position = grid.getGridCenter();
		}
		orientationChange();
	}

	public void prepareBackground(int mapIndex, int band)
	{
		if (backgrounds.Length == 0)
		{
			return;
		}
		int index = Mathf.Clamp(mapIndex * 3 + band, 0, backgrounds.Length - 1);
		for (int i = 0; i < backgrounds.Length; i++)
		{
			if (backgrounds[i])
			{
				backgrounds[i].SetActive(i == index);
			}
		}
	}

	public void orientationChange()
	{
		bool widescreen = WelleniaUtils.isWidescreen();
		for (int i = 0; i < widescreenOnly.Length; i++)
		{
			widescreenOnly[i].SetActive(widescreen);
		}
		for (int i = 0; i < tallScreenOnly.Length; i++)
		{
			tallScreenOnly[i].SetActive(!widescreen);
		}
	}
}
