/*
 * Shows score notices as cards in two sets of three, cloned from one prefab. setNotice fills the
 * current set slot by slot and rearms its wait timer. Update dismisses a set toward goalReference
 * when its timer runs out, or when it is full and every card has stopped moving; the set is then
 * empty again. setIndex moves to the other set when the current one fills or is dismissed.
 */
using UnityEngine;

public class UI_ScoreNotifier : MonoBehaviour {
	private const int CARD_SETS = 2;
	private const int MAX_CARDS = 3;
	private const float WAIT_DURATION = 2f;	// how long to wait before sending cards away

	public UISprite background;
	public UILabel scoreLabel;
	private int setIndex;
	
	public UI_ScoreNotification cardPrefab;
	public Transform offsetReference;
	public Transform goalReference;
	private UI_ScoreNotification[,] cards = new UI_ScoreNotification[CARD_SETS, MAX_CARDS];
	private int[] activeCards = new int[MAX_CARDS];
	
	private Vector3	basePosition = Vector3.zero;
	private Vector3 offset = Vector3.zero;
	
	private float[] waitTs = new float[CARD_SETS];
	
	void Start() {
		NGUITools.SetActive(offsetReference.gameObject, false);
		NGUITools.SetActive(goalReference.gameObject, false);
		
		// The prefab instance itself is slot [0,0]; init clones it into every empty slot with the
		// same parent and scale.
		cards[0, 0] = cardPrefab;
		
		init();
	}
	
	private void init () {
		for (int setIdx = 0; setIdx < CARD_SETS; setIdx++)
		{
			for(int cardIdx = 0; cardIdx < MAX_CARDS; cardIdx++)
			{
				if (cards[setIdx, cardIdx] == null)
				{
					GameObject cardGameObject = (GameObject) Instantiate(cards[0, 0].gameObject);
					cardGameObject.name = cards[0, 0].name + setIdx;
					cardGameObject.transform.parent = cards[0, 0].transform.parent;
					cardGameObject.transform.localScale = cards[0, 0].transform.localScale;
					UI_ScoreNotification script = cardGameObject.GetComponent<UI_ScoreNotification>();
					cards[setIdx, cardIdx] = script;
				}
			}
		}
		
		basePosition = cards[0, 0].transform.localPosition;
		// Card n of a set sits at basePosition + offset * n, with offset taken from
		// offsetReference.
		offset = offsetReference.localPosition - basePosition;
		
		// loop thru sets
		for (int setIdx = 0; setIdx < cards.GetLength(0); setIdx++)
		{
			for (int cardIdx = 0; cardIdx < cards.GetLength(1); cardIdx++)
			{	// loop thru cards in set
				cards[setIdx, cardIdx].init();
			}
			// -1 marks a set with no pending dismissal.
			waitTs[setIdx] = -1;
		}
	}
	
	void Update () {
		for (int setIdx = 0; setIdx < cards.GetLength(0); setIdx++)
		{
			if (waitTs[setIdx] >= 0)
			{
				waitTs[setIdx] -= Time.deltaTime;

				bool executeDismiss = false;
				// A full set leaves early once all its cards have finished presenting.
				if (activeCards[setIdx] >= MAX_CARDS)
				{	// if we're at or past max card count, check to see if any are still moving around
					executeDismiss = true;
					for (int cardIdx = 0; cardIdx < cards.GetLength(1); cardIdx++)
					{
						if (cards[setIdx, cardIdx].isMoving())
						{
							executeDismiss = false;
							break;
						}
					}
				}
				
				if (waitTs[setIdx] <= 0 || executeDismiss)
				{
					waitTs[setIdx] = -1;
					for (int cardIdx = 0; cardIdx < activeCards[setIdx]; cardIdx++)
					{
						// Stagger: with three cards the delays are 0, 0.075 and 0.15 seconds.
						cards[setIdx, cardIdx].dismiss(goalReference.localPosition, cardIdx * .075f);
					}
					// The set being filled moves on so new notices do not land in a departing set;
					// a full set has already moved on in setNotice.
					if (activeCards[setIdx] < MAX_CARDS && setIdx == this.setIndex) {
						this.setIndex = (this.setIndex + 1) % CARD_SETS;
					}
					activeCards[setIdx] = 0; 
				}
			}
		}
	}

	public void setNotice(int amount, Color matchColor, ScoreNotificationComplete callback) {
		
		// E.g. two active cards put the new one at basePosition + 2 * offset; that fills the set,
		// so setIndex moves to the other set.
		Vector3 notePosition = basePosition + offset * activeCards[setIndex];
		
		// A notice arriving at a full set is reported at once with Vector3.zero.
		if(activeCards[setIndex] < MAX_CARDS) {
			cards[setIndex, activeCards[setIndex]].setScore(amount, matchColor, notePosition, callback);
			waitTs[setIndex] = WAIT_DURATION;
			activeCards[setIndex]++;
		} else {
			// not enough room to show yet another notification
			callback(amount, Vector3.zero, false);
		}

		if(activeCards[setIndex] >= MAX_CARDS) {
			// the notifier is full
			this.setIndex = (this.setIndex + 1) % CARD_SETS; 
		}
	}
	
	public void dismissAll() {
		for (int setIdx = 0; setIdx < cards.GetLength(0); setIdx++)
		{
			// Zeroing a running timer makes the next Update dismiss that set; idle sets stay
			// untouched.
			if (waitTs[setIdx] >= 0)
			{
				waitTs[setIdx] = 0;
			}
		}
	}
}
