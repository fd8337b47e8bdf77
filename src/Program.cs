/*
 * Creates the game, runs it until it exits, then disposes it.
 */
namespace Shipwreck
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			using (var game = new ShipwreckGame())
				game.Run();
		}
	}
}
