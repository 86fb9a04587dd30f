/*
 * Checks the collision shapes in Sol.Body. Collide returns a push-out vector, or null when the
 * shapes are apart. Point tests and raycasts are covered, and so are Rigid bodies that carry
 * nested bodies through their own position and rotation. The Vector2P and math helpers are checked
 * last.
 */
using Microsoft.Xna.Framework;
using Sol;
using Sol.Body;
using Xunit;

public class BodyTests
{
	static readonly Convex square = new Convex(new[] { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(1, 1), new Vector2(-1, 1) });
	static readonly Circle unit = new Circle(Vector2.Zero, 1);

	static void Near(Vector2 expected, Vector2? actual)
	{
		Assert.True(actual.HasValue);
		Assert.True((expected - actual.Value).Length() < 1e-4f, expected + " != " + actual.Value);
	}

	[Fact]
	public void ShapesPushApartOrReportSeparation()
	{
		CircleHL a = new CircleHL(unit, Vector2.Zero);
		// The circles overlap by 2 − 1.5 = 0.5, and the returned vector moves the caller out of
		// the other shape, here to the left; identical centres give zero.
		Near(new Vector2(-0.5f, 0), a.Collide(new CircleHL(unit, new Vector2(1.5f, 0))));
		Assert.Null(a.Collide(new CircleHL(unit, new Vector2(2.5f, 0))));
		Assert.Equal(Vector2.Zero, a.Collide(new CircleHL(unit, Vector2.Zero)));

		ConvexHL box = new ConvexHL(square, Vector2.Zero);
		Near(new Vector2(-0.5f, 0), box.Collide(new ConvexHL(square, new Vector2(1.5f, 0))));
		Near(new Vector2(0, 0.25f), new ConvexHL(square, new Vector2(0, 1.75f)).Collide(box));
		Assert.Null(box.Collide(new ConvexHL(square, new Vector2(0, 2.5f))));
		Assert.Equal(Vector2.Zero, box.Collide(new ConvexHL(square, Vector2.Zero)));

		CircleHL ball = new CircleHL(unit, new Vector2(1.5f, 0));
		Near(new Vector2(0.5f, 0), ball.Collide(box));
		Near(new Vector2(-0.5f, 0), box.Collide(ball));
		Assert.Null(new CircleHL(unit, new Vector2(2.5f, 0)).Collide(box));

		Convex wide = new Convex(new[] { new Vector2(-2, -1), new Vector2(2, -1), new Vector2(2, 1), new Vector2(-2, 1) });
		// Setting rot directly needs UpdateLocal before use; turned by π, the 4-wide boxes 3.5
		// apart still overlap by 0.5.
		ConvexHL flat = new ConvexHL(wide, Vector2.Zero), turned = new ConvexHL(wide, new Vector2(3.5f, 0)) { rot = MathHelper.Pi };
		turned.UpdateLocal();
		Near(new Vector2(-0.5f, 0), flat.Collide(turned));
		Assert.Equal(2f, flat.ProjLen(new Vector2(1, -1e-7f)), 4);
		// The tiny negative y breaks the tie between corners (2, 1) and (2, -1), so the lower
		// corner is returned here and by ClosestPt.
		Near(new Vector2(2, -1), flat.MaxProjPt(new Vector2(1, -1e-7f)));
		Near(new Vector2(2, -1), flat.ClosestPt(new Vector2(10, -1e-6f)));
	}

	[Fact]
	public void InsideAndRaycastFindTheShapes()
	{
		ConvexHL box = new ConvexHL(square, new Vector2(5, 0));
		CircleHL ball = new CircleHL(unit, new Vector2(5, 0));
		Assert.True(box.Inside(new Vector2(5.5f, 0.5f)));
		Assert.False(box.Inside(new Vector2(6.5f, 0)));
		Assert.True(ball.Inside(new Vector2(5.5f, 0.5f)));
		Assert.False(ball.Inside(new Vector2(5.8f, 0.8f)));
		Assert.Equal(4f, ball.Raycast(Vector2.Zero, Vector2.UnitX), 4);
		Assert.Equal(4f, box.Raycast(Vector2.Zero, Vector2.UnitX), 4);
		Assert.Equal(float.MaxValue, ball.Raycast(Vector2.Zero, -Vector2.UnitX));
		Assert.Equal(float.MaxValue, box.Raycast(new Vector2(0, 3), Vector2.UnitX));
	}

