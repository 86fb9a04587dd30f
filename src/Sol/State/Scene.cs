/*
 * Base for scenes on the Manager stack. By default input and updates pass through to the scene
 * below, no scene is opaque, Save writes nothing and succeeds, and Load fails.
 */
using System.IO;

namespace Sol.State
{
	public abstract class Scene {
		public Scene() {
		}
		public static int id {
			get;
			set;
		}
		public static Sol.State.Manager game;

		public virtual bool UpdateInput(bool changed) {
			return false;
		}
		public virtual bool Update(float dt) {
			return false;
		}
		public abstract void Draw();

		public virtual bool Opaque() {
			return false;
		}
		public virtual bool Save(BinaryWriter file) {
			return true;
		}
		public virtual bool SaveText(StreamWriter file) {
			return false;
		}
		public virtual bool Load(BinaryReader file) {
			return false;
		}
		public virtual void LoadContent() {
		}
		public virtual void Close() {
		}
	}
}
