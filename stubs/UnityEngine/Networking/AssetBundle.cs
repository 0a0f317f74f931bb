// Stand-in for UnityEngine.AssetBundle and AssetBundleRequest. A bundle here (a theme or promo download)
// is a file whose text is JSON: {"assets": ["<Resources path of a prefab or asset>", ...]}. Its assets are
// loaded with Resources.Load; an asset is found by its path or by the last part of it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		readonly List<string> _paths = new List<string>();
		readonly List<Object> _loaded = new List<Object>();

		AssetBundle() { }

		#region Loading the bundle
		/// <summary>The bundle in the bytes, or null (and an error logged) if they are not one.</summary>
		static AssetBundle FromBytes(byte[] binary)
		{
			try
			{
				JObject json = JObject.Parse(Encoding.UTF8.GetString(binary ?? new byte[0]).TrimStart('\uFEFF'));
				var bundle = new AssetBundle();
				foreach (JToken path in (JArray)json["assets"] ?? new JArray())
					bundle._paths.Add((string)path);
				return bundle;
			}
			catch (Exception e) when (e is Newtonsoft.Json.JsonException || e is InvalidCastException)
			{
				Debug.LogError("Failed to read data for the AssetBundle: not a bundle.");
				return null;
			}
		}

		public static AssetBundle LoadFromFile(string path)
		{
			if (!File.Exists(path))
			{
				Debug.LogError("Unable to open archive file: " + path);
				return null;
			}
			AssetBundle bundle = FromBytes(File.ReadAllBytes(path));
			if (bundle != null)
				bundle.name = Path.GetFileName(path);
			return bundle;
		}

		public static AssetBundle CreateFromFile(string path) { return LoadFromFile(path); }
		#endregion

		#region Assets
		Object Load(string path, Type type)
		{
			Object asset = Resources.Load(path, type);
			if (asset == null)
				Debug.LogError("AssetBundle '" + name + "': no asset at Resources path '" + path + "'.");
			else if (!_loaded.Contains(asset))
				_loaded.Add(asset);
			return asset;
		}

		static bool Names(string path, string name)
		{
			string file = Path.GetFileName(path);
			return string.Equals(path, name, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(file, name, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(file, Path.GetFileNameWithoutExtension(name), StringComparison.OrdinalIgnoreCase);
		}

		public Object[] LoadAllAssets()
		{
			return _paths.Select(p => Load(p, typeof(Object))).Where(a => a != null).ToArray();
		}

		/// <summary>The bundle's asset of that name and type, or null if it has none.</summary>
		public Object LoadAsset(string name, Type type)
		{
			string path = _paths.FirstOrDefault(p => Names(p, name));
			return path == null ? null : Load(path, type);
		}

		public AssetBundleRequest LoadAssetAsync(string name)
		{
			return new AssetBundleRequest { _asset = LoadAsset(name, typeof(Object)) };
		}

		/// <summary>The first asset listed.</summary>
		public Object mainAsset { get { return _paths.Count > 0 ? Load(_paths[0], typeof(Object)) : null; } }

		/// <summary>Unloads the bundle (it then compares equal to null); with true, the assets loaded from it go too.</summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
				foreach (Object asset in _loaded)
					DestroyImmediate(asset, true);
			_loaded.Clear();
			_destroyed = true;
		}
		#endregion
	}

	public sealed class AssetBundleRequest : AsyncOperation
	{
		internal Object _asset;

		public Object asset { get { return isDone ? _asset : null; } }
	}
}
