// Stand-in for the Unity player's executable: runs the game on the commands typed on standard input.
using System;

namespace UnityPlayer
{
	public static class Program
	{
		public static void Main()
		{
			new Player().Run(Console.In);
		}
	}
}
