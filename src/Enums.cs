/// <summary>
/// Collision layers of a level. A layer's value is also its flag bit in the points GetPoint
/// returns: Drips tests 1 &lt;&lt; Foreground and 1 &lt;&lt; Water, Player tests bit 10 on Poison and
/// bit 11 on Lava, and bit 4 is damage. Layer names are the tile layer names of the level files.
/// </summary>
public enum eCollisionLayer
{
	Foreground = 1,
	Water = 2,
	Damage = 4,
	SecretArea = 5,
	Poison = 10,
	Lava = 11,
}

/// <summary>
/// GetPoint flags as KnightAxe and PogoZombie read them: bit 0 is empty, bit 1 is standable.
/// </summary>
public enum eCollisionState
{
	Empty = 1,
	Standable = 2,
}

/// <summary>
/// GetPoint flags that block a chasing BeeFish (Jellyfish tests the same bits as 0x0002 and 0x0004).
/// </summary>
public enum eCollisionType
{
	Solid = 2,
	Path = 4,
}

/// <summary>
/// GetPoint flags as Boulder, Cannon and Ceiling read them (GiantBoulder uses 1u and 2u in the same
/// places): ObstructWalk is the empty bit, so a clear bit is a hit; ObstructFloor is the floor bit.
/// </summary>
public enum eCollisionFlags
{
	ObstructWalk = 1,
	ObstructFloor = 2,
}

/// <summary>
/// The empty bit of a GetPoint result; Arrow removes itself when it is clear.
/// </summary>
public enum CollisionSet
{
	eBLOCK = 1,
}

/// <summary>
/// Boulder game directions. The eight compass directions are 1..8, as BoulderMap loops over them
/// by casting 1..8; none is the cell itself.
/// </summary>
public enum eTileDir
{
	none = 0,
	up = 1,
	right = 2,
	down = 3,
	left = 4,
	upleft = 5,
	upright = 6,
	downleft = 7,
	downright = 8,
}

/// <summary>
/// Boulder game cells. The value is the tile id (gid) of the boulder level files and, less one,
/// the cell of the 8x8 tile atlas.
/// </summary>
public enum eBoulderObjectType
{
	Space = 1,
	Dirt = 2,
	BrickWall = 3,
	SteelWall = 4,
	Boulder = 5,
	BoulderFalling = 6,
	Diamond = 7,
	DiamondFalling = 8,
	Mos = 9,
	Exit = 10,
	PreExit = 11,
	ExplodeToSpace0 = 12,
	ExplodeToSpace1 = 13,
	ExplodeToSpace2 = 14,
	ExplodeToSpace3 = 15,
	ExplodeToSpace4 = 16,
}

public enum eKilledReason
{
	None,
	Enemy,
	VerticalCrushAbove,
	VerticalCrushBelow,
	HorizontalCrushLeft,
	HorizontalCrushRight,
	Lava,
	Poison,
	Water,
	Slime,
	Gas,
	DamageBlock,
	DamageBlockImpale,
}

/// <summary>
/// Parsed (ignoring case) from the type attribute of collectables in the level files.
/// </summary>
public enum eCollectableType
{
	coin,
	skull,
	daycharm,
	finalpuzzlepickup,
}

public enum eStaticType
{
	Empty,
	HappyFace,
	SadFace,
	Current,
}

/// <summary>
/// 0..4 in this order (loops cast the index); the names are also texture folder names and are
/// parsed from the wearable item data.
/// </summary>
public enum eWearableItemType
{
	Accessories = 0,
	Clothing = 1,
	Costumes = 2,
	Hats = 3,
	Masks = 4,
}

/// <summary>
/// Saved by name in the settings.
/// </summary>
public enum eControllerConfig
{
	Keyboard,
	KeyboardInverted,
}

/// <summary>
/// Index into the six-entry controller key and pad arrays (left, right, up, down, jump, pause).
/// </summary>
public enum ControllerConfigButtons
{
	Horizontal = 0,
	Vertical = 1,
	ActionLeft = 2,
	ActionRight = 3,
	Pause = 4,
	Back = 5,
}

public enum eRelationshipType
{
	Me,
	Friend,
	Peer,
	World,
}

public enum eGamePlatform
{
	IOS,
}

public enum eGameIAPSystem
{
	APPLE,
}

public enum eGameSKU
{
}

public enum eGameVendor
{
}
