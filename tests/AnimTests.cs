/*
 * Checks three animation types and their save round trip. MathCurve maps elapsed time to a value
 * that runs from zero to a distance. AnimVar is one timed change that can be delayed, bounced,
 * repeated or tied to another AnimVar. Var adds its AnimVars onto a bounded start value and keeps
 * state across Save, Load and Reset.
 */
using System.IO;
using Sol;
using Xunit;

public class AnimTests
{
	static MathCurve RoundTrip(MathCurve curve)
	{
		MemoryStream saved = new MemoryStream();
		curve.Save(new BinaryWriter(saved));
		saved.Position = 0;
		return new MathCurve(new BinaryReader(saved));
	}

	[Fact]
	public void HermiteEasesAndInstantJumpsAndBothSurviveASave()
	{
		MathCurve hermite = RoundTrip(new MathCurve(10, 2, AnimType.Hermite));
		Assert.Equal(0f, hermite[0]);
		// Half a second of two is t = 0.25, and 10·(3t² − 2t³) = 1.5625, the value the eased curve
		// is expected to give.
		Assert.Equal(1.5625f, hermite[0.5f], 4);
		Assert.Equal(5f, hermite[1], 4);
		Assert.Equal(10f, hermite[2], 4);
		MathCurve instant = RoundTrip(new MathCurve(10, 2, AnimType.Instant));
		Assert.Equal(new[] { 10f, 10f, 10f }, new[] { instant[0], instant[1], instant[2] });

		Var eased = new Var(0), jump = new Var(0);
		eased.Add(new AnimVar(10, 2, AnimType.Hermite));
		jump.Add(new AnimVar(10, 2, AnimType.Instant));
		eased.Update(1);
		jump.Update(1);
		Assert.Equal(5f, eased.Val, 4);
		Assert.Equal(10f, jump.Val);
		Assert.True(jump.Active);
		eased.Update(1);
		jump.Update(1);
		Assert.Equal(10f, eased.Val, 4);
		Assert.False(eased.Active || jump.Active);
		Assert.Equal(10f, jump.Val);
	}

	[Fact]
	public void EveryCurveRunsFromZeroToItsDistance()
	{
		for (AnimType type = AnimType.LINEAR; type <= AnimType.TRIGSE; type++)
		{
			MathCurve curve = RoundTrip(new MathCurve(8, 4, type));
			Assert.Equal(0f, curve[0], 4);
			Assert.Equal(8f, curve[4], 4);
		}
	}

	[Fact]
	public void AnimVarsDelayBounceRepeatAndWaitForTheirTie()
	{
		AnimVar delayed = new AnimVar(10, 1, AnimType.LINEAR).Loop(0.5f);
		delayed.Update(0.4f);
		Assert.Equal(0f, delayed.Val);
		delayed.Update(0.2f);
		Assert.Equal(1f, delayed.Val, 4);

		AnimVar bounce = new AnimVar(10, 1, AnimType.LINEAR).Ctrl(true);
		// Ctrl(true) sends the value back after it reaches 10, so at 1.5 s it is halfway home at
		// 5, and it finishes on 0.
		bounce.Update(1.5f);
		Assert.Equal(5f, bounce.Val, 4);
		bounce.Update(1);
		Assert.False(bounce.Active);
		Assert.Equal(0f, bounce.Final);

		AnimVar repeat = new AnimVar(10, 1, AnimType.LINEAR).Ctrl(false, true);
		repeat.Update(1.25f);
		Assert.True(repeat.Active);
		Assert.Equal(2.5f, repeat.Val, 4);

		AnimVar first = new AnimVar(1, 1, AnimType.LINEAR);
		AnimVar tied = new AnimVar(1, 1, AnimType.LINEAR).Loop(first);
		// This half second is not counted, since tied waits for first to finish; only the half
		// second after that moves it to 0.5.
		tied.Update(0.5f);
		Assert.Equal(0f, tied.Val);
		first.Update(1);
		tied.Update(0.5f);
		Assert.Equal(0.5f, tied.Val, 4);
	}

	[Fact]
	public void VarsCutEndClampAndResetToTheirSave()
	{
		Var v = new Var(1, 0, 5);
		v.Add(new AnimVar(10, 2, AnimType.LINEAR));
		v.Update(0.5f);
		// Start 1 plus a quarter of 10 gives 3.5; RawFinal keeps the unclamped end 1 + 10 = 11,
		// while Final is clamped to the upper bound 5.
		Assert.Equal(3.5f, v.Val, 4);
		Assert.Equal(5f, v.Final);
		Assert.Equal(11f, v.RawFinal);
		Assert.Null(v.Add(new AnimVar(1, 0, AnimType.LINEAR)));

		MemoryStream saved = new MemoryStream();
		v.Save(new BinaryWriter(saved));
		saved.Position = 0;
		Var read = new Var(0, 0, 5);
		read.Add(new AnimVar(3, 1, AnimType.LINEAR)).Update(0.5f);
		read.Load(new BinaryReader(saved));
		Assert.Single(read.data);
		Assert.Equal(3.5f, read.Val, 4);
		read.Update(0.5f);
		Assert.Equal(5f, read.Val, 4);
		// Reset returns to the value held at the last Save, even after the animation has run past
		// its end.
		read.Reset();
		Assert.Equal(3.5f, read.Val, 4);
		v.Update(0.5f);
		v.Reset();
		Assert.Equal(3.5f, v.Val, 4);
		v.Update(2);
		v.Reset();
		Assert.Equal(3.5f, v.Val, 4);

		v.Cut();
		Assert.False(v.Active);
		Assert.Equal(3.5f, v.offset, 4);
		v.Add(new AnimVar(-10, 2, AnimType.LINEAR));
		v.End();
		Assert.Equal(0f, v.Val);
	}
}
