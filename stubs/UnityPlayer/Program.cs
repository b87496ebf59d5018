// Stand-in for the Unity player's executable: runs the game on the commands typed on standard input.
using System;

namespace UnityPlayer
{
	public static class Program
	{
		public static void Main()
		{
			// The game's server requests go to the server stand-in on this machine, never to the address the game names.
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("http_proxy")))
			{
				Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:8080");
			}
			new Player().Run(Console.In);
		}
	}
}