	[Fact]
	public void RigidMovesItsChildrenWithIt()
	{
		Rigid parent = new Rigid(new Vector2(10, 0));
		Rigid child = new Rigid(new Vector2(2, 0));
		child.AddBody(unit, new Vector2(1, 0));
		parent.AddBody(child);
		parent.AddBody(square, Vector2.Zero);
		// A quarter turn of the parent carries the child's offset (2, 0) to (0, 2) and its
		// circle's (1, 0) to (0, 1), which puts the circle at (10, 3).
		parent.rot = MathHelper.Pi / 2;
		parent.Update();
		Near(new Vector2(10, 3), child.circles[0].Position);
		Assert.True(parent.Inside(new Vector2(10, 3.5f)));
		Assert.False(parent.Inside(new Vector2(10, 5)));
		Assert.Equal(1.5f, parent.Raycast(new Vector2(7.5f, 0), Vector2.UnitX), 4);

		Rigid other = new Rigid(new Vector2(10.5f, 3));
		other.AddBody(unit, Vector2.Zero);
		other.Update();
		Assert.True(parent.Hit(other));
		other.pos = new Vector2(20, 0);
		other.Update();
		Assert.False(parent.Hit(other));

		Rigid wall = new Rigid(Vector2.Zero), mover = new Rigid(new Vector2(1.8f, 0));
		wall.AddBody(square, Vector2.Zero);
		wall.AddBody(square, new Vector2(1.8f, -1.5f));
		mover.AddBody(square, Vector2.Zero);
		wall.Update();
		mover.Update();
		// The mover overlaps the first wall square by 0.2 along x and the second by 0.5 along y;
		// for this direction the expected push is 0.5 along -y.
		Near(new Vector2(0, -0.5f), wall.Collide(mover, Vector2.Normalize(new Vector2(-1, -1))));
	}

	[Fact]
	public void VectorHelpersAndFloor()
	{
		Assert.Equal(1f, Vector2P.Perp(Vector2.UnitX, new Vector2(0, 1)));
		Assert.Equal(new Vector2(2, 0), Vector2P.InvProject(new Vector2(1, 1), Vector2.UnitX));
		Assert.Equal(Vector2.Zero, Vector2P.InvProject(new Vector2(0, 1), Vector2.UnitX));
		// Angle gives the second argument minus the first, wrapped into [0, 2π): −3 − 3 = −6
		// becomes 2π − 6.
		Assert.Equal(MathHelper.TwoPi - 6, Vector2P.Angle(3f, -3f), 4);
		Assert.Equal(0.5f, Vector2P.Angle(-0.25f, 0.25f), 4);
		// LenCrop keeps the direction and clamps the length into [1, 2]: 5 becomes 2, 0.5 becomes
		// 1, and zero comes back as length 1 along x.
		Near(new Vector2(1.2f, 1.6f), Vector2P.LenCrop(new Vector2(3, 4), 1, 2));
		Near(new Vector2(0.6f, 0.8f), Vector2P.LenCrop(new Vector2(0.3f, 0.4f), 1, 2));
		Assert.Equal(new Vector2(1, 0), Vector2P.LenCrop(Vector2.Zero, 1, 2));
		Near(new Vector2(2.4f, 3.2f), Vector2P.Reduce(new Vector2(3, 4), 1));
		Assert.Equal(Vector2.Zero, Vector2P.Reduce(new Vector2(3, 4), 6));
		Assert.Equal(new[] { -3, -2, 0, 2 }, new[] { math.floor(-2.5f), math.floor(-2f), math.floor(0.5f), math.floor(2.5f) });
	}
}
