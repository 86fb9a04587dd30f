/*
 * Renders a small offscreen copy of the background distortion effect at its own width and height.
 * It borrows the effect, its disttex parameter, the device and the sprite batch from a BkgShader.
 * A bake runs as BakeDist, drawing the distortion, BakeColor, drawing the color, then EndBake.
 * EndBake blends the two through pass 2 and restores the saved target. Color ping-pongs between
 * colortar and swaptar, so colortex holds the last bake for Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Sol.Shader
{
    public class MiniTopShader
    {
        /// <summary>
        /// EndBake sets disttex on this shared effect, so it replaces whatever value BkgShader last
        /// gave that parameter.
        /// </summary>
        BkgShader cmn;
        public RenderTarget2D disttar;
        public RenderTarget2D colortar;
        public RenderTarget2D swaptar;
        public RenderTarget2D oldtar;

        public Texture2D disttex;
        public Texture2D colortex;

        public MiniTopShader(BkgShader basic, int width, int height)
        {
            cmn = basic;
            GraphicsDevice gd = cmn.game.gd;
            // The distortion target uses two half-float channels, while the color targets use the
            // display format.
            disttar = Shader.NewRenderTarget2D(gd, SurfaceFormat.HalfVector2, width, height);
            colortar = Shader.NewRenderTarget2D(gd, gd.DisplayMode.Format, width, height);
            swaptar = Shader.NewRenderTarget2D(gd, gd.DisplayMode.Format, width, height);

            disttex = Shader.NewTexture2D(disttar);
            colortex = Shader.NewTexture2D(colortar);

            ClearBuffer();
        }

        public void ClearBuffer()
        {
            GraphicsDevice gd = cmn.game.gd;
            // The current target is saved and restored, so clearing mid-frame leaves output where
            // it was; refreshing colortex makes the first BakeColor carry forward black.
            oldtar = (RenderTarget2D)gd.GetRenderTarget(0);
            gd.SetRenderTarget(0, colortar);
                gd.Clear(Color.Black);
            gd.SetRenderTarget(0, oldtar);
            colortex = colortar.GetTexture();
        }

        /// <summary>
        /// Starts a bake into the distortion texture
        /// </summary>
        public void BakeDist()
        {
            GraphicsDevice gd = cmn.game.gd;
            oldtar = (RenderTarget2D)gd.GetRenderTarget(0);
            gd.SetRenderTarget(0, disttar);
            gd.Clear(Color.Gray);
        }

        /// <summary>
        /// Starts a bake into the background texture
        /// </summary>
        public void BakeColor()
        {
            GraphicsDevice gd = cmn.game.gd;
            // Must follow BakeDist, which saved oldtar; pass 1 copies the previous baked color
            // forward into the other target.
            Shader.Swap(ref colortar, ref swaptar);
            gd.SetRenderTarget(0, colortar);
            cmn.game.batch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
                cmn.effect.Begin();
                    cmn.effect.CurrentTechnique.Passes[1].Begin();
                        cmn.game.batch.Draw(colortex, new Vector2(0, 0), Color.White);
                    cmn.effect.CurrentTechnique.Passes[1].End();
                cmn.effect.End();
            cmn.game.batch.End();
        }

        /// <summary>
        /// Stops a bake 
        /// </summary>
        public void EndBake()
        {
            GraphicsDevice gd = cmn.game.gd;
            gd.SetRenderTarget(0, oldtar);
            // Setting oldtar first releases disttar and colortar so their textures can be read;
            // the swap then lets pass 2 read the color just baked while writing the other target.
            disttex = disttar.GetTexture();
            colortex = colortar.GetTexture();

            Shader.Swap(ref colortar, ref swaptar);
            gd.SetRenderTarget(0, colortar);
            cmn.param_disttex.SetValue(disttex);
            cmn.game.batch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
                cmn.effect.Begin();
                    cmn.effect.CurrentTechnique.Passes[2].Begin();
                        cmn.game.batch.Draw(colortex, new Vector2(0, 0), Color.White);
                    cmn.effect.CurrentTechnique.Passes[2].End();
                cmn.effect.End();
            cmn.game.batch.End();
            // After this, colortex is the distorted result that Draw shows.
            gd.SetRenderTarget(0, oldtar);
            colortex = colortar.GetTexture();
        }

        /// <summary>
        /// Draws the refracted texture.
        /// </summary>
        public void Draw(Vector2 pos)
        {
            // Additive blending adds the baked texture onto what is already drawn, so black areas
            // leave it unchanged.
            cmn.game.batch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.None);
            cmn.game.batch.Draw(colortex, pos, Color.White);
            cmn.game.batch.End();
        }

        public void Draw(Vector2 pos, float rot, Color c)
        {
            cmn.game.batch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.None);
            // With origin Vector2.Zero the texture turns about its top-left corner at scale 1,
            // tinted by c.
            cmn.game.batch.Draw(colortex, pos, null, c, rot, Vector2.Zero, 1, SpriteEffects.None, 0);
            cmn.game.batch.End();
        }
    }
}
