/*
 * Batches 2D vertices into a 600-entry array and draws them with either a caller-supplied effect
 * or an internal textured BasicEffect, both projecting viewport pixels with the origin at the
 * top-left. Shape methods such as Circle, Arc, Rect, Ribbon and Swirl each run Begin, add vertices
 * and End, while the quad and polygon pairs leave the vertices to the caller. Each added vertex is
 * transformed by world, and the batch is flushed or split when full, so strips and fans continue
 * across draws. Miter strips take a separate path that writes the array directly and draws once in
 * EndMiter.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sol.State;

namespace Sol {
	public class ShaderDistortionDraw : IDisposable {
		public const float DISTXFACT = 0.5625f;

		#region Variables
		private const int bsize = 600;

		/// <summary>
		/// Count of pending vertices in vdata; reset to 0 by each draw, or to the carried-over
		/// count after a strip or fan split.
		/// </summary>
		int pos = 0;
		VertexPositionColorTexture[] vdata = new VertexPositionColorTexture[bsize];
		/// <summary>
		/// Applied when a vertex is added, not when drawn, so changing it mid-batch affects only
		/// later vertices.
		/// </summary>
		public Matrix world = Matrix.Identity;
		VertexDeclaration vdec;
		public Effect effect;
		BasicEffect beffect;
		Manager game;
		GraphicsDevice device;
		/// <summary>
		/// Primitive type of the open batch; FlushIfNecessary and Flush pick their rules from it.
		/// </summary>
		PrimitiveType ptype;
		private bool isDisposed = false;
		#endregion

		#region Miter Variables
		/// <summary>
		/// Miter state: oldpos and oldwidth hold the last point added, oldpos2 and oldwidth2 the
		/// one before it, miterpos the first point, and finaltcx the texture x given to the
		/// repeated first pair of a closed loop.
		/// </summary>
		public bool miterclosed = false;
		public Vector2 oldpos, oldpos2, miterpos;
		public float oldwidth, oldwidth2, finaltcx;
		#endregion

		#region Constructor and Cleanup
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Releases unmanaged resources and performs other cleanup operations before the
		///  ShaderDistortionDraw is reclaimed by garbage collection.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			// Also disposes the effect passed to the constructor, so the caller must not keep
			// using it afterwards.
			if(disposing && !isDisposed) {
				if(vdec != null)
					vdec.Dispose();
				if(effect != null)
					effect.Dispose();
				if(beffect != null)
					beffect.Dispose();
				isDisposed = true;
			}
		}
		public ShaderDistortionDraw(Manager manager, Effect sdreffect) {
			game = manager;
			device = game.gd;
			vdec = new VertexDeclaration(device, VertexPositionColorTexture.VertexElements);
			effect = sdreffect;
			// Maps pixel coordinates to clip space with (0,0) at the viewport's top-left and y
			// growing downward; the viewport size is read only here.
			effect.Parameters["Projection"].SetValue(Matrix.CreateOrthographicOffCenter(0, device.Viewport.Width, device.Viewport.Height, 0, 0, 1));

			// Used only by the miter path, where the texture is multiplied by the vertex colour.
			beffect = new BasicEffect(device, null);
			beffect.TextureEnabled = true;
			beffect.VertexColorEnabled = true;
			beffect.Projection = Matrix.CreateOrthographicOffCenter(0, device.Viewport.Width, device.Viewport.Height, 0, 0, 1);
		}
		#endregion

		public void Begin(PrimitiveType primitiveType) {
			ptype = primitiveType;
			device.VertexDeclaration = vdec;
			effect.Begin();
			effect.CurrentTechnique.Passes[0].Begin();
		}

		#region Add Vertices
		public void AddVertex(Vector3 vertex, Vector2 distamt) {
			FlushIfNecessary();
			// The texture coordinate carries the distortion amount, and the colour is opaque
			// white.
			Vector3.Transform(ref vertex, ref world, out vdata[pos].Position);
			vdata[pos].TextureCoordinate = distamt;
			vdata[pos].Color = Color.White;
			pos++;
		}
		public void AddVertex(Vector3 vertex, Vector2 distamt, byte opacity) {
			FlushIfNecessary();
			Vector3.Transform(ref vertex, ref world, out vdata[pos].Position);
			vdata[pos].TextureCoordinate = distamt;
			vdata[pos].Color = new Color(Color.White, opacity);
			pos++;
		}
		public void AddVertex(Vector3 vertex, Vector2 tc, Color tint) {
			FlushIfNecessary();
			Vector3.Transform(ref vertex, ref world, out vdata[pos].Position);
			vdata[pos].TextureCoordinate = tc;
			vdata[pos].Color = tint;
			pos++;
		}
		#endregion

		public void End() {
			// Draws the remaining vertices while the pass is still active.
			Flush();
			effect.CurrentTechnique.Passes[0].End();
			effect.End();
		}

		#region Helpers
		/// <summary>
		/// Flushes before the next vertex would overflow the buffer. List types flush only at a
		/// whole primitive boundary, so for a triangle list the buffer is flushed at pos 600 and
		/// the three vertices of the next triangle all land in the same batch. Strips and fans
		/// instead carry their shared vertices over so the shape stays joined.
		/// </summary>
		void FlushIfNecessary() {
			switch(ptype) {
				case PrimitiveType.PointList:
					if(pos >= bsize) Flush(); break;
				case PrimitiveType.LineList:
					if(pos % 2 == 0 && pos + 1 >= bsize) Flush(); break;
				case PrimitiveType.TriangleList:
					if(pos % 3 == 0 && pos + 2 >= bsize) Flush(); break;
				case PrimitiveType.LineStrip:
					if(pos >= bsize) SplitStrip(1); break;
				case PrimitiveType.TriangleStrip:
					if(pos >= bsize) SplitStrip(2); break;
				case PrimitiveType.TriangleFan:
					if (pos >= bsize) SplitFan(); break;
			}
		}

		void Flush() {
			if(pos == 0) return;
			// Turns the vertex count into a primitive count: 10 strip vertices give 8 triangles
			// and 9 list vertices give 3, while point lists keep the count as is.
			int NPRIM = pos;
			switch(ptype) {
				case PrimitiveType.LineList: NPRIM /= 2; break;
				case PrimitiveType.TriangleList: NPRIM /= 3; break;
				case PrimitiveType.LineStrip: NPRIM--; break;
				case PrimitiveType.TriangleStrip: case PrimitiveType.TriangleFan: NPRIM -= 2; break;
			}
			device.DrawUserPrimitives<VertexPositionColorTexture>(ptype, vdata, 0, NPRIM);
			// Nothing is carried over, so a strip or fan flushed here ends at this point.
			pos = 0;
		}

		/// <summary>
		/// Draws the strip so far, then copies the last shared vertices to the start so the next
		/// batch continues from them. With a full 600-vertex triangle strip, 598 triangles are
		/// drawn and vertices 598 and 599 become 0 and 1, with their position, texture coordinate
		/// and colour.
		/// </summary>
		void SplitStrip(int shared) {
			device.DrawUserPrimitives<VertexPositionColorTexture>(ptype, vdata, 0, pos - shared);
			vdata[0].Position = vdata[pos-shared].Position;
			vdata[0].TextureCoordinate = vdata[pos - shared].TextureCoordinate;
			vdata[0].Color = vdata[pos - shared].Color;
			if(ptype == PrimitiveType.TriangleStrip) {
				vdata[1].Position = vdata[pos-1].Position;
				vdata[1].TextureCoordinate = vdata[pos - 1].TextureCoordinate;
				vdata[1].Color = vdata[pos - 1].Color;
			}
			// For a line strip, shared is 1: pos-1 segments are drawn and only the last vertex
			// moves to slot 0.
			pos = shared;
		}
		/// <summary>
		/// Vertex 0, the fan's centre, stays in place and the last rim vertex moves to slot 1, so
		/// the next batch keeps fanning from the same centre. A full buffer draws 598 triangles and
		/// resumes at pos 2.
		/// </summary>
		void SplitFan() {
			if(pos == 0) return;
			device.DrawUserPrimitives<VertexPositionColorTexture>(ptype, vdata, 0, pos - 2);
			vdata[1].Position = vdata[pos-1].Position;
			vdata[1].TextureCoordinate = vdata[pos - 1].TextureCoordinate;
			vdata[1].Color = vdata[pos - 1].Color;
			pos = 2;
		}
		#endregion

		#region Draw Methods

		#region Ribbon
		/// <summary>
		/// One ribbon point: its position, a texture coordinate the effect reads as a distortion
		/// amount, and the half-width each side is offset by.
		/// </summary>
		public class RibbonVx {
			public Vector3 vertex;
			public Vector2 color;
			public int width;

			public RibbonVx(Vector3 vertex, Vector2 color, int width) {
				this.vertex = vertex;
				this.color = color;
				// Integer division, so a width of 5 is stored as 2.
				this.width = width/2;
			}
		}

		public void Ribbon(params RibbonVx[] data) {
			// Needs at least two points; num is the index of the last one.
			int num = data.Length - 1;
			if(num <= 0) return;

			// Culling is turned off for every draw of the strip, including flushes of a full
			// buffer, because the strip's winding depends on which way the path turns.
			var oldcm = device.RenderState.CullMode;
			device.RenderState.CullMode = CullMode.None;
			Begin(PrimitiveType.TriangleStrip);
			Vector3 vlst = data[0].vertex, v, n;
			// Each end point is offset perpendicular to its single segment, and the direction's z
			// is carried into the offset unchanged.
			Vector3 nn = Vector3.Normalize(data[1].vertex - vlst);
			AddVertex(vlst + data[0].width * new Vector3(-nn.Y, nn.X, nn.Z), data[0].color);
			AddVertex(vlst + data[0].width * new Vector3(nn.Y, -nn.X, nn.Z), data[0].color);
			for(int i = 1; i < num; i++) {
				v = data[i].vertex;
				// At an inner point, the offset is perpendicular to the normalised sum of the
				// incoming and outgoing directions, so a bend splits its angle evenly. A
				// right-angle turn gives an offset at 45 degrees to both segments, at the same
				// half-width.
				n = Vector3.Normalize(Vector3.Normalize(data[i + 1].vertex - v) + Vector3.Normalize(v - vlst));
				AddVertex(v + data[i].width * new Vector3(-n.Y, n.X, n.Z), data[i].color);
				AddVertex(v + data[i].width * new Vector3(n.Y, -n.X, n.Z), data[i].color);
				vlst = v;
			}

			nn = Vector3.Normalize(data[num].vertex - vlst); vlst = data[num].vertex;
			AddVertex(vlst + data[num].width * new Vector3(-nn.Y, nn.X, nn.Z), data[num].color);
			AddVertex(vlst + data[num].width * new Vector3(nn.Y, -nn.X, nn.Z), data[num].color);

			End();
			device.RenderState.CullMode = oldcm;
		}
		#endregion
		#region Miter
		public void BeginMiter(Texture2D tex) {
			// Sets up a triangle strip without Begin, drawing through the internal BasicEffect
			// with tex, and clears the closed flag.
			ptype = PrimitiveType.TriangleStrip;
			device.VertexDeclaration = vdec;
			beffect.Texture = tex;
			beffect.Begin();
			beffect.CurrentTechnique.Passes[0].Begin();
			miterclosed = false;
		}

		/// <summary>
		/// Records the loop's last point as the point before the first, so it must come after
		/// BeginMiter and before the second AddMiter. The first pair's outer vertex is then mitered
		/// against the closing segment, and EndMiter appends the first pair again with texture x
		/// set to seamlesstcx.
		/// </summary>
		public void CloseMiter(Vector2 lastposn, float width, float seamlesstcx) {
			oldpos2 = lastposn;
			oldwidth2 = width;
			finaltcx = seamlesstcx;
			miterclosed = true;
		}

		/// <summary>
		/// Writes one pair per point: the even slot is the point itself and the odd slot is its
		/// offset vertex. That position is known only once the next segment's direction is, so each
		/// call fills the previous pair's offset slot and EndMiter fills the last one. ytc.Y
		/// becomes the centre's texture y and ytc.X the offset vertex's. Vertices go straight into
		/// vdata, and the whole strip is drawn in one call.
		/// </summary>
		public void AddMiter(Vector2 posn, float xtc, Vector2 ytc, Color tint, float width) {
			vdata[pos].Color = vdata[pos + 1].Color = tint;
			vdata[pos].TextureCoordinate = new Vector2(xtc, ytc.Y);
			vdata[pos + 1].TextureCoordinate = new Vector2(xtc, ytc.X);
			vdata[pos].Position = Vector3.Transform(new Vector3(posn, 0), world);
			if(pos > 0) {
				// The first point of an open strip has no previous segment, so its offset comes
				// straight off the first segment's left normal.
				if(pos == 2 && !miterclosed)
					vdata[1].Position = Vector3.Transform(new Vector3(oldpos + oldwidth * Vector2.Normalize(Vector2P.LeftNormal(posn-oldpos)), 0), world);
				else {
					// b lies on the previous segment and d on the current one, each offset along
					// LeftNormal by its width. The vertex is where the line through b along a
					// meets the line through d along c, found as b plus a scaled by a ratio of dot
					// products.
					Vector2 a = oldpos-oldpos2, b = oldpos2 + oldwidth2 * Vector2.Normalize(Vector2P.LeftNormal(a)), c = posn-oldpos, d = oldpos + oldwidth * Vector2.Normalize(Vector2P.LeftNormal(c));
					float e = Vector2.Dot(a, Vector2P.LeftNormal(c));
					// With e at zero the ratio has no divisor, so the plain offset point d is
					// used.
					if(e == 0) vdata[pos - 1].Position = Vector3.Transform(new Vector3(d, 0), world);
					else vdata[pos - 1].Position = Vector3.Transform(new Vector3(b + (Vector2.Dot(c, Vector2P.LeftNormal(b - d)) / e) * a, 0), world);
				}
				oldpos2 = oldpos; oldwidth2 = oldwidth;
			} else miterpos = posn;
			oldpos = posn; oldwidth = width;
			pos += 2;
		}

		public void EndMiter() {
			if(miterclosed) {
				// Same miter as in AddMiter, with the first point, miterpos, as the next point.
				Vector2 a = oldpos - oldpos2, b = oldpos2 + oldwidth2 * Vector2.Normalize(Vector2P.LeftNormal(a)), c = miterpos - oldpos, d = oldpos + oldwidth * Vector2.Normalize(Vector2P.LeftNormal(c));
				float e = Vector2.Dot(a, Vector2P.LeftNormal(c));
				if(e == 0) vdata[pos - 1].Position = Vector3.Transform(new Vector3(d, 0), world);
				else vdata[pos - 1].Position = Vector3.Transform(new Vector3(b + (Vector2.Dot(c, Vector2P.LeftNormal(b - d)) / e) * a, 0), world);
				// Repeats the first pair at the end with texture x set to finaltcx, closing the
				// loop; 4 points give 10 vertices and 8 triangles.
				vdata[pos] = vdata[0]; vdata[pos + 1] = vdata[1];
				vdata[pos].TextureCoordinate.X = vdata[pos+1].TextureCoordinate.X = finaltcx;
				pos += 2;
			} else vdata[pos - 1].Position = Vector3.Transform(new Vector3(oldpos + oldwidth * Vector2.Normalize(Vector2P.LeftNormal(oldpos - oldpos2)), 0), world);
			// Needs at least two points; n points give 2n vertices and 2n-2 triangles.
			if(pos > 2) device.DrawUserPrimitives<VertexPositionColorTexture>(ptype, vdata, 0, pos - 2);
			pos = 0;
			beffect.CurrentTechnique.Passes[0].End();
			beffect.End();
		}
		#endregion

		#region Quads
		public void BeginQuads() {
			Begin(PrimitiveType.TriangleList);
		}

		/// <summary>
		/// Emits two triangles, p1-p2-p3 and p3-p2-p4, so p4 is the corner opposite p1 and the
		/// outline runs p1-p2-p4-p3.
		/// </summary>
		public void AddQuad(Vector2 c, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4) {
			AddVertex(p1, c);
			AddVertex(p2, c);
			AddVertex(p3, c);
			AddVertex(p3, c);
			AddVertex(p2, c);
			AddVertex(p4, c);
		}
		public void EndQuads() {
			End();
		}
		#endregion

		#region Polygon
		public void BeginPolygon() {
			// Callers add the hub vertex first, then rim vertices in order.
			Begin(PrimitiveType.TriangleFan);
		}

		public void EndPolygon() {
			End();
		}
		#endregion

		#region Circle
		/// <summary>
		/// Fills a disc as a fan: the centre, numpts rim points from angle 0, then the angle-0
		/// point again to close it. numpts 4 gives 6 vertices and 4 triangles.
		/// </summary>
		public void Circle(Vector2 c, Vector3 pos, int radius, int numpts) {
			Begin(PrimitiveType.TriangleFan);
			AddVertex(pos, c);
			for(int i = 0; i<numpts; i++) {
				var theta = i * 2 * Math.PI / numpts;
				AddVertex(new Vector3(pos.X + (float)(radius * Math.Cos(theta)), pos.Y + (float)(radius * Math.Sin(theta)), 0f), c);
			}
			AddVertex(new Vector3(pos.X + radius, pos.Y, 0f), c);
			End();
		}

		/// <summary>
		/// Builds a ring of thickness width as a strip alternating inner and outer rim points,
		/// ending with the angle-0 pair again so the ring closes.
		/// </summary>
		public void Circle(Vector2 c, Vector3 pos, int radius, int numpts, int width) {
			if(width <= 0)
				return;
			Begin(PrimitiveType.TriangleStrip);
			var inner = radius - width;
			for(int i = 0; i < numpts; i++) {
				var theta = i * 2 * Math.PI / numpts;
				var x = (float)Math.Cos(theta);
				var y = (float)Math.Sin(theta);

				AddVertex(new Vector3(pos.X + x * inner, pos.Y + y * inner, 0), c);
				AddVertex(new Vector3(pos.X + x * radius, pos.Y + y * radius, 0), c);
			}
			AddVertex(new Vector3(pos.X + inner, pos.Y, 0), c);
			AddVertex(new Vector3(pos.X + radius, pos.Y, 0), c);
			End();
		}
		#endregion

		#region Arc
		public void Arc(Vector2 c, double startangle, double endangle, Vector3 pos, int radius, int numpts) {
			// Angles are in degrees, and an end below the start wraps by 360, so 350 to 10 becomes
			// 350 to 370 and spans 20 degrees.
			if(startangle == endangle) return;
			if(endangle < startangle) endangle += 360;
			startangle *= Math.PI / 180;
			endangle *= Math.PI / 180;
			// Adding 270 degrees puts angle 0 toward negative y, the top under this projection.
			startangle += Math.PI * .5 + Math.PI;
			endangle += Math.PI * .5 + Math.PI;

			Begin(PrimitiveType.TriangleFan);
			AddVertex(pos, c);
			// Each step is one numpts-th of a full turn, and the exact end point is added after
			// the loop, so the last step may be shorter.
			for(double theta = startangle; theta < endangle; theta += 2 * Math.PI / numpts)
				AddVertex(new Vector3(pos.X + (float)(radius * Math.Cos(theta)), pos.Y + (float)(radius * Math.Sin(theta)), 0), c);
			AddVertex(new Vector3(pos.X + (float)(radius * Math.Cos(endangle)), pos.Y + (float)(radius * Math.Sin(endangle)), 0), c);

			End();
		}

		/// <summary>
		/// Band form of the arc above: the same angle handling, with inner and outer points
		/// alternating along a strip.
		/// </summary>
		public void Arc(Vector2 c, double startangle, double endangle, Vector3 pos, int radius, int numpts, int width) {
			if(width <= 0) return;
			if(startangle == endangle) return;
			if(endangle < startangle) endangle += 360;
			startangle *= Math.PI / 180;
			endangle *= Math.PI / 180;
			startangle += Math.PI * .5 + Math.PI;
			endangle += Math.PI * .5 + Math.PI;

			Begin(PrimitiveType.TriangleStrip);
			var inner = radius - width;
			float x, y;
			for(double theta = startangle; theta < endangle; theta += 2 * Math.PI / numpts) {
				x = (float)Math.Cos(theta);
				y = (float)Math.Sin(theta);

				AddVertex(new Vector3(pos.X + x * inner, pos.Y + y * inner, 0), c);
				AddVertex(new Vector3(pos.X + x * radius, pos.Y + y * radius, 0), c);
			}

			x = (float)Math.Cos(endangle);
			y = (float)Math.Sin(endangle);
			AddVertex(new Vector3(pos.X + x * inner, pos.Y + y * inner, 0), c);
			AddVertex(new Vector3(pos.X + x * radius, pos.Y + y * radius, 0), c);

			End();
		}
		#endregion

		#region Rectangle
		public void Rect(Vector2 c, Rectangle r) {
			Begin(PrimitiveType.TriangleStrip);
			// The order top-left, top-right, bottom-left, bottom-right gives two triangles
			// covering the rectangle.
			AddVertex(new Vector3(r.X, r.Y, 0), c);
			AddVertex(new Vector3(r.Right, r.Y, 0), c);
			AddVertex(new Vector3(r.X, r.Bottom, 0), c);
			AddVertex(new Vector3(r.Right, r.Bottom, 0), c);
			End();
		}
		public void Rect(Vector2 c, Rectangle r, int width) {
			if(width <= 0) return;
			// Corners are inset by width. The strip pairs each inner corner with its outer one,
			// going top-left, top-right, bottom-right, bottom-left, and then repeats the first
			// pair: 10 vertices and 8 triangles.
			int innerx = r.X + width, innery = r.Y + width, x2 = r.Right - width, y2 = r.Bottom - width;
			Begin(PrimitiveType.TriangleStrip);
			AddVertex(new Vector3(innerx, innery, 0), c);
			AddVertex(new Vector3(r.X, r.Y, 0), c);
			AddVertex(new Vector3(x2, innery, 0), c);
			AddVertex(new Vector3(r.Right, r.Y, 0), c);
			AddVertex(new Vector3(x2, y2, 0), c);
			AddVertex(new Vector3(r.Right, r.Bottom, 0), c);
			AddVertex(new Vector3(innerx, y2, 0), c);
			AddVertex(new Vector3(r.X, r.Bottom, 0), c);
			AddVertex(new Vector3(innerx, innery, 0), c);
			AddVertex(new Vector3(r.X, r.Y, 0), c);
			End();
		}
		#endregion

		#region Quadrilateral
		/// <summary>
		/// Triangles p1-p2-p3 and p2-p3-p4, the same corner layout as AddQuad.
		/// </summary>
		public void Quad(Vector2 c, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4) {
			Begin(PrimitiveType.TriangleStrip);
			AddVertex(p1, c);
			AddVertex(p2, c);
			AddVertex(p3, c);
			AddVertex(p4, c);
			End();
		}
		#endregion

		#region Swirls
		/// <summary>
		/// A fan whose centre has distortion (0.5, 0.5) at full opacity and whose rim is
		/// transparent. Each rim coordinate lies on a radius-0.5 circle around the centre, rotated
		/// by offset radians and scaled by dir, so a negative dir reverses it. With dir 1 and
		/// offset 0, angle 0 gets (1, 0.5).
		/// </summary>
		public void Swirl(Vector3 pos, double offset, float dir, int radius, int numpts) {
			Begin(PrimitiveType.TriangleFan);

			AddVertex(pos, new Vector2(0.5f), 255);
			for(int i = 0; i < numpts; i++) {
				double theta = i * 2 * Math.PI / numpts;
				AddVertex(new Vector3(pos.X + (float)(radius * Math.Cos(theta)), pos.Y + (float)(radius * Math.Sin(theta)), 0f), 
					new Vector2(dir * ((float)Math.Cos(theta + offset)) / 2f + 0.5f, dir * ((float)Math.Sin(theta + offset)) / 2f + 0.5f), 0);
			}
			AddVertex(new Vector3(pos.X + radius, pos.Y, 0), new Vector2(dir*((float)Math.Cos(offset)) / 2f + 0.5f, dir*((float)Math.Sin(offset)) / 2f + 0.5f), 0);

			End();
		}

		/// <summary>
		/// Draws the same disc as separate triangles, so each triangle's centre vertex carries its
		/// own texture coordinate; the x of every coordinate is scaled by DISTXFACT.
		/// </summary>
		public void FadeSwirl(Vector3 pos, double offset, float dir, int radius, int numpts) {
			Begin(PrimitiveType.TriangleList);

			int i = 1;
			double theta = 0;
			double dtheta = 2 * Math.PI / numpts;
			var lastv = new Vector3(pos.X + radius, pos.Y, 0);
			// The angle-0 rim vertex takes its coordinate from offset minus one step, and lastdp1
			// keeps it for the closing vertex.
			var lastdp = new Vector2(DISTXFACT * ((float)Math.Cos((offset - dtheta))*dir) / 2f + 0.5f, dir * ((float)Math.Sin((offset - dtheta)) / 2f) + 0.5f);
			var lastdp1 = lastdp;
			AddVertex(pos, lastdp);
			AddVertex(lastv, lastdp, 0);

			// Each step ends the open triangle with the new rim vertex, then opens the next with
			// the centre and that vertex again. Triangle i is centre, rim i-1, rim i, with the
			// opaque centre using rim i-1's coordinate, for 3*numpts vertices in all.
			for(; i < numpts; i++) {
				theta += dtheta;
				lastv.X = pos.X + (float)(radius * Math.Cos(theta));
				lastv.Y = pos.Y + (float)(radius * Math.Sin(theta));
				lastdp.X = DISTXFACT * ((float)Math.Cos(theta + offset)*dir) / 2f + 0.5f;
				lastdp.Y = dir * (float)(Math.Sin(theta + offset)) / 2f + 0.5f;
				AddVertex(lastv, lastdp, 0);
				AddVertex(pos, lastdp);
				AddVertex(lastv, lastdp, 0);
			}
			// Closes the last triangle back at angle 0.
			AddVertex(new Vector3(pos.X + radius, pos.Y, 0), lastdp1, 0);

			End();
		}
		#endregion

		#endregion
	}
}
