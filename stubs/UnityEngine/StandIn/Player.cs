// Part of the Unity stand-in: the player loop that plays Unity's part for the host and the tests.
// It keeps the scene's root objects, runs frames on a simulated clock (Start, Update, coroutines,
// LateUpdate, end of frame, destroys), loads scenes by index from builders the host registers, and
// turns the host's taps and key presses into the events Unity would send.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.EventSystems;

namespace UnityEngine.StandIn
{
	public static class Player
	{
		public const float FrameTime = 1f / 60f;

		static readonly List<GameObject> s_roots = new List<GameObject>();
		static readonly List<Behaviour> s_live = new List<Behaviour>();
		static readonly HashSet<Behaviour> s_liveSet = new HashSet<Behaviour>();
		static readonly List<(Object obj, double at)> s_destroyQueue = new List<(Object, double)>();
		static readonly Dictionary<int, Action> s_scenes = new Dictionary<int, Action>();
		static readonly List<AsyncOperation> s_pending = new List<AsyncOperation>();
		static readonly List<Action> s_nextFrame = new List<Action>();

		/// <summary>Called once a frame after Update (2D trigger checks, tweens).</summary>
		internal static event Action AfterUpdate;

		/// <summary>Called when the player is reset, for plug-ins that keep per-frame state.</summary>
		internal static event Action Resetting;

		#region Scene registry
		internal static void AddRoot(GameObject go)
		{
			if (!s_roots.Contains(go))
				s_roots.Add(go);
		}

		internal static void RemoveRoot(GameObject go) { s_roots.Remove(go); }

		internal static IEnumerable<GameObject> Roots() { return s_roots.Where(g => !g._destroyed).ToArray(); }

		internal static int RootIndex(GameObject go) { return s_roots.IndexOf(go); }

		/// <summary>SetSiblingIndex on a root: moves it in the scene's root order.</summary>
		internal static void MoveRoot(GameObject go, int index)
		{
			if (s_roots.Remove(go))
				s_roots.Insert(Mathf.Clamp(index, 0, s_roots.Count), go);
		}

		internal static IEnumerable<GameObject> AllSceneObjects()
		{
			foreach (GameObject root in Roots())
				foreach (GameObject g in root.SelfAndDescendants(true))
					if (!g._destroyed)
						yield return g;
		}

		internal static void Register(Behaviour b)
		{
			if (s_liveSet.Add(b))
				s_live.Add(b);
		}

		internal static void Unregister(Behaviour b)
		{
			if (s_liveSet.Remove(b))
				s_live.Remove(b);
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			s_destroyQueue.Add((obj, Time.time + Math.Max(0f, delay)));
		}

		/// <summary>Runs the action on the main thread in the next frame, after Update: how a plug-in's answers arrive.</summary>
		public static void RunNextFrame(Action action)
		{
			lock (s_nextFrame)
				s_nextFrame.Add(action);
		}

