/*
 * Shows a message over the scenes below: the screen dims, the text appears one character at a time
 * with inline button glyphs, and A dismisses it. ParseText turns markup into plain text, reserving
 * spaces for each glyph and recording where each glyph goes. The first press of A finishes the
 * reveal and the second starts the fade-out, after which Update pops the scene; returning true
 * keeps input and updates from the scenes beneath.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Sol.State
{
	public class PopupMessageScene : Sol.State.Scene {
		public PopupMessageScene(string text, SpriteFont font, float scale) {
			this.font = font;
			this.scale = scale;
			this.ParseText(text);
			int length = this.text.Length;
			this.fader.Add(new AnimVar(0.75f, 0.5f, AnimType.Hermite));
			this.animtext.Add(new AnimVar(length, length / 15f, AnimType.Hermite).Loop(0.5f));
		}
		/// <summary>
		/// "[[" gives a literal '['; otherwise '[', a one- or two-letter code and one closing
		/// character become a glyph. Each glyph stores its pixel offset in X and Y, its code in Z,
		/// and its character index in the parsed text in W; charIndex stays equal to allText's
		/// length throughout. A '[' must be followed by its whole tag, because text[i + 1] and
		/// text[i + 2] are read directly.
		/// </summary>
		public void ParseText(string text) {
			int length = text.Length;
			Vector2 pos = Vector2.Zero;
			StringBuilder allText = new StringBuilder();
			StringBuilder lineText = new StringBuilder();
			this.img = new List<Vector4>();
			int i = 0;
			int charIndex = 0;
			while (i < length) {
				if (text[i] == '\n') {
					// This is measured before the newline is added, so Y is the scaled height of
					// the lines so far, which is the top of the new line.
					pos.Y = this.font.MeasureString(allText).Y * this.scale;
					lineText = new StringBuilder();
					allText.Append('\n');
				}
				else if (text[i] == '[') {
					if (text[i + 1] == '[') {
						allText.Append('[');
						lineText.Append("[");
						i++;
					}
					else {
						pos.X = this.font.MeasureString(lineText).X * this.scale;
						float glyph = 39f;
						bool padded = false;
						switch (text[i + 1]) {
						case 'b':
							if (text[i + 2] == 'k') {
								glyph = 35f;
								i++;
							}
							else {
								glyph = 41f;
							}
							break;
						case 'd':
							glyph = 33f;
							break;
						case 'g':
							glyph = 36f;
							break;
						case 's':
							glyph = 37f;
							break;
						case 'x':
							glyph = 38f;
							break;
						case 'y':
							glyph = 40f;
							break;
						case 'l':
							// lt and rt reserve two spaces and lb and rb reserve five; every other
							// glyph takes four.
							switch (text[i + 2]) {
							case 't':
								glyph = 44f;
								allText.Append("  ");
								lineText.Append("  ");
								charIndex++;
								padded = true;
								break;
							case 'b':
								glyph = 45f;
								allText.Append("     ");
								lineText.Append("     ");
								charIndex += 4;
								padded = true;
								break;
							case 's':
								glyph = 32f;
								break;
							}
							i++;
							break;
						case 'r':
							switch (text[i + 2]) {
							case 't':
								glyph = 43f;
								allText.Append("  ");
								lineText.Append("  ");
								charIndex++;
								padded = true;
								break;
							case 'b':
								glyph = 42f;
								allText.Append("     ");
								lineText.Append("     ");
								charIndex += 4;
								padded = true;
								break;
							case 's':
								glyph = 34f;
								break;
							}
							i++;
							break;
						}
						this.img.Add(new Vector4(pos, glyph, charIndex));
						if (!padded) {
							allText.Append("    ");
							lineText.Append("    ");
							charIndex += 3;
						}
						// Skips the '[' and the code letter; the i++ below skips the closing
						// character, and two-letter codes took one extra step above.
						i += 2;
					}
				}
				else {
					allText.Append(text[i]);
					lineText.Append(text[i]);
				}
				i++;
				charIndex++;
			}
			this.text = allText.ToString();
			// Centres the scaled text on a 1280x720 area; DrawString scales the text but not its
			// position.
			this.textpos = (new Vector2(1280f, 720f) - this.font.MeasureString(this.text) * this.scale) / 2f;
		}
		public override void LoadContent() {
			// The button font is static, so the first popup loads it and all later ones share it.
			if (PopupMessageScene.btnfont == null) {
				PopupMessageScene.btnfont = game.Content.Load<SpriteFont>("xboxControllerSpriteFont");
			}
		}
		public override bool UpdateInput(bool changed) {
			if (!this.quitting && game.Hit(Buttons.A)) {
				if (!this.fader.Active) {
					if (this.animtext.Active) {
						this.animtext.End();
					}
					else {
						this.fader.Add(new AnimVar(-0.75f, 0.5f, AnimType.Hermite));
						this.quitting = true;
					}
				}
			}
			return true;
		}
		public override bool Update(float dt) {
			this.fader.Update(dt);
			this.animtext.Update(dt);
			if (this.quitting && !this.fader.Active) {
				game.PopScene();
			}
			return true;
		}
		public override void Draw() {
			game.pdraw.Rect(new Color(Color.Black, this.fader.Val), new Rectangle(0, 0, 1280, 720));
			game.batch.Begin();
			float val = this.animtext.Val;
			// When a character is partly revealed, e.g. at val 12.4, 13 characters are drawn at
			// alpha 0.4 and the first 12 are drawn over them at full alpha, which fades in the
			// 13th.
			float frac = val - (int)val;
			if (this.quitting) {
				game.batch.DrawString(this.font, this.text.Substring(0, (int)val), this.textpos, new Color(Color.White, 2f * this.fader.Val), 0f, Vector2.Zero, this.scale, SpriteEffects.None, 0f);
				foreach (Vector4 data in this.img) {
					this.DrawButton(data, new Color(Color.White, 2f * this.fader.Val));
				}
			}
			else {
				if (frac > 0f) {
					game.batch.DrawString(this.font, this.text.Substring(0, (int)val + 1), this.textpos, new Color(Color.White, frac), 0f, Vector2.Zero, this.scale, SpriteEffects.None, 0f);
				}
				game.batch.DrawString(this.font, this.text.Substring(0, (int)val), this.textpos, Color.White, 0f, Vector2.Zero, this.scale, SpriteEffects.None, 0f);
				foreach (Vector4 data in this.img) {
					// Each glyph fades in over the three characters after the reveal reaches it:
					// with W at 10, val 11.5 gives alpha 0.5 and val 13 gives 1.
					this.DrawButton(data, new Color(Color.White, Math.Max(0f, Math.Min(1f, (val - data.W) / 3f))));
				}
			}
			game.batch.End();
		}
		/// <summary>
		/// Z is cast to a character of btnfont and drawn at half the text scale, halved again for
		/// some codes; the origin of (0, 50) shifts the glyph up from its offset.
		/// </summary>
		public void DrawButton(Vector4 data, Color c) {
			char glyph = (char)data.Z;
			float scale = this.scale * 0.5f * ((glyph >= '*' || glyph <= '"' || glyph == '$') ? 0.5f : 1f);
			game.batch.DrawString(PopupMessageScene.btnfont, string.Format("{0}", glyph), new Vector2(data.X + this.textpos.X, data.Y + this.textpos.Y), c, 0f, new Vector2(0f, 50f), scale, SpriteEffects.None, 0f);
		}
		public Var fader = new Var(0f, 0f, 1f);
		public Var animtext = new Var(0f);
		public List<Vector4> img;
		public SpriteFont font;
		public float scale;
		public static SpriteFont btnfont;
		public string text;
		public Vector2 textpos;
		public bool quitting;
	}
}
