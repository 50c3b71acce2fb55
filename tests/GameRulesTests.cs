/*
 * Checks the game's core rules on live objects reached through the host: layout checks and red
 * tinting on a Grid, saved layouts, shots and sinking, turn order and the CPU's choice of cell.
 * Helpers set boat fields directly or read grid cells, while Fire and PlayUntil let frames pass so
 * the game can react.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the game rests on: the layout, a shot, the turns, the CPU's choice of cell.
/// </summary>
public class GameRulesTests : HostTest
{
	Grid LayoutGrid()
	{
		// Opening the two-human local game shows the Layout scene, whose Grid is returned.
		Start();
		Run("call LocalGameViewController.Human");
		return Find<Grid>();
	}

	static void Place(Boat boat, int col, int row, int rotation)
	{
		boat.col = col;
		boat.row = row;
		boat.rotation = rotation;
	}

	static string Boats(Grid grid)
	{
		// Gives one col,row,rotation triple per boat type 0 to 4, so two layouts compare as one
		// string.
		return string.Join(" ", Enumerable.Range(0, 5).Select(t => BoatOf(grid, t)).Select(b => b.col + "," + b.row + "," + b.rotation));
	}

	static List<int[]> ShotCells(Grid grid)
	{
		List<int[]> shots = new List<int[]>();
		for (int c = 0; c < 10; c++) {
			for (int r = 0; r < 10; r++) {
				if (grid.IsShot(c, r)) {
					shots.Add(new[] { c, r });
				}
			}
		}
		return shots;
	}

	[Fact]
	public void ALayoutIsValidOnlyInsideWithoutOverlapOrTouching()
	{
		Grid grid = LayoutGrid();
		Boat boat = BoatOf(grid, 0);
		Assert.True(grid.BoatLayoutIsValid());

		// Boat 0 is 2 long: at row 9 with rotation 0 it leaves the grid, while at rotation 180 it
		// lies inside.
		Place(boat, 0, 9, 0);
		Assert.False(grid.BoatLayoutIsValid());
		Place(boat, 0, 9, 180);
		Assert.True(grid.BoatLayoutIsValid());

		// (1, 3) touches the corner of boat 1, at column 2, rows 0 to 2
		Place(boat, 1, 3, 0);
		Assert.False(grid.BoatOverlapsWithOtherBoats(boat, 1, 3, 0));
		Assert.False(grid.BoatLayoutIsValid());
		grid.ShowInvalidBoats();
		Assert.Equal(Color.red, boat.bodyRenderer.material.color);
		Assert.Equal(Color.red, BoatOf(grid, 1).bodyRenderer.material.color);
		Assert.NotEqual(Color.red, BoatOf(grid, 4).bodyRenderer.material.color);

		// Rotation 90 runs along columns, so from (1, 2) the boat reaches column 2, a cell of boat
		// 1.
		Assert.True(grid.BoatOverlapsWithOtherBoats(boat, 1, 2, 90));
		Place(boat, 1, 2, 90);
		Assert.False(grid.BoatLayoutIsValid());

		Place(boat, 1, 5, 90);
		grid.ShowInvalidBoats();
		Assert.True(grid.BoatLayoutIsValid());
		Assert.NotEqual(Color.red, BoatOf(grid, 1).bodyRenderer.material.color);
	}

	[Fact]
	public void RandomLayoutsAreValidAndALayoutSurvivesSaveAndLoad()
	{
		Grid grid = LayoutGrid();
		// Each random layout needs a frame to be applied before it is checked.
		for (int i = 0; i < 20; i++) {
			grid.LoadState(Grid.RandomGrid());
			Run("frames 1");
			Assert.True(grid.BoatLayoutIsValid());
		}
		string boats = Boats(grid);
		string saved = grid.SaveState().toJson();

		grid.LoadState(Grid.DefaultGrid());
		Run("frames 1");
		grid.LoadState(saved.hashtableFromJson());
		Run("frames 1");
		Assert.Equal(boats, Boats(grid));
	}

	[Fact]
	public void AShotMissesHitsOrSinksAndTheLastSinkingLoses()
	{
		GameViewController view = LocalGame();
		Player target = view.Game.Players[1];
		Grid grid = target.Grid;

		// Hit returns true only when a shot sinks a boat: the second cell of the 2-long boat 0
		// sinks it.
		Assert.False(grid.Hit(1, 0));
		Assert.Equal(CellState.WATER_SHOT, grid.GridState[1, 0]);
		Assert.False(grid.IsHitable(1, 0));
		Assert.False(grid.Hit(0, 0));
		Assert.Equal(CellState.BOAT_HEAD_1_SHOT, grid.GridState[0, 0]);
		Assert.Contains(0, grid.GetBoatsAlive());
		Assert.True(grid.Hit(0, 1));
		Assert.DoesNotContain(0, grid.GetBoatsAlive());
		Assert.True(BoatOf(grid, 0).destroyed);

		// every boat cell but the 5-long boat's tail, which player A fires at
		foreach (int[] cell in DefaultBoatCells().Skip(2).Take(14)) {
			grid.Hit(cell[0], cell[1]);
		}
		Assert.False(grid.AllBoatsDestroyed());
		// World x 28 is column 8 of player B's grid, offset by 20, and row 4: the 5-long boat's
		// last cell.
		Fire(28, 4);
		Assert.True(grid.AllBoatsDestroyed());
		Assert.True(target.HasLost);
		Assert.Same(view.Game.Players[0], view.Game.GetWinner());
		Assert.True(BoatOf(grid, 4).transform.localPosition.y < 0f);
	}

	[Fact]
	public void AfterAShotTheTurnPassesToTheOtherPlayer()
	{
		GameViewController view = LocalGame();
		Player a = view.Game.Players[0], b = view.Game.Players[1];
		// World x 0 to 9 is player A's grid, 20 to 29 player B's.
		Assert.Same(a, view.Game.GetActivePlayer());
		Assert.True(view.fireTool.enabled);

		Fire(25, 5);
		Assert.True(b.Grid.IsShot(5, 5));
		Assert.Same(b, view.Game.GetActivePlayer());
		Assert.Equal(PlayerPhase.FIRE, b.PlayerPhase);

		Fire(0, 0);
		Assert.True(a.Grid.IsShot(0, 0));
		Assert.Same(a, view.Game.GetActivePlayer());
	}

	/// <summary>The human fires, then the CPU plays its turn; returns the cell the CPU fired at.</summary>
	int[] CpuShot(GameViewController view)
	{
		Grid grid = view.Game.Players[0].Grid;
		List<int[]> before = ShotCells(grid);
		// The CPU's answer must add exactly one shot cell to the human's grid, and that cell is
		// returned.
		Fire(29, 9);
		PlayUntil(() => view.Game.GetActivePlayer() == view.Game.Players[0]);
		List<int[]> after = ShotCells(grid);
		Assert.Equal(before.Count + 1, after.Count);
		return after.First(cell => !before.Any(b => b.SequenceEqual(cell)));
	}

	[Fact]
	public void TheCpuNeverFiresAtAShotCell()
	{
		GameViewController view = CpuGame();
		Grid grid = view.Game.Players[0].Grid;
		for (int c = 0; c < 10; c++) {
			for (int r = 0; r < 10; r++) {
				if (!grid.IsBoat(c, r)) {
					grid.Hit(c, r);
				}
			}
		}
		int[] shot = CpuShot(view);
		Assert.True(grid.IsBoat(shot[0], shot[1]));
	}

	[Fact]
	public void AfterAHitOnABoatAfloatTheCpuFiresNextToIt()
	{
		GameViewController view = CpuGame();
		// (4, 1) is the middle of the 3-long boat 2, so it stays afloat; the next shot must be one
		// step away, e.g. (4, 2).
		view.Game.Players[0].Grid.Hit(4, 1);
		int[] shot = CpuShot(view);
		Assert.Equal(1, Mathf.Abs(shot[0] - 4) + Mathf.Abs(shot[1] - 1));
	}
}
