using UnityEngine;

// One goal card of an objective deck: the icons of what to match and the count still needed.
public class UI_ObjectiveCard : MonoBehaviour {

	private const float CARD_SPEED = 6f;
	private const float MOVE_THRESHOLD = 0.5f;

	public UISprite[] icons = new UISprite[0];
	public UILabel amountLabel;
	public UISprite checkMark;
	public string progressSoundPrefix = "UI/Objective/Progress/";

	protected UI_ObjectiveDeck deck;
	protected ParticlePool particlePool;
	protected int cardIndex;
	protected float activePositionX;
	protected float inactivePositionX;

	private bool active = false;
	private bool removed = false;
	private int lastProgress = 0;

	public virtual void init(UI_ObjectiveDeck nDeck, ParticlePool nParticlePool, float activePositionX, float inactivePositionX, int index) {
		deck = nDeck;
		particlePool = nParticlePool;
		this.activePositionX = activePositionX;
		this.inactivePositionX = inactivePositionX;
		cardIndex = index;
		restore();
	}

	void Update() {
		_update(Time.deltaTime);
	}

	protected virtual void _update(float deltaTime) {
		Vector3 pos = transform.localPosition;
		float targetX = getTargetX();
		if (Mathf.Abs(targetX - pos.x) > MOVE_THRESHOLD) {
			pos.x += (targetX - pos.x) * Mathf.Clamp01(CARD_SPEED * deltaTime);
			transform.localPosition = pos;
		}
		else if (removed) {
			NGUITools.SetActive(gameObject, false);
		}
	}

	// The matches the card asks for; the first icon shows the first index, and the label the amount.
	public virtual void setType(int[] matchIndices, int matchAmount) {
		if (icons.Length > 0 && matchIndices.Length > 0) {
			string textureName = deck.getIconTextureName(matchIndices[0]);
			if (textureName != string.Empty) {
				icons[0].spriteName = textureName;
			}
		}
		removed = false;
		lastProgress = 0;
		setProgress(0, matchAmount);
	}

	public virtual void setProgress(int progress, int total) {
		if (amountLabel) {
			amountLabel.text = Mathf.Max(0, total - progress).ToString();
		}
		if (checkMark) {
			checkMark.enabled = total > 0 && progress >= total;
		}
		if (progress > lastProgress) {
			_playProgressSound(Mathf.Min(progress - 1, 4));
		}
		lastProgress = progress;
	}

	public void setActive(bool val) {
		active = val;
	}

	// Sends the card off; false when it was already on its way out.
	public virtual bool setToRemove() {
		if (removed) {
			return false;
		}
		removed = true;
		active = false;
		return true;
	}

	public virtual void setDepth(int baseDepth) {
		if (amountLabel) {
			amountLabel.depth = baseDepth + icons.Length + 1;
		}
		if (checkMark) {
			checkMark.depth = baseDepth + icons.Length + 2;
		}
	}

	// Back to its waiting place at once, shown and not removed.
	public void restore() {
		removed = false;
		active = false;
		lastProgress = 0;
		NGUITools.SetActive(gameObject, true);
		Vector3 pos = transform.localPosition;
		pos.x = inactivePositionX;
		transform.localPosition = pos;
	}

	// Starts the card off screen on the far side, so it slides in to its place.
	public void slideIn() {
		Vector3 pos = transform.localPosition;
		pos.x = inactivePositionX + (inactivePositionX - activePositionX);
		transform.localPosition = pos;
	}

	public bool isRemoved() {
		return removed;
	}

	private float getTargetX() {
		if (removed) {
			return activePositionX + (activePositionX - inactivePositionX);
		}
		return active ? activePositionX : inactivePositionX;
	}

	protected void _playProgressSound(int step) {
		if (Fabric.EventManager.Instance != null) {
			Fabric.EventManager.Instance.PostEvent(progressSoundPrefix + step);
		}
	}
}
