// Stand-in for UnityEngine.Resources: Load reads Assets/Resources/<path>.<any extension> as a TextAsset or, for .png, a Texture2D.
using System;
using System.IO;

namespace UnityEngine
{
	public sealed class Resources
	{
		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string dir = Path.Combine(EngineHost.ProjectRoot, "Assets", "Resources", Path.GetDirectoryName(path));
			string name = Path.GetFileName(path);
			if (!Directory.Exists(dir))
			{
				return null;
			}
			// Each call builds a new object, unlike Unity, which gives back the same loaded asset
			// every time.
			foreach (string file in Directory.GetFiles(dir))
			{
				if (!string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}
				bool bImage = string.Equals(Path.GetExtension(file), ".png", StringComparison.OrdinalIgnoreCase);
				Object asset;
				if (bImage)
				{
					Texture2D texture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
					texture.LoadImage(File.ReadAllBytes(file));
					asset = texture;
				}
				else
				{
					asset = new TextAsset(name, File.ReadAllBytes(file));
				}
				asset.name = name;
				if (systemTypeInstance.IsInstanceOfType(asset))
				{
					return asset;
				}
			}
			return null;
		}
	}
}
