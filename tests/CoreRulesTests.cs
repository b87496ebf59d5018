using UnityEngine;
using Xunit;

// Rules of the game's own core classes that the stage and ghost jobs rest on.
public class CoreRulesTests
{
	[Fact]
	public void GhostRecordingSurvivesTheCompressedRoundTrip()
	{
		GhostData Recorded = new GhostData();
		// Going left and down between frames makes negative deltas, which must wrap and come back.
		Recorded.AddPosition(500f, 300f, 3, 1, true, true);
		Recorded.AddPosition(480f, 310f, 4, 1, false, true);
		Recorded.AddPosition(470f, 290f, 5, 2, false, false);
		byte[] Compressed = Recorded.GetCompressedData();

		GhostData Loaded = new GhostData();
		Loaded.SetFromCompressedData(Compressed);

		Assert.Equal(3, Loaded.GetNumFrames());
		float X, Y, T;
		int U, V;
		bool bRight, bGravity;
		Loaded.GetFrameInfo(1, out X, out Y, out U, out V, out bRight, out bGravity, out T);
		Assert.Equal(480f, X);
		Assert.Equal(310f, Y);
		Assert.Equal(4, U);
		Assert.Equal(1, V);
		Assert.False(bRight);
		Assert.True(bGravity);
		Loaded.GetFrameInfo(2, out X, out Y, out U, out V, out bRight, out bGravity, out T);
		AssertNear(new Vector2(470f, 290f), new Vector2(X, Y));
		Assert.False(bGravity);
	}

	static void AssertNear(Vector2 Expected, Vector2 Actual)
	{
		Assert.Equal(Expected.x, Actual.x, 3);
		Assert.Equal(Expected.y, Actual.y, 3);
	}

	[Fact]
	public void BoxesOverlapWhenTouchingAndNotWhenApart()
	{
		// A negative width still gives a box from X-W to X.
		BBox Box = new BBox(100f, 0f, -50f, 40f);
		Assert.True(Box.IsIntersecting(new BBox(100f, 40f, 10f, 10f)));
		Assert.False(Box.IsIntersecting(new BBox(101f, 0f, 10f, 10f)));
		Assert.True(Box.IsIntersecting(40f, 10f, 10f));
		Assert.False(Box.IsIntersecting(40f, -11f, 10f));
	}

	[Fact]
	public void CirclesMeetBoxesOnlyWithinTheRoundedCorner()
	{
		BBox Box = new BBox(0f, 0f, 10f, 10f);
		Assert.True(Box.IsIntersecting(new BCircle(15f, 5f, 5f)));
		// Beside the corner diagonally: inside the square bounds but outside the rounded corner.
		Assert.False(Box.IsIntersecting(new BCircle(14f, 14f, 5f)));
		Assert.True(Box.IsIntersecting(new BCircle(13f, 13f, 5f)));
	}

	[Fact]
	public void SplinePositionsFollowDistanceAlongThePolyline()
	{
		LevelComponentObject Info = new LevelComponentObject();
		Info.m_Name = "path";
		Info.m_X = 10;
		Info.m_Y = 20;
		Info.m_Attributes["polyline"] = "0,0 50,0 50,25";
		Spline Path = new Spline();
		Path.Create(null, Info);

		// Editor units double into world units: 100 across, then 50 down, from (20,40).
		Assert.Equal(150f, Path.GetSplineLength());
		Assert.Equal(2, Path.GetNumSplinePoints());
		AssertNear(new Vector2(70f, 40f), Path.GetSplinePos(50f / 150f));
		AssertNear(new Vector2(120f, 65f), Path.GetSplinePos(125f / 150f));
		// A negative value counts back from the end.
		AssertNear(Path.GetSplinePos(0.5f), Path.GetSplinePos(-0.5f));
		AssertNear(new Vector2(120f, 40f), Path.GetSplinePosOnSegment(1, 0f));
	}

	[Fact]
	public void LongSplinesFindTheirSegmentByBinarySearch()
	{
		LevelComponentObject Info = new LevelComponentObject();
		Info.m_Attributes["polyline"] = "0,0 10,0 20,0 30,0 40,0 50,0 60,0 70,0 80,0 90,0";
		Spline Path = new Spline();
		Path.Create(null, Info);

		Assert.Equal(180f, Path.GetSplineLength());
		AssertNear(new Vector2(90f, 0f), Path.GetSplinePos(0.5f));
		AssertNear(new Vector2(151f, 0f), Path.GetSplinePos(151f / 180f));
	}
}
