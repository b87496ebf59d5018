// Stand-in for the Steamworks.NET plug-in: the game only imports the namespace, so it holds one placeholder type (a namespace without a type does not exist for other assemblies).
namespace Steamworks
{
	internal class SteamworksPlaceholder
	{
	}
}
