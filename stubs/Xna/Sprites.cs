// Stand-in for the XNA Framework 3.1 (not the real framework): strings and textures drawn with
// System.Drawing into the device's current target.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.Xna.Framework.Graphics
{
	public class SpriteFont
	{
		static readonly System.Drawing.Graphics measure = System.Drawing.Graphics.FromImage(new Bitmap(1, 1));
		internal static readonly StringFormat format = MakeFormat();
		internal readonly Font font;

		SpriteFont(Font font) { this.font = font; }

		static StringFormat MakeFormat()
		{
			StringFormat f = (StringFormat)StringFormat.GenericTypographic.Clone();
			f.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
			return f;
		}

		/// <summary>
		/// Reads an XNA font description (FontName, Size in points, Style) and takes that font from
		/// the system.
		/// </summary>
		internal static SpriteFont FromFile(string path)
		{
			XElement asset = XDocument.Load(path).Descendants("Asset").First();
			float points = float.Parse((string)asset.Element("Size"), System.Globalization.CultureInfo.InvariantCulture);
			FontStyle style = (FontStyle)Enum.Parse(typeof(FontStyle), (string)asset.Element("Style") ?? "Regular");
			// The system font is sized by taking a point as 96/72 pixels, so Size 12 gives 16
			// pixels; XNA instead draws from glyph bitmaps built from the description.
			return new SpriteFont(new Font((string)asset.Element("FontName"), points * 96f / 72f, style, GraphicsUnit.Pixel));
		}

		public Vector2 MeasureString(string text)
		{
			lock (measure)
			{
				SizeF size = measure.MeasureString(text, font, PointF.Empty, format);
				return new Vector2(size.Width, size.Height);
			}
		}
		public Vector2 MeasureString(StringBuilder text)
		{
			return MeasureString(text.ToString());
		}
	}

	public class SpriteBatch
	{
		readonly GraphicsDevice device;
		SpriteBlendMode blend = SpriteBlendMode.AlphaBlend;

		public SpriteBatch(GraphicsDevice graphicsDevice)
		{
			device = graphicsDevice;
		}

		public void Begin()
		{
			Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
		}
		public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
		{
			blend = blendMode;
		}
		/// <summary>
		/// Every sprite is drawn at once, in the order given, so there is nothing left to draw here.
		/// </summary>
		public void End() { }

		public void DrawString(SpriteFont font, string text, Vector2 position, Color color)
		{
			DrawString(font, text, position, color, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
		}
		public void DrawString(SpriteFont font, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
		{
			System.Drawing.Graphics g = Place(position, rotation, origin, scale, effects, font.MeasureString(text).X);
			using (SolidBrush brush = new SolidBrush(color.Drawing))
				g.DrawString(text, font.font, brush, 0, 0, SpriteFont.format);
			g.ResetTransform();
		}

		public void Draw(Texture2D texture, Vector2 position, Color color)
		{
			Draw(texture, position, null, color, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
		}
		public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
		{
			Image(device.Current.G, texture, new System.Drawing.Rectangle(destinationRectangle.X, destinationRectangle.Y, destinationRectangle.Width, destinationRectangle.Height), sourceRectangle, color);
		}
		public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
		{
			Rectangle source = sourceRectangle ?? new Rectangle(0, 0, texture.Width, texture.Height);
			System.Drawing.Graphics g = Place(position, rotation, origin, scale, effects, source.Width);
			Image(g, texture, new System.Drawing.Rectangle(0, 0, source.Width, source.Height), source, color);
			g.ResetTransform();
		}

		/// <summary>
		/// Sets the current target's transform: scaled and rotated about origin, placed at position,
		/// and mirrored within its own width when flipped.
		/// </summary>
		System.Drawing.Graphics Place(Vector2 position, float rotation, Vector2 origin, float scale, SpriteEffects effects, float width)
		{
			System.Drawing.Graphics g = device.Current.G;
			g.TranslateTransform(position.X, position.Y);
			g.RotateTransform(rotation * 180f / MathHelper.Pi);
			g.ScaleTransform(scale, scale);
			g.TranslateTransform(-origin.X, -origin.Y);
			if (effects == SpriteEffects.FlipHorizontally)
			{
				g.TranslateTransform(width, 0);
				g.ScaleTransform(-1, 1);
			}
			return g;
		}

		/// <summary>
		/// Draws the texture tinted by the colour; SpriteBlendMode.None copies it over the target.
		/// </summary>
		void Image(System.Drawing.Graphics g, Texture2D texture, System.Drawing.Rectangle destination, Rectangle? sourceRectangle, Color tint)
		{
			Rectangle s = sourceRectangle ?? new Rectangle(0, 0, texture.Width, texture.Height);
			ImageAttributes tinted = new ImageAttributes();
			tinted.SetColorMatrix(new ColorMatrix(new float[][] {
				new float[] { tint.R / 255f, 0, 0, 0, 0 },
				new float[] { 0, tint.G / 255f, 0, 0, 0 },
				new float[] { 0, 0, tint.B / 255f, 0, 0 },
				new float[] { 0, 0, 0, tint.A / 255f, 0 },
				new float[] { 0, 0, 0, 0, 1 } }));
			// Additive is drawn like AlphaBlend in this stub, since only None is told apart; XNA
			// adds the sprite's colour to the target in that mode.
			g.CompositingMode = blend == SpriteBlendMode.None ? CompositingMode.SourceCopy : CompositingMode.SourceOver;
			g.DrawImage(texture.bitmap, destination, s.X, s.Y, s.Width, s.Height, GraphicsUnit.Pixel, tinted);
			g.CompositingMode = CompositingMode.SourceOver;
			tinted.Dispose();
		}
	}
}
