/*
 * Renders through a Headless manager's back buffer and reads pixels back. Primitive batches must
 * place shapes correctly and keep strips and fans unbroken when they run to hundreds of vertices.
 * The shader passes must leave the render target as they found it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sol.Body;
using Sol.Shader;
using Xunit;

public class DrawTests
{
	/// <summary>
	/// Turns an XNA color into the ARGB integer that a System.Drawing pixel gives, so that both
	/// compare as ints.
	/// </summary>
	static int Argb(Color c) { return System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B).ToArgb(); }

	[Fact]
	public void PrimitivesLandWhereTheyShouldAndLongStripsStayWhole()
	{
		using (Headless m = new Headless())
		{
			m.gd.Clear(Color.White);
			m.pdraw.Rect(Color.Red, new Rectangle(100, 100, 50, 50));
			m.pdraw.Circle(Color.Blue, new Vector3(300, 300, 0), 50, 40, 10);
			Assert.Equal(Argb(Color.Red), m.Pixel(125, 125).ToArgb());
			Assert.Equal(Argb(Color.White), m.Pixel(160, 125).ToArgb());
			Assert.Equal(Argb(Color.Blue), m.Pixel(345, 300).ToArgb());
			Assert.Equal(Argb(Color.Blue), m.Pixel(300, 255).ToArgb());
			// The circle is drawn as a ring, so its centre stays white.
			Assert.Equal(Argb(Color.White), m.Pixel(300, 300).ToArgb());

			m.pdraw.Begin(PrimitiveType.TriangleStrip);
			// 700 pairs make 1400 vertices, and every pixel across the band must be black, so no
			// triangle of the strip may be dropped.
			for (int x = 0; x < 700; x++)
			{
				m.pdraw.AddVertex(new Vector3(x * 2, 500, 0), Color.Black);
				m.pdraw.AddVertex(new Vector3(x * 2, 520, 0), Color.Black);
			}
			m.pdraw.End();
			for (int x = 1; x < 1398; x++)
				Assert.Equal(Argb(Color.Black), m.Pixel(x, 510).ToArgb());

			m.gd.Clear(Color.Black);
			Vector2[] corners = { new Vector2(-50, -20), new Vector2(50, -20), new Vector2(50, 20), new Vector2(-50, 20) };
			Rigid rigid = new Rigid(new Vector2(300, 800));
			rigid.AddBody(new Convex(corners), Vector2.Zero);
			rigid.Update();
			rigid.Draw(m.pdraw);
			Rigid simple = new Rigid(new Vector2(800, 800));
			// This Convex is built at (800, 800) and drawn with DrawSimple, without a Rigid
			// Update.
			simple.AddBody(new Convex(new Vector2(800, 800), corners), Vector2.Zero);
			simple.DrawSimple(m.pdraw);
			foreach (int x in new[] { 300, 800 })
				foreach (System.Drawing.Color seen in new[] { m.Pixel(x - 3, 800), m.Pixel(x + 3, 800), m.Pixel(x, 780), m.Pixel(x, 820) })
					Assert.NotEqual(Argb(Color.Black), seen.ToArgb());
		}
	}

	[Fact]
	public void ShadersGiveBackTheTargetTheyFound()
	{
		using (Headless m = new Headless())
		{
			RenderTarget2D mine = new RenderTarget2D(m.gd, 200, 100, 1, SurfaceFormat.Color, MultiSampleType.None, 0);
			m.gd.SetRenderTarget(0, mine);
			m.bkgbuf.DrawDist();
			// Each phase sets its own target, and EndDraw must restore the one set before DrawDist
			// rather than leave another.
			Assert.Same(m.bkgbuf.disttar, m.gd.GetRenderTarget(0));
			m.bkgbuf.DrawColor();
			Assert.Same(m.bkgbuf.colortar, m.gd.GetRenderTarget(0));
			m.bkgbuf.EndDraw();
			Assert.Same(mine, m.gd.GetRenderTarget(0));

			MiniTopShader mini = new MiniTopShader(m.bkgbuf, 64, 64);
			mini.BakeDist();
			Assert.Same(mini.disttar, m.gd.GetRenderTarget(0));
			mini.BakeColor();
			mini.EndBake();
			Assert.Same(mine, m.gd.GetRenderTarget(0));
			mini.Draw(Vector2.Zero, 0.5f, Color.White);
			m.cfx.Begin(BasicShaderType.InkFade);
			m.cfx.End(BasicShaderType.InkFade);
			m.gd.SetRenderTarget(0, null);

			m.gd.Clear(Color.Black);
			m.sddraw.Begin(PrimitiveType.TriangleList);
			for (int k = 0; k < 201; k++)
			{
				// 201 triangles of 10 px, laid 100 to a row, each sampled 3 px inside its corner.
				Vector3 at = new Vector3(k % 100 * 12, 600 + k / 100 * 12, 0);
				m.sddraw.AddVertex(at, Vector2.Zero, Color.White);
				m.sddraw.AddVertex(at + new Vector3(10, 0, 0), Vector2.Zero, Color.White);
				m.sddraw.AddVertex(at + new Vector3(0, 10, 0), Vector2.Zero, Color.White);
			}
			m.sddraw.End();
			for (int k = 0; k < 201; k++)
				Assert.Equal(Argb(Color.White), m.Pixel(k % 100 * 12 + 3, 600 + k / 100 * 12 + 3).ToArgb());

			m.sddraw.Begin(PrimitiveType.TriangleStrip);
			// v / 2 * 4 gives each top and bottom vertex the same x; only the first two are red,
			// so the far end must be blue.
			for (int v = 0; v < 700; v++)
				m.sddraw.AddVertex(new Vector3(v / 2 * 4, 900 + v % 2 * 20, 0), Vector2.Zero, v < 2 ? Color.Red : Color.Blue);
			m.sddraw.End();
			Assert.Equal(Argb(Color.Blue), m.Pixel(1197, 905).ToArgb());
			m.sddraw.Begin(PrimitiveType.TriangleFan);
			m.sddraw.AddVertex(new Vector3(1197, 1040, 0), Vector2.Zero, Color.Blue);
			for (int v = 1; v < 700; v++)
				m.sddraw.AddVertex(new Vector3(v * 2 - 2, 930, 0), Vector2.Zero, v == 1 ? Color.Red : Color.Blue);
			m.sddraw.End();
			Assert.Equal(Argb(Color.Blue), m.Pixel(1197, 935).ToArgb());
		}
	}
}
