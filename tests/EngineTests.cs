using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Sol.State;
using SP_Experiment3;
using Xunit;

public class EngineTests
{
	/// <summary>
	/// Records each call in a shared log; stop is what its input and update return, and opaque is
	/// what Opaque returns.
	/// </summary>
	class Probe : Scene
	{
		public static List<string> log = new List<string>();
		readonly string name;
		readonly bool stop, opaque;
		public Probe(string name, bool stop, bool opaque) { this.name = name; this.stop = stop; this.opaque = opaque; }
		public override bool UpdateInput(bool changed) { log.Add("in " + name); return stop; }
		public override bool Update(float dt) { log.Add("up " + name); return stop; }
		public override void Draw() { log.Add("draw " + name); }
		public override bool Opaque() { return opaque; }
	}

	[Fact]
	public void ManagerWalksTheStackAndReadsKeysAndTheKeyboardPad()
	{
		using (Headless m = new Headless(new Probe("0", false, true), new Probe("1", true, true), new Probe("2", false, false)))
		{
			Probe.log.Clear();
			m.Frame(Keys.Space, Keys.Left, Keys.Up, Keys.I, Keys.Z, Keys.Q);
			// Input and update run from the top down and stop after scene 1 returns true. Drawing
			// starts at the topmost opaque scene, 1, and goes upward, so scene 0 is never reached.
			Assert.Equal(new[] { "in 2", "in 1", "up 2", "up 1", "draw 1", "draw 2" }, Probe.log);
			Assert.True(m.KeyHit(Keys.Space));
			Assert.Equal(new Vector2(-1, -1), m.LStick);
			Assert.Equal(new Vector2(0, -1), m.RStick);
			Assert.Equal(1f, m.LTrigger);
			Assert.Equal(0f, m.RTrigger);
			Assert.True(m.Hit(Buttons.A) && m.AnyHit(Buttons.A) && m.Down(Buttons.LeftThumbstickUp));
			Assert.False(m.Down(Buttons.B));
			m.Frame(Keys.Space, Keys.Z);
			// Space is still held, so it counts as down but not as a hit, which needs a key that
			// was up the frame before.
			Assert.False(m.KeyHit(Keys.Space) || m.Hit(Buttons.A) || m.AnyHit(Buttons.A));
			Assert.True(m.KeyDown(Keys.Space) && m.Down(Buttons.A) && m.AnyDown(Buttons.A));
			m.Frame();
			Assert.False(m.KeyDown(Keys.Space) || m.AnyDown(Buttons.A));
			m.PopScene();
			Assert.Equal(2, m.scenes.Count);
		}
	}

	public class Saved : Scene
	{
		public static new int id { get; set; }
		public int value;
		public override void Draw() { }
		public override bool Save(BinaryWriter file)
		{
			// The id byte is written ahead of the value, while Load reads only the value.
			file.Write((byte)id);
			file.Write(value);
			return true;
		}
		public override bool Load(BinaryReader file)
		{
			value = file.ReadInt32();
			return true;
		}
	}

	class Broken : Scene
	{
		public override void Draw() { }
		public override bool Save(BinaryWriter file)
		{
			file.Write((byte)0);
			throw new IOException("The disk is full.");
		}
	}

	static void Frames(Headless m)
	{
		m.Frame(0.05f, false);
		m.Frame(0.05f, false);
	}

	[Fact]
	public void ManagerSavesAndLoadsTheSceneStack()
	{
		using (Headless m = new Headless())
		{
			Assert.Equal(-1, m.RegisterSavingScene(typeof(string)));
			Assert.Equal(0, m.RegisterSavingScene(typeof(Saved)));
			m.AddScene(new Saved { value = 42 });
			m.Save();
			Frames(m);
			m.RemoveAllScenes();
			m.AddScene(new Saved { value = 7 });
			m.Load();
			Frames(m);
			Assert.Equal(42, Assert.IsType<Saved>(Assert.Single(m.scenes)).value);

			string path = Path.Combine(Headless.Data("SavedGames"), "Unseen", m.savefile);
			using (BinaryWriter other = new BinaryWriter(File.Create(path)))
			{
				other.Write("Other Save Data:");
				other.Write((byte)1);
				other.Write(5);
				other.Write((byte)255);
			}
			m.Load();
			Frames(m);
			Saved kept = Assert.IsType<Saved>(Assert.Single(m.scenes));
			Assert.Equal(42, kept.value);

			using (BinaryWriter cut = new BinaryWriter(File.Create(path)))
			{
				cut.Write("Unseen Save Data:");
				cut.Write((byte)0);
				// A short where an int is expected makes the file end early, and the same scene
				// instance must survive.
				cut.Write((short)5);
			}
			m.Load();
			Frames(m);
			Assert.Same(kept, Assert.Single(m.scenes));

			m.Save();
			Frames(m);
			m.AddScene(new Broken());
			m.Save();
			Frames(m);
			m.Load();
			Frames(m);
			// Broken throws while saving, yet the later Load still finds the save made before it.
			Assert.Equal(42, Assert.IsType<Saved>(Assert.Single(m.scenes)).value);
			m.RemoveAllScenes();
			m.Frame();
		}
	}

	static float[] Parts(Vector4 v) { return new[] { v.X, v.Y, v.Z, v.W }; }

	[Fact]
	public void PopupParsesIconsTypesOutAndFadesAway()
	{
		using (Headless m = new Headless(new TestMain()))
		{
			// Square-bracket names become blank room for an icon, and a doubled bracket gives a
			// single bracket.
			PopupMessageScene popup = new PopupMessageScene("Press [a] to go\n[lt] or [[x", m.unifont, 1f);
			Assert.Equal("Press      to go\n   or [x", popup.text);
			Assert.Equal(new[] { m.unifont.MeasureString("Press ").X, 0, 39, 6 }, Parts(popup.img[0]));
			Assert.Equal(new[] { 0, m.unifont.MeasureString("Press      to go").Y, 44, 18 }, Parts(popup.img[1]));
			Assert.Equal(2, popup.img.Count);
			Vector2 size = m.unifont.MeasureString("Centre me") * 2;
			// At scale 2 the text is centred on (640, 360).
			Assert.Equal(new Vector2(640, 360), new PopupMessageScene("Centre me", m.unifont, 2).textpos + size / 2);

			m.AddScene(popup);
			m.Wait(0.6f);
			Assert.True(popup.animtext.Active);
			m.Frame(Keys.Z);
			Assert.False(popup.animtext.Active);
			Assert.Equal(popup.text.Length, popup.animtext.Val);
			m.Frame();
			m.Frame(Keys.Z);
			Assert.Same(popup, m.Top);
			m.Wait(0.6f);
			Assert.IsType<TestMain>(Assert.Single(m.scenes));
		}
	}
}
