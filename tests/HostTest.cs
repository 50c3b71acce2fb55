using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The game runs through one engine per process: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game through the host, as a person runs it, with prefs of its own; each test starts afresh.
/// </summary>
public abstract class HostTest : IDisposable
{
	protected readonly string prefs = Path.Combine(Path.GetTempPath(), "battleship-" + Guid.NewGuid() + ".json");
	protected StringWriter output;
	protected Host host;

	protected void Start(params string[] options)
	{
		Host.Configure(options.Concat(new[] { "--prefs", prefs }).ToArray());
		output = new StringWriter();
		host = new Host(output);
	}

	/// <summary>Runs the commands; returns what they printed.</summary>
	protected string Run(params string[] commands)
	{
		int start = output.GetStringBuilder().Length;
		foreach (string command in commands) {
			host.Execute(command);
		}
		return output.ToString().Substring(start);
	}

	/// <summary>Runs frames (real time passing) until the condition holds.</summary>
	protected void WaitFor(Func<bool> condition, int seconds = 10)
	{
		DateTime end = DateTime.Now.AddSeconds(seconds);
		while (!condition()) {
			Assert.True(DateTime.Now < end, "timed out; output:\n" + output);
			host.Execute("sleep 20");
		}
	}

	/// <summary>Runs frames, ten at a time, until the condition holds.</summary>
	protected void PlayUntil(Func<bool> condition)
	{
		for (int i = 0; !condition(); i++) {
			Assert.True(i < 300, "never happened; output:\n" + output);
			host.Execute("frames 10");
		}
	}

	/// <summary>A local game of two humans with the default layouts, in the Game scene.</summary>
	protected GameViewController LocalGame()
	{
		Start();
		Run("call LocalGameViewController.Human", "call LayoutViewController.ValidateLayout", "call LayoutViewController.ValidateLayout");
		return Find<GameViewController>();
	}

	/// <summary>A game against the CPU, the default layout for the human, in the Game scene.</summary>
	protected GameViewController CpuGame()
	{
		Start();
		Run("call LocalGameViewController.Cpu", "call LayoutViewController.ValidateLayout");
		return Find<GameViewController>();
	}

	/// <summary>The active player aims at world (x, z) and fires; returns what it printed once the turn has passed.</summary>
	protected string Fire(int x, int z)
	{
		Game game = Find<GameViewController>().Game;
		Player shooter = game.GetActivePlayer();
		int start = output.GetStringBuilder().Length;
		Run("frames 2", "mouse down " + x + " " + z, "mouse up " + x + " " + z, "call FireTool.Fire");
		PlayUntil(() => game.IsFinished() || game.GetActivePlayer() != shooter);
		return output.ToString().Substring(start);
	}

	/// <summary>The cells of the default layout's boats: boat t at column 2t, rows 0 to its length - 1.</summary>
	protected static IEnumerable<int[]> DefaultBoatCells()
	{
		int[] lengths = { 2, 3, 3, 4, 5 };
		for (int type = 0; type < lengths.Length; type++) {
			for (int row = 0; row < lengths[type]; row++) {
				yield return new[] { type * 2, row };
			}
		}
	}

	protected static Boat BoatOf(Grid grid, int type)
	{
		foreach (Boat boat in UnityEngine.Object.FindObjectsOfType<Boat>()) {
			if (boat.transform.parent == grid.transform && boat.type == type) {
				return boat;
			}
		}
		return null;
	}

	protected static T Find<T>() where T : UnityEngine.Object
	{
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	public virtual void Dispose()
	{
		Engine.Reset();
		File.Delete(prefs);
	}
}
