using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Sol.Shader
{
    /// <summary>
    /// An alternative kind of Shader which uses textures to alter the background.
    /// </summary>
    public class BkgShader
    {
        /// <summary>
        /// Owning manager; its gd, Content and batch are used for every render-target switch and
        /// sprite pass here.
        /// </summary>
        public Sol.State.Manager game;

        public Effect effect;
        public RenderTarget2D disttar;
        public RenderTarget2D colortar;
        /// <summary>
        /// The other color target: a pass that reads colortex draws into this one, which then
        /// becomes colortar.
        /// </summary>
        public RenderTarget2D swaptar;
        public RenderTarget2D oldtar;

        public Texture2D disttex;
        public Texture2D colortex;

        public EffectParameter param_dt;
        public EffectParameter param_disttex;

        public Vector2 Size
        {
            get
            {
                return new Vector2(disttex.Width, disttex.Height);
            }
        }

        public BkgShader(Sol.State.Manager manager)
        {
            game = manager;
            effect = game.Content.Load<Effect>("Shader_DistortBkg");

            GraphicsDevice gd = game.gd;
            // Both targets use the display format, so the distortion and color buffers match the
            // screen surface.
            disttar = Shader.NewRenderTarget2D(gd, gd.DisplayMode.Format);
            colortar = Shader.NewRenderTarget2D(gd, gd.DisplayMode.Format);
            swaptar = Shader.NewRenderTarget2D(gd, gd.DisplayMode.Format);

            disttex = Shader.NewTexture2D(disttar);
            colortex = Shader.NewTexture2D(colortar);

            param_dt = effect.Parameters["dt"];
            param_disttex = effect.Parameters["disttex"];

            // Starts the color buffer black so the first DrawColor pass has defined input to read.
            ClearBuffer();
        }

        public void ClearBuffer()
        {
            GraphicsDevice gd = game.gd;
            // Saves the current target so it can be restored after clearing; oldtar is shared with
            // DrawDist and must not be overwritten between DrawDist and EndDraw.
            oldtar = (RenderTarget2D)gd.GetRenderTarget(0);
            gd.SetRenderTarget(0, colortar);
                gd.Clear(Color.Black);
            gd.SetRenderTarget(0, oldtar);
            // The texture must be fetched again after the target is resolved, or colortex would
            // still hold the old contents.
            colortex = colortar.GetTexture();
        }
        
        /// <summary>
        /// Specifies how much the Ticks should matter
        /// </summary>
        public void Update(float dt)
        {
            // Passed straight to the effect each frame; the shader decides how dt scales the
            // effect.
            param_dt.SetValue(dt);
        }
    
        /// <summary>
        /// Subsequent calls to Draw will draw to this distortion texture
        /// </summary>
        public void DrawDist()
        {
            GraphicsDevice gd = game.gd;
            oldtar = (RenderTarget2D)gd.GetRenderTarget(0);
            gd.SetRenderTarget(0, disttar);
            // Clears to gray, which serves as the neutral value of the distortion buffer; drawing
            // lighter or darker areas pushes the offset each way.
            gd.Clear(Color.Gray);
        }

        /// <summary>
        /// Subsequent calls to Draw will draw to the background
        /// </summary>
        public void DrawColor()
        {
            GraphicsDevice gd = game.gd;
            // Called after DrawDist, so oldtar still holds the target DrawDist replaced; this one
            // is not saved here.
            Shader.Swap(ref colortar, ref swaptar);
            gd.SetRenderTarget(0, colortar);
            game.batch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
                effect.Begin();
                    effect.CurrentTechnique.Passes[1].Begin();
                        // Pass 1 redraws the last color frame into the other target, carrying the
                        // background over from one frame to the next.
                        game.batch.Draw(colortex, new Vector2(0, 0), Color.White);
                    effect.CurrentTechnique.Passes[1].End();
                effect.End();
            game.batch.End();
        }

        /// <summary>
        /// Stages calls to DrawDist and DrawColor
        /// </summary>
        public void EndEarly()
        {
            GraphicsDevice gd = game.gd;
            // Resolves the distortion target and draws it raw to the previous target; the color
            // buffer is left as it was.
            gd.SetRenderTarget(0, oldtar);
            disttex = disttar.GetTexture();
            game.batch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
                game.batch.Draw(disttex, new Vector2(0, 0), Color.White);
            game.batch.End();
        }

        /// <summary>
        /// Draws the combined distortion texture and color texture to the screen.
        /// </summary>
        public void EndDraw()
        {
            GraphicsDevice gd = game.gd;
            gd.SetRenderTarget(0, oldtar);
            // Resolving both targets first is needed: a texture cannot be sampled while its target
            // is still bound.
            disttex = disttar.GetTexture();
            colortex = colortar.GetTexture();

            Shader.Swap(ref colortar, ref swaptar);
            gd.SetRenderTarget(0, colortar);
            // Pass 2 reads this parameter, so it must be set before effect.Begin.
            param_disttex.SetValue(disttex);
            game.batch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
                effect.Begin();
                    effect.CurrentTechnique.Passes[2].Begin();
                        game.batch.Draw(colortex, new Vector2(0, 0), Color.White);
                    effect.CurrentTechnique.Passes[2].End();
                effect.End();
            game.batch.End();
            // Draws the distorted color back into colortar and then shows it; the result becomes
            // the input for the next frame's pass 1.
            gd.SetRenderTarget(0, oldtar);
            colortex = colortar.GetTexture();

            game.batch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
                game.batch.Draw(colortex, new Vector2(0, 0), Color.White);
            game.batch.End();
        }
    }
}
