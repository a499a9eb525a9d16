// Grid lookups shared by the game code.
public static class GridUtils
{
	// The cell type a grown powerup is placed as, indexed by GrownPowerupTypes.Type.
	public static readonly LevelParser.GridTypes[] GROWN_START_CELL_TYPES = new LevelParser.GridTypes[]
	{
		LevelParser.GridTypes.GrownPowerupStart + (int)GrownPowerupTypes.Type.SeedPacket,
		LevelParser.GridTypes.GrownPowerupStart + (int)GrownPowerupTypes.Type.WeedWhacker,
		LevelParser.GridTypes.GrownPowerupStart + (int)GrownPowerupTypes.Type.WildBlock
	};
}
