using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles the app going to the background and coming back: on the way out the spin statistics
/// are sent and the game is saved; on the way back the registered callbacks run (server time is
/// fetched again, a review screen learns the player came back from the store, ...). Both start
/// only once the game is fully loaded.
/// </summary>
public class BrainForPausing : MonoBehaviour
{
	public static BrainForPausing instance;

	private readonly List<Action> _backFromPauseCallbacks = new List<Action>();
	private bool _afterLoaded;

	private void Awake()
	{
		instance = this;
	}

	/// <summary>Called by Brain once everything is loaded.</summary>
	public void AfterLoaded()
	{
		_afterLoaded = true;
	}

	public void AddBackFromPauseCallback(Action cb)
	{
		_backFromPauseCallbacks.Add(cb);
	}

	public void RemoveBackFromPauseCallback(Action cb)
	{
		_backFromPauseCallbacks.Remove(cb);
	}

	private void OnApplicationPause(bool paused)
	{
		FC.Debug.Log("BrainForPausing: " + (paused ? "paused" : "back from pause"));
		if (!_afterLoaded)
		{
			return;
		}

		if (paused)
		{
			if (SlotMachine.instance != null)
			{
				SlotMachine.instance.OnPause();
			}
			DataPersister.instance.SaveData(true);
			return;
		}

		// A callback may remove itself (or others) while the list runs.
		foreach (Action cb in _backFromPauseCallbacks.ToArray())
		{
			cb();
		}
	}
}
