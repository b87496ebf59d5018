/// <summary>
/// Build information set by the Intro scene. It is a plain static object, so it outlives scene
/// loads.
/// </summary>
public class levelinfo
{
	public static levelinfo instance = new levelinfo();
	
	public eGamePlatform GamePlatform;
	public eGameIAPSystem GameIAPSystem;
	public eGameSKU GameSKU;
	public eGameVendor GameVendor;
}
