/*
 * Pauses over the scenes below it with a darkening overlay and a prompt. A fade-in runs on load;
 * after that, Escape exits the game and F1 starts a fade-out, and the scene pops itself once that
 * fade ends. Keys are ignored while a fade runs. UpdateInput and Update return true, which keeps
 * input and updates from reaching the scenes beneath it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Sol;
using Sol.State;

namespace SP_Experiment3
{
	internal class QuitMenu : Scene
	{
		public override void LoadContent() {
			fader.Add(new AnimVar(1.0f, 0.5f, AnimType.Hermite));
		}
		public override bool UpdateInput(bool changed) {
			if (!fader.Active) {
				if (game.KeyHit(Keys.Escape)) {
					game.Exit();
				}
				if (game.KeyHit(Keys.F1)) {
					fadeout = true;
					fader.Add(new AnimVar(-1.0f, 0.5f, AnimType.Hermite));
				}
			}
			return true;
		}
		public override bool Update(float dt) {
			if (fadeout && !fader.Active) {
				game.PopScene();
			}
			else {
				fader.Update(dt);
			}
			return true;
		}
		public override void Draw() {
			float val = fader.Val;
			GraphicsDevice gd = game.gd;
			gd.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
			gd.RenderState.SourceBlend = Blend.SourceAlpha;
			gd.RenderState.AlphaBlendEnable = true;
			game.pdraw.Begin(PrimitiveType.TriangleStrip);
			// Alpha is val times 196 at the top edge and 224 at the bottom: at val 1 the overlay
			// runs from 196 to 224, and at 0.5 from 98 to 112.
			game.pdraw.AddVertex(Vector3.Zero, new Color(Color.Black, (byte)(val * 196.0f)));
			game.pdraw.AddVertex(new Vector3(1400, 0, 0), new Color(Color.Black, (byte)(val * 196.0f)));
			game.pdraw.AddVertex(new Vector3(0, 1050, 0), new Color(Color.Black, (byte)(val * 224.0f)));
			game.pdraw.AddVertex(new Vector3(1400, 1050, 0), new Color(Color.Black, (byte)(val * 224.0f)));
			game.pdraw.End();
			gd.RenderState.AlphaBlendEnable = false;
			game.batch.Begin();
			game.batch.DrawString(game.unifont40, "Quit Examination 3?", new Vector2(100, 100), Color.White);
			game.batch.DrawString(game.unifont, "Press ESC to quit.\nPress F1 to resume.", new Vector2(100, 200), Color.White);
			game.batch.End();
		}
		public bool fadeout;
		public Var fader = new Var(0.0f, 0.0f, 1.0f);
	}
}
