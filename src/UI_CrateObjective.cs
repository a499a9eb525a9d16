// Deck with one card counting the crates still to clear; its crate icon is set in the view.
public class UI_CrateObjective : UI_ObjectiveDeck {
}
