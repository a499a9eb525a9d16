/*
 * Supplies recipe-card icon data by reading the block data for a match index from objectMaker: its
 * texture name, particle hue and brightness, and stem hue and brightness.
 */
using UnityEngine;

public class UI_RecipeObjective : UI_ObjectiveDeck {

	public override string getIconTextureName(int matchIndex) {
		return objectMaker.getBlockData(matchIndex).uiRecipeTextureName;
	}
	
	public override int getIconHue(int matchIndex) {
		return objectMaker.getBlockData(matchIndex).particleHue;
	}
	
	public override int getIconBrightness(int matchIndex) {
		return objectMaker.getBlockData(matchIndex).particleBrightness;
	}
	
	public override int getIconStemHue(int matchIndex) {
		return objectMaker.getBlockData(matchIndex).particleStemHue;
	}
	
	public override int getIconStemBrightness(int matchIndex) {
		return objectMaker.getBlockData(matchIndex).particleStemBrightness;
	}
	
	/// <summary>
	/// UI_RecipeCard.setToRemove uses this name to fetch a particle group from the pool.
	/// </summary>
	public override string getUIParticleGroupName() {
		return "BlockClearGroup_UI";
	}
}
