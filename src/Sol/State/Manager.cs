/*
 * Runs the game loop over a stack of scenes that share fonts, drawing helpers and input state
 * through the static Scene.game set in the constructor. Each Update first serves a pending save or
 * load once a storage device is available. It then polls input and offers input, then time, to
 * scenes from the top down until one returns true. Draw starts from the topmost opaque scene. The
 * save file holds a header, one record per scene keyed by its scenetypes index, and a 255 end
 * byte.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Sol;

namespace Sol.State
{
	public class Manager : Game
	{
		/// <summary>
		/// Current and previous keyboard states; only UpdateInput in debug mode refreshes them, so
		/// KeyHit and KeyDown see no keys otherwise.
		/// </summary>
		public KeyboardState kstate;
		public KeyboardState okstate;
		/// <summary>
		/// Five slots: 0 to 3 are the gamepads and 4 is the keyboard pad from GetKeyboardGamePad,
		/// which is filled only in debug mode.
		/// </summary>
		public GamePadState[] gstate;
		public GamePadState[] ogstate;
		public bool[] changed;
		/// <summary>
		/// Slot read by Hit, Down and the stick and trigger properties; UpdateInput moves it to a
		/// slot whose state changed unless locked is set.
		/// </summary>
		public int active;
		public bool debug;
		public bool locked;
		public GraphicsDeviceManager gman;
		public string savefile;
		public List<Scene> scenes = new List<Scene>();
		/// <summary>
		/// A type's position in this list is the byte that tags its records in the save file; 255
		/// marks the end, so only indices 0 to 254 can be loaded.
		/// </summary>
		public List<Type> scenetypes = new List<Type>();
		public bool storable = true;
		public int testloaddata = 300;
		
		public PrimitiveDraw pdraw;
		public ShaderDistortionDraw sddraw;
		public Shader.BkgShader bkgbuf;
		public Shader.BasicShader cfx;
		public SpriteFont unifont;
		public SpriteFont unifont40;
		public SpriteFont gblfont;
		public SpriteFont akscrfont;
		public SpriteBatch batch;

		public bool loadedcontent;
		public Manager(bool debug) {
			// Scenes reach the game through this static, so the Manager built last is the one
			// every scene uses.
			Scene.game = this;
			this.debug = debug;
			gman = new GraphicsDeviceManager(this);
			this.gman.PreferredBackBufferWidth = 1400;
			this.gman.PreferredBackBufferHeight = 1050;
			this.gman.IsFullScreen = true;
			this.gman.SynchronizeWithVerticalRetrace = true;
			Content.RootDirectory = "Content";
			IsFixedTimeStep = false;
			Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));
			IsMouseVisible = true;
		}
		protected override void Initialize() {
			savefile = "test1.sav";
			gstate = new GamePadState[5];
			ogstate = new GamePadState[5];
			changed = new bool[5];
			// The keyboard pad is made active first, then the loop runs from 3 down to 0 so the
			// lowest connected pad wins; with pads 1 and 2 connected, active ends as 1.
			if (debug) {
				gstate[4] = GetKeyboardGamePad();
				changed[4] = true;
				active = 4;
			}
			for (int i = 3; i >= 0; i--) {
				gstate[i] = GamePad.GetState((PlayerIndex)i);
				if (gstate[i].IsConnected) {
					changed[i] = true;
					active = i;
				}
			}
			base.Initialize();
		}
		protected override void LoadContent() {
			pdraw = new PrimitiveDraw(gd);
			bkgbuf = new Shader.BkgShader(this);
			cfx = new Shader.BasicShader(this);
			sddraw = new ShaderDistortionDraw(this, bkgbuf.effect);
			unifont = Content.Load<SpriteFont>("Font/uni05_53");
			unifont40 = Content.Load<SpriteFont>("Font/unifont40");
			gblfont = Content.Load<SpriteFont>("Font/gblfont");
			akscrfont = Content.Load<SpriteFont>("Font/akscrfont");
			batch = new SpriteBatch(gd);
			// Scenes added before this point are loaded here; AddScene loads later ones itself
			// once loadedcontent is set.
			for (int i = 0; i < scenes.Count; i++) {
				scenes[i].LoadContent();
			}
			loadedcontent = true;
		}
		protected override void UnloadContent() {
		}

		public void AddScene(Scene s) {
			scenes.Add(s);
			if (loadedcontent) {
				s.LoadContent();
			}
		}
		public void RemoveScene(Scene s) {
			scenes.Remove(s);
		}
		public void PopScene() {
			// Removes the top scene; on an empty stack RemoveAt(-1) throws.
			scenes.RemoveAt(scenes.Count - 1);
		}
		public void RemoveAllScenes() {
			scenes.Clear();
		}
		/// <summary>
		/// Polled every frame until it returns a device. A cached device is returned while it is
		/// connected and dropped otherwise. With none cached, the first call opens the selector and
		/// sets pausing, remembering its earlier value. The call after the selector completes
		/// restores that value and caches and returns the chosen device; any other call returns
		/// null.
		/// </summary>
		public StorageDevice GetStorageDevice() {
			if (stordev != null) {
				if (!stordev.IsConnected) {
					stordev = null;
				}
				else {
					return stordev;
				}
			}
			if (stresult == null) {
				if (!Guide.IsVisible) {
					stresult = Guide.BeginShowStorageDeviceSelector(null, null);
					storage_savepause = pausing;
					pausing = true;
				}
			}
			else if (stresult.IsCompleted) {
				stordev = Guide.EndShowStorageDeviceSelector(stresult);
				pausing = storage_savepause;
				stresult = null;
				return stordev;
			}
			return null;
		}

		protected override void Update(GameTime gameTime) {
			float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
			// Frames longer than half a second skip storage, input and scenes entirely.
			if (elapsed <= 0.5f) {
				StorageDevice saveDevice;
				StorageDevice loadDevice;
				bool inputChanged;
				int i;
				if (storable) {
					// The request stays set while no device is returned; once one is, the flag is
					// cleared even if that device is disconnected, which drops the request.
					if (saving) {
						saveDevice = GetStorageDevice();
						if (saveDevice != null) {
							if (saveDevice.IsConnected) {
								ActuallySave(saveDevice);
							}
							saving = false;
						}
					}
					if (loading) {
						loadDevice = GetStorageDevice();
						if (loadDevice != null) {
							if (loadDevice.IsConnected) {
								ActuallyLoad(loadDevice);
							}
							loading = false;
						}
					}
				}
				inputChanged = UpdateInput();
				i = scenes.Count - 1;
				// Input goes from the top scene down until one returns true, so the scenes beneath
				// it get no UpdateInput call that frame; pausing below stops Update but not this.
				while (i >= 0 && !scenes[i].UpdateInput(inputChanged)) {
					i--;
				}
				if (!pausing) {
					i = scenes.Count - 1;
					while (i >= 0 && !scenes[i].Update(elapsed)) {
						i--;
					}
				}
			}
			base.Update(gameTime);
		}
		protected override void Draw(GameTime gameTime) {
			int i = Math.Max(scenes.Count - 1, 0);
			// Drawing starts from the topmost opaque scene (or the bottom one) and goes up, so
			// covered scenes are skipped; an empty stack draws nothing.
			while (i > 0 && !scenes[i].Opaque()) {
				i--;
			}
			while (i < scenes.Count) {
				scenes[i].Draw();
				i++;
			}
			base.Draw(gameTime);
		}

		public int RegisterSavingScene(Type t) {
			if (!t.IsSubclassOf(typeof(Sol.State.Scene))) {
				return -1;
			}
			int count = scenetypes.Count;
			t.GetProperty("id").SetValue(t, count, null);
			scenetypes.Add(t);
			return count;
		}
		public void Save() {
			// Ignored while a load is pending; ActuallySave runs later from Update.
			if (!loading) {
				saving = true;
			}
		}

		public void ActuallySave(StorageDevice std) {
			StorageContainer storageContainer = std.OpenContainer("Unseen");
			Stream stream = null;
			BinaryWriter writer = null;
			try {
				string filename = Path.Combine(storageContainer.Path, this.savefile);
				// The save is written to memory first, so a failure leaves the earlier file whole.
				stream = new MemoryStream();
				writer = new BinaryWriter(stream);
				writer.Write("Unseen Save Data:");
				this.SaveScenes(writer);
				writer.Write((byte)255);
				writer.Flush();
				File.WriteAllBytes(filename, ((MemoryStream)stream).ToArray());
			}
			catch {
			}
			finally {
				if (writer != null) {
					writer.Close();
				}
				if (stream != null) {
					stream.Close();
				}
				storageContainer.Dispose();
			}
		}
		/// <summary>
		/// Each scene's Save must begin its record with its scenetypes index as a byte, since
		/// ActuallyLoad reads that byte to choose the type. The loop stops at the first scene that
		/// returns false.
		/// </summary>
		public bool SaveScenes(BinaryWriter file) {
			for (int i = 0; i < this.scenes.Count; i++) {
				if (!this.scenes[i].Save(file)) {
					return false;
				}
			}
			return true;
		}
		public void Load() {
			if (!saving) {
				loading = true;
			}
		}
		public void ActuallyLoad(StorageDevice std) {
			StorageContainer storageContainer = std.OpenContainer("Unseen");
			Stream stream = null;
			BinaryReader binaryReader = null;
			int count = this.scenes.Count;
			try {
				string filename = Path.Combine(storageContainer.Path, this.savefile);
				stream = File.Open(filename, FileMode.Open);
				binaryReader = new BinaryReader(stream);
				string header = binaryReader.ReadString();
				if (header != "Unseen Save Data:") {
					// A wrong header or a failed read leaves the current scenes untouched: the
					// loaded scenes are pushed above them, and the current ones are closed and
					// removed only once the whole file has been read.
					return;
				}
				byte index;
				// Each byte before 255 picks a type from scenetypes; a file that ends before the
				// 255 byte throws on ReadByte, and the catch below removes only the scenes this
				// load pushed.
				while ((index = binaryReader.ReadByte()) != 255) {
					this.LoadScene(binaryReader, index);
				}
				// Old scenes are closed from the top down before they are removed, which leaves
				// only the loaded ones.
				for (int i = count - 1; i >= 0; i--) {
					this.scenes[i].Close();
				}
				this.scenes.RemoveRange(0, count);
			}
			catch {
				this.scenes.RemoveRange(count, this.scenes.Count - count);
			}
			finally {
				if (binaryReader != null) {
					binaryReader.Close();
				}
				if (stream != null) {
					stream.Close();
				}
				storageContainer.Dispose();
			}
		}
		/// <summary>
		/// An index outside scenetypes or a failing constructor throws into the catch in
		/// ActuallyLoad.
		/// </summary>
		public bool LoadScene(BinaryReader file, byte index) {
			// Scene types must have a public parameterless constructor. The scene is pushed before
			// Load runs, so a Load that returns false leaves it on the stack.
			Scene scene = (Scene)this.scenetypes[index].GetConstructor(Type.EmptyTypes).Invoke(null);
			this.scenes.Add(scene);
			return scene.Load(file);
		}
		public GamePadState GetKeyboardGamePad() {
			KeyboardState state = Keyboard.GetState();
			List<Buttons> l_buttons = new List<Buttons>();
			Vector2 l_left = new Vector2(0.0f, 0.0f);
			Vector2 l_right = new Vector2(0.0f, 0.0f);
			if (state.IsKeyDown(Keys.Left)) {
				l_buttons.Add(Buttons.LeftThumbstickLeft);
				l_left.X = l_left.X - 1.0f;
			}
			if (state.IsKeyDown(Keys.Right)) {
				l_buttons.Add(Buttons.LeftThumbstickRight);
				l_left.X = l_left.X + 1.0f;
			}
			if (state.IsKeyDown(Keys.Up)) {
				l_buttons.Add(Buttons.LeftThumbstickUp);
				l_left.Y = l_left.Y + 1.0f;
			}
			if (state.IsKeyDown(Keys.Down)) {
				l_buttons.Add(Buttons.LeftThumbstickDown);
				l_left.Y = l_left.Y - 1.0f;
			}
			if (state.IsKeyDown(Keys.J)) {
				l_buttons.Add(Buttons.RightThumbstickLeft);
				l_right.X = l_right.X - 1.0f;
			}
			if (state.IsKeyDown(Keys.L)) {
				l_buttons.Add(Buttons.RightThumbstickRight);
				l_right.X = l_right.X + 1.0f;
			}
			if (state.IsKeyDown(Keys.I)) {
				l_buttons.Add(Buttons.RightThumbstickUp);
				l_right.Y = l_right.Y - 1.0f;
			}
			if (state.IsKeyDown(Keys.K)) {
				l_buttons.Add(Buttons.RightThumbstickDown);
				l_right.Y = l_right.Y + 1.0f;
			}
			if (state.IsKeyDown(Keys.Z)) {
				l_buttons.Add(Buttons.A);
			}
			if (state.IsKeyDown(Keys.X)) {
				l_buttons.Add(Buttons.B);
			}
			if (state.IsKeyDown(Keys.A)) {
				l_buttons.Add(Buttons.X);
			}
			if (state.IsKeyDown(Keys.S)) {
				l_buttons.Add(Buttons.Y);
			}
			if (state.IsKeyDown(Keys.Escape)) {
				l_buttons.Add(Buttons.Back);
			}
			if (state.IsKeyDown(Keys.Enter)) {
				l_buttons.Add(Buttons.Start);
			}
			if (state.IsKeyDown(Keys.D1)) {
				l_buttons.Add(Buttons.LeftShoulder);
			}
			if (state.IsKeyDown(Keys.D2)) {
				l_buttons.Add(Buttons.RightShoulder);
			}
			if (state.IsKeyDown(Keys.B)) {
				l_buttons.Add(Buttons.DPadLeft);
			}
			if (state.IsKeyDown(Keys.M)) {
				l_buttons.Add(Buttons.DPadRight);
			}
			if (state.IsKeyDown(Keys.H)) {
				l_buttons.Add(Buttons.DPadUp);
			}
			if (state.IsKeyDown(Keys.N)) {
				l_buttons.Add(Buttons.DPadDown);
			}
			return new GamePadState(
				l_left,
				l_right,
				state.IsKeyDown(Keys.Q) ? 1.0f : 0.0f,
				state.IsKeyDown(Keys.W) ? 1.0f : 0.0f,
				l_buttons.ToArray()
			);
		}
		/// <summary>
		/// Moves each slot's current state into its previous state, polls a new one and compares
		/// whole states. The real pads are checked from 3 down to 0 after the keyboard pad, so the
		/// lowest changed index becomes active; if the keyboard pad and pad 2 both change, active
		/// becomes 2.
		/// </summary>
		public bool UpdateInput() {
			bool changed = false;
			if (debug) {
				okstate = kstate;
				kstate = Keyboard.GetState();
				ogstate[4] = gstate[4];
				gstate[4] = GetKeyboardGamePad();
				if (gstate[4] != ogstate[4]) {
					this.changed[4] = true;
					changed = true;
					if (!this.locked) {
						this.active = 4;
					}
				}
				else {
					this.changed[4] = false;
				}
			}
			for (int i = 3; i >= 0; i--) {
				ogstate[i] = gstate[i];
				gstate[i] = GamePad.GetState((PlayerIndex)i);
				if (gstate[i] != ogstate[i]) {
					this.changed[i] = true;
					changed = true;
					if (!locked) {
						active = i;
					}
				}
				else {
					this.changed[i] = false;
				}
			}
			return changed;
		}

		public void LockActivePad() {
			locked = true;
		}
		public void UnlockActivePad() {
			locked = false;
		}
		/// <summary>
		/// True only on the frame the button goes down on the active slot.
		/// </summary>
		public bool Hit(Buttons button) {
			return (gstate[active].IsButtonDown(button) && ogstate[active].IsButtonUp(button));
		}
		public bool Down(Buttons button) {
			return (gstate[active].IsButtonDown(button));
		}
		public bool KeyHit(Keys k) {
			return (kstate.IsKeyDown(k) && okstate.IsKeyUp(k));
		}
		public bool KeyDown(Keys k) {
			return (kstate.IsKeyDown(k));
		}
		/// <summary>
		/// Y is negated, so pushing the left stick up gives a negative Y; RStick is returned
		/// unchanged.
		/// </summary>
		public Vector2 LStick {
			get {
				Vector2 a = gstate[active].ThumbSticks.Left;
				a.Y *= -1.0f;
				return a;
			}
		}
		public Vector2 RStick {
			get {
				return gstate[active].ThumbSticks.Right;
			}
		}
		public float LTrigger {
			get {
				return gstate[active].Triggers.Left;
			}
		}
		public float RTrigger {
			get {
				return gstate[active].Triggers.Right;
			}
		}
		public bool AnyHit(Buttons button) {
			for (int i = 0; i < 5; i++) {
				if (gstate[i].IsButtonDown(button) && ogstate[i].IsButtonUp(button)) {
					return true;
				}
			}
			return false;
		}
		public bool AnyDown(Buttons button) {
			for (int i = 0; i < 5; i++) {
				if (gstate[i].IsButtonDown(button)) {
					return true;
				}
			}
			return false;
		}

		public GraphicsDevice gd {
			get {
				return GraphicsDevice;
			}
		}

		private IAsyncResult stresult;
		private StorageDevice stordev;
		/// <summary>
		/// Holds the pausing value from before the selector opened; it is restored when the
		/// selector completes.
		/// </summary>
		private bool storage_savepause;
		public bool pausing;
		/// <summary>
		/// These requests are served by Update, and Save and Load each refuse to set theirs while
		/// the other is pending.
		/// </summary>
		public bool saving;
		public bool loading;
	}
}
