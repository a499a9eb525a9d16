// Names are profile keys and store-ID prefixes; an ID that matches none stays INVALID (0).
public enum ItemType
{
	INVALID = 0,
	ExtraMatches,
	CarrotRefill,
	ClearStack,
	CropDuster,
	Telepathy,
	BiggerStack,
	ExtraLives,
	ExtraMoves,
	SeedPacket,
	WeedWhacker,
	WildBlock,
	ProgressionGate1,
	ProgressionGate2,
	ProgressionGate3,
	ProgressionGate4,
	ProgressionGate5,
	NUM_POWERUPS,
	Package
}
