using UnityEngine;

// A row of goal cards on the level screen (crates, orders, recipes).
public class UI_ObjectiveDeck : UIElementBase {

	public Transform panelTransform;
	public UI_ObjectiveCard[] cards = new UI_ObjectiveCard[0];
	public float activePositionX = 0f;
	public float inactivePositionX = 100f;
	public int baseDepth = 10;

	protected ObjectMaker objectMaker;
	protected ParticlePool particlePool;

	private int cardAmount = 0;
	private int activeIndex = 0;

	public void controllerInit(ObjectMaker nObjectMaker, ParticlePool nParticlePool) {
		objectMaker = nObjectMaker;
		particlePool = nParticlePool;
		for (int i = 0; i < cards.Length; i++) {
			cards[i].init(this, particlePool, activePositionX, inactivePositionX, i);
			// Earlier cards draw over the ones waiting behind them.
			cards[i].setDepth(baseDepth + (cards.Length - i) * 10);
		}
	}

	public void setEnabled(bool val) {
		NGUITools.SetActive(panelTransform ? panelTransform.gameObject : gameObject, val);
	}

	public void setCardAmount(int amount) {
		cardAmount = Mathf.Min(amount, cards.Length);
		activeIndex = 0;
		for (int i = 0; i < cards.Length; i++) {
			cards[i].restore();
			NGUITools.SetActive(cards[i].gameObject, i < cardAmount);
		}
	}

	public void setCardType(int index, int matchIndex, int amount) {
		cards[index].setType(new int[] { matchIndex }, amount);
	}

	public void setCardType(int index, int[] matchIndices, int amount) {
		cards[index].setType(matchIndices, amount);
	}

	public void setCardProgress(int index, int progress, int total) {
		if (index < cardAmount) {
			cards[index].setProgress(progress, total);
		}
	}

	public void setActiveIndex(int index) {
		activeIndex = index;
		for (int i = 0; i < cardAmount; i++) {
			if (i < index) {
				cards[i].setToRemove();
			}
			else {
				cards[i].setActive(i == index);
			}
		}
	}

	// Past the last card this gives the last one, so late slams still have a target.
	public UI_ObjectiveCard getCard(int index) {
		return cards[Mathf.Clamp(index, 0, cards.Length - 1)];
	}

	// The cards of this level slide in from off screen to their places.
	public void introduceUI() {
		for (int i = activeIndex; i < cardAmount; i++) {
			cards[i].slideIn();
		}
	}

	// Puts every card of this level back in place at once, as after setActiveIndex.
	public void restoreCards() {
		for (int i = 0; i < cardAmount; i++) {
			if (i >= activeIndex) {
				cards[i].restore();
				cards[i].setActive(i == activeIndex);
			}
		}
	}

	public virtual string getIconTextureName(int matchIndex) {
		return string.Empty;
	}

	public virtual int getIconHue(int matchIndex) {
		return 0;
	}

	public virtual int getIconBrightness(int matchIndex) {
		return 0;
	}

	public virtual int getIconStemHue(int matchIndex) {
		return 0;
	}

	public virtual int getIconStemBrightness(int matchIndex) {
		return 0;
	}

	public virtual string getUIParticleGroupName() {
		return string.Empty;
	}
}
