/*
 * Time-based animated values with easing. MathCurve maps elapsed time t, from 0 to time, onto a
 * displacement from 0 to dist. AnimVar moves its own clock pos along a curve, with support for
 * delay, bouncing, repeating and waiting on another AnimVar. Var adds the current value of each
 * running AnimVar to a base offset and clamps the sum to [lb, ub]; finished animations are folded
 * into the offset. Save and Load write and read this state in matching order, and both keep a copy
 * for Reset.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;


namespace Sol
{
	public static class math
	{
		public static fint fi;
		public static int floor(float f)
		{
			fi.f = f;
			// The sign bit of the float's bits subtracts 1 for negative input with a fraction,
			// turning truncation into floor: -2.5 truncates to -2 and becomes -3, while a whole
			// number such as -2 stays. The static fi field makes this unsafe to call from more
			// than one thread.
			int i = (int)f;
			return i == f ? i : i + (fi.i >> 31);
		}
	}

	/// <summary>
	/// Each Init method fills fconst from dist and time and returns the matching Calc method, which
	/// is stored in afcn. fconst is computed only once, at construction, so changing dist or time
	/// afterwards does not update it.
	/// </summary>
	public class MathCurve
	{
		public float dist, time, fconst;
		public Fcn afcn;
		public delegate float Fcn(float t);
		public delegate Fcn FcnInit();

		private Fcn InitLinear()
		{
			fconst = dist/time;
			return CalcLinear;
		}
		private Fcn InitQuadS()
		{
			// Example: dist 10 and time 2 give fconst 2.5, so t = 2 yields 2.5*4 = 10.
			fconst = dist/(time*time);
			return CalcQuadS;
		}
		private Fcn InitQuadE()
		{
			// fconst is negative, so CalcQuadE gives dist - dist = 0 at t = 0 and exactly dist at
			// t = time, decelerating as it approaches the end.
			fconst = -dist/(time*time);
			return CalcQuadE;
		}
		private Fcn InitQuadSE()
		{
			// The two halves of CalcQuadSE meet at dist/2 when t = time/2. Example: dist 10 and
			// time 2 give fconst 5, so t = 1 yields 5 from either branch.
			fconst = 2*dist/(time*time);
			return CalcQuadSE;
		}
		private Fcn InitTrigS()
		{
			// t*fconst reaches pi/2 at t = time, so 1-cos for TrigS and sin for TrigE each run
			// from 0 to 1 over the curve.
			fconst = MathHelper.Pi/(2*time);
			return CalcTrigS;
		}
		private Fcn InitTrigE()
		{
			fconst = MathHelper.Pi/(2*time);
			return CalcTrigE;
		}
		private Fcn InitTrigSE()
		{
			// t*fconst reaches pi at t = time, so dist/2*(1-cos) ends at dist/2*2 = dist.
			fconst = MathHelper.Pi/time;
			return CalcTrigSE;
		}
		private Fcn InitHermite()
		{
			fconst = 1/time;
			return CalcHermite;
		}
		private Fcn InitInstant()
		{
			return CalcInstant;
		}

		private float CalcLinear(float t)
		{
			return fconst*t;
		}
		private float CalcQuadS(float t)
		{
			return fconst*t*t;
		}
		private float CalcQuadE(float t)
		{
			return dist + fconst*(t-time)*(t-time);
		}
		private float CalcQuadSE(float t)
		{
			if(t <= time/2)
				return fconst*t*t;
			else
				return dist - fconst*(t-time)*(t-time);
		}
		private float CalcTrigS(float t)
		{
			return dist*(1-(float)Math.Cos(t*fconst));
		}
		private float CalcTrigE(float t)
		{
			return dist*(float)Math.Sin(t*fconst);
		}
		private float CalcTrigSE(float t)
		{
			return dist/2*(1-(float)Math.Cos(t*fconst));
		}
		private float CalcHermite(float t)
		{
			// The cubic Hermite ease 3s^2 - 2s^3 with s = t/time, flat at both ends.
			float s = t*fconst;
			return dist*s*s*(3-2*s);
		}
		private float CalcInstant(float t)
		{
			// The whole distance at once; the AnimVar still runs for its time.
			return dist;
		}
		
		/// <summary>
		/// The byte written after dist and time identifies the curve and must match the case
		/// numbers in the BinaryReader constructor. Delegate equality holds when the stored
		/// delegate points to the same method on this instance.
		/// </summary>
		public void Save(BinaryWriter file)
		{
			file.Write(dist);
			file.Write(time);
			if(afcn == CalcLinear)
				file.Write((byte)0);
			else if(afcn == CalcQuadS)
				file.Write((byte)1);
			else if(afcn == CalcQuadE)
				file.Write((byte)2);
			else if(afcn == CalcQuadSE)
				file.Write((byte)3);
			else if(afcn == CalcTrigS)
				file.Write((byte)4);
			else if(afcn == CalcTrigE)
				file.Write((byte)5);
			else if(afcn == CalcTrigSE)
				file.Write((byte)6);
			else if(afcn == CalcHermite)
				file.Write((byte)7);
			else if(afcn == CalcInstant)
				file.Write((byte)8);
		}
		public MathCurve(BinaryReader file)
		{
			dist = file.ReadSingle();
			time = file.ReadSingle();
			// Code 0, and any byte not listed, selects the linear curve.
			switch(file.ReadByte())
			{
				default:
					afcn = InitLinear();
					break;
				case 1:
					afcn = InitQuadS();
					break;
				case 2:
					afcn = InitQuadE();
					break;
				case 3:
					afcn = InitQuadSE();
					break;
				case 4:
					afcn = InitTrigS();
					break;
				case 5:
					afcn = InitTrigE();
					break;
				case 6:
					afcn = InitTrigSE();
					break;
				case 7:
					afcn = InitHermite();
					break;
				case 8:
					afcn = InitInstant();
					break;
			}
		}

		public MathCurve(float idist, float itime, AnimType animtype)
		{
			dist = idist;
			time = itime;
			switch(animtype)
			{
				case AnimType.LINEAR:
				default:
					afcn = InitLinear();
					break;
				case AnimType.QUADS:
					afcn = InitQuadS();
					break;
				case AnimType.QUADE:
					afcn = InitQuadE();
					break;
				case AnimType.QUADSE:
					afcn = InitQuadSE();
					break;
				case AnimType.TRIGS:
					afcn = InitTrigS();
					break;
				case AnimType.TRIGE:
					afcn = InitTrigE();
					break;
				case AnimType.TRIGSE:
					afcn = InitTrigSE();
					break;
				case AnimType.Hermite:
					afcn = InitHermite();
					break;
				case AnimType.Instant:
					afcn = InitInstant();
					break;
			}
			
		}

		public float this[float t]
		{
			get { return afcn(t); }
		}

	}

	public class AnimVar
	{
		private AnimVar(){}
		/// <summary>
		/// When time is zero, curve stays null, and Var.Add refuses such an AnimVar. offset stores
		/// dist and is what Final reports.
		/// </summary>
		public AnimVar(float dist, float time, AnimType animtype)
		{
			if(time != 0)
				curve = new MathCurve(dist,time,animtype);
			offset = dist;
			tmax = time;
		}
		public AnimVar Copy()
		{
			// The copy refers to the same MathCurve object, and it leaves tie unset.
			AnimVar temp = new AnimVar();
			temp.curve = curve;
			temp.offset = offset;
			temp.delay = delay;
			temp.tmax = tmax;
			temp.dir = dir;
			temp.pos = pos;
			temp.tmin = tmin;
			temp.bounce = bounce;
			temp.repeat = repeat;
			temp.active = active;
			return temp;
		}

		public AnimVar Pos(float tstart)
		{
			pos = tstart;
			return this;
		}
		public AnimVar Pos(float tstart, float startdir)
		{
			pos = tstart;
			dir = startdir;
			return this;
		}
		public AnimVar Pos(float tstart, float startdir, float tmin)
		{
			pos = tstart;
			dir = startdir;
			this.tmin = tmin;
			return this;
		}

		public AnimVar Ctrl(bool bounce)
		{
			this.bounce = bounce;
			return this;
		}
		public AnimVar Ctrl(bool bounce, bool repeat)
		{
			this.bounce = bounce;
			this.repeat = repeat;
			return this;
		}
		public AnimVar Ctrl(bool bounce, bool repeat, bool active)
		{
			this.bounce = bounce;
			this.repeat = repeat;
			this.active = active;
			return this;
		}

		public AnimVar Loop(float delay)
		{
			this.delay = delay;
			return this;
		}
		public AnimVar Loop(AnimVar tie)
		{
			this.tie = tie;
			return this;
		}
		public AnimVar Loop(float delay, AnimVar tie)
		{
			this.delay = delay;
			this.tie = tie;
			return this;
		}

		public void Save(BinaryWriter file)
		{
			curve.Save(file);
			file.Write(delay);
			file.Write(tmax);
			file.Write(dir);
			file.Write(pos);
			file.Write(tmin);
			file.Write(bounce);
			file.Write(repeat);
			file.Write(active);
		}
		public AnimVar(BinaryReader file)
		{
			curve = new MathCurve(file);
			offset = curve.dist;
			delay = file.ReadSingle();
			tmax = file.ReadSingle();
			dir = file.ReadSingle();
			pos = file.ReadSingle();
			tmin = file.ReadSingle();
			bounce = file.ReadBoolean();
			repeat = file.ReadBoolean();
			active = file.ReadBoolean();
		}
		public MathCurve curve;
		public float delay;
		public AnimVar tie;
		private float offset;
		public float Final
		{
			get
			{
				// A run that bounces but does not repeat travels back down to tmin and stops
				// there, so its final contribution counts as 0 instead of dist.
				if(bounce && !repeat)
					return 0;
				else
					return offset;
			}
		}
		public float tmax;
		public float dir = 1;
		public float pos;
		public float tmin;
		public bool bounce;
		public bool repeat;
		public bool active = true;
		public float Val { get { return curve[pos]; } }
		public bool Active { get { return active; } set { active = value; } }

		public void Update(float dt)
		{
			if(dt == 0)
				return;
			// While the tied AnimVar is still active this one stays frozen. Once the tied one
			// stops, the link is removed and this one begins moving.
			if(tie != null)
			{
				if(tie.Active)
					return;
				else
					tie = null;
			}
			// Whatever is left of dt after the delay runs out still advances pos. Example: delay
			// 0.3 and dt 0.5 leave delay at -0.2, so pos moves by 0.2.
			if(delay > 0)
			{
				delay -= dt;
				if(delay >= 0)
					return;
				else
					dt = -delay;
			}
			if(active)
			{
				pos += dir*dt;
				if(pos >= tmax)
				{
					if(bounce)
					{
						// Overshoot is reflected back. Example: tmax 2 and pos 2.5 give pos 1.5,
						// now moving downward.
						pos = 2*tmax - pos;
						dir = -1;
					}
					else
					{
						if(repeat)
						{
							// Repeating without bouncing wraps around instead. Example: pos 2.5
							// with tmax 2 becomes 0.5.
							pos -= tmax;
						}
						else
						{
							pos = tmax;
							active = false;
						}
					}
				}
				else if(pos <= tmin)
				{
					// Arriving at tmin, a repeating run reflects upward and keeps going, while a
					// non-repeating run stops. This is how a bounce-only run ends.
					if(repeat)
					{
						pos = 2*tmin - pos;
						dir = 1;
					}
					else
					{
						pos = tmin;
						active = false;
					}
				}
			}
		}
	}

	/// <summary>
	/// Val is offset plus the current Val of each AnimVar in data, clamped to [lb, ub]. Final uses
	/// each AnimVar's Final instead, and RawFinal is the same sum without clamping.
	/// </summary>
	public class Var
	{
		public Var(){}
		public Var(float offset)
		{
			this.offset = offset;
		}
		public Var(float offset, float lowerbound, float upperbound)
		{
			this.offset = offset;
			lb = lowerbound;
			ub = upperbound;
		}

		/// <summary>
		/// The AnimVar itself is returned so that further calls can be chained on it. null is
		/// returned when it has no curve.
		/// </summary>
		public AnimVar Add(AnimVar av)
		{
			if(av.curve == null)
				return null;
			data.Add(av);
			return av;
		}

		public float offset, resetoffset;
		public float lb = -float.MaxValue, ub = float.MaxValue;
		public System.Collections.Generic.List<AnimVar> data = new System.Collections.Generic.List<AnimVar>();
		public System.Collections.Generic.List<AnimVar> resetdata;

		//removes all current animations and sets offset to current value
		public void Cut()
		{
			foreach(AnimVar av in data)
				offset += av.Val;
			offset = Math.Max(lb, Math.Min(ub, offset));
			data.Clear();
		}

		//removes all current animations and sets offset to where they will end
		public void End()
		{
			foreach(AnimVar av in data)
				offset += av.Final;
			offset = Math.Max(lb, Math.Min(ub, offset));
			data.Clear();
		}
		public float Final
		{
			get
			{
				float v = offset;
				foreach(AnimVar av in data)
					v += av.Final;
				return Math.Max(lb, Math.Min(ub,v));
			}
		}
		public float RawFinal
		{
			get
			{
				float v = offset;
				foreach(AnimVar av in data)
					v += av.Final;
				return v;
			}
		}
		public float Val
		{
			get
			{
				float v = offset;
				foreach(AnimVar av in data)
					v += av.Val;
				return Math.Max(lb, Math.Min(ub, v));
			}
		}

		public bool Active
		{
			get
			{
				return data.Count > 0;
			}
		}
		public void Update(float dt)
		{
			if(dt == 0)
				return;
			foreach(AnimVar av in data)
				av.Update(dt);
			// The loop runs backward so that removing an entry does not skip the one after it. The
			// Final of each finished AnimVar is added to offset, so its displacement stays part of
			// the value.
			for(int n = data.Count - 1; n >= 0; n--)
				if(!data[n].Active)
				{
					offset += data[n].Final;
					data.Remove(data[n]);
				}
		}

		public void Save(BinaryWriter file)
		{
			// Saving also snapshots the state for Reset.
			resetoffset = offset;
			resetdata = new System.Collections.Generic.List<AnimVar>();
			file.Write(offset);
			file.Write(data.Count);
			foreach(AnimVar av in data)
			{
				av.Save(file);
				resetdata.Add(av.Copy());
			}
		}
		/// <summary>
		/// resetdata is set only by Save or Load, so one of them has to run before Reset. Reset
		/// restores copies, which keeps the snapshot itself unchanged for later resets.
		/// </summary>
		public void Reset()
		{
			offset = resetoffset;
			data.Clear();
			foreach(AnimVar av in resetdata)
				data.Add(av.Copy());
		}
		/// <summary>
		/// Fields are read in the same order Save writes them: offset, the count, then each
		/// AnimVar.
		/// </summary>
		public void Load(BinaryReader file)
		{
			resetoffset = offset = file.ReadSingle();
			data.Clear();
			resetdata = new System.Collections.Generic.List<AnimVar>();
			int n,count = file.ReadInt32();
			for(n = 0; n < count; n++)
			{
				data.Add(new AnimVar(file));
				resetdata.Add(data[n].Copy());
			}
		}

	}
}
