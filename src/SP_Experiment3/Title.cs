/*
 * Shows a title screen and an instructions screen for a timed visual test, and defines the record
 * kept for each trial. TestMain first finds the first unused numbered data file and then fades in.
 * Space pushes Instructions, and F12 rebuilds a Tester from the newest existing file and shows
 * Results. Instructions fades in and lets the user pick Begin or Return and toggle the control
 * flag. It then fades out and either pops back or pushes a Tester. TestData writes and reads five
 * ints in a fixed order and can emit CSV rows.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace SP_Experiment3
{
	class TestMain : Sol.State.Scene
	{
		static string str1 = "Increased Awareness with";
		static string str3 = "the Waterfall Illusion";
		static string str2 = "Press space to begin the test.";
		
		/// <summary>
		/// The {0} is filled with a file index, so index 2 gives data2.ncf.
		/// </summary>
		public static string fileformat = "data{0}.ncf";
		/// <summary>
		/// Static, so the value survives across scenes and later loads resume probing from it.
		/// </summary>
		public static int uniqueid = 0;
		
		public float xpos1,xpos2,xpos3;
		
		/// <summary>
		/// The value of fader is the alpha of a full-screen black overlay, and input is ignored
		/// while it animates.
		/// </summary>
		public Sol.Var fader = new Sol.Var (1,0,1);
	
		public TestMain ()
		{
		}
		
		public override void LoadContent ()
		{
			// Probes data0, data1 and so on until a name is missing; if only data0 and data1
			// exist, uniqueid ends at 2.
			while (File.Exists(Path.Combine(StorageContainer.TitleLocation, String.Format(fileformat, uniqueid))))
				uniqueid++;
			// Centers each string on x=700, half of the 1400-wide area that Draw covers.
			xpos1 = 700-game.unifont40.MeasureString(str1).X/2;
			xpos2 = 700-game.unifont.MeasureString(str2).X/2;
			xpos3 = 700-game.unifont40.MeasureString(str3).X/2;
			fader.Add(new Sol.AnimVar(-1,0.5f,Sol.AnimType.Instant));
		}
		
		public override bool UpdateInput(bool changed)
		{
			if (!fader.Active)
			{
				// The else-chain handles at most one key per update, in this priority order.
				if (game.KeyHit(Keys.Escape))
					game.AddScene(new QuitMenu());
				else if (game.KeyHit(Keys.Space))
					game.AddScene(new Instructions());
				else if (uniqueid > 0 && game.KeyHit(Keys.F12))
				{
					// uniqueid-1 is the newest existing file; the uniqueid > 0 guard keeps this
					// from asking for data-1.
					string pastfile = String.Format(fileformat, uniqueid-1);
					FileStream tfile = File.OpenRead(Path.Combine(StorageContainer.TitleLocation, pastfile));
					BinaryReader bread = new BinaryReader(tfile);
					// Tester reads from the reader here, so the stream must stay open until after
					// construction.
					Tester tes = new Tester (bread);
					bread.Close();
					tfile.Close();
					tfile.Dispose();
					game.AddScene (new Results(tes));
				}
			}
			return true;
		}
		
		public override bool Update (float dt)
		{
			// A frame of 0.067 s or longer does not advance the fade, so one long frame cannot
			// skip it.
			if (dt < 0.067f)
				fader.Update (dt);
			return true;
		}
		
		public override bool Opaque()
		{
			return true;
		}
		
		public override void Draw()
		{
			game.gd.Clear(Color.White);
			game.batch.Begin();
			game.batch.DrawString(game.unifont40, str1, new Vector2(xpos1,400), Color.Black);
			game.batch.DrawString(game.unifont40, str3, new Vector2(xpos3,470), Color.Black);
			// The test number shown is the index of the first free data file.
			game.batch.DrawString(game.unifont, String.Format("Test #{0}\n{1}",uniqueid,str2), new Vector2(xpos2,600), Color.Black);
			game.batch.End();
			
			// The overlay is drawn after the text so it covers everything while fading.
			if (fader.Active)
				game.pdraw.Rect(new Color(Color.Black, fader.Val), new Rectangle(0,0,1400,1050));
		}
	}
	
	class Instructions : Sol.State.Scene
	{
		static string instr1 =
@"You will be presented with concentric circles of banded rings.
Make sure to place your head directly in front of the stimulus,
and focus on the very center (where the bands converge).

Every seven seconds, the circle will be replaced by another
screen, containing one of three backgrounds (solid white,
black circles, or an image). Make sure to focus on the same
center position as in the previous stimulus.

If a small number appears in the center of one of the three
backgrounds, press the key corresponding to the number
that appeared immediately. If you can't recognize the number
you saw, take your best guess.



Note: The numbers will be very small (3x5 pixels), and will
appear for very brief periods of time. Make sure you
remain focused through all 25 trials (~5 minutes).

Additional note: The number will appear in the monster's
left eye (rightmost in the image).";
		
		/// <summary>
		/// The value of fader is the alpha for all drawing in this scene.
		/// </summary>
		public Sol.Var fader = new Sol.Var (0,0,1);
		
		/// <summary>
		/// Once set, further input is blocked, and Update leaves the scene when the fade ends.
		/// </summary>
		public bool nextstep = false;
		
		/// <summary>
		/// Decreases by 50 per second and drives the animated ring preview.
		/// </summary>
		public float t = 0;
		
		/// <summary>
		/// 0 selects Begin Examination and 1 selects Return to Menu; with two options, Up and Down
		/// both just toggle.
		/// </summary>
		public int cix;
		
		public Instructions ()
		{
		}
		
		public override void LoadContent ()
		{
			fader.Add(new Sol.AnimVar(1,0.5f,Sol.AnimType.Instant));
			// Loaded once into Tester's shared static, so later scenes reuse the texture.
			if (Tester.bkgimg == null)
				Tester.bkgimg = game.Content.Load<Texture2D>("exp3img");
		}
		
		public override bool UpdateInput(bool changed)
		{
			if (!fader.Active && !nextstep)
			{
				if (game.KeyHit(Keys.Escape))
					game.AddScene(new QuitMenu());
				else if (game.KeyHit(Keys.Up))
					cix = 1-cix;
				else if (game.KeyHit(Keys.Down))
					cix = 1-cix;
				else if (game.KeyHit(Keys.Space))
				{
					fader.Add(new Sol.AnimVar(-1,0.5f,Sol.AnimType.Instant));
					nextstep = true;
				}
				else if (game.KeyHit(Keys.OemTilde))
					Tester.forcecontrol = !Tester.forcecontrol;
			}
			return true;
		}
		
		public override bool Update (float dt)
		{
			if (nextstep && !fader.Active)
			{
				// This scene pops itself first, so choosing Return reveals the scene below and
				// choosing Begin stacks a Tester in its place.
				game.PopScene();
				if (cix == 1)
					return true;
				
				game.AddScene(new Tester());
				return true;
			}
			
			fader.Update(dt);
			
			t -= 50*dt;
			
			return true;
		}
		
		public override bool Opaque()
		{
			return false;
		}
		
		public override void Draw()
		{
			// When beginning the test, content stays fully opaque while a white overlay fades in;
			// when returning, the content itself fades out.
			float ff = (nextstep && cix < 1) ? 1 : fader.Val;
			
			Color c1 = new Color(Color.Black, ff);
			Color c2 = new Color(Color.White, ff);
			
			// The left half is black and the right half white, so c2 is the text color on the left
			// and c1 on the right.
			game.pdraw.Rect(c1, new Rectangle(0,0,725,1050));
			game.pdraw.Rect(c2, new Rectangle(725,0,675,1050));
			
			game.batch.Begin();
			game.batch.DrawString(game.unifont40, "Instructions", new Vector2(50,50), c2);
			game.batch.DrawString(game.unifont, instr1, new Vector2(50,150), c2);
			game.batch.DrawString(game.unifont, "arrows to select, space to begin.", new Vector2(100,820), c2);
			if (Tester.forcecontrol)
				game.batch.DrawString(game.unifont, "--control--", new Vector2(100,845), c2);
			game.batch.DrawString(game.unifont40, "Begin Examination", new Vector2(100,850), c2);
			game.batch.DrawString(game.unifont40, "Return to Menu", new Vector2(100,920), c2);
			// The flipped arrow sits at y = 850 + 70*cix, which is 850 or 920, beside the selected
			// option.
			game.batch.DrawString(game.unifont40, "↵", new Vector2(50,850+70*cix), c2, 0, Vector2.Zero, 1, SpriteEffects.FlipHorizontally, 0);
			
			game.batch.DrawString(game.unifont40, "1.", new Vector2(800,40), c1);
			game.batch.DrawString(game.unifont40, "2.       a.", new Vector2(800,340), c1);
			game.batch.DrawString(game.unifont40, "b.", new Vector2(990,570), c1);
			game.batch.DrawString(game.unifont40, "c.", new Vector2(990,800), c1);
			
			game.batch.Draw(Tester.bkgimg, new Rectangle(1050,810,300,200), new Rectangle(25,75,1350,900), c2);
			
			game.batch.End();
			
			// t is negative, so (int)t/5 stays 0 for t in (-5,0], becomes -1 for (-10,-5] and -2
			// for (-15,-10], and alt flips every 5 units.
			bool alt = (((int)t / 5)%2) == 0;
			
			Vector3 cp = new Vector3(1175,175,0);
			
			// rad shrinks from 100 toward 95, for example t=-7 gives 98, then jumps back to 100 as
			// alt flips. One 5-unit ring shift with swapped parity makes the motion look
			// continuous.
			float rad = t%5+100;
			
			// Each ring is a c1 disc overlaid with every other spoke in c2, then shrunk by 5.
			// Alternating offs between rings gives a checkerboard.
			for (int k=0; k!=Tester.nsections; k++)
			{
				game.pdraw.Circle(c1, cp, rad, 80);
				
				int offs = alt ? (k%2) : (1-(k%2));
				
				// Draws nspokes/2 arcs of 360/nspokes degrees; with 8 spokes and offs 0 these
				// cover 0-45, 90-135, 180-225 and 270-315.
				for(int j=0; j!=Tester.nspokes/2; j++)
					game.pdraw.Arc(c2, (2*j+offs)*360f/Tester.nspokes, (2*j+offs+1)*360f/Tester.nspokes, cp, (int)rad, 80);
				
				rad -= 5;
			}
			
			game.pdraw.Circle(c2, cp, 105, 80, 10);
			
			game.pdraw.Rect(c1, new Rectangle(1000,50,350,250), 1);
			game.pdraw.Rect(c1, new Rectangle(1050,350,300,200), 1);
			
			game.pdraw.Circle(c1, new Vector3(1200,680,0), 10, 10, 1);
			game.pdraw.Circle(c1, new Vector3(1200,680,0), 20, 20, 1);
			game.pdraw.Circle(c1, new Vector3(1200,680,0), 30, 30, 1);
			game.pdraw.Circle(c1, new Vector3(1200,680,0), 40, 40, 1);
			game.pdraw.Circle(c1, new Vector3(1200,680,0), 50, 50, 1);
			
			game.pdraw.Rect(c1, new Rectangle(1050,580,300,200), 1);
			
			game.pdraw.Rect(c1, new Rectangle(1050,810,300,200), 1);
			
			Tester.DrawDigit(0,800,410,ff);
			Tester.DrawDigit(1,803,410,ff);
			Tester.DrawDigit(2,808,410,ff);
			Tester.DrawDigit(3,813,410,ff);
			Tester.DrawDigit(4,818,410,ff);
			Tester.DrawDigit(5,823,410,ff);
			Tester.DrawDigit(6,828,410,ff);
			Tester.DrawDigit(7,833,410,ff);
			Tester.DrawDigit(8,838,410,ff);
			Tester.DrawDigit(9,843,410,ff);
			
			// As fader falls, 1-fader.Val rises, so the screen washes to white before Tester
			// appears.
			if (nextstep && cix != 1)
				game.pdraw.Rect(new Color(Color.White, 1-fader.Val), new Rectangle(0,0,1400,1050));
		}
	}

	/// <summary>
	/// Holds one trial's result as five ints.
	/// </summary>
	public struct TestData
	{
		public int trial, number, numhit, bkgtype, fdisp;

		public TestData(int trial, int number, int numhit, int bkgtype, int fdisp)
		{
			this.trial = trial;
			this.number = number;
			this.numhit = numhit;
			this.bkgtype = bkgtype;
			this.fdisp = fdisp;
		}

		/// <summary>
		/// The write order must match Load; five Int32 values make 20 bytes per record.
		/// </summary>
		public void SaveRaw(BinaryWriter file)
		{
			file.Write (trial);
			file.Write (number);
			file.Write (numhit);
			file.Write (bkgtype);
			file.Write (fdisp);
		}

		/// <summary>
		/// Eight column names, matching the eight fields SaveText writes.
		/// </summary>
		public static void SaveTextStc(StreamWriter file)
		{
			file.WriteLine ("Trial,Dispnum,Hitnum,Bkg,Frames,NUMDISP,NUMHIT,SUCCESS");
		}

		/// <summary>
		/// A negative number or numhit gives 0 in NUMDISP or NUMHIT. SUCCESS is 1 only on equality,
		/// so number 3 with numhit -1 ends in 1,0,0, while -1 and -1 give SUCCESS 1.
		/// </summary>
		public void SaveText(StreamWriter file)
		{
			file.WriteLine (String.Format("{0},{1},{2},{3},{4},{5},{6},{7}",
			                              trial,
			                              number,
			                              numhit,
			                              bkgtype,
			                              fdisp,
			                              number<0?0:1,
			                              numhit<0?0:1,
			                              number == numhit ? 1 : 0
			                              ));
		}

		/// <summary>
		/// Reads in SaveRaw order and throws EndOfStreamException if fewer than 20 bytes remain.
		/// </summary>
		public void Load(BinaryReader file)
		{
			trial = file.ReadInt32();
			number = file.ReadInt32();
			numhit = file.ReadInt32();
			bkgtype = file.ReadInt32();
			fdisp = file.ReadInt32();
		}
	}
}
