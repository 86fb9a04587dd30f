/*
 * Runs a timed trial loop as a scene. Each cycle first shows a moving checkerboard of rings, or a
 * countdown text in a control run. A test stage follows, where one digit flashes for one to five
 * frames over one of three backgrounds while digit keys are logged. Update drives timer t from 7
 * down past -4 and wraps it: crossing -2 closes a trial and promotes the queued digit and
 * background, and the wrap queues new ones. UpdateInput and Update share trial and lastsavedhit,
 * so each trial gets at most one TestData row; after the last trial the scene becomes a Results
 * scene.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Sol;
using Sol.State;

namespace SP_Experiment3
{
	public class Tester : Scene
	{

		/// <summary>
		/// Each ring is a black disc with nspokes/2 white arcs of 360/16 = 22.5 degrees.
		/// </summary>
		public const int nspokes = 16, nsections = 20;
		/// <summary>
		/// numframesdispnum is the upper bound of the random 1 to 5 frame count for the digit; the
		/// run ends once trial reaches ntrials - 1 = 24 at a wrap.
		/// </summary>
		public const int ntrials = 25, nwait = 2, numframesdispnum = 5;
		/// <summary>
		/// One cycle spans nt1 + nt2 = 11 seconds of t; tw falls by nspeed units per second, which
		/// moves the rings.
		/// </summary>
		public const float nt1 = 7, nt2 = 4, nspeed = 200;

		public static bool forcecontrol;

		public static Texture2D bkgimg;

		/// <summary>
		/// Starting at -1 blocks key input and queues no digit until the first -2 crossing makes
		/// trial 0; lastsavedhit equal to trial means the current trial already has its row.
		/// </summary>
		public int trial = -1, nextnum = -1, thisnum = -1, lastsavedhit = -1;

		/// <summary>
		/// The next fields describe what the test stage draws; the this fields are copied from them
		/// when a trial begins and go into its record, and nfdnum counts down the frames the digit
		/// has left.
		/// </summary>
		public int nextbkg, nfdnum;
		public int thisbkg, thisfdisp;

		/// <summary>
		/// t starts at nt1, so the first cycle opens with the stimulus stage; tw starts at 0 and
		/// only falls.
		/// </summary>
		public float t = nt1, step = 25, tw;

		public Vector3 pos = new Vector3(700f, 525f, 0f);

		public Random rand = new Random();

		public bool control;

		public bool loaded;

		public List<TestData> data = new List<TestData>();


		public Tester()
		{
		}


		public override void LoadContent()
		{
			// About one run in five, or every run when forcecontrol is set, is a control with no
			// moving stimulus.
			control = (forcecontrol || (rand.NextDouble() < 0.2f));
		}


		public override bool UpdateInput(bool changed)
		{
			if (game.KeyHit(Keys.Escape)) game.AddScene(new QuitMenu());
			// Once this trial has a row, further digit keys are ignored until Update advances
			// trial.
			if (lastsavedhit < trial)
			{
				int num = -1;
				if (game.KeyHit(Keys.D0)) num = 0;
					else if (game.KeyHit(Keys.D1)) num = 1;
					else if (game.KeyHit(Keys.D2)) num = 2;
					else if (game.KeyHit(Keys.D3)) num = 3;
					else if (game.KeyHit(Keys.D4)) num = 4;
					else if (game.KeyHit(Keys.D5)) num = 5;
					else if (game.KeyHit(Keys.D6)) num = 6;
					else if (game.KeyHit(Keys.D7)) num = 7;
					else if (game.KeyHit(Keys.D8)) num = 8;
					else if (game.KeyHit(Keys.D9)) num = 9;
				if (num != -1) {
					data.Add(new TestData(trial, thisnum, num, thisbkg, thisfdisp));
					lastsavedhit = trial;
				}
			}
			return true;
		}


		public override bool Update(float dt)
		{
			tw -= dt * nspeed;
			// Fires once per cycle, on the frame t passes -2, since t only falls between wraps; a
			// trial with no key press gets a -1 response row.
			if ((t > -2) && (t - dt <= -2))
			{
				if (lastsavedhit < trial) data.Add(new TestData(trial, thisnum, -1, thisbkg, thisfdisp));
				trial++;
				// The digit now drawn belongs to the trial just begun, since thisnum and thisbkg
				// take the values the test stage is showing.
				thisfdisp = nfdnum = rand.Next(1, numframesdispnum + 1);
				thisnum = nextnum;
				thisbkg = nextbkg;
			}
			t -= dt;
			if (t < -nt2)
			{
				// For example, t = -4.01 becomes 6.99, restarting the stimulus stage.
				t += nt1 + nt2;
				// Queuing starts at trial 2, so trials 0 to 2 keep nextnum -1 and nextbkg 0: no
				// digit is drawn and their rows hold -1 as the shown digit.
				if (trial >= 2)
				{
					nextnum = rand.Next(0, 10);
					nextbkg = rand.Next(0, 3);
				}
				// Trial 24 keeps only a row made by a key press in its last two seconds, as the
				// scene is replaced here.
				if (trial >= ntrials - 1)
				{
					game.PopScene();
					game.AddScene(new Results(this));
				}
			}
			return true;
		}


		public override bool Opaque()
		{
			return true;
		}

		public override void Draw()
		{
			game.gd.Clear(Color.White);
			if (t > 0)
			{
				if (control)
				{
					// Clamping t inside Draw cuts the control's stimulus stage to about one
					// second, and the countdown starts from 1.00.
					if (t > 1) t = 1;
					game.batch.Begin();
					game.batch.DrawString(game.unifont40, "You are in a control,\nwithout a waterfall\nstimulus.", new Vector2(100, 100), Color.Black);
					game.batch.DrawString(game.unifont40, string.Format("Time left until next stage 2:\n{0:0.00}", t), new Vector2(100, 500), Color.Black);
					game.batch.End();
				}
				else
				{
					// tw is never positive, so tw % step lies in (-25, 0]; for tw = -10 the outer
					// ring has radius 490, and successive rings shrink by step.
					float w = tw % step + nsections * step;
					// Truncation flips this parity each time tw drops another step, as the outer
					// radius jumps back to 500, so the pattern seems to keep moving.
					bool alt = ((int)(tw / step)) % 2 == 0;
					int div; int offs;
					for (int n = 0; n < nsections; n++)
					{
						game.pdraw.Circle(Color.Black, pos, w, 80);
						// Shifting the white arcs by one sector on alternate rings makes a
						// checkerboard.
						offs = alt ? n % 2 : 1 - n % 2;
						for (int i = 0; i < nspokes / 2; i++) game.pdraw.Arc(Color.White, (2 * i + offs) * 360.0 / nspokes, (2 * i + offs + 1) * 360.0 / nspokes, pos, (int)w, 80);
						w -= step;
					}
					// Drawn last, this white circle goes over the ring edge near radius 500.
					game.pdraw.Circle(Color.White, pos, 500f + step, 80, (int)(2 * step));
				}
			}
			else
			{
				// Background 1 is five thin circles, 2 is bkgimg, and 0 leaves the white clear.
				if (nextbkg == 1)
				{
					game.pdraw.Circle(Color.Black, pos, 250f, 80, 2);
					game.pdraw.Circle(Color.Black, pos, 200f, 80, 2);
					game.pdraw.Circle(Color.Black, pos, 150f, 80, 2);
					game.pdraw.Circle(Color.Black, pos, 100f, 80, 2);
					game.pdraw.Circle(Color.Black, pos, 50f, 80, 2);
				}
				else if (nextbkg == 2)
				{
					game.batch.Begin();
					game.batch.Draw(bkgimg, Vector2.Zero, Color.White);
					game.batch.End();
				}
				// The digit appears on the first one to five Draw calls after the -2 crossing, so
				// its time on screen depends on frame rate; (699, 523) roughly centres the 2 by 4
				// glyph on pos.
				if (nfdnum > 0)
				{
					DrawDigit(nextnum, 699, 523, 1f);
					nfdnum--;
				}
			}
		}

		/// <summary>
		/// Traces the digit as one line strip in a 2 by 4 grid from (x, y); values outside 0 to 9
		/// add no vertices.
		/// </summary>
		public static void DrawDigit(int num, int x, int y, float opacity)
		{
			Color col = new Color(Color.Black, opacity);
			game.pdraw.Begin(PrimitiveType.LineStrip);
			switch (num)
			{
			case 0:
				game.pdraw.AddVertex(new Vector3(x, y, 0f), col);
				game.pdraw.AddVertex(new Vector3(x + 2, y, 0f), col);
				game.pdraw.AddVertex(new Vector3(x + 2, y + 4, 0f), col);
				game.pdraw.AddVertex(new Vector3(x, y + 4, 0f), col);
				game.pdraw.AddVertex(new Vector3(x, y, 0f), col);
				break;
			case 1:
				game.pdraw.AddVertex(new Vector3(x + 2, y, 0f), col);
				game.pdraw.AddVertex(new Vector3(x + 2, y + 4, 0f), col);
				break;
			case 2:
				game.pdraw.AddVertex(new Vector3(x, y, 0f), col);
				game.pdraw.AddVertex(new Vector3(x + 2, y, 0f), col);
				game.pdraw.AddVertex(new Vector3(x + 2, y + 2, 0f), col);
				game.pdraw.AddVertex(new Vector3(x, y + 2, 0f), col);
				game.pdraw.AddVertex(new Vector3(x, y + 4, 0f), col);
				game.pdraw.AddVertex(new Vector3(x + 2, y + 4, 0f), col);
				break;
			case 3:
				game.pdraw.AddVertex(new Vector3(x, y, 0f), col);
				game.pdraw.AddVertex(new Vector3(x + 2, y, 0f), col);
				game.pdraw.AddVertex(new Vector3(x + 2, y + 2, 0f), col);
				game.pdraw.AddVertex(new Vector3(x, y + 2, 0f), col);
				game.pdraw.AddVertex(new Vector3(x + 2, y + 2, 0f), col);
				game.pdraw.AddVertex(new Vector3(x + 2, y + 4, 0f), col);
				game.pdraw.AddVertex(new Vector3(x, y + 4, 0f), col);
				break;
			case 4:
				game.pdraw.AddVertex(new Vector3(x, y, 0f), col);
				game.pdraw.AddVertex(new Vector3(x, y + 2, 0f), col);
				game.pdraw.AddVertex(new Vector3(x + 2, y + 2, 0f), col);
				game.pdraw.AddVertex(new Vector3(x + 2, y, 0f), col);
				game.pdraw.AddVertex(new Vector3(x + 2, y + 4, 0f), col);
				break;
			case 5:
				game.pdraw.AddVertex(new Vector3(x + 2, y, 0f), col);
				game.pdraw.AddVertex(new Vector3(x, y, 0f), col);
				game.pdraw.AddVertex(new Vector3(x, y + 2, 0f), col);
				game.pdraw.AddVertex(new Vector3(x + 2, y + 2, 0f), col);
				game.pdraw.AddVertex(new Vector3(x + 2, y + 4, 0f), col);
				game.pdraw.AddVertex(new Vector3(x, y + 4, 0f), col);
				break;
			case 6:
				game.pdraw.AddVertex(new Vector3(x + 2, y, 0f), col);
				game.pdraw.AddVertex(new Vector3(x, y, 0f), col);
				game.pdraw.AddVertex(new Vector3(x, y + 4, 0f), col);
				game.pdraw.AddVertex(new Vector3(x + 2, y + 4, 0f), col);
				game.pdraw.AddVertex(new Vector3(x + 2, y + 2, 0f), col);
				game.pdraw.AddVertex(new Vector3(x, y + 2, 0f), col);
				break;
			case 7:
				game.pdraw.AddVertex(new Vector3(x, y, 0f), col);
				game.pdraw.AddVertex(new Vector3(x + 2, y, 0f), col);
				game.pdraw.AddVertex(new Vector3(x + 1, y + 4, 0f), col);
				break;
			case 8:
				game.pdraw.AddVertex(new Vector3(x + 2, y + 2, 0f), col);
				game.pdraw.AddVertex(new Vector3(x, y + 2, 0f), col);
				game.pdraw.AddVertex(new Vector3(x, y, 0f), col);
				game.pdraw.AddVertex(new Vector3(x + 2, y, 0f), col);
				game.pdraw.AddVertex(new Vector3(x + 2, y + 4, 0f), col);
				game.pdraw.AddVertex(new Vector3(x, y + 4, 0f), col);
				game.pdraw.AddVertex(new Vector3(x, y + 2, 0f), col);
				break;
			case 9:
				game.pdraw.AddVertex(new Vector3(x + 2, y + 2, 0f), col);
				game.pdraw.AddVertex(new Vector3(x, y + 2, 0f), col);
				game.pdraw.AddVertex(new Vector3(x, y, 0f), col);
				game.pdraw.AddVertex(new Vector3(x + 2, y, 0f), col);
				game.pdraw.AddVertex(new Vector3(x + 2, y + 4, 0f), col);
				game.pdraw.AddVertex(new Vector3(x, y + 4, 0f), col);
				break;
			}
			game.pdraw.End();
		}


		/// <summary>
		/// The reading constructor expects this order: control, the record count, then each record.
		/// </summary>
		public override bool Save(System.IO.BinaryWriter file)
		{
			file.Write(control);
			file.Write(data.Count);
			for (int i = 0; i < data.Count; i++) data[i].SaveRaw(file);
			return true;
		}


		public override bool SaveText(System.IO.StreamWriter file)
		{
			file.WriteLine(string.Format("Control,{0}", control));
			TestData.SaveTextStc(file);
			for (int i = 0; i < data.Count; i++) data[i].SaveText(file);
			return true;
		}


		/// <summary>
		/// Rebuilds a finished run from Save's output, read in the same order; loaded marks an
		/// instance made this way.
		/// </summary>
		public Tester(System.IO.BinaryReader file)
		{
			control = file.ReadBoolean();
			int n = file.ReadInt32();
			data.Clear();
			for (int i = 0; i < n; i++)
			{
				TestData d = new TestData(); // It's for a struct, so it can't be null
				d.Load(file);
				data.Add(d);
			}
			loaded = true;
		}
	}
}
