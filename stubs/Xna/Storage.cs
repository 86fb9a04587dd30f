// Stand-in for the XNA Framework 3.1 (not the real framework): storage is the program's folder,
// the device selector completes at once with no dialog, and there is no sign-in service.
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.Storage
{
	public class StorageContainer : IDisposable
	{
		internal StorageContainer(string path)
		{
			Directory.CreateDirectory(path);
			Path = path;
		}

		/// <summary>
		/// The program's own folder.
		/// </summary>
		public static string TitleLocation { get { return AppDomain.CurrentDomain.BaseDirectory; } }

		/// <summary>
		/// The container's folder, which exists.
		/// </summary>
		public string Path { get; private set; }

		public void Dispose() { }
	}

	public class StorageDevice
	{
		internal StorageDevice() { }
		public bool IsConnected { get { return true; } }
		/// <summary>
		/// A folder of that name under SavedGames in the program's folder.
		/// </summary>
		public StorageContainer OpenContainer(string titleName)
		{
			return new StorageContainer(System.IO.Path.Combine(StorageContainer.TitleLocation, "SavedGames", titleName));
		}
	}
}

namespace Microsoft.Xna.Framework.GamerServices
{
	public static class Guide
	{
		public static bool IsVisible { get { return false; } }

		public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
		{
			TaskCompletionSource<StorageDevice> selected = new TaskCompletionSource<StorageDevice>(state);
			selected.SetResult(new StorageDevice());
			if (callback != null)
				callback(selected.Task);
			return selected.Task;
		}
		public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
		{
			return ((Task<StorageDevice>)result).Result;
		}
	}

	public class GamerServicesComponent : GameComponent
	{
		public GamerServicesComponent(Game game) : base(game) { }
	}
}

// Only imported by Game1: one type in each lets the namespace exist.
namespace Microsoft.Xna.Framework.Audio { internal class Namespace { } }
namespace Microsoft.Xna.Framework.Media { internal class Namespace { } }
namespace Microsoft.Xna.Framework.Net { internal class Namespace { } }
