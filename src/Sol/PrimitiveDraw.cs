using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Sol
{
	/// <summary>
	/// Immediate-mode 2D drawing: Begin, AddVertex and End collect vertices into one 600-slot
	/// buffer and draw it when it is full, carrying shared vertices over so strips and fans
	/// continue unbroken across draws.
	/// </summary>
	public class PrimitiveDraw : IDisposable
	{
		/// <summary>
		/// 600 divides by 2 and by 3, so line and triangle lists fill the buffer exactly, and strip
		/// splits draw an even 598 triangles, which keeps the winding the same.
		/// </summary>
		private const int bsize = 600;
		private int pos;
            
		private VertexDeclaration vdec, vdectex;
		private BasicEffect beffect, beffecttex;
		private VertexPositionColor[] vdata = new VertexPositionColor[bsize];
		private VertexPositionColorTexture[] vdatatex;
		private GraphicsDevice device;
		private PrimitiveType ptype;
		private bool isDisposed;
		public Matrix world = Matrix.Identity;
      public bool miterclosed;
      public Vector2 oldpos, oldpos2, miterpos;
      public float oldwidth, oldwidth2;
		#region IDisposable Members
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing && !isDisposed)
			{
				if (vdec != null)
				{
					vdec.Dispose();
				}
				if (beffect != null)
				{
					beffect.Dispose();
				}

                if (vdectex != null)
                {
                    vdectex.Dispose();
                }
                if (beffecttex != null)
                {
                    beffecttex.Dispose();
                }

				isDisposed = true;
			}
		}
		#endregion

		public PrimitiveDraw(GraphicsDevice graphicsDevice)
		{
			device = graphicsDevice;
			vdec = new VertexDeclaration(device, VertexPositionColor.VertexElements);
			vdectex = new VertexDeclaration(device, VertexPositionColorTexture.VertexElements);
            // The four textured vertices are reused by every TexturedQuad call; only position and
            // texture coordinate change.
            vdatatex = new VertexPositionColorTexture[] { new VertexPositionColorTexture(), new VertexPositionColorTexture(), new VertexPositionColorTexture(), new VertexPositionColorTexture() };

            // Vertex colour multiplies the texture, so white leaves the texture colours unchanged.
            vdatatex[0].Color = vdatatex[1].Color = vdatatex[2].Color = vdatatex[3].Color = Color.White;

			beffect = new BasicEffect(device, null);
			beffect.VertexColorEnabled = true;
			// Pixel coordinates with the origin at the top left and y growing downward, using the
			// viewport size at construction; a later resize is not picked up.
			beffect.Projection = Matrix.CreateOrthographicOffCenter(0, device.Viewport.Width, device.Viewport.Height, 0, 0, 1);

            beffecttex = new BasicEffect(device, null);
            beffecttex.LightingEnabled = false;
            beffecttex.TextureEnabled = true;
            beffecttex.VertexColorEnabled = true;
            beffecttex.Projection = Matrix.CreateOrthographicOffCenter(0, device.Viewport.Width, device.Viewport.Height, 0, 0, 1);
		}

		public void Begin(PrimitiveType primitiveType)
		{
			ptype = primitiveType;
			device.VertexDeclaration = vdec;
			beffect.Begin();
			beffect.CurrentTechnique.Passes[0].Begin();
		}

		public void AddVertex(Vector3 vertex, Color color)
		{
			FlushIfNecessary();
			// World is applied on the CPU as each vertex is added, so changing it mid-batch
			// affects only the vertices that follow.
			Vector3.Transform(ref vertex, ref world, out vdata[pos].Position);
			vdata[pos].Color = color;
			pos++;
		}

		public void End()
		{
			Flush();
			beffect.CurrentTechnique.Passes[0].End();
			beffect.End();
		}

		/// <summary>
		/// Runs before each write, so pos stays below 600 while a slot is written.
		/// </summary>
		private void FlushIfNecessary()
		{
			switch (ptype)
			{
				case PrimitiveType.PointList:
					if (pos >= bsize)
					{
						Flush(); return;
					}
					break;
				case PrimitiveType.LineList:
					// A flush happens only at the start of a line pair, so a pair is never split;
					// with 600 slots this happens at pos 600.
					if (pos % 2 == 0 && pos + 1 >= bsize)
					{
						Flush(); return;
					}
					break;
				case PrimitiveType.TriangleList:
					if (pos % 3 == 0 && pos + 2 >= bsize)
					{
						Flush(); return;
					}
					break;
				case PrimitiveType.LineStrip:
					if (pos >= bsize)
					{
						// Line strips keep one shared vertex across the split, triangle strips
						// keep two.
						SplitStrip(1); return;
					}
					break;
				case PrimitiveType.TriangleStrip:
					if (pos >= bsize)
					{
						SplitStrip(2); return;
					}
					break;
				case PrimitiveType.TriangleFan:
					if (pos >= bsize)
					{
						SplitFan(); return;
					}
					break;
			}

		}

		private void Flush()
		{
			if (pos == 0)
				return;
			// Converts vertices to primitives, e.g. 600 in a triangle list gives 200 triangles and
			// 600 in a strip gives 598.
			int pcount = pos;

			switch (ptype)
			{
				case PrimitiveType.LineList:
					pcount /= 2;
					break;
				case PrimitiveType.TriangleList:
					pcount /= 3;
					break;
				case PrimitiveType.LineStrip:
					pcount--;
					break;
				case PrimitiveType.TriangleStrip:
				case PrimitiveType.TriangleFan:
					pcount -= 2;
					break;
			}
			// Skipped when the vertices do not make one whole primitive, e.g. a triangle strip
			// with only 2.
			if (pcount != 0)
				device.DrawUserPrimitives<VertexPositionColor>(ptype, vdata, 0, pcount);
			pos = 0;
		}

		private void SplitStrip(int shared)
		{
			device.DrawUserPrimitives<VertexPositionColor>(ptype, vdata, 0, pos - shared);

            // Moves the last vertex (line strip) or the last two (triangle strip) to the front, so
            // the next draw carries on from them.
            vdata[0].Position = vdata[pos - shared].Position;
            vdata[0].Color = vdata[pos - shared].Color;
            if (ptype == PrimitiveType.TriangleStrip)
            {
                vdata[1].Position = vdata[pos - 1].Position;
                vdata[1].Color = vdata[pos - 1].Color;
            }

			pos = shared;
		}

		private void SplitFan()
		{
			if (pos == 0)
				return;
			device.DrawUserPrimitives<VertexPositionColor>(ptype, vdata, 0, pos - 2);
			// Slot 0 still holds the hub; the last rim vertex goes to slot 1, so the next triangle
			// joins the one just drawn.
			vdata[1].Position = vdata[pos - 1].Position;
			vdata[1].Color = vdata[pos - 1].Color;
			pos = 2;
		}

		//------------------------- LINES ---------------------
		public void Circle(Color c, Vector3 pos, float radius, int numpts)
		{
			// Centre, numpts rim points, and then the angle-0 point again to close the fan, so
			// numpts triangles are drawn.
			Begin(PrimitiveType.TriangleFan);
			AddVertex(pos, c);
			#region Calculate Vertexes
			double delta = 2 * Math.PI / numpts;
			for (int i = 0; i < numpts; i++)
			{
				double angle = i * delta;
				AddVertex(new Vector3(pos.X + (float)(radius * Math.Cos(angle)), pos.Y + (float)(radius * Math.Sin(angle)), 0), c);
			}
			AddVertex(new Vector3(pos.X + radius, pos.Y, 0), c);
			#endregion
			End();
		}

      public void Circle(Color c1, Color c2, Vector3 pos, float radius, int numpts)
      {
         Begin(PrimitiveType.TriangleFan);
         AddVertex(pos, c1);
         #region Calculate Vertexes
         double delta = 2 * Math.PI / numpts;
         for (int i = 0; i < numpts; i++)
         {
            double angle = i * delta;
            AddVertex(new Vector3(pos.X + (float)(radius * Math.Cos(angle)), pos.Y + (float)(radius * Math.Sin(angle)), 0), c2);
         }
         AddVertex(new Vector3(pos.X + radius, pos.Y, 0), c2);
         #endregion
         End();
      }

        /// <summary>
        /// Ring from radius-width to radius, built as inner/outer pairs, with the angle-0 pair
        /// repeated to close it.
        /// </summary>
        public void Circle(Color c, Vector3 pos, float radius, int numpts, int width)
        {
            if (width <= 0)
                return;
            Begin(PrimitiveType.TriangleStrip);


			int i;
			float cos, sin;
			float dx = radius - width;
			double angle;
			double delta = 2 * Math.PI / numpts;
	        for (i = 0; i < numpts; i++)
	        {
				angle = i * delta;

				cos = (float)Math.Cos(angle);
				sin = (float)Math.Sin(angle);
					
				AddVertex(new Vector3(pos.X + cos * dx, pos.Y + sin * dx, 0), c);
				AddVertex(new Vector3(pos.X + cos * radius, pos.Y + sin * radius, 0), c);

	        }

            AddVertex(new Vector3(pos.X + dx, pos.Y, 0), c);
            AddVertex(new Vector3(pos.X + radius, pos.Y, 0), c);

            End();
        }

		/// <summary>
		/// Each ray covers pi/numrays radians and is followed by a gap of the same size, so numrays
		/// rays fill alternate slices of one full turn; startangle is in radians.
		/// </summary>
		public void SunCircle(Color c, double startangle, Vector3 pos, float radius, int numrays)
		{
			Begin(PrimitiveType.TriangleList);

			double angle = startangle;
			double delta = Math.PI / numrays;

			for (int i = 0; i < numrays; i++)
			{
				AddVertex(pos, c);
				AddVertex(new Vector3(pos.X + (float)(radius * Math.Cos(angle)), pos.Y + (float)(radius * Math.Sin(angle)), 0), c);
				angle += delta;
				AddVertex(new Vector3(pos.X + (float)(radius * Math.Cos(angle)), pos.Y + (float)(radius * Math.Sin(angle)), 0), c);
				angle += delta;
			}

			End();
		}

        /// <summary>
        /// Angles are in degrees with 0 at the top, turning clockwise on screen; an end before the
        /// start wraps round, e.g. 350 to 10 gives a 20-degree arc.
        /// </summary>
        public void Arc(Color c, double startangle, double endangle, Vector3 pos, int radius, int numpts)
        {
			if (startangle == endangle)
				return;

			#region Convert to Radians
			if (endangle < startangle)
				endangle += 360;
			startangle = startangle * Math.PI / 180 + Math.PI * 1.5;
			endangle = endangle * Math.PI / 180 + Math.PI * 1.5;
			#endregion
			
            Begin(PrimitiveType.TriangleFan);
		    AddVertex(pos, c);
            #region Do Arc
			double angle = startangle;
            double delta = 2 * Math.PI / numpts;
            while (angle < endangle)
            {
                AddVertex(new Vector3(pos.X + (float)(radius * Math.Cos(angle)), pos.Y + (float)(radius * Math.Sin(angle)), 0), c);
                angle += delta;
            }
            // Added after the loop so the arc ends exactly at endangle even when the step does not
            // land on it.
            AddVertex(new Vector3(pos.X + (float)(radius * Math.Cos(endangle)), pos.Y + (float)(radius * Math.Sin(endangle)), 0), c);
            #endregion
            End();
        }

		public void Arc(Color c, double startangle, double endangle, Vector3 pos, int radius, int numpts, int width)
		{
			if (width <= 0)
				return;

			if (startangle == endangle)
				return;

			#region Convert to Radians
			if (endangle < startangle)
				endangle += 360;
			startangle = startangle * Math.PI / 180 + Math.PI * 1.5;
			endangle = endangle * Math.PI / 180 + Math.PI * 1.5;
			#endregion

			Begin(PrimitiveType.TriangleStrip);
			#region Do Arc
			int dx = radius - width;
			float cos, sin;
			double angle = startangle;
			double delta = 2 * Math.PI / numpts;
			while (angle < endangle)
			{
				cos = (float)Math.Cos(angle);
				sin = (float)Math.Sin(angle);

				AddVertex(new Vector3(pos.X + cos * dx, pos.Y + sin * dx, 0), c);
				AddVertex(new Vector3(pos.X + cos * radius, pos.Y + sin * radius, 0), c);

				angle += delta;
			}

			cos = (float)Math.Cos(endangle);
			sin = (float)Math.Sin(endangle);


			AddVertex(new Vector3(pos.X + cos * dx, pos.Y + sin * dx, 0), c);
			AddVertex(new Vector3(pos.X + cos * radius, pos.Y + sin * radius, 0), c);
			#endregion
			End();
		}

        public void Rect(Color c, Rectangle r)
        {
            Begin(PrimitiveType.TriangleStrip);
            AddVertex(new Vector3(r.X, r.Y, 0), c);
            AddVertex(new Vector3(r.Right, r.Y, 0), c);
            AddVertex(new Vector3(r.X, r.Bottom, 0), c);
            AddVertex(new Vector3(r.Right, r.Bottom, 0), c);
            End();
        }


        /// <summary>
        /// Outline built from inner/outer corner pairs taken around the rectangle and back to the
        /// first pair: 10 vertices, 8 triangles.
        /// </summary>
        public void Rect(Color c, Rectangle r, int width)
        {
            if (width <= 0)
                return;
            int dx = r.X + width;
            int dy = r.Y + width;
            int dw = (r.Right - width);
            int dh = (r.Bottom - width);

            Begin(PrimitiveType.TriangleStrip);
            AddVertex(new Vector3(dx, dy, 0), c);
            AddVertex(new Vector3(r.X, r.Y, 0), c);
            
            AddVertex(new Vector3(dw, dy, 0), c);
            AddVertex(new Vector3(r.Right, r.Y, 0), c);
            
            AddVertex(new Vector3(dw, dh, 0), c);
            AddVertex(new Vector3(r.Right, r.Bottom, 0), c);

            AddVertex(new Vector3(dx, dh, 0), c);
            AddVertex(new Vector3(r.X, r.Bottom, 0), c);

            AddVertex(new Vector3(dx, dy, 0), c);
            AddVertex(new Vector3(r.X, r.Y, 0), c);
            End();
        }


          /// <summary>
          /// Strip order: p1-p2 and p3-p4 are opposite edges, giving the triangles p1,p2,p3 and
          /// p2,p3,p4.
          /// </summary>
          public void Quad(Color c, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4)
        {
           Begin(PrimitiveType.TriangleStrip);
           AddVertex(p1, c);
           AddVertex(p2, c);
           AddVertex(p3, c);
           AddVertex(p4, c);
           End();
        }


          public void TexturedQuad(Texture2D tex, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, Vector2 t1, Vector2 t2, Vector2 t3, Vector2 t4, Color tint)
          {
              vdatatex[0].Color = vdatatex[1].Color = vdatatex[2].Color = vdatatex[3].Color = tint;
             TexturedQuad(tex, p1, p2, p3, p4, t1, t2, t3, t4);
             // White is restored so later untinted calls are not tinted.
             vdatatex[0].Color = vdatatex[1].Color = vdatatex[2].Color = vdatatex[3].Color = Color.White;
          }

       /// <summary>
       /// Draws at once with its own effect, outside the vertex buffer; world is not applied to
       /// these positions.
       /// </summary>
       public void TexturedQuad(Texture2D tex, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, Vector2 t1, Vector2 t2, Vector2 t3, Vector2 t4)
        {
           device.VertexDeclaration = vdectex;
           beffecttex.Texture = tex;
           beffecttex.Begin();
           beffecttex.CurrentTechnique.Passes[0].Begin();
           vdatatex[0].Position = p1; vdatatex[0].TextureCoordinate = t1;
           vdatatex[1].Position = p2; vdatatex[1].TextureCoordinate = t2;
           vdatatex[2].Position = p3; vdatatex[2].TextureCoordinate = t3;
           vdatatex[3].Position = p4; vdatatex[3].TextureCoordinate = t4;

           device.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip, vdatatex, 0, 2);
           beffecttex.CurrentTechnique.Passes[0].End();
           beffecttex.End();
        }

       public class RibbonVx {
          public Vector3 vertex;
          public Color color;
          public int width;

          public RibbonVx(Vector3 vertex, Color color, int width)
          {
             // Halved because the ribbon is offset by this amount to each side; integer division
             // rounds an odd width down, e.g. 5 gives 2 per side.
             this.vertex = vertex; this.color = color; this.width = width / 2;
          }
       }

       /// <summary>
       /// Needs at least two points. Inner points are offset along the sum of the unit directions
       /// in and out, and that offset is not lengthened at bends.
       /// </summary>
       public void Ribbon(params RibbonVx[] data) {
          int n = data.Length - 1;
          if (n <= 0)
             return;

          CullMode cm = device.RenderState.CullMode;
          // The two sides swap as the ribbon turns, which flips triangle winding, so culling is
          // off for every draw of the ribbon, including flushes of a full buffer, and restored
          // afterwards.
          device.RenderState.CullMode = CullMode.None;
          Begin(PrimitiveType.TriangleStrip);

          Vector3 last = data[0].vertex, last2;
          Vector3 ortho = Vector3.Normalize(data[1].vertex - last);
          AddVertex(last + data[0].width * new Vector3(-ortho.Y, ortho.X, ortho.Z), data[0].color);
          AddVertex(last + data[0].width * new Vector3(ortho.Y, -ortho.X, ortho.Z), data[0].color);

          int i;

          for (i = 1; i < n; ++i)
          {
             last2 = data[i].vertex;
             ortho = Vector3.Normalize(Vector3.Normalize(data[i + 1].vertex - last2) + Vector3.Normalize(last2 - last));
             AddVertex(last2 + data[i].width * new Vector3(-ortho.Y, ortho.X, ortho.Z), data[i].color);
             AddVertex(last2 + data[i].width * new Vector3(ortho.Y, -ortho.X, ortho.Z), data[i].color);
             last = last2;
          }

          ortho = Vector3.Normalize(data[n].vertex - last);
          last = data[n].vertex;
          AddVertex(last + data[n].width * new Vector3(-ortho.Y, ortho.X, ortho.Z), data[n].color);
          AddVertex(last + data[n].width * new Vector3(ortho.Y, -ortho.X, ortho.Z), data[n].color);

          End();
          device.RenderState.CullMode = cm;
       }

       /// <summary>
       /// Miter vertices are written straight into the buffer without flushing, so all points plus
       /// the closing pair must fit in 600 vertices (2 per point).
       /// </summary>
       public void BeginMiter()
       {
          ptype = PrimitiveType.TriangleStrip;
          device.VertexDeclaration = vdec;
          beffect.Begin();
          beffect.CurrentTechnique.Passes[0].Begin();

          miterclosed = false;
       }

		//Close miter is used when you need to close the "gap" between the first and last miters
		//ex. last posn/width added to miter result in 2 calls, first to AddMiter as usual, and then CloseMiter
       public void CloseMiter(Vector2 lastposn, float width)
       {
          // The first corner is mitred against this point only if this call comes before the
          // second AddMiter.
          oldpos2 = lastposn;
          oldwidth2 = width;
          miterclosed = true;
       }

       public void AddMiter(Vector2 posn, float width, Color c)
       {
          AddMiter(posn, width, c, c);
       }

       /// <summary>
       /// Each point writes itself and an offset slot; the previous point's offset slot is only
       /// solved now, once the outgoing direction is known.
       /// </summary>
       public void AddMiter(Vector2 posn, float width, Color c1, Color c2)
       {
          vdata[pos].Color = c1;
          vdata[pos + 1].Color = c2;
          vdata[pos].Position = Vector3.Transform(new Vector3(posn, 0), world);
          if (pos > 0)
          {
             if(pos == 2 && !miterclosed)
             {
                // The first point has no incoming segment, so it gets a plain perpendicular
                // offset.
                vdata[1].Position = Vector3.Transform(new Vector3(oldpos + oldwidth * Vector2.Normalize(Vector2P.LeftNormal(posn - oldpos)), 0), world);
             }
             else
            {
                Vector2 direction1 = oldpos - oldpos2;
                Vector2 connectionpoint1 = oldpos2 + oldwidth2 * Vector2.Normalize(Vector2P.LeftNormal(direction1));
                Vector2 direction2 = posn - oldpos;
                Vector2 connectionpoint2 = oldpos + oldwidth * Vector2.Normalize(Vector2P.LeftNormal(direction2));
                float denominator = Vector2.Dot(direction1, Vector2P.LeftNormal(direction2));
                // A zero denominator cannot be divided by, so the plain offset point of the new
                // segment is used.
                if (denominator.Equals(0))
                {
                   vdata[pos - 1].Position = Vector3.Transform(new Vector3(connectionpoint2, 0), world);
                }
                else{
                   // Places the shared offset vertex where the offset edges of both segments meet.
                   vdata[pos - 1].Position = Vector3.Transform(new Vector3(connectionpoint1 + 
                      (Vector2.Dot(direction2, Vector2P.LeftNormal(connectionpoint1 - connectionpoint2)) / denominator) * direction1, 0), world);
                }
             }
             oldpos2 = oldpos;
             oldwidth2 = oldwidth;
          }
          else
          {
             miterpos = posn;
          }
          oldpos = posn;
          oldwidth = width;
          pos += 2;
       }
       public void EndMiter()
       {
          if (miterclosed)
          {
             Vector2 direction1 = oldpos - oldpos2;
             Vector2 connectionpoint1 = oldpos2 + oldwidth2 * Vector2.Normalize(Vector2P.LeftNormal(direction1));
             Vector2 direction2 = miterpos - oldpos;
             Vector2 connectionpoint2 = oldpos + oldwidth * Vector2.Normalize(Vector2P.LeftNormal(direction2));
             float denominator = Vector2.Dot(direction1, Vector2P.LeftNormal(direction2));
             if (denominator.Equals(0))
             {
                vdata[pos - 1].Position = Vector3.Transform(new Vector3(connectionpoint2, 0), world);
             }
             else
             {
                vdata[pos - 1].Position = Vector3.Transform(new Vector3(connectionpoint1 + 
                   (Vector2.Dot(direction2, Vector2P.LeftNormal(connectionpoint1 - connectionpoint2)) / denominator) * direction1, 0), world);
             }
             // Repeats the first pair so the strip ends where it began.
             vdata[pos] = vdata[0];
             vdata[pos + 1] = vdata[1];
             pos += 2;
          }
          else
          {
             vdata[pos - 1].Position = Vector3.Transform(new Vector3(oldpos + oldwidth * Vector2.Normalize(Vector2P.LeftNormal(oldpos - oldpos2)), 0), world);
          }
          // At least two points are needed to make a triangle.
          if (pos > 2)
          {
             device.DrawUserPrimitives<VertexPositionColor>(ptype, vdata, 0, pos - 2);
          }
          pos = 0;
          beffect.CurrentTechnique.Passes[0].End();
          beffect.End();
       }

		// Quads
		#region quads
         public void BeginQuads()
        {
            Begin(PrimitiveType.TriangleList);
        }

        /// <summary>
        /// Six vertices per quad, so a full buffer holds 100 quads; a quad may still be split
        /// across two draws, between its triangles.
        /// </summary>
        public void AddQuad(Color c, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4)
        {
            AddVertex(p1, c);
            AddVertex(p2, c);
            AddVertex(p3, c);
            AddVertex(p3, c);
            AddVertex(p2, c);
            AddVertex(p4, c);
        }
        public void EndQuads()
        {
            End();
        }
		#endregion
		#region polygons
		/// <summary>
		/// The first vertex added is the hub; every later vertex adds one triangle, and flushes
		/// keep the hub.
		/// </summary>
		public void BeginPolygon()
		{
			Begin(PrimitiveType.TriangleFan);
		}

		public void EndPolygon()
		{
			End();
		}
		#endregion
	}
}
