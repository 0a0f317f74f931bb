// Stand-in for UnityEngine.Resources, AsyncOperation/ResourceRequest, TextAsset and ScriptableObject.
// Resources are files under a folder (src/Resources, copied next to the build): a prefab or view is
// "<name>.prefab.json", a ScriptableObject "<name>.asset.json", any other file is a TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal int _doneFrame;
		internal Action _onDone;
		bool _finished;

		/// <summary>Done from the next frame on, as Unity's loads are (the player finishes it).</summary>
		public bool isDone { get { return _finished; } }

		internal void Finish()
		{
			if (_finished)
				return;
			_finished = true;
			_onDone?.Invoke();
		}

		public float progress { get { return isDone ? 1f : 0f; } }

		internal AsyncOperation()
		{
			_doneFrame = Time.frameCount + 1;
			Player.AddPending(this);
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object _asset;
		/// <summary>
		/// Reading asset early gives null in this stub; Unity instead stalls until the load
		/// finishes.
		/// </summary>
		public Object asset { get { return isDone ? _asset : null; } }
	}

	public class TextAsset : Object
	{
		readonly byte[] _bytes;

		public TextAsset() : this("") { }
		public TextAsset(string text) { _bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(string name, byte[] bytes) { this.name = name; _bytes = bytes; }

		public string text { get { return System.Text.Encoding.UTF8.GetString(_bytes).TrimStart('\uFEFF'); } }
		public byte[] bytes { get { return _bytes; } }
		public override string ToString() { return text; }
	}

	public class ScriptableObject : Object
	{
	}

	public static class Resources
	{
		/// <summary>The folder the resources are read from.</summary>
		public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

		static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type type)
		{
			Object asset = LoadAsset(path);
			if (asset == null)
				return null;
			if (type.IsInstanceOfType(asset))
				return asset;
			if (asset is GameObject go && typeof(Component).IsAssignableFrom(type))
				return go.GetComponent(type);
			// A text file asked for as another type gives a placeholder here; Unity returns null.
			if (asset is TextAsset && type != typeof(TextAsset) && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
				return Placeholders.Create(type, path);
			return null;
		}

		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			return new ResourceRequest { _asset = Load(path, type) };
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

		static Object LoadAsset(string path)
		{
			if (s_cache.TryGetValue(path, out Object cached) && cached != null)
				return cached;
			string file = FindFile(path);
			if (file == null)
				return null;
			string name = Path.GetFileName(path);
			Object asset;
			if (file.EndsWith(".prefab.json", StringComparison.OrdinalIgnoreCase))
				asset = PrefabLoader.LoadPrefab(file, name);
			else if (file.EndsWith(".asset.json", StringComparison.OrdinalIgnoreCase))
				asset = PrefabLoader.LoadAsset(file, name);
			else
				asset = new TextAsset(name, File.ReadAllBytes(file));
			s_cache[path] = asset;
			return asset;
		}

		static string FindFile(string path)
		{
			string full = Path.Combine(Root, path.Replace('\\', '/'));
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir))
				return null;
			string baseName = Path.GetFileName(full);
			string[] files = Directory.GetFiles(dir);
			return files.FirstOrDefault(f => string.Equals(Path.GetFileName(f), baseName + ".prefab.json", StringComparison.OrdinalIgnoreCase))
				?? files.FirstOrDefault(f => string.Equals(Path.GetFileName(f), baseName + ".asset.json", StringComparison.OrdinalIgnoreCase))
				?? files.FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), baseName, StringComparison.OrdinalIgnoreCase));
		}
	}
}
