/// <summary>
/// Grid lookups shared by the game code.
/// </summary>
public static class GridUtils
{
	/// <summary>
	/// The cell type a grown powerup is placed as, indexed by GrownPowerupTypes.Type.
	/// </summary>
	public static readonly LevelParser.GridTypes[] GROWN_START_CELL_TYPES = new LevelParser.GridTypes[]
	{
		LevelParser.GridTypes.GrownPowerupStart + (int)GrownPowerupTypes.Type.SeedPacket,
		LevelParser.GridTypes.GrownPowerupStart + (int)GrownPowerupTypes.Type.WeedWhacker,
		LevelParser.GridTypes.GrownPowerupStart + (int)GrownPowerupTypes.Type.WildBlock
	};
}
