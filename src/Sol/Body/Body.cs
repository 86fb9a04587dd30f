using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Sol.Body
{


	//The interface for representing a Hierarchical Circle within the game
	public class CircleHL
	{
		//support for transformations
		public const float r2Pi = 0.5f/MathHelper.Pi;
		public Circle shape;
		public Vector2 pos;
		public float rot;
		public float scale;
		public Matrix local;
		public Matrix world;

		//UQS Quaternions
		//used for 3D rotation, currently not implemented
		public Quaternion lrot;
		public Quaternion wrot;

		//gets the position as a combination of the shape and world matricies			
		public Vector2 Position
		{
			// The centre is transformed by world, so this is only correct after Transform or
			// UpdateLocal has run.
			get { return Vector2.Transform(shape.cpt,world); }
		}

		//gets the radius of this circle, post-scale
		public float Radius
		{
			// Only this node's scale is applied; scales inherited from parents are not part of the
			// radius.
			get { return shape.r*scale; }
		}

		//update the local matricies
		//calling this causes the entire tree structure to update from this point onward
		public void UpdateLocal()
		{
			// Scale, then rotate, then translate: in row-vector order the circle scales about its
			// own origin before being placed at pos.
			local = world = 
				Matrix.CreateScale(scale) * 
				Matrix.CreateRotationZ(rot) * 
				Matrix.CreateTranslation(pos.X, pos.Y, 0);
			lrot = wrot = Quaternion.CreateFromYawPitchRoll(0,0,rot);
		}
		
		//transforms this shape into its parent's space
		public void Transform(Matrix parent, Quaternion prot)
		{
			// Parent goes on the right, so the local transform applies first. The parent's world
			// must already be current.
			world = local*parent;
			wrot = lrot*prot;
		}
		
		/// Creates a new hierarchical interface around a body
		/// @param body the body
		/// @param position the starting position of the body within the tree structure
		public CircleHL(Circle body, Vector2 position)
		{
			shape = body;
			pos = position;
			rot = 0;
			scale = 1;
			UpdateLocal();
		}

		//Determines if another convex body is colliding with this circle
		//return value is the minimum amount of motion the shapes must travel until becoming separated
		public Vector2? Collide(ConvexHL hit)
		{
			int n;	float x, best,side;
			Vector2 normal,size, n0,now,ans;
			best = float.MaxValue;
			ans = Vector2.UnitX;
			Vector2 lb = Position;
			Vector2 ub = hit.Position;
			Vector2 start = lb - ub;
			for(n=0; n < hit.shape.n; n++)
			{
				normal = hit.Axis(n);
				// Projecting the centre offset onto the axis gives the distance along it; when the
				// centres line up on the axis the projection is zero and the axis itself is used
				// as the direction.
				n0 = Vector2P.Project(ub - lb, normal);
				x = n0.Length();
				if(n0.X != 0 || n0.Y != 0)
					n0.Normalize();
				else
					n0 = normal;
				// Separation along this axis is the convex extent toward the circle plus the
				// radius minus the centre distance; zero or less means a gap, so there is no
				// overlap.
				side = hit.ProjLen(-n0) + Radius - x;
				if(side <= 0)
					return null;
				// Only axes facing from the convex toward the circle are kept as push directions,
				// so the result never pulls the circle through the shape.
				if(side < best && Vector2.Dot(normal, start) > 0)
				{
					best = side;
					ans = normal;
				}
			}
			// The last axis runs from the closest point of the convex to the circle centre, which
			// catches corner contacts that the face normals miss. If the centre lies on the
			// closest point, the normalized vector is not finite.
			n0 = Vector2.Normalize(lb - hit.ClosestPt(lb));
			Vector2 lbv = hit.MaxProjPt(n0), hbv = hit.MaxProjPt(-n0);
			x = Vector2P.Project(hbv - lb,n0).Length();
			// Overlap on the corner axis is the radius plus the convex width along n0 minus the
			// distance from the far vertex to the centre.
			side = Radius + Vector2P.Project(lbv - hbv,n0).Length() - x;
			if(side <= 0)
				return null;
			// The smaller of the face overlap and the corner overlap is returned, scaled onto its
			// unit axis.
			if(side < best)
				return side*n0;
			else
				return best*ans;
		}
		
		//Determines if another circle body is colliding with this circle
		//return value is the minimum amount of motion the shapes must travel until becoming separated
		public Vector2? Collide(CircleHL hit)
		{
			Vector2 v = Position - hit.Position;
			float dist = Radius + hit.Radius - v.Length();
			if(dist <= 0)
				return null;
			// The push points from the other circle toward this one; coincident centres have no
			// such direction and give zero, as two convex shapes do.
			return v == Vector2.Zero ? Vector2.Zero : dist*Vector2.Normalize(v);
		}

        public bool Inside(Vector2 pt)
        {
            if ((Position - pt).Length() <= Radius)
                return true;
            return false;
        }

        public float Raycast(Vector2 pt, Vector2 dir)
        {
            Vector2 p = Position - pt;
            float radius = Radius;
            // With dir of unit length this solves |pt + t*dir - centre|^2 = r^2, with B being
            // twice the projection of the offset on dir. For example, p=(5,0), r=1 and dir=(1,0)
            // give B=10, C=24, det=4, so the first hit is at (10-2)/2 = 4.
            float B = 2 * Vector2.Dot(p, dir);
            float C = p.LengthSquared() - radius * radius;
            float det = B * B - 4 * C;
            if (det >= 0)
            {
                det = (float)Math.Sqrt(det);
                // The nearer root is used when it is non-negative; otherwise the far root covers a
                // ray starting inside the circle. A circle lying wholly behind the ray yields
                // float.MaxValue.
                if (det <= B)
                    return (B - det) / 2;
                else if (-det <= B)
                    return (B + det) / 2;
            }
            return float.MaxValue;

        }
	}

	//Collection class for groups of hierachical circles
	public class Rigid
	{
		public List<Rigid> children = new List<Rigid>();
		public List<CircleHL> circles = new List<CircleHL>();
		public List<ConvexHL> convexes = new List<ConvexHL>();


		public Vector2 pos;
		public float rot;
		public float scale;

		public Matrix local;
		public Matrix world;

		//UQS Quaternions
		public Quaternion lrot;
		public Quaternion wrot;

		//updates the local transformation
		public void UpdateLocal()
		{
			local = world = 
				Matrix.CreateScale(scale) * 
				Matrix.CreateRotationZ(rot) * 
				Matrix.CreateTranslation(pos.X, pos.Y, 0);
			lrot = wrot = Quaternion.CreateFromYawPitchRoll(0,0,rot);
		}

		//transforms this structure into its parent's space
		public void Transform(Matrix parent, Quaternion prot)
		{
			world = local*parent;
			wrot = lrot*prot;
		}

		//propogates changes in the transformation down the tree
		public void Regroup()
		{
			// Child trees are transformed before they recurse, so each level sees its parent's
			// fresh world matrix.
			foreach(Rigid body in children)
			{
				body.Transform(world, wrot);
				body.Regroup();
			}
			foreach(CircleHL body in circles)
				body.Transform(world, wrot);
			foreach(ConvexHL body in convexes)
				body.Transform(world, wrot);
		}

		//forces the entire tree hierarchy to be at this position
		public void SetHierarchy(ref Matrix world, ref Quaternion wrot)
		{
			// Only the direct circles and convex shapes are overwritten; child trees and this
			// node's own matrices are left unchanged.
			pos = Vector2.Zero;
			foreach(CircleHL body in circles)
			{
				body.world = world;
				body.wrot = wrot;
			}
			foreach(ConvexHL body in convexes)
			{
				body.world = world;
				body.wrot = wrot;
			}
		}

		//updates this tree
		public void Update()
		{
			// Local must be rebuilt before Regroup pushes world down the tree, or children inherit
			// the old frame.
			UpdateLocal();
			Regroup();
		}

		//Creates a new hierarchical interface around a body
		public Rigid(Vector2 position)
		{
			pos = position;
			rot = 0;
			scale = 1;
			UpdateLocal();
		}

		//Adds a new body with a controlling interface into the body collection
		public void AddBody(Circle body, Vector2 position)
		{
			circles.Add(new CircleHL(body, position));
		}

		//Adds a new convex body into the body collection
		public void AddBody(Convex body, Vector2 position)
		{
			convexes.Add(new ConvexHL(body,position));
		}

		//Adds a new hierarchical tree into the branch structure
		public void AddBody(Rigid body)
		{
			children.Add(body);
		}

		public Rectangle GetBBox()
		{
			return Rectangle.Empty;
		}

		//Determines if a point is contained within this structure
		public bool Inside(Vector2 pt)
		{
			foreach(CircleHL body in circles)
				if(body.Inside(pt))
					return true;
			foreach(ConvexHL body in convexes)
				if (body.Inside(pt))
					return true;
			foreach (Rigid body in children)
				if (body.Inside(pt))
					return true;
			return false;
		}

        //Calculates a raycast from point pt along directoin dir
        public float Raycast(Vector2 pt, Vector2 dir)
        {
            float max = float.MaxValue;
            foreach (CircleHL body in circles)
                max = Math.Min(max, body.Raycast(pt, dir));
            foreach (ConvexHL body in convexes)
                max = Math.Min(max, body.Raycast(pt, dir));
            foreach (Rigid body in children)
                max = Math.Min(max, body.Raycast(pt, dir));
            return max;
        }

		//checks if this body structure has impacted with another body structure
		public bool Hit(Rigid hit)
		{
			foreach(CircleHL circ in circles)
			{
				foreach(CircleHL circ2 in hit.circles)
					if(circ.Collide(circ2).HasValue)
						return true;
				foreach(ConvexHL conv in hit.convexes)
					if(circ.Collide(conv).HasValue)
						return true;
			}
			foreach(ConvexHL conv in convexes)
			{
				foreach(CircleHL circ in hit.circles)
					if (conv.Collide(circ).HasValue) 
						return true;
				foreach (ConvexHL conv2 in hit.convexes)
					if (conv.Collide(conv2).HasValue) 
						return true;
			}
			// Child trees on both sides are checked recursively, so any leaf pair overlapping
			// anywhere in either tree counts.
			foreach (Rigid body in hit.children)
				if (Hit(body))
					return true;
			foreach (Rigid body in children)
				if (body.Hit(hit))
					return true;
			return false;
		}

		//Returns the minimum 
		public Vector2? Collide(Rigid hit)
		{
			Vector2? ans = null;
			Vector2 v = Vector2.Zero;
			// Only this tree's leaves against hit's convex shapes are tested, and circles on the
			// hit side are ignored.
			foreach(CircleHL circ in circles)
				foreach(ConvexHL conv in hit.convexes)
					ResolveCollision(ref ans, ref v, circ.Collide(conv));
			foreach(ConvexHL conv in convexes)
				foreach(ConvexHL conv2 in hit.convexes)
					ResolveCollision(ref ans, ref v, conv.Collide(conv2));
			return ans;
		}
		public void Collide(Rigid hit, ref Vector2? hitamt, ref Vector2 hitdir)
		{
			foreach(CircleHL circ in circles)
				foreach(ConvexHL conv in hit.convexes)
					ResolveCollision(ref hitamt, ref hitdir, circ.Collide(conv));
			foreach(ConvexHL conv in convexes)
				foreach(ConvexHL conv2 in hit.convexes)
					ResolveCollision(ref hitamt, ref hitdir, conv.Collide(conv2));
		}


		//Adjusts a minimum-motion collision value with another, if another exists and is smaller in magnitude
		//Adjustment is an arbitrary position change instead
		public void ResolveCollision(ref Vector2? hitamt, ref Vector2 hitdir, Vector2? curhit)
		{
			if(curhit.HasValue)
			{
				// The first contact moves this body by the full push and records the direction
				// perpendicular to it. Later pushes add only the part given by InvProject along
				// that direction.
				if(!hitamt.HasValue)
				{
					hitamt = curhit;
					hitdir = Vector2P.LeftNormal(Vector2.Normalize(hitamt.Value));
					// pos changes and Update runs straight away, so each later pair is tested
					// against the body as already moved.
					pos += curhit.Value;
					Update();
				}
				else
				{
					hitamt += Vector2P.InvProject(curhit.Value, hitdir);
					pos += curhit.Value;
					Update();
				}
			}
		}

		//Finds the largest collision with another body structure and counts the collisions
		public void MaxHit(Rigid hit, ref Vector2? hitamt, ref int hitcount)
		{
			foreach(CircleHL circ in circles)
				foreach(ConvexHL conv in hit.convexes)
					ResolveMaxHit(ref hitamt, ref hitcount, circ.Collide(conv));
			foreach(ConvexHL conv in convexes)
				foreach(ConvexHL conv2 in hit.convexes)
					ResolveMaxHit(ref hitamt, ref hitcount,conv.Collide(conv2));
		}
		public void ResolveMaxHit(ref Vector2? hitamt, ref int hitcount, Vector2? curhit)
		{
			if(curhit.HasValue)
			{
				// A push replaces the stored one only when it is strictly longer; hitcount still
				// counts every contact.
				if(hitamt.HasValue &&  hitamt.Value.LengthSquared() >= curhit.Value.LengthSquared())
				{}
				else
				{
					hitamt = curhit;
					
				}
				hitcount++;
			}
		}

		//determines a body's collision with another that travels in direction backdir.
		//Backdir represents a backwards vector of the hit body's motion
		public Vector2? Collide(Rigid hit, Vector2 backdir)
		{
			Vector2? ans = null;
			float v = 0;
			foreach(CircleHL circ in circles)
			{
				foreach(CircleHL circ2 in hit.circles)
					ResolveCollision(ref ans, ref v, circ.Collide(circ2), backdir);
				foreach(ConvexHL conv in hit.convexes)
					ResolveCollision(ref ans, ref v , circ.Collide(conv), backdir);
			}
			foreach(ConvexHL conv in convexes)
			{
				foreach(CircleHL circ in hit.circles)
					ResolveCollision(ref ans, ref v, conv.Collide(circ), backdir);
				foreach(ConvexHL conv2 in hit.convexes)
					ResolveCollision(ref ans, ref v, conv.Collide(conv2), backdir);
			}
			return ans;
		}
		private void ResolveCollision(ref Vector2? hitamt, ref float maxbackdist,Vector2? curhit, Vector2 backdir)
		{
			if(curhit.HasValue)
			{
				if(!hitamt.HasValue)
				{
					hitamt = curhit;
					// The push is ranked by its length along backdir, and the full push of the
					// deepest hit is kept.
					maxbackdist = Vector2P.Project(curhit.Value,backdir).Length();
				}
				else
				{
					float x = Vector2P.Project(curhit.Value,backdir).Length();
					if (x > maxbackdist)
					{
						hitamt = curhit;
						maxbackdist = x;
					}
				}
			}
		}

		//draws this structure with the primitive drawer
		public void Draw(PrimitiveDraw pdraw)
		{
			foreach (Rigid body in children)
				body.Draw(pdraw);
			pdraw.Begin(PrimitiveType.LineStrip);
			pdraw.AddVertex(new Vector3(pos.X - 3, pos.Y - 3, 0), Color.White);
			pdraw.AddVertex(new Vector3(pos.X + 3, pos.Y - 3, 0), Color.White);
			pdraw.AddVertex(new Vector3(pos.X + 3, pos.Y + 3, 0), Color.White);
			pdraw.AddVertex(new Vector3(pos.X - 3, pos.Y + 3, 0), Color.White);
			pdraw.AddVertex(new Vector3(pos.X - 3, pos.Y - 3, 0), Color.White);
			pdraw.End();
			{
				int n,co,i;
				int count = circles.Count;
				int count2 = convexes.Count;
				for (n = 0; n < count; n++)
				{
					// Colours run red to green to blue across the index. An empty list never
					// enters the loop, so there is no division by zero.
					pdraw.Circle(new Color((count - n) / (float)count, 1 - 2 * Math.Abs(n - count / 2) / (float)count, n / (float)count),
						new Vector3(circles[n].Position, 0), (int)circles[n].Radius, (int)circles[n].Radius, 1);
				}
				for (n = 0; n < count2; n++)
				{
					co = convexes[n].shape.n;
					pdraw.Begin(PrimitiveType.LineStrip);
					for (i = 0; i < co; i++)
						pdraw.AddVertex(new Vector3(convexes[n].Vertex(i),0),
							new Color((co - i) / (float)co, 1 - 2 * Math.Abs(i - co / 2) / (float)co, i / (float)co));
					// Closes the outline back to the first vertex in red to mark where the winding
					// begins.
					pdraw.AddVertex(new Vector3(convexes[n].Vertex(0), 0), Color.Red);
					pdraw.End();
				}
			}
		}
		public void DrawSimple(PrimitiveDraw pdraw)
		{
			pdraw.Begin(PrimitiveType.LineStrip);
			pdraw.AddVertex(new Vector3(pos.X - 3, pos.Y - 3, 0), Color.White);
			pdraw.AddVertex(new Vector3(pos.X + 3, pos.Y - 3, 0), Color.White);
			pdraw.AddVertex(new Vector3(pos.X + 3, pos.Y + 3, 0), Color.White);
			pdraw.AddVertex(new Vector3(pos.X - 3, pos.Y + 3, 0), Color.White);
			pdraw.AddVertex(new Vector3(pos.X - 3, pos.Y - 3, 0), Color.White);
			pdraw.End();

			int n, b;
			int count = circles.Count;
			int count2 = convexes.Count;
			for (n = 0; n < count; n++)
			{
				pdraw.Circle(new Color((count - n) / (float)count, 1 - 2 * Math.Abs(n - count / 2) / (float)count, n / (float)count), 
					new Vector3(circles[n].pos, 0), (int)circles[n].Radius, 30, 1);
			}
			for(n = 0; n < count2; n++)
			{
				count = convexes[n].shape.n;
				pdraw.Begin(PrimitiveType.LineStrip);
				for(b = 0; b < count; b++)
					pdraw.AddVertex(new Vector3(convexes[n].shape.vx[b],0),
						new Color((count - b) / (float)count, 1 - 2 * Math.Abs(b - count / 2) / (float)count, b / (float)count));
				pdraw.AddVertex(new Vector3(convexes[n].shape.vx[0],0), Color.Red);
				pdraw.End();
			}
		}
	}
}
