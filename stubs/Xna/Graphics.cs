// Stand-in for the XNA Framework 3.1 (not the real framework): a plain System.Drawing renderer.
// Positions are taken as pixels (every caller sets an orthographic pixel projection); each point,
// line and triangle is drawn in its vertices' colour, alpha blended. No shader, culling or
// texture sampling runs, and effects only keep the values they are given.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
	/// <summary>
	/// A bitmap to draw into, with its Graphics: the back buffer or a render target.
	/// </summary>
	internal class Canvas : IDisposable
	{
		public readonly Bitmap Bitmap;
		public readonly System.Drawing.Graphics G;
		public Canvas(int width, int height)
		{
			Bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
			G = System.Drawing.Graphics.FromImage(Bitmap);
			G.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
		}
		public void Dispose()
		{
			G.Dispose();
			Bitmap.Dispose();
		}
	}

	public class GraphicsDevice : IDisposable
	{
		internal readonly Canvas backBuffer;
		RenderTarget2D target;
		readonly SolidBrush brush = new SolidBrush(System.Drawing.Color.Black);

		internal GraphicsDevice(int width, int height)
		{
			backBuffer = new Canvas(width, height);
			RenderState = new RenderState();
			DisplayMode = new DisplayMode();
			PresentationParameters = new PresentationParameters { BackBufferWidth = width, BackBufferHeight = height };
			Viewport = new Viewport { Width = width, Height = height };
		}

		public RenderState RenderState { get; private set; }
		public VertexDeclaration VertexDeclaration { get; set; }
		public Viewport Viewport { get; private set; }
		public DisplayMode DisplayMode { get; private set; }
		public PresentationParameters PresentationParameters { get; private set; }

		internal Canvas Current { get { return target == null ? backBuffer : target.canvas; } }

		public void Clear(Color color)
		{
			Current.G.Clear(color.Drawing);
		}

		/// <summary>
		/// The index is ignored in this stub and only one target is kept, where XNA keeps a
		/// separate target for each render target index.
		/// </summary>
		public RenderTarget2D GetRenderTarget(int index)
		{
			return target;
		}
		/// <summary>
		/// Null draws to the back buffer again.
		/// </summary>
		public void SetRenderTarget(int index, RenderTarget2D renderTarget)
		{
			target = renderTarget;
		}

		public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount)
		{
			object data = vertexData;
			VertexPositionColor[] pc = data as VertexPositionColor[];
			VertexPositionColorTexture[] pct = data as VertexPositionColorTexture[];
			// Only the vertices that the primitives use are read, not the rest of the caller's buffer.
			int n = primitiveType == PrimitiveType.PointList ? primitiveCount
				: primitiveType == PrimitiveType.LineList ? 2 * primitiveCount
				: primitiveType == PrimitiveType.LineStrip ? primitiveCount + 1
				: primitiveType == PrimitiveType.TriangleList ? 3 * primitiveCount : primitiveCount + 2;
			PointF[] points = new PointF[n];
			Color[] colors = new Color[n];
			for (int i = 0; i < n; i++)
			{
				Vector3 p = pc != null ? pc[vertexOffset + i].Position : pct[vertexOffset + i].Position;
				points[i] = new PointF(p.X, p.Y);
				colors[i] = pc != null ? pc[vertexOffset + i].Color : pct[vertexOffset + i].Color;
			}
			System.Drawing.Graphics g = Current.G;
			for (int k = 0; k < primitiveCount; k++)
			{
				switch (primitiveType)
				{
					case PrimitiveType.PointList:
						brush.Color = colors[k].Drawing;
						g.FillRectangle(brush, points[k].X, points[k].Y, 1, 1);
						break;
					case PrimitiveType.LineList:
					case PrimitiveType.LineStrip:
						int a = primitiveType == PrimitiveType.LineList ? 2 * k : k;
						using (Pen pen = new Pen(Mix(colors[a], colors[a + 1])))
							g.DrawLine(pen, points[a], points[a + 1]);
						break;
					default:
						int i0 = primitiveType == PrimitiveType.TriangleList ? 3 * k : primitiveType == PrimitiveType.TriangleStrip ? k : 0;
						int i1 = primitiveType == PrimitiveType.TriangleList ? 3 * k + 1 : k + 1;
						int i2 = primitiveType == PrimitiveType.TriangleList ? 3 * k + 2 : k + 2;
						brush.Color = Mix(colors[i0], colors[i1], colors[i2]);
						g.FillPolygon(brush, new PointF[] { points[i0], points[i1], points[i2] });
						break;
				}
			}
		}

		/// <summary>
		/// The mean of the vertices' colours, the one colour a primitive is drawn in.
		/// </summary>
		static System.Drawing.Color Mix(params Color[] c)
		{
			int r = 0, g = 0, b = 0, a = 0;
			foreach (Color x in c)
			{
				r += x.R; g += x.G; b += x.B; a += x.A;
			}
			int n = c.Length;
			return System.Drawing.Color.FromArgb(a / n, r / n, g / n, b / n);
		}

		public void Dispose()
		{
			backBuffer.Dispose();
			brush.Dispose();
		}
	}

	public class RenderState
	{
		public CullMode CullMode { get; set; }
		public Blend SourceBlend { get; set; }
		public Blend DestinationBlend { get; set; }
		public bool AlphaBlendEnable { get; set; }
	}

	public struct Viewport
	{
		public int Width { get; set; }
		public int Height { get; set; }
	}

	public class DisplayMode
	{
		/// <summary>
		/// Always Color in this stub, whatever the display uses; XNA reports the adapter's current
		/// format.
		/// </summary>
		public SurfaceFormat Format { get { return SurfaceFormat.Color; } }
	}

	public class PresentationParameters
	{
		public int BackBufferWidth { get; set; }
		public int BackBufferHeight { get; set; }
		public MultiSampleType MultiSampleType { get; set; }
		public int MultiSampleQuality { get; set; }
	}

	public enum Blend { SourceAlpha, InverseSourceAlpha }
	public enum CullMode { None }
	public enum PrimitiveType { PointList, LineList, LineStrip, TriangleList, TriangleStrip, TriangleFan }
	public enum SurfaceFormat { Color, HalfVector2 }
	public enum TextureUsage { None }
	public enum MultiSampleType { None }
	public enum SpriteBlendMode { None, AlphaBlend, Additive }
	public enum SpriteSortMode { Deferred }
	public enum SaveStateMode { None }
	public enum SpriteEffects { None, FlipHorizontally }

	public struct VertexElement { }

	public class VertexDeclaration : IDisposable
	{
		/// <summary>
		/// Both arguments are ignored in this stub and the declaration describes nothing, since
		/// DrawUserPrimitives reads the two vertex types directly.
		/// </summary>
		public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements) { }
		public void Dispose() { }
	}

	public struct VertexPositionColor
	{
		public Vector3 Position;
		public Color Color;
		/// <summary>
		/// Empty in this stub, unlike XNA, which lists the position and colour elements here.
		/// </summary>
		public static readonly VertexElement[] VertexElements = new VertexElement[0];
	}

	public struct VertexPositionColorTexture
	{
		public Vector3 Position;
		public Color Color;
		public Vector2 TextureCoordinate;
		public static readonly VertexElement[] VertexElements = new VertexElement[0];
	}

	/// <summary>
	/// Runs no shader: its parameters only keep the values set on them, and its passes do nothing.
	/// </summary>
	public class Effect : IDisposable
	{
		internal Effect()
		{
			Parameters = new EffectParameterCollection();
			CurrentTechnique = new EffectTechnique();
		}
		public EffectParameterCollection Parameters { get; private set; }
		public EffectTechnique CurrentTechnique { get; private set; }
		public void Begin() { }
		public void End() { }
		public void Dispose() { }
	}

	public class EffectParameterCollection
	{
		readonly Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();
		public EffectParameter this[string name]
		{
			get
			{
				EffectParameter p;
				// A name asked for the first time gets a new parameter that only stores values,
				// where XNA gives null for a name the effect does not declare.
				if (!parameters.TryGetValue(name, out p))
					parameters[name] = p = new EffectParameter();
				return p;
			}
		}
	}

	public class EffectParameter
	{
		internal object value;
		public void SetValue(float value) { this.value = value; }
		public void SetValue(Vector2 value) { this.value = value; }
		public void SetValue(Matrix value) { this.value = value; }
		public void SetValue(Texture2D value) { this.value = value; }
	}

	public class EffectTechnique
	{
		internal EffectTechnique() { Passes = new EffectPassCollection(); }
		public EffectPassCollection Passes { get; private set; }
	}

	public class EffectPassCollection
	{
		readonly EffectPass pass = new EffectPass();
		/// <summary>
		/// Every index gives the same single pass and none is out of range, unlike XNA, which
		/// throws for an index past the technique's passes.
		/// </summary>
		public EffectPass this[int index] { get { return pass; } }
	}

	public class EffectPass
	{
		public void Begin() { }
		public void End() { }
	}

	public class EffectPool { }

	public class BasicEffect : Effect
	{
		public BasicEffect(GraphicsDevice device, EffectPool effectPool) { }
		public bool VertexColorEnabled { get; set; }
		public bool TextureEnabled { get; set; }
		public bool LightingEnabled { get; set; }
		public Matrix Projection { get; set; }
		public Texture2D Texture { get; set; }
	}

	public class Texture2D
	{
		internal readonly Bitmap bitmap;
		internal Texture2D(Bitmap bitmap) { this.bitmap = bitmap; }
		/// <summary>
		/// The level count, usage and format are ignored in this stub: every texture made here is
		/// one 32-bit ARGB bitmap, even for HalfVector2.
		/// </summary>
		public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, TextureUsage usage, SurfaceFormat format)
			: this(new Bitmap(width, height, PixelFormat.Format32bppArgb)) { }

		/// <summary>
		/// Reads a PNG file into a texture of its own, so the file is not held open.
		/// </summary>
		internal static Texture2D FromFile(string path)
		{
			using (Stream file = File.OpenRead(path))
			using (Image image = Image.FromStream(file))
				return new Texture2D(new Bitmap(image));
		}

		public int Width { get { return bitmap.Width; } }
		public int Height { get { return bitmap.Height; } }

		public void SetData(Color[] data)
		{
			int[] argb = new int[data.Length];
			for (int i = 0; i < data.Length; i++)
				argb[i] = data[i].Drawing.ToArgb();
			BitmapData bits = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
			Marshal.Copy(argb, 0, bits.Scan0, Math.Min(argb.Length, Width * Height));
			bitmap.UnlockBits(bits);
		}
	}

	public class RenderTarget2D
	{
		internal readonly Canvas canvas;
		public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format, MultiSampleType multiSampleType, int multiSampleQuality)
		{
			GraphicsDevice = graphicsDevice;
			Format = format;
			canvas = new Canvas(width, height);
		}
		public GraphicsDevice GraphicsDevice { get; private set; }
		public SurfaceFormat Format { get; private set; }
		public int Width { get { return canvas.Bitmap.Width; } }
		public int Height { get { return canvas.Bitmap.Height; } }

		/// <summary>
		/// A copy of what has been drawn into the target so far.
		/// </summary>
		public Texture2D GetTexture()
		{
			return new Texture2D(new Bitmap(canvas.Bitmap));
		}
	}
}
