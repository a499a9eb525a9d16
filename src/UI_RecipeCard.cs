/*
 * A recipe card whose ingredient icons slide between two layouts. In the inactive layout they are
 * stacked toward the last icon's spot, and in the active layout they are spread from the first
 * icon's spot. init records both layouts from the icons' starting transforms. setType assigns
 * sprites and particle colours, setProgress sets how many icons take active places, and _update
 * eases each icon toward its target. setToRemove bursts particles at each used icon.
 */
using UnityEngine;

public class UI_RecipeCard : UI_ObjectiveCard {

	private const float CARD_SPEED = 5f;
	private const float MOVE_THRESHOLD = 0.01f;
	
	public UISprite rabbit;

	// full l->r will be inactive icons, active matches
	private Vector3[] inactiveIconPositions;
	private Vector3[] activeIconPositions;

	private Quaternion[] inactiveIconRotations;
	private Quaternion[] activeIconRotations;

	// per icon colors
	private int[] particleHues;
	private int[] particleBrightnesses;
	private int[] particleStemHues;
	private int[] particleStemBrightnesses;
	
	// set later
	private int activeIndices;
	private int progressIndex = -1;
	private int[] recipe;
	
	public override void init(UI_ObjectiveDeck nDeck, ParticlePool nParticlePool, float activePositionX, float inactivePositionX, int index) {
		base.init(nDeck, nParticlePool, activePositionX, inactivePositionX, index);	
		
		particleHues = new int[icons.Length];
		particleBrightnesses = new int[icons.Length];
		particleStemHues = new int[icons.Length];
		particleStemBrightnesses = new int[icons.Length];
		
		inactiveIconPositions = new Vector3[icons.Length];
		activeIconPositions = new Vector3[icons.Length];
		inactiveIconRotations = new Quaternion[icons.Length];
		activeIconRotations = new Quaternion[icons.Length];
		
		// At least two icons are needed, since the inactive spacing comes from the last two icons
		// and the active spacing from the first two.
		Vector3 inactiveIconSpacingDelta = icons[icons.Length - 1].transform.localPosition - icons[icons.Length - 2].transform.localPosition;
		Vector3 activeIconSpacingDelta = icons[1].transform.localPosition - icons[0].transform.localPosition;
		for (int i = 0; i < icons.Length; i++) {
			inactiveIconPositions[i] = icons[icons.Length -1].transform.localPosition - inactiveIconSpacingDelta*(icons.Length - i - 1);
			inactiveIconRotations[i] = icons[icons.Length -1].transform.localRotation;
			activeIconPositions[i] = icons[0].transform.localPosition + activeIconSpacingDelta * i;
			activeIconRotations[i] = icons[0].transform.localRotation;
		}
	}
	
	protected override void _update(float deltaTime) {
		base._update(deltaTime);
		
		for (int i = 0; i < icons.Length; i++) {
			if (i < activeIndices) {
				
				// check how we want the icon to be positioned & move
				int remainderIndex = i + (icons.Length - activeIndices);
				Vector3 iconTargetPosition = inactiveIconPositions[remainderIndex];
				if (i < progressIndex) {
					iconTargetPosition = activeIconPositions[i];
				}
				
				Vector3 iconMoveDelta = iconTargetPosition - icons[i].transform.localPosition;
				// Each frame an icon moves CARD_SPEED·deltaTime of its remaining distance, and it
				// stops once the squared distance is 0.01 or less.
				if (iconMoveDelta.sqrMagnitude > MOVE_THRESHOLD) {
					icons[i].transform.localPosition = icons[i].transform.localPosition + iconMoveDelta * CARD_SPEED * deltaTime;
					
					// set rot
					float totalYMove = inactiveIconPositions[remainderIndex].y - activeIconPositions[i].y;
					float yMoveProgress = (icons[i].transform.localPosition.y - activeIconPositions[i].y)/totalYMove;
					icons[i].transform.localRotation = Quaternion.Lerp(activeIconRotations[i], inactiveIconRotations[remainderIndex], yMoveProgress);
				}
			}
		}
	}
	
	// init handler
	public override void setType(int[] matchIndices, int matchAmount) {
		for (int i = 0; i < icons.Length; i++) {
			if (i < matchAmount) {
				if (deck.getIconTextureName(matchIndices[i]) != "") {
					icons[i].spriteName = deck.getIconTextureName(matchIndices[i]);
				}
				
				// A hue of 0 is taken as "no particle colours", and the earlier values are kept;
				// an empty texture name likewise keeps the current sprite.
				if (deck.getIconHue(matchIndices[i]) != 0) {
					particleHues[i] = deck.getIconHue(matchIndices[i]);
					particleBrightnesses[i] = deck.getIconBrightness(matchIndices[i]);
					particleStemHues[i] = deck.getIconStemHue(matchIndices[i]);
					particleStemBrightnesses[i] = deck.getIconStemBrightness(matchIndices[i]);
				}
			}
			
			NGUITools.SetActive(icons[i].gameObject, i < matchAmount);
		}
		
		activeIndices = matchAmount;
		
		// Resetting progress sends every used icon back toward its inactive slot.
		setProgress(0, 0);
	}
	
	public override void setProgress(int progress, int total) {
		// Only the progress count is kept; total is ignored.
		progressIndex = progress;
	}
	
	public override bool setToRemove() {
		bool removed = base.setToRemove();
		if (removed) {
			// true remove, and not just a deck swap
			for (int i = 0; i < activeIndices; i++) {
				
				// One burst per used icon, placed 0.1 units along negative z from the icon.
				ParticleGroupPrime particleGroup = particlePool.getParticleGroupUsingName(deck.getUIParticleGroupName());
				if (particleGroup) {
					particleGroup.setPosition(icons[i].transform.position + Vector3.back*0.1f);
					particleGroup.setHueBrightnessOfType(ParticleTypes.Type.VeggieStem, particleStemHues[i], particleStemBrightnesses[i]);
					particleGroup.play(particleHues[i], particleBrightnesses[i]);
				}
			}
			
			_playProgressSound(0);
			_playProgressSound(2);
			_playProgressSound(4);
		}
		
		return removed;
	}
	
	public override void setDepth(int baseDepth) {
		base.setDepth(baseDepth);
		for (int i = 0; i < icons.Length; i++) {
			// Earlier icons draw above later ones: with 4 icons, icon 0 gets baseDepth+4 and icon
			// 3 gets baseDepth+1.
			icons[i].depth = baseDepth + (icons.Length - i);
		}
	}
}
