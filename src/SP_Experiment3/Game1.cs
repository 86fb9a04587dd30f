using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;


namespace SP_Experiment3
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Program.Main starts a Manager rather than this class, so this game shell only runs if
        /// something else creates it.
        /// </summary>
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        public Game1()
        {
            // The device manager has to exist before Initialize, because the graphics device is
            // created from it and LoadContent needs that device.
            graphics = new GraphicsDeviceManager(this);
            // Content.Load paths are resolved relative to this folder.
            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // XNA's base.Initialize also calls LoadContent, so spriteBatch is still null until
            // this call has run.
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

	    /// <summary>
	    /// Allows the game to run logic such as updating the world,
	    /// checking for collisions, gathering input, and playing audio.
	    /// </summary>
      	/// <param name="gameTime">Provides a snapshot of timing values.</param>
      	protected override void Update(GameTime gameTime)
		{
            // Allows the game to exit
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                this.Exit();

            // Updates any registered game components; leaving it out would freeze them.
            base.Update(gameTime);
		}

		/// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Clears the whole back buffer every frame, so anything not redrawn this frame
            // disappears.
            GraphicsDevice.Clear(Color.CornflowerBlue);

			// Draws registered drawable components on top of the clear.
			base.Draw(gameTime);
        }
    }
}
