/*
 * Runs a looping visual experiment. While the countdown t is positive it draws rings drifting
 * inward with alternating black and white spokes, or a control message instead. While t lies
 * between 0 and -nt2 it shows an optional background and flashes one line-drawn digit for a few
 * Draw calls. Update moves t and the ring offset tw; Draw only reads them, apart from capping t in
 * a control and using up the digit count. Results fades in a grid of coloured squares for a
 * Tester's data and saves it once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XInput = Microsoft.Xna.Framework.Input;
using Sol;
using Sol.State;
using Sol.Shader;

namespace SP_Experiment3 {
	/// <summary>
	/// The countdown t runs from nt1 down past -nt2 and wraps, while tw only ever falls; together
	/// they decide what Draw shows.
	/// </summary>
	public class Tester3 : Scene {
		public const int nspokes= 16;
		public const int nsections = 20;
		public const int ntrials = 25;
		public const int nwait = 2;
		public const int numframesdispnum = 5;
		public const float nt1 = 7f, nt2 = 4f;
		public const float nspeed = 200f;
		public static Texture2D bkgimg = null;
		public static bool forcecontrol = false;
		
		public bool control, loaded;
		
		public int trial = -1;
		/// <summary>
		/// nextnum starts at -1, so the first digit phase draws nothing, because DrawDigit has no
		/// case for -1.
		/// </summary>
		public int nextbkg = 0, nextnum = -1, lastsavedhit = -1;
		/// <summary>
		/// step is the radial gap between rings in pixels; Draw also uses it to decide when the
		/// spoke pattern flips.
		/// </summary>
		public float t = nt1, step = 25f;
		/// <summary>
		/// nfdnum is the number of Draw calls still to show the digit; thisfdisp keeps its starting
		/// value.
		/// </summary>
		public int nfdnum = 0, thisbkg = 0, thisnum = -1, thisfdisp = 0;
		public Vector3 pos = new Vector3(1400 / 2, 1050 / 2, 0);
		public Random rand = new Random();
		
		public List<TestData> data = new List<TestData>();
		
		public float tw = 0;
		
		public Tester3() {}
		public override void LoadContent() {
			// About one run in five is a control, and every run is a control when forcecontrol is
			// set. The choice is made once per scene instance, so restarting with F1 makes a new
			// draw.
			control = forcecontrol || rand.NextDouble() < 0.2;
		}
		public override bool UpdateInput(bool changed) {
			if(game.KeyHit(XInput.Keys.Escape))
				game.AddScene(new QuitMenu());
			if(game.KeyHit(XInput.Keys.F1))
			{
				game.PopScene();
				game.AddScene(new Tester3());
			}
			return true;
		}
		public override bool Update(float dt) {
			// tw only decreases, at nspeed pixels per second, so the rings keep moving inward.
			tw -= nspeed * dt;
			// Fires once per cycle, on the tick where t passes -2 going down; for example t =
			// -1.99 with dt = 0.016 gives -2.006 and triggers it.
			if(t > -2 && t-dt <= -2)
			{
				thisfdisp = nfdnum = rand.Next(1, 6); // 1-5
				thisnum = nextnum;
				thisbkg = nextbkg;
			}
			t -= dt;
			// When t goes below -nt2 it wraps back up by nt1 + nt2 (11 s), so the non-stimulus
			// branch of Draw sees t in (-nt2, 0], and the digit for the next cycle is picked.
			if(t < -nt2)
			{
				t += nt1 + nt2;
				nextnum = rand.Next(0, 10);
			}
			return true;
		}
		
		public override bool Opaque() { return true; }
		public override void Draw() {
			game.gd.Clear(Color.White);
			
			if(t > 0)
			{
				if(control)
				{
					if(t > 1)
						t = 1;
					game.batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
					game.batch.DrawString(game.unifont40, "You are in a control,\nwithout a waterfall\nstimulus.", new Vector2(100, 100), Color.Black);
					game.batch.DrawString(game.unifont40, string.Format("Time left until next stage 2:\n{0:0.00}", t), new Vector2(100, 500), Color.Black);
					game.batch.End();
				}
				else {
					// C# truncates toward zero and keeps the sign in %, so tw = -30 gives -1.2,
					// then -1, then -1 % 2 = -1 and reversed is false; it flips each time tw
					// crosses a multiple of step, so the pattern stays continuous as the rings
					// shrink.
					bool reversed = (int)(tw / step) % 2 == 0;
					// tw % step lies in (-25, 0], so the outer radius is in (475, 500]; with tw =
					// -30 it is -5 + 500 = 495.
					float offs = tw % step + (nsections * step);
					int j;
					for(int i = 0; i < nsections; i++)
					{
						// Rings go from largest to smallest, so each smaller black disc and its
						// arcs paint over the middle of the one before.
						game.pdraw.Circle(Color.Black, pos, offs, 80);
						// j picks the even or odd spoke slots and alternates between neighbouring
						// rings.
						j = reversed ? (i%2) : (1-(i%2));
						for(int q = 0; q < nspokes/2; q++)
							game.pdraw.Arc(Color.White, (j + 2*q)*360f/nspokes, (j + 2*q+1)*360f/nspokes, pos, (int)offs, 80);
						offs -= step;
					}
					// This white band of width 2*step covers the outer edge, whose radius moves
					// between 475 and 500.
					game.pdraw.Circle(Color.White, pos, (500 + step), 80, (int)(2*step));
				}
			}
			else
			{
				// nextbkg 1 draws five outlined circles of radius 50 to 250 and 2 draws bkgimg;
				// any other value leaves the white clear.
				if(nextbkg == 1)
				{
					game.pdraw.Circle(Color.Black, pos, 250, 80, 2);
					game.pdraw.Circle(Color.Black, pos, 200, 80, 2);
					game.pdraw.Circle(Color.Black, pos, 150, 80, 2);
					game.pdraw.Circle(Color.Black, pos, 100, 80, 2);
					game.pdraw.Circle(Color.Black, pos, 50, 80, 2);
				}
				else if(nextbkg == 2)
				{
					game.batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
					game.batch.Draw(bkgimg, Vector2.Zero, Color.White);
					game.batch.End();
				}
				if(nfdnum > 0)
				{
					// A digit spans x to x+2 and y to y+4, so (699, 523) centres it on pos; it
					// stays for as many Draw calls as nfdnum held, 1 to 5.
					DrawDigit(nextnum, 699, 523, 1);
					nfdnum--;
				}
			}
		}
		
		/// <summary>
		/// Draws num as one line strip in a 2 by 4 pixel box with top-left (x, y); values outside 0
		/// to 9 add no vertices. opacity becomes the alpha of the black.
		/// </summary>
		public static void DrawDigit(int num, int x, int y, float opacity) {
			Color c = new Color(Color.Black, opacity);
			game.pdraw.Begin(Microsoft.Xna.Framework.Graphics.PrimitiveType.LineStrip);
			switch(num)
			{
				case 0:
					game.pdraw.AddVertex(new Vector3(x, y, 0), c);
					game.pdraw.AddVertex(new Vector3(x+2, y, 0), c);
					game.pdraw.AddVertex(new Vector3(x+2, y+4, 0), c);
					game.pdraw.AddVertex(new Vector3(x, y+4, 0), c);
					game.pdraw.AddVertex(new Vector3(x, y, 0), c);
					break;
				case 1:
					game.pdraw.AddVertex(new Vector3(x+2, y, 0), c);
					game.pdraw.AddVertex(new Vector3(x+2, y+4, 0), c);
					break;
				case 2:
					game.pdraw.AddVertex(new Vector3(x, y, 0), c);
					game.pdraw.AddVertex(new Vector3(x+2, y, 0), c);
					game.pdraw.AddVertex(new Vector3(x+2, y+2, 0), c);
					game.pdraw.AddVertex(new Vector3(x, y+2, 0), c);
					game.pdraw.AddVertex(new Vector3(x, y+4, 0), c);
					game.pdraw.AddVertex(new Vector3(x+2, y+4, 0), c);
					break;
				case 3:
					game.pdraw.AddVertex(new Vector3(x, y, 0), c);
					game.pdraw.AddVertex(new Vector3(x+2, y, 0), c);
					game.pdraw.AddVertex(new Vector3(x+2, y+2, 0), c);
					game.pdraw.AddVertex(new Vector3(x, y+2, 0), c);
					game.pdraw.AddVertex(new Vector3(x+2, y+2, 0), c);
					game.pdraw.AddVertex(new Vector3(x+2, y+4, 0), c);
					game.pdraw.AddVertex(new Vector3(x, y+4, 0), c);
					break;
				case 4:
					game.pdraw.AddVertex(new Vector3(x, y, 0), c);
					game.pdraw.AddVertex(new Vector3(x, y+2, 0), c);
					game.pdraw.AddVertex(new Vector3(x+2, y+2, 0), c);
					game.pdraw.AddVertex(new Vector3(x+2, y, 0), c);
					game.pdraw.AddVertex(new Vector3(x+2, y+4, 0), c);
					break;
				case 5:
					game.pdraw.AddVertex(new Vector3(x+2, y, 0), c);
					game.pdraw.AddVertex(new Vector3(x, y, 0), c);
					game.pdraw.AddVertex(new Vector3(x, y+2, 0), c);
					game.pdraw.AddVertex(new Vector3(x+2, y+2, 0), c);
					game.pdraw.AddVertex(new Vector3(x+2, y+4, 0), c);
					game.pdraw.AddVertex(new Vector3(x, y+4, 0), c);
					break;
				case 6:
					game.pdraw.AddVertex(new Vector3(x+2, y, 0), c);
					game.pdraw.AddVertex(new Vector3(x, y, 0), c);
					game.pdraw.AddVertex(new Vector3(x, y+4, 0), c);
					game.pdraw.AddVertex(new Vector3(x+2, y+4, 0), c);
					game.pdraw.AddVertex(new Vector3(x+2, y+2, 0), c);
					game.pdraw.AddVertex(new Vector3(x, y+2, 0), c);
					break;
				case 7:
					game.pdraw.AddVertex(new Vector3(x, y, 0), c);
					game.pdraw.AddVertex(new Vector3(x+2, y, 0), c);
					game.pdraw.AddVertex(new Vector3(x+1, y+4, 0), c);
					break;
				case 8:
					game.pdraw.AddVertex(new Vector3(x+2, y+2, 0), c);
					game.pdraw.AddVertex(new Vector3(x, y+2, 0), c);
					game.pdraw.AddVertex(new Vector3(x, y, 0), c);
					game.pdraw.AddVertex(new Vector3(x+2, y, 0), c);
					game.pdraw.AddVertex(new Vector3(x+2, y+4, 0), c);
					game.pdraw.AddVertex(new Vector3(x, y+4, 0), c);
					game.pdraw.AddVertex(new Vector3(x, y+2, 0), c);
					break;
				case 9:
					game.pdraw.AddVertex(new Vector3(x+2, y+2, 0), c);
					game.pdraw.AddVertex(new Vector3(x, y+2, 0), c);
					game.pdraw.AddVertex(new Vector3(x, y, 0), c);
					game.pdraw.AddVertex(new Vector3(x+2, y, 0), c);
					game.pdraw.AddVertex(new Vector3(x+2, y+4, 0), c);
					game.pdraw.AddVertex(new Vector3(x, y+4, 0), c);
					break;
			}
			game.pdraw.End();
		}
		
		/// <summary>
		/// Binary layout: control flag, entry count, then each entry's raw data; the BinaryReader
		/// constructor reads it in the same order.
		/// </summary>
		public override bool Save(System.IO.BinaryWriter file) {
			file.Write(control);
			file.Write(data.Count);
			for(int i = 0; i < data.Count; i++)
				data[i].SaveRaw(file);
			return true;
		}
		/// <summary>
		/// Writes a Control line, then SaveTextStc's output, then one SaveText call per entry.
		/// </summary>
		public override bool SaveText(StreamWriter file) {
			file.WriteLine("Control,{0}", control);
			TestData.SaveTextStc(file);
			for(int i = 0; i < data.Count; i++)
				data[i].SaveText(file);
			return true;
		}
		/// <summary>
		/// Reads the Save layout back in the same order and marks the scene as loaded.
		/// </summary>
		public Tester3(BinaryReader file) {
			loaded = true;
			control = file.ReadBoolean();
			int n = file.ReadInt32();
			data.Clear();
			for(int i = 0; i < n; i++)
			{
				TestData q = new TestData();
				q.Load(file);
				data.Add(q);
			}
		}
	}
	/// <summary>
	/// Still screen: Escape exits the game and F1 swaps this scene for a new Tester3.
	/// </summary>
	public class Tester2 : Scene {
		public Tester2() {}
		public override void LoadContent() {
			
		}
		public override bool UpdateInput(bool changed) {
			if(game.KeyHit(XInput.Keys.Escape))
				game.Exit();
			if(game.KeyHit(XInput.Keys.F1))
			{
				game.PopScene();
				game.AddScene(new Tester3());
			}
			return true;
		}
		public override bool Update(float dt) {
			return true;
		}
		public override bool Opaque() { return true; }
		public override void Draw() {
			game.gd.Clear(Color.White);
			
			for(int i = 0; i < 2450; i += 16)
				game.pdraw.Ribbon(
					new PrimitiveDraw.RibbonVx(new Vector3(-50, i + 50, 0), Color.Black, 6),
					new PrimitiveDraw.RibbonVx(new Vector3(1450, i - 1450, 0), Color.Black, 6));
		}
	}
	public class Results : Scene {
		private Tester task;
		public bool fadeout = false, killed = false, loaded = false;
		public Var fader = new Var(0, 0, 1), fader2 = new Var(0);
		
		public Results(Tester ts) {
			task = ts;
		}
		public override void LoadContent() {
			if(!loaded) {
				loaded = true;
				fader.Add(new AnimVar(1, 0.5f, AnimType.LINEAR));
				// fader2 ends at count/2 + 1 (integer division), so the last square reaches full
				// alpha; for 11 entries it ends at 6 and square 10 gets 6 - 5 = 1.
				fader2.Add(new AnimVar(task.data.Count/2 + 1, 5f, AnimType.LINEAR));
			}
		}
		public override bool UpdateInput(bool changed) {
			// Keys are ignored while a fade runs, so Space cannot start a second fade-out or a
			// second save.
			if(!fader.Active)
			{
				if(game.KeyHit(XInput.Keys.Escape))
					game.AddScene(new QuitMenu());
				else if(game.KeyHit(XInput.Keys.Space))
				{
					fadeout = true;
					fader.Add(new AnimVar(-1, 0.5f, AnimType.LINEAR));
					if(!task.loaded)
					{
						string fn = string.Format(TestMain.fileformat, TestMain.uniqueid);
						FileStream fs = File.Create(Path.Combine(Microsoft.Xna.Framework.Storage.StorageContainer.TitleLocation, fn));
						BinaryWriter writer = new BinaryWriter(fs);
						task.Save(writer);
						writer.Close();
						fs.Close();
						fs.Dispose();
						StreamWriter file = File.CreateText(Path.Combine(Microsoft.Xna.Framework.Storage.StorageContainer.TitleLocation, string.Format("data{0}.csv", TestMain.uniqueid)));
						task.SaveText(file);
						file.Close();
						file.Dispose();
						// uniqueid goes up after both files are written, so the next save gets new
						// names.
						TestMain.uniqueid += 1;
					}
				}
			}
			return true;
		}
		public override bool Update(float dt) {
			// Once the fade-out ends the scene removes itself and stops updating its animations.
			if(fadeout && !fader.Active)
			{
				game.PopScene();
				return true;
			}
			fader.Update(dt);
			fader2.Update(dt);
			return true;
		}
		public override void Draw() {
			float fg = fader.Val;
			game.pdraw.Rect(new Color(Color.Black, fg), new Rectangle(0, 0, 1400, 1050));
			game.batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
			game.batch.DrawString(game.unifont40, "Results", new Vector2(100, 100), Color.White);
			if(task.control)
				game.batch.DrawString(game.unifont40, "---control---", new Vector2(100, 200), Color.White);
			if(task.loaded)
				game.batch.DrawString(game.unifont40, "Press space to return.", new Vector2(200, 850), Color.White);
			else
				game.batch.DrawString(game.unifont40, "Press space to save your data\nand restart the test.", new Vector2(200, 850), Color.White);
			game.batch.End();
			
			for(int i = 0, c = task.data.Count; i < c; i++)
			{
				// Lime when number equals numhit, blue when numhit is negative, red otherwise;
				// twelve 95-pixel squares per row on a 100-pixel pitch, each appearing half a unit
				// of fader2 after the one before.
				game.pdraw.Rect(new Color(task.data[i].number==task.data[i].numhit?Color.Lime:(task.data[i].numhit<0?Color.Blue:Color.Red), fader2.Val-(float)i/2), new Rectangle(75 + 100 * (i%12), 300 + 100 * (i/12), 95, 95));
			}
		}
	}
}
