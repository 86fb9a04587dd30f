// Stand-in for the XNA Framework 3.1 (not the real framework): content read from plain files
// under the content folder: fonts from .spritefont descriptions, textures from .png files.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.Content
{
	public class ContentManager
	{
		readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

		internal ContentManager()
		{
			RootDirectory = "";
		}

		/// <summary>
		/// Relative to the program's folder.
		/// </summary>
		public string RootDirectory { get; set; }

		/// <summary>
		/// Each asset is read once and kept by its name. An effect needs no file, since no shader
		/// runs; a missing file throws.
		/// </summary>
		public T Load<T>(string assetName)
		{
			object asset;
			if (!loaded.TryGetValue(assetName, out asset))
			{
				string path = Path.Combine(StorageContainer.TitleLocation, RootDirectory, assetName);
				if (typeof(T) == typeof(SpriteFont))
					asset = SpriteFont.FromFile(path + ".spritefont");
				else if (typeof(T) == typeof(Texture2D))
					asset = Texture2D.FromFile(path + ".png");
				else if (typeof(T) == typeof(Effect))
					asset = new Effect();
				else
					throw new NotSupportedException("No content of type " + typeof(T).Name);
				loaded[assetName] = asset;
			}
			return (T)asset;
		}
	}
}
