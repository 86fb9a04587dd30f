/*
 * Wraps one effect loaded through the content manager, caching its parameter handles and seeding
 * them at construction: blend starts at 1, and a random noise texture is bound with scale one and
 * offset zero. Update and UpdateNoise push new values each frame. Begin and End bracket drawing
 * with the effect pass whose index is the BasicShaderType value, so enum values must match pass
 * order.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Sol.State;

namespace Sol.Shader {
	public class BasicShader {
		public Manager game;
		public Effect effect;

		public EffectParameter param_dt, param_blend, param_noisetex, param_perlinscale, param_perlinoffset;
		public Texture2D noisetex;

		public BasicShader(Manager manager) {
			game = manager;
			effect = game.Content.Load<Effect>("CommonEffects");

			param_dt = effect.Parameters["dt"];
			param_blend = effect.Parameters["blend"];
			param_blend.SetValue(1f);

			SetupPerlinNoise(32);
		}

		public void SetupPerlinNoise(int wh) {
			// Runs only once; later calls keep the existing texture and ignore wh.
			if(noisetex == null) {
				var device = game.gd;
				var rand = new Random();

				Color[] data = new Color[wh * wh];
				for(int x = 0; x < wh; x++) {

					for(int y = 0; y < wh; y++) {
						// Only the red channel is random, in 0..1, and the data is row-major, so y
						// picks the row.
						data[x + y * wh] = new Color((float)rand.NextDouble(), 0, 0);
					}
				}

				noisetex = new Texture2D(device, wh, wh, 1, TextureUsage.None, SurfaceFormat.Color);
				noisetex.SetData(data);

				param_noisetex = effect.Parameters["noisetex"];
				param_noisetex.SetValue(noisetex);

				param_perlinscale = effect.Parameters["pscale"];
				param_perlinscale.SetValue(Vector2.One);

				param_perlinoffset = effect.Parameters["poffset"];
				param_perlinoffset.SetValue(Vector2.Zero);
			}
		}

		public void Update(float dt) {
			param_dt.SetValue(dt);
		}

		public void UpdateNoise(Vector2 posxy) {
			param_perlinoffset.SetValue(posxy);
		}

		public void Begin(BasicShaderType type) {
			effect.Begin();
			effect.CurrentTechnique.Passes[(int)type].Begin();
		}
		public void End(BasicShaderType type) {
			effect.CurrentTechnique.Passes[(int)type].End();
			effect.End();
		}
	}
}
