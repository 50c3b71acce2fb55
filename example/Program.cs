// The host's start: battleship [--prefs FILE] [--server HOST:PORT] [--account ID:NAME] [--policy HOST], commands on standard input.
using System;

public static class Program
{
	public static int Main(string[] args)
	{
		try {
			Host.Configure(args);
		} catch (ArgumentException e) {
			Console.Error.WriteLine(e.Message);
			Console.Error.WriteLine("usage: battleship [--prefs FILE] [--server HOST:PORT] [--account ID:NAME] [--policy HOST]");
			return 2;
		}
		new Host(Console.Out).Run(Console.In);
		return 0;
	}
}
