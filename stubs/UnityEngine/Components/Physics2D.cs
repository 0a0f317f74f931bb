// Stand-in for Unity's 2D colliders: Collider2D and BoxCollider2D keep their shape, and once a frame
// (after Update) the stand-in looks at every active, enabled collider's world rectangle: when two start to
// overlap, OnTriggerEnter2D(other) goes to the scripts of both objects; when they stop, OnTriggerExit2D(other).
// There is no other physics here.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public abstract class Collider2D : Behaviour
	{
		/// <summary>The world rectangle it covers (centre and size).</summary>
		internal abstract Rect WorldRect();

		void OnEnable() { Triggers2D.Add(this); }
		void OnDisable() { Triggers2D.Remove(this); }
	}

	public sealed class BoxCollider2D : Collider2D
	{
		[SerializeField] Vector2 m_Size = Vector2.one;

		public Vector2 size { get { return m_Size; } set { m_Size = value; } }

		internal override Rect WorldRect()
		{
			Vector3 centre = transform.position;
			Vector3 scale = transform.lossyScale;
			float w = Math.Abs(m_Size.x * scale.x), h = Math.Abs(m_Size.y * scale.y);
			return new Rect(centre.x - w / 2f, centre.y - h / 2f, w, h);
		}
	}

	/// <summary>The 2D trigger check, run once a frame by the player.</summary>
	internal static class Triggers2D
	{
		static readonly List<Collider2D> s_colliders = new List<Collider2D>();
		static readonly HashSet<(Collider2D, Collider2D)> s_touching = new HashSet<(Collider2D, Collider2D)>();

		static Triggers2D() { Player.AfterUpdate += Step; }

		public static void Add(Collider2D c)
		{
			if (!s_colliders.Contains(c))
				s_colliders.Add(c);
		}

		public static void Remove(Collider2D c) { s_colliders.Remove(c); }

		static bool Live(Collider2D c) { return !c._destroyed && c.isActiveAndEnabled; }

		static bool Overlap(Rect a, Rect b)
		{
			return a.xMin < b.xMax && b.xMin < a.xMax && a.yMin < b.yMax && b.yMin < a.yMax;
		}

		static void Step()
		{
			Collider2D[] live = s_colliders.Where(Live).ToArray();
			Rect[] rects = live.Select(c => c.WorldRect()).ToArray();
			var now = new HashSet<(Collider2D, Collider2D)>();
			for (int i = 0; i < live.Length; i++)
				for (int j = i + 1; j < live.Length; j++)
					if (live[i].gameObject != live[j].gameObject && Overlap(rects[i], rects[j]))
						now.Add(Key(live[i], live[j]));

			foreach (var pair in s_touching.Where(p => !now.Contains(p)).ToArray())
			{
				s_touching.Remove(pair);
				Send(pair.Item1, pair.Item2, "OnTriggerExit2D");
			}
			foreach (var pair in now.Where(p => !s_touching.Contains(p)).ToArray())
			{
				s_touching.Add(pair);
				Send(pair.Item1, pair.Item2, "OnTriggerEnter2D");
			}
		}

		static (Collider2D, Collider2D) Key(Collider2D a, Collider2D b)
		{
			return a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
		}

		static void Send(Collider2D a, Collider2D b, string message)
		{
			SendTo(a, b, message);
			SendTo(b, a, message);
		}

		/// <summary>Sends the message to the scripts on the collider's object, naming the other collider.</summary>
		static void SendTo(Collider2D self, Collider2D other, string message)
		{
			if (self._destroyed || self.gameObject == null || self.gameObject._destroyed)
				return;
			foreach (Component c in self.gameObject.LiveComponents().ToArray())
				if (c is MonoBehaviour)
					Messages.Send(c, message, other);
		}
	}
}
