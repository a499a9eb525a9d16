// Deck of order cards, one per colour to match in turn, each showing that colour's veggie icon.
public class UI_OrderObjective : UI_ObjectiveDeck {

	public override string getIconTextureName(int matchIndex) {
		return objectMaker.getBlockData(matchIndex).uiRecipeTextureName;
	}
}
