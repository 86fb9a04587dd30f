/*
 * Abstract base for multi-pass effects: subclasses report their pass count and override the empty
 * load, update, begin/end and per-pass hooks. Static helpers create render targets and matching
 * textures for passes that alternate between two targets.
 */
using Sol.State;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Sol.Shader {
	public abstract class Shader {
		public Manager game;
		public abstract int Passes { get; }
        public virtual Texture2D Texture { get { return null; } }

		public Shader(Manager manager) {
			game = manager;
		}
		public virtual void Load() { }
		public virtual void Update(float dt) { }
		public virtual void Begin() { }
		public virtual void End() { }
		public virtual void BeginPass(int ix) { }
		public virtual void EndPass(int ix) { }

		/// <summary>
		/// Sizes the target to the back buffer with a single level, and copies the back buffer's
		/// multisample type and quality.
		/// </summary>
		public static RenderTarget2D NewRenderTarget2D(GraphicsDevice device, SurfaceFormat format) {
			return new RenderTarget2D(device
				, device.PresentationParameters.BackBufferWidth
				, device.PresentationParameters.BackBufferHeight
				, 1
				, format
				, device.PresentationParameters.MultiSampleType
				, device.PresentationParameters.MultiSampleQuality
				);
		}

		/// <summary>
		/// Takes an explicit size, but the multisample settings still come from the back buffer.
		/// </summary>
		public static RenderTarget2D NewRenderTarget2D(GraphicsDevice device, SurfaceFormat format, int width, int height) {
			return new RenderTarget2D(device
				, width
				, height
				, 1
				, format
				, device.PresentationParameters.MultiSampleType
				, device.PresentationParameters.MultiSampleQuality
				);
		}
		/// <summary>
		/// Exchanges two targets, so that a pass draws into one while it reads the texture of the
		/// other: a texture cannot be sampled while its target is bound.
		/// </summary>
		public static void Swap(ref RenderTarget2D a, ref RenderTarget2D b) {
			RenderTarget2D last = a;
			a = b;
			b = last;
		}
		/// <summary>
		/// Creates an empty single-level texture with the target's device, width, height and
		/// format.
		/// </summary>
		public static Texture2D NewTexture2D(RenderTarget2D target) {
			return new Texture2D(target.GraphicsDevice, target.Width, target.Height, 1, TextureUsage.None, target.Format);
		}
	}
}
