using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Sol.State;
using SP_Experiment3;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The program's Manager (debug mode) without a window: frames are run by calling its own Update
/// and Draw, with the keyboard holding the keys given for that frame.
/// </summary>
public class Headless : Manager, IDisposable
{
	public Headless(params Scene[] start) : base(true)
	{
		TestMain.uniqueid = 0;
		Tester.forcecontrol = false;
		Clean();
		foreach (Scene s in start)
			AddScene(s);
		Initialize();
	}

	public void Frame(float dt, bool draw, params Keys[] keys)
	{
		Keyboard.state = new KeyboardState(keys);
		GameTime time = new GameTime(TimeSpan.FromSeconds(dt));
		Update(time);
		if (draw)
			Draw(time);
	}
	public void Frame(params Keys[] keys)
	{
		Frame(0.05f, true, keys);
	}
	/// <summary>
	/// Runs frames of 1/20 s with no key held, as long as a fade takes.
	/// </summary>
	public void Wait(float seconds)
	{
		for (float t = 0; t < seconds; t += 0.05f)
			Frame();
	}

	public Scene Top { get { return scenes.Last(); } }
	public bool Exiting { get { return exiting; } }
	public System.Drawing.Color Pixel(int x, int y)
	{
		return gd.backBuffer.Bitmap.GetPixel(x, y);
	}

	public static string Data(string name)
	{
		return Path.Combine(StorageContainer.TitleLocation, name);
	}
	/// <summary>
	/// Removes the data files and saved games that a test wrote into the program's folder.
	/// </summary>
	static void Clean()
	{
		foreach (string f in Directory.GetFiles(StorageContainer.TitleLocation, "data*.*"))
			File.Delete(f);
		if (Directory.Exists(Data("SavedGames")))
			Directory.Delete(Data("SavedGames"), true);
	}

	public new void Dispose()
	{
		Clean();
		base.Dispose();
	}
}
