// Stand-in for Unity's Java bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaRunnable). There is no
// Java VM here: every call and field read gives the type's default (null, 0, false), and each distinct
// request is logged once, so the game's code goes on as on a device where the call found nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public delegate void AndroidJavaRunnable();

	public class AndroidJavaObject : IDisposable
	{
		static readonly HashSet<string> s_logged = new HashSet<string>();

		readonly string _className;

		public AndroidJavaObject(string className, params object[] args) : this(className, false) { }

		protected AndroidJavaObject(string className, bool isClass)
		{
			_className = className;
			Asked((isClass ? "class " : "new ") + className);
		}

		/// <summary>Logs a request once: there is no Java side to answer it.</summary>
		protected void Asked(string what)
		{
			lock (s_logged)
				if (!s_logged.Add(what))
					return;
			Debug.Log("AndroidJava (no Java VM): " + what + " -> default");
		}

		public void Call(string methodName, params object[] args) { Asked(_className + "." + methodName + "()"); }
		public T Call<T>(string methodName, params object[] args) { Asked(_className + "." + methodName + "()"); return default(T); }
		public void CallStatic(string methodName, params object[] args) { Asked(_className + "." + methodName + "()"); }
		public T CallStatic<T>(string methodName, params object[] args) { Asked(_className + "." + methodName + "()"); return default(T); }
		public T Get<T>(string fieldName) { Asked(_className + "." + fieldName); return default(T); }
		public T GetStatic<T>(string fieldName) { Asked(_className + "." + fieldName); return default(T); }

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className, true) { }
	}
}
