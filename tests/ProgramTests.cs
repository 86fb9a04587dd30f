/*
 * Drives the experiment program through Headless frames and key presses. It covers title numbering
 * after the existing data files, the instructions, and the Tester trials and their digit timing.
 * It also covers the Results colours with the ncf and csv files they write, reviewing the last run
 * with F12, the quit menu, Tester2 and Tester3, and Game1's clear colour.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SP_Experiment3;
using Xunit;

public class ProgramTests
{
	/// <summary>
	/// Whether anything dark was drawn in the given part of the back buffer.
	/// </summary>
	static bool Ink(Headless m, int x, int y, int width, int height)
	{
		// Any pixel under half brightness counts as ink.
		for (int i = x; i < x + width; i++)
			for (int j = y; j < y + height; j++)
				if (m.Pixel(i, j).GetBrightness() < 0.5f)
					return true;
		return false;
	}
	/// <summary>
	/// Draws seven short frames of a digit phase and counts those with the digit on screen.
	/// </summary>
	static int DigitFrames(Headless m)
	{
		int shown = 0;
		for (int i = 0; i < 7; i++)
		{
			m.Frame(0.02f, true);
			// Samples the 3 × 5 patch at (699, 523) where the digit is expected, once per 0.02 s
			// frame.
			shown += Ink(m, 699, 523, 3, 5) ? 1 : 0;
		}
		return shown;
	}

	[Fact]
	public void TitleNumbersTheTestAfterTheLastDataFile()
	{
		using (Headless m = new Headless())
		{
			File.WriteAllText(Headless.Data("data0.ncf"), "");
			m.AddScene(new TestMain());
			m.Frame();
			// An existing data0.ncf makes the next test number 1.
			Assert.Equal(1, TestMain.uniqueid);
			Assert.True(Ink(m, 600, 400, 200, 100));
			Assert.False(Ink(m, 0, 0, 1400, 350));
		}
	}

	[Fact]
	public void InstructionsBeginTheTestOrReturnToTheTitle()
	{
		using (Headless m = new Headless(new TestMain()))
		{
			m.Wait(0.6f);
			m.Frame(Keys.Space);
			Assert.IsType<Instructions>(m.Top);
			m.Wait(0.6f);
			// The tilde key switches the coming test to control mode.
			m.Frame(Keys.OemTilde);
			Assert.True(Tester.forcecontrol);
			m.Frame(Keys.Space);
			m.Wait(0.6f);
			Tester test = Assert.IsType<Tester>(m.Top);
			Assert.True(test.control);
			Assert.Equal(2, m.scenes.Count);
		}
		using (Headless m = new Headless(new TestMain(), new Instructions()))
		{
			m.Wait(0.6f);
			m.Frame(Keys.Up);
			m.Frame(Keys.Space);
			m.Wait(0.6f);
			Assert.IsType<TestMain>(Assert.Single(m.scenes));
		}
	}

	[Fact]
	public void TesterLogsOneAnswerATrialAndEndsInResults()
	{
		using (Headless m = new Headless(new TestMain()))
		{
			// Instructions loads the background picture before it starts a test.
			new Instructions().LoadContent();
			Tester test = new Tester();
			m.AddScene(test);
			// Runs update-only frames until the first trial begins.
			while (test.trial < 0)
				m.Frame(0.1f, false);
			m.Frame(0.1f, false, Keys.D3);
			// Only the first digit of a trial is kept, so 3 is logged and 5 is ignored; a trial
			// with no key gets -1.
			m.Frame(0.1f, false, Keys.D5);
			TestData first = Assert.Single(test.data);
			Assert.Equal(0, first.trial);
			Assert.Equal(3, first.numhit);
			while (test.trial < 2)
				m.Frame(0.1f, false);
			Assert.Equal(1, test.data[1].trial);
			Assert.Equal(-1, test.data[1].numhit);
			while (test.trial < 3)
				m.Frame(0.1f, false);
			Assert.Equal(test.thisfdisp, DigitFrames(m));
			while (m.Top == test)
				m.Frame(0.1f, false);
			Assert.IsType<Results>(m.Top);
			Assert.Equal(2, m.scenes.Count);
			// One entry for each trial numbered 0 through ntrials − 2.
			Assert.Equal(Enumerable.Range(0, Tester.ntrials - 1), test.data.Select(d => d.trial));
		}
	}

	static Tester Run(bool control, params TestData[] data)
	{
		Tester test = new Tester();
		test.control = control;
		test.data.AddRange(data);
		return test;
	}

	[Fact]
	public void ResultsShowEachTrialAndSaveAFreshRun()
	{
		using (Headless m = new Headless(new TestMain()))
		{
			m.AddScene(new Results(Run(false, new TestData(0, 4, 4, 1, 2), new TestData(1, 7, 2, 0, 5), new TestData(2, 1, -1, 2, 1))));
			m.Wait(5.1f);
			// Trials sit 100 px apart: lime where the answer matched the digit shown, red where it
			// did not, and blue where none was given.
			Assert.Equal(System.Drawing.Color.Lime.ToArgb(), m.Pixel(120, 340).ToArgb());
			Assert.Equal(System.Drawing.Color.Red.ToArgb(), m.Pixel(220, 340).ToArgb());
			Assert.Equal(System.Drawing.Color.Blue.ToArgb(), m.Pixel(320, 340).ToArgb());
			m.Frame(Keys.Space);
			Assert.Equal(1, TestMain.uniqueid);
			using (BinaryReader file = new BinaryReader(File.OpenRead(Headless.Data("data0.ncf"))))
				Assert.Equal(new TestData(1, 7, 2, 0, 5), new Tester(file).data[1]);
			// The last three columns are derived: NUMDISP is 1 on each row here, NUMHIT is 1 when
			// hitnum is not -1, and SUCCESS is 1 when hitnum equals dispnum, as in 4,4 → 1,1,1 and
			// 7,2 → 1,1,0.
			Assert.Equal(new[] {
				"Control,False",
				"Trial,Dispnum,Hitnum,Bkg,Frames,NUMDISP,NUMHIT,SUCCESS",
				"0,4,4,1,2,1,1,1",
				"1,7,2,0,5,1,1,0",
				"2,1,-1,2,1,1,0,0" }, File.ReadAllLines(Headless.Data("data0.csv")));
			m.Wait(0.6f);
			Assert.IsType<TestMain>(Assert.Single(m.scenes));
		}
	}

	[Fact]
	public void F12ReviewsTheLastRunWithoutWritingIt()
	{
		using (Headless m = new Headless())
		{
			using (BinaryWriter file = new BinaryWriter(File.Create(Headless.Data("data0.ncf"))))
				Run(true, new TestData(0, -1, 3, 0, 4), new TestData(1, 5, 5, 2, 1)).Save(file);
			m.AddScene(new TestMain());
			m.Wait(0.6f);
			m.Frame(Keys.F12);
			Results results = Assert.IsType<Results>(m.Top);
			// Reads the private task field through reflection to see which Tester is shown.
			Tester shown = (Tester)typeof(Results).GetField("task", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(results);
			Assert.True(shown.loaded);
			Assert.True(shown.control);
			Assert.Equal(new[] { new TestData(0, -1, 3, 0, 4), new TestData(1, 5, 5, 2, 1) }, shown.data);
			m.Wait(0.6f);
			m.Frame(Keys.Space);
			m.Wait(0.6f);
			Assert.IsType<TestMain>(Assert.Single(m.scenes));
			Assert.Equal(1, TestMain.uniqueid);
			// Reviewing an old run must write neither data1.ncf nor data1.csv.
			Assert.False(File.Exists(Headless.Data("data1.ncf")) || File.Exists(Headless.Data("data1.csv")));
		}
	}

	[Fact]
	public void QuitMenuResumesOnF1AndEndsOnEscape()
	{
		using (Headless m = new Headless(new TestMain()))
		{
			m.Wait(0.6f);
			m.Frame(Keys.Escape);
			Assert.IsType<QuitMenu>(m.Top);
			m.Frame(Keys.F1);
			// F1 pressed right after the menu opens leaves it open; only after the wait does F1
			// resume.
			Assert.IsType<QuitMenu>(m.Top);
			m.Wait(0.6f);
			m.Frame(Keys.F1);
			m.Wait(0.6f);
			Assert.IsType<TestMain>(Assert.Single(m.scenes));
			Assert.False(m.Exiting);
			m.Frame(Keys.Escape);
			m.Wait(0.6f);
			m.Frame(Keys.Escape);
			Assert.True(m.Exiting);
		}
	}

	[Fact]
	public void Tester2StartsTester3WhichSavesAndReadsItsTrials()
	{
		using (Headless m = new Headless(new Tester2()))
		{
			m.Frame();
			Assert.True(Ink(m, 700, 525, 16, 1));
			m.Frame(Keys.F1);
			Tester3 looping = Assert.IsType<Tester3>(Assert.Single(m.scenes));
			m.Frame();
			m.Frame(Keys.F1);
			Assert.NotSame(looping, Assert.Single(m.scenes));
			Tester3 fresh = (Tester3)m.Top;
			// Waits at most 230 frames of 0.1 s for a digit to be chosen.
			for (int i = 0; i < 230 && fresh.thisnum < 0; i++)
				m.Frame(0.1f, false);
			Assert.InRange(fresh.thisnum, 0, 9);
			Assert.Equal(fresh.thisfdisp, DigitFrames(m));
			looping.control = true;
			looping.data.Add(new TestData(3, 8, 6, 1, 2));
			MemoryStream saved = new MemoryStream();
			looping.Save(new BinaryWriter(saved));
			saved.Position = 0;
			Tester3 read = new Tester3(new BinaryReader(saved));
			Assert.True(read.loaded && read.control);
			Assert.Equal(looping.data, read.data);
			m.Frame(Keys.Escape);
			Assert.IsType<QuitMenu>(m.Top);
		}
	}

	class Shell : Game1
	{
		public void Frame()
		{
			Initialize();
			Update(new GameTime(System.TimeSpan.FromSeconds(0.05)));
			Draw(new GameTime(System.TimeSpan.FromSeconds(0.05)));
		}
	}

	[Fact]
	public void Game1ClearsToCornflowerBlue()
	{
		using (Shell game = new Shell())
		{
			game.Frame();
			Assert.Equal(System.Drawing.Color.CornflowerBlue.ToArgb(), game.GraphicsDevice.backBuffer.Bitmap.GetPixel(10, 10).ToArgb());
		}
	}
}
