using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The level format (tests/Data/LevelRules.tmx, 10x10 tiles, loaded through the game's cache as a stage is):
// what it parses into, the collision queries, and the collectable bins; and the tile kinds of a stage, walked over.
public class LevelTests
{
	// A path from Maps/ to the test data, as Resources.Load reads it.
	const string LEVEL = "../../../tests/Data/LevelRules";

	// The stage button names its stage in LastLevelName; the test names its own level there before the fade
	// loads it, then takes the running game.
	static Game StartLevel(GameHarness Game, string Level)
	{
		Game.Run("call StageSelectMenuManager.OnStageButtonPressed 0 0 false");
		PlayerPrefs.SetString("LastLevelName", Level);
		Game.Run("frames 60");
		Game.AssertNoException();
		return (Game)typeof(GameManager).GetField("m_CurrentGame", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameManager.m_Instance);
	}

	[Fact]
	public void ALevelFileParsesIntoTheObjectsTheMapReads()
	{
		new GameHarness();
		LevelComponent Level = LevelComponentCache.Get(LEVEL);

		Assert.Equal(new Vector2(400, 400), Level.GetSize());
		Assert.Equal(25f, Level.m_TargetTime);
		Assert.Equal(new[] { "Objects", "Collectables" }, Level.m_ObjectGroups.ConvertAll(Group => Group.m_Name));

		List<LevelComponentObject> Objects = Level.m_ObjectGroups[0].m_ObjectList;
		Assert.Equal("Player", Objects[0].m_Name);
		Assert.Equal("Player", Objects[0].m_Type);
		Assert.Equal(new[] { 100, 100, 20, 20 }, new[] { Objects[0].m_X, Objects[0].m_Y, Objects[0].m_Width, Objects[0].m_Height });
		Assert.Equal("true", Objects[1].GetAttributeString("active", "null"));
		// An object with no type, its property looked up in any case, its polyline kept as an attribute.
		Assert.Equal("null", Objects[2].m_Type);
		Assert.Equal("loop", Objects[2].GetAttributeString("mode", "null"));
		Assert.Equal("0,0 40,0 40,20", Objects[2].GetAttributeString("polyline", "null"));

		// On a device whose locale writes decimals with a comma, a stage's decimals read the same.
		CultureInfo Culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			LevelComponentObject Crumble = LevelComponentCache.Get("Area0_Stage5").m_ObjectGroups.SelectMany(Group => Group.m_ObjectList).First(Object => Object.m_Name == "Crumble0");
			Assert.Equal(0.5f, Crumble.GetAttributeFloat("startPause", 0f));
		}
		finally
		{
			CultureInfo.CurrentCulture = Culture;
		}
	}

	[Fact]
	public void CollisionQueriesAnswerFromTheLayersAndEmptyOutsideTheMap()
	{
		new GameHarness();
		LevelComponent Level = LevelComponentCache.Get(LEVEL);

		// Map units are 40 a tile, y down: the floor is tile row 9.
		Assert.Equal(3, Level.GetTile(5, 9 * 40 + 5, eCollisionLayer.Foreground));
		Assert.Equal(0, Level.GetTile(5, 8 * 40 + 35, eCollisionLayer.Foreground));
		Assert.Equal(0, Level.GetTile(-5, 9 * 40 + 5, eCollisionLayer.Foreground));
		Assert.Equal(0, Level.GetTile(400, 9 * 40 + 5, eCollisionLayer.Foreground));
		short[] Row = new short[3];
		Level.GetTiles(8, 9, eCollisionLayer.Foreground, ref Row, 3);
		Assert.Equal(new short[] { 3, 3, 0 }, Row);

		// Bit 0 is empty; a tile sets its layer's bit; a damage tile shows on the foreground too; a
		// render-only layer collides with nothing.
		Assert.Equal(1u, Level.GetPoint(100, 100, eCollisionLayer.Foreground));
		Assert.Equal(1u, Level.GetPoint(100, -1, eCollisionLayer.Foreground));
		Assert.Equal(1u << 1, Level.GetPoint(100, 9 * 40, eCollisionLayer.Foreground));
		Assert.Equal(1u << 2, Level.GetPoint(1 * 40, 5 * 40, eCollisionLayer.Water));
		Assert.Equal(1u | 1u << 4, Level.GetPoint(6 * 40, 5 * 40, eCollisionLayer.Foreground));
		Assert.Equal(1u, Level.GetPoint(2 * 40, 2 * 40, eCollisionLayer.Foreground));
	}

	[Fact]
	public void EveryCollectableIsFoundInTheBinTheMapSearchesAtItsPlace()
	{
		Map Stage = StartLevel(new GameHarness().StartToMainMenu(), LEVEL).GetMap();

		// Five coins in four bins of 8x8 tiles, the two of the first bin apart in the file.
		Assert.Equal(5, Stage.GetNumCoins());
		foreach (LevelComponentObject Coin in LevelComponentCache.Get(LEVEL).m_ObjectGroups[1].m_ObjectList)
		{
			// The pickup point of a tile object (y at its bottom), in the half units the player passes.
			int Found = 0;
			Stage.ProcessCollectables(Coin.m_X + 10, Coin.m_Y - 10, 5, (Group, Index) => ++Found > 0);
			Assert.Equal(1, Found);
		}
		Assert.Equal(5, Stage.GetNumCoinsCollected());
	}

	// A map with no player object (a platform piece) is only logged as an error, and the stage still runs.
	[Fact]
	public void AMapWithoutAPlayerLogsItAndStillRuns()
	{
		GameHarness Game = new GameHarness().StartToMainMenu();
		Helpers.ClearErrorLog();
		Game Stage = StartLevel(Game, "Area0_Platform2x1");
		Game.Run("frames 30");
		Assert.Null(Stage.GetMap().GetCurrentPlayer());
		Assert.Contains("No player object found in map.", Helpers.GetErrorLog());
		Game.AssertNoException();
	}

	// Area0_Stage3's tile kinds on the way from the start (feet at 680 on the floor, map units, y down).
	[Fact]
	public void APlayerSinksInMudIsBouncedJumpsUpThroughAPlatformAndIsCarriedByTheConveyor()
	{
		GameHarness Game = new GameHarness().StartToMainMenu();
		Game Stage = StartLevel(Game, "Area0_Stage3");
		Player Mos = Stage.GetMap().GetCurrentPlayer();

		// Standing still on mud, the ground gives way under the player.
		Game.Run("frames 140", "hold RightArrow", "frames 65", "release RightArrow", "frames 60");
		Assert.True(Mos.GetPosition().y > 700f, "on the mud at " + Mos.GetPosition());
		// A jump out and on: the bounce block throws the player higher than a jump (to 556) goes.
		Game.Run("hold RightArrow", "hold Space", "frames 20", "release Space", "frames 115");
		Assert.True(Mos.GetPosition().y < 520f, "bounced to " + Mos.GetPosition());
		// A jump from under the platform lands on top of it.
		Game.Run("frames 48", "hold Space", "frames 40", "release Space");
		Assert.InRange(Mos.GetPosition().y, 599f, 601f);
		// Against the conveyor's side, a jump onto it; there it carries the still player left.
		Game.Run("frames 700", "hold Space", "frames 30", "release Space", "release RightArrow", "frames 20");
		Vector2 OnBelt = Mos.GetPosition();
		Game.Run("frames 20");
		Assert.InRange(OnBelt.y, 639f, 641f);
		Assert.True(Mos.GetPosition().x < OnBelt.x - 40f, "from " + OnBelt + " to " + Mos.GetPosition());
		Game.AssertNoException();
	}
}
