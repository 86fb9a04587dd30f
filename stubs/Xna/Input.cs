// Stand-in for the XNA Framework 3.1 (not the real framework): the keyboard is the keys held in
// the game's window; no game pad is connected.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Xna.Framework.Input
{
	/// <summary>
	/// The values are the Windows virtual-key codes, so a window's key code maps straight across.
	/// </summary>
	public enum Keys
	{
		Enter = 0x0D, Escape = 0x1B, Space = 0x20,
		Left = 0x25, Up = 0x26, Right = 0x27, Down = 0x28,
		D0 = 0x30, D1, D2, D3, D4, D5, D6, D7, D8, D9,
		A = 0x41, B = 0x42, H = 0x48, I, J, K, L, M, N, Q = 0x51, S = 0x53, W = 0x57, X, Z = 0x5A,
		F1 = 0x70, F12 = 0x7B, OemTilde = 0xC0
	}

	public struct KeyboardState
	{
		readonly Keys[] held;
		internal KeyboardState(params Keys[] keys) { held = keys; }
		public bool IsKeyDown(Keys key) { return held != null && held.Contains(key); }
		public bool IsKeyUp(Keys key) { return !IsKeyDown(key); }
	}

	public static class Keyboard
	{
		static readonly HashSet<Keys> down = new HashSet<Keys>(), pressed = new HashSet<Keys>();
		internal static KeyboardState state;

		public static KeyboardState GetState()
		{
			return state;
		}

		internal static void Press(Keys key)
		{
			down.Add(key);
			pressed.Add(key);
		}
		internal static void Release(Keys key)
		{
			down.Remove(key);
		}
		/// <summary>
		/// Takes the state for the next frame: the keys held now, and those pressed and let go
		/// again since the last frame, so a short tap is not lost.
		/// </summary>
		internal static void Poll()
		{
			pressed.UnionWith(down);
			state = new KeyboardState(pressed.ToArray());
			pressed.Clear();
		}
	}

	[Flags]
	public enum Buttons
	{
		DPadUp = 1, DPadDown = 2, DPadLeft = 4, DPadRight = 8, Start = 16, Back = 32,
		LeftShoulder = 64, RightShoulder = 128, A = 256, B = 512, X = 1024, Y = 2048,
		LeftThumbstickLeft = 4096, LeftThumbstickRight = 8192, LeftThumbstickUp = 16384, LeftThumbstickDown = 32768,
		RightThumbstickLeft = 65536, RightThumbstickRight = 131072, RightThumbstickUp = 262144, RightThumbstickDown = 524288
	}

	public enum ButtonState { Released, Pressed }

	public static class GamePad
	{
		public static GamePadState GetState(PlayerIndex playerIndex)
		{
			return new GamePadState();
		}
	}

	public struct GamePadThumbSticks
	{
		public Vector2 Left, Right;
	}

	public struct GamePadTriggers
	{
		public float Left, Right;
	}

	public struct GamePadButtons
	{
		internal Buttons held;
		public ButtonState Back { get { return (held & Input.Buttons.Back) != 0 ? ButtonState.Pressed : ButtonState.Released; } }
	}

	public struct GamePadState
	{
		public GamePadState(Vector2 leftThumbStick, Vector2 rightThumbStick, float leftTrigger, float rightTrigger, params Buttons[] buttons)
		{
			IsConnected = true;
			ThumbSticks = new GamePadThumbSticks { Left = leftThumbStick, Right = rightThumbStick };
			Triggers = new GamePadTriggers { Left = leftTrigger, Right = rightTrigger };
			Buttons = new GamePadButtons { held = buttons.Aggregate((Buttons)0, (all, b) => all | b) };
		}

		public bool IsConnected;
		public GamePadThumbSticks ThumbSticks;
		public GamePadTriggers Triggers;
		public GamePadButtons Buttons;

		public bool IsButtonDown(Buttons button) { return (Buttons.held & button) == button; }
		public bool IsButtonUp(Buttons button) { return !IsButtonDown(button); }

		public static bool operator ==(GamePadState a, GamePadState b)
		{
			return a.IsConnected == b.IsConnected && a.Buttons.held == b.Buttons.held
				&& a.ThumbSticks.Left == b.ThumbSticks.Left && a.ThumbSticks.Right == b.ThumbSticks.Right
				&& a.Triggers.Left == b.Triggers.Left && a.Triggers.Right == b.Triggers.Right;
		}
		public static bool operator !=(GamePadState a, GamePadState b) { return !(a == b); }
		public override bool Equals(object o) { return o is GamePadState && (GamePadState)o == this; }
		public override int GetHashCode() { return Buttons.held.GetHashCode(); }
	}
}
