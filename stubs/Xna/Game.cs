// Stand-in for the XNA Framework 3.1 (not the real framework): the game loop in a Windows Forms
// window, and the framework's small value types.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Keyboard = Microsoft.Xna.Framework.Input.Keyboard;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace Microsoft.Xna.Framework
{
	public class Game : IDisposable
	{
		internal GraphicsDeviceManager graphics;
		internal bool exiting;
		GraphicsDevice device;

		public Game()
		{
			Content = new ContentManager();
			Components = new List<IGameComponent>();
			// IsFixedTimeStep is kept but never read in this stub: Run always passes the real time
			// since the last frame, whereas XNA with a fixed step calls Update at its target
			// interval, one sixtieth of a second by default.
			IsFixedTimeStep = true;
		}

		public ContentManager Content { get; private set; }
		public List<IGameComponent> Components { get; private set; }
		public bool IsFixedTimeStep { get; set; }
		/// <summary>
		/// Never read in this stub, so the cursor always shows over the window; XNA hides it over
		/// the window while this is false.
		/// </summary>
		public bool IsMouseVisible { get; set; }

		/// <summary>
		/// Made on first use, the size of the device manager's back buffer; it needs no window.
		/// </summary>
		public GraphicsDevice GraphicsDevice
		{
			get
			{
				if (device == null)
					device = graphics == null ? new GraphicsDevice(800, 600)
						: new GraphicsDevice(graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);
				return device;
			}
		}

		protected virtual void Initialize()
		{
			foreach (IGameComponent component in Components)
				component.Initialize();
			LoadContent();
		}
		protected virtual void LoadContent() { }
		protected virtual void UnloadContent() { }
		protected virtual void Update(GameTime gameTime) { }
		protected virtual void Draw(GameTime gameTime) { }

		public void Exit()
		{
			exiting = true;
		}

		/// <summary>
		/// Opens a window the size of the back buffer and runs Update and Draw with the real elapsed
		/// time, showing the back buffer after each frame, until Exit or the window closes.
		/// </summary>
		public void Run()
		{
			PresentationParameters pp = GraphicsDevice.PresentationParameters;
			using (Form window = new Form())
			{
				window.Text = GetType().Name;
				window.ClientSize = new System.Drawing.Size(pp.BackBufferWidth, pp.BackBufferHeight);
				// Full screen here is only a borderless window of the back buffer's size at the
				// screen's top left; XNA changes the display mode instead.
				if (graphics != null && graphics.IsFullScreen)
				{
					window.FormBorderStyle = FormBorderStyle.None;
					window.StartPosition = FormStartPosition.Manual;
					window.Location = System.Drawing.Point.Empty;
				}
				window.KeyPreview = true;
				window.KeyDown += delegate(object sender, KeyEventArgs e) { Keyboard.Press((Keys)e.KeyValue); };
				window.KeyUp += delegate(object sender, KeyEventArgs e) { Keyboard.Release((Keys)e.KeyValue); };
				window.FormClosed += delegate { exiting = true; };
				window.Show();
				Initialize();
				Stopwatch clock = Stopwatch.StartNew();
				while (!exiting)
				{
					Application.DoEvents();
					Keyboard.Poll();
					GameTime time = new GameTime(clock.Elapsed);
					clock.Restart();
					Update(time);
					if (exiting)
						break;
					Draw(time);
					using (System.Drawing.Graphics g = window.CreateGraphics())
						g.DrawImageUnscaled(device.backBuffer.Bitmap, 0, 0);
				}
				UnloadContent();
			}
		}

		public void Dispose()
		{
			if (device != null)
				device.Dispose();
		}
	}

	public class GraphicsDeviceManager
	{
		public GraphicsDeviceManager(Game game)
		{
			game.graphics = this;
			PreferredBackBufferWidth = 800;
			PreferredBackBufferHeight = 600;
		}
		public int PreferredBackBufferWidth { get; set; }
		public int PreferredBackBufferHeight { get; set; }
		public bool IsFullScreen { get; set; }
		public bool SynchronizeWithVerticalRetrace { get; set; }
	}

	public class GameTime
	{
		public GameTime(TimeSpan elapsedGameTime)
		{
			ElapsedGameTime = elapsedGameTime;
		}
		public TimeSpan ElapsedGameTime { get; private set; }
	}

	public interface IGameComponent
	{
		void Initialize();
	}

	public class GameComponent : IGameComponent
	{
		public GameComponent(Game game) { }
		public virtual void Initialize() { }
	}

	public enum PlayerIndex { One, Two, Three, Four }

	public struct Color
	{
		public byte R, G, B, A;
		Color(byte r, byte g, byte b, byte a) { R = r; G = g; B = b; A = a; }
		public Color(float r, float g, float b) : this(Byte(r), Byte(g), Byte(b), 255) { }
		public Color(Color rgb, byte alpha) : this(rgb.R, rgb.G, rgb.B, alpha) { }
		public Color(Color rgb, float alpha) : this(rgb.R, rgb.G, rgb.B, Byte(alpha)) { }
		static byte Byte(float f) { return (byte)(Math.Max(0f, Math.Min(1f, f)) * 255f + 0.5f); }

		internal System.Drawing.Color Drawing { get { return System.Drawing.Color.FromArgb(A, R, G, B); } }

		public static Color Black { get { return new Color(0, 0, 0, 255); } }
		public static Color White { get { return new Color(255, 255, 255, 255); } }
		public static Color Red { get { return new Color(255, 0, 0, 255); } }
		public static Color Lime { get { return new Color(0, 255, 0, 255); } }
		public static Color Blue { get { return new Color(0, 0, 255, 255); } }
		public static Color Gray { get { return new Color(128, 128, 128, 255); } }
		public static Color CornflowerBlue { get { return new Color(100, 149, 237, 255); } }
	}

	public struct Rectangle
	{
		public int X, Y, Width, Height;
		public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }
		public int Right { get { return X + Width; } }
		public int Bottom { get { return Y + Height; } }
		public static Rectangle Empty { get { return new Rectangle(); } }
	}
}