		static void RunQueued()
		{
			Action[] now;
			lock (s_nextFrame)
			{
				now = s_nextFrame.ToArray();
				s_nextFrame.Clear();
			}
			foreach (Action action in now)
			{
				try
				{
					action();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
		#endregion

		#region Scenes
		/// <summary>The host names what a scene holds: the builder creates its root objects.</summary>
		public static void RegisterScene(int index, Action build) { s_scenes[index] = build; }

		/// <summary>Loads a scene: every root not kept by DontDestroyOnLoad goes, then the scene's roots are built.</summary>
		public static void LoadScene(int index)
		{
			foreach (GameObject root in Roots().Where(g => !g._dontDestroyOnLoad))
				Lifecycle.Destroy(root);
			Time.OnSceneLoaded();
			if (s_scenes.TryGetValue(index, out Action build))
				build();
			else
				Debug.LogError("Scene " + index + " couldn't be loaded: no such scene in the build.");
		}

		internal static AsyncOperation LoadSceneAsync(int index)
		{
			var op = new AsyncOperation();
			op._onDone = () => LoadScene(index);
			return op;
		}

		internal static void AddPending(AsyncOperation op) { s_pending.Add(op); }

		/// <summary>Makes a scene root the way a scene file would: components added, their fields wired (see SceneWiring).</summary>
		public static GameObject CreateSceneObject(string name, params Type[] components)
		{
			var go = new GameObject(name, false);
			foreach (Type t in components)
				go.AddComponent(t);
			SceneWiring.Fill(go);
			Lifecycle.SetInScene(go, true);
			AddRoot(go);
			Lifecycle.Activated(go);
			return go;
		}

		/// <summary>Builds a scene's roots from a scene file (see PrefabLoader.LoadScene).</summary>
		public static void LoadSceneFile(string file) { PrefabLoader.LoadScene(file); }

		#endregion

		#region Frames
		/// <summary>Runs one frame of the game.</summary>
		public static void Frame()
		{
			Time.Advance(FrameTime);
			Input.NextFrame();
			foreach (AsyncOperation op in s_pending.ToArray())
				if (op._doneFrame <= Time.frameCount)
				{
					s_pending.Remove(op);
					op.Finish();
				}

			foreach (Behaviour b in s_live.ToArray())
				if (!b._started && b is MonoBehaviour && b.isActiveAndEnabled && !b._destroyed)
				{
					b._started = true;
					Messages.Send(b, "Start", null);
				}
			foreach (Behaviour b in s_live.ToArray())
				if (b._started && b.isActiveAndEnabled && !b._destroyed)
					Messages.Send(b, "Update", null);
			AfterUpdate?.Invoke();
			RunQueued();
			Scheduler.Resume(false);
			foreach (Behaviour b in s_live.ToArray())
				if (b._started && b.isActiveAndEnabled && !b._destroyed)
					Messages.Send(b, "LateUpdate", null);
			Scheduler.Resume(true);

			foreach (var entry in s_destroyQueue.ToArray())
				if (entry.at <= Time.time)
				{
					s_destroyQueue.Remove(entry);
					Lifecycle.Destroy(entry.obj);
				}
		}

		/// <summary>Runs frames for that much game time.</summary>
		public static void Run(float seconds)
		{
			int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
			for (int i = 0; i < frames; i++)
				Frame();
		}

		/// <summary>Sends OnApplicationPause(pause) to every live script, as Unity does when the app goes to the background and back.</summary>
		public static void Pause(bool pause)
		{
			foreach (Behaviour b in s_live.ToArray())
				Messages.Send(b, "OnApplicationPause", pause);
		}
		#endregion

		#region Input
		/// <summary>Finds an active object by name or path (as the host's commands name it); "name#n" is the n-th of them, in screen order.</summary>
		public static GameObject FindActive(string nameOrPath)
		{
			int mark = nameOrPath.LastIndexOf('#');
			if (mark > 0 && int.TryParse(nameOrPath.Substring(mark + 1), out int n) && n > 0)
			{
				string path = nameOrPath.Substring(0, mark);
				return AllSceneObjects().Where(g => g.activeInHierarchy && (PathOf(g) == path || PathOf(g).EndsWith("/" + path))).Skip(n - 1).FirstOrDefault();
			}
			GameObject go = GameObject.Find(nameOrPath);
			if (go != null)
				return go;
			// A path that does not start at a root: match its end.
			string[] parts = nameOrPath.Split('/');
			return AllSceneObjects().FirstOrDefault(g => g.activeInHierarchy && PathOf(g).EndsWith("/" + nameOrPath) && g.name == parts[parts.Length - 1]);
		}

		/// <summary>A tap on the object: pointer down, up and click reach the nearest handlers, as Unity's event system sends them.</summary>
		public static bool Tap(GameObject go)
		{
			bool handled = PointerDown(go);
			return PointerUp(go) | handled;
		}

		/// <summary>A finger comes down on the object (and stays until PointerUp: a hold).</summary>
		public static bool PointerDown(GameObject go)
		{
			return ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(go, new PointerEventData(), (h, d) => h.OnPointerDown((PointerEventData)d)) != null;
		}

		/// <summary>The finger lifts off the object: pointer up, then the click.</summary>
		public static bool PointerUp(GameObject go)
		{
			var data = new PointerEventData();
			bool handled = ExecuteEvents.ExecuteHierarchy<IPointerUpHandler>(go, data, (h, d) => h.OnPointerUp((PointerEventData)d)) != null;
			handled |= ExecuteEvents.ExecuteHierarchy<IPointerClickHandler>(go, data, (h, d) => h.OnPointerClick((PointerEventData)d)) != null;
			return handled;
		}
		#endregion

		#region Screen
		/// <summary>The path of an object from its root.</summary>
		public static string PathOf(GameObject go)
		{
			var names = new List<string>();
			for (Transform t = go.transform; t != null; t = t._parent)
				names.Add(t.name);
			names.Reverse();
			return string.Join("/", names);
		}

		/// <summary>The active objects, indented by depth, with the texts they show.</summary>
		public static string DescribeScreen()
		{
			var sb = new StringBuilder();
			foreach (GameObject root in Roots())
				Describe(root, 0, sb);
			return sb.ToString();
		}

		static void Describe(GameObject go, int depth, StringBuilder sb)
		{
			if (!go.activeInHierarchy)
				return;
			sb.Append(new string(' ', depth * 2)).Append(go.name);
			foreach (Component c in go.LiveComponents())
				if (c is IShowsText text && (!(c is Behaviour b) || b.enabled) && !string.IsNullOrEmpty(text.ShownText))
					sb.Append(" \"").Append(text.ShownText.Replace("\n", "\\n")).Append('"');
			sb.Append('\n');
			foreach (Transform child in go.transform._children.ToArray())
				Describe(child.gameObject, depth + 1, sb);
		}
		#endregion

		/// <summary>Forgets every object and timer: a fresh player (tests start from here).</summary>
		public static void Reset()
		{
			Resetting?.Invoke();
			foreach (GameObject root in Roots())
				Lifecycle.Destroy(root);
			s_roots.Clear();
			s_live.Clear();
			s_liveSet.Clear();
			s_destroyQueue.Clear();
			s_scenes.Clear();
			s_pending.Clear();
			lock (s_nextFrame)
				s_nextFrame.Clear();
			Scheduler.Clear();
			Time.Reset();
			Input.Reset();
		}
	}

	/// <summary>What a component that shows text on the screen shows (read by the host's screen command).</summary>
	public interface IShowsText
	{
		string ShownText { get; }
	}
}
