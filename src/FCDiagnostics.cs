/*
 * Shows on-screen diagnostics: total live particles, the busiest particle system, and device
 * memory. Every 30th frame, Update refreshes two Text fields, with memory figures read from the
 * values FCMemoryDebug collects on its own thread after Awake starts it.
 */
using System;
using UnityEngine;
using System.Diagnostics;
using UnityEngine.UI;
using Debug = FC.Debug;

public class FCDiagnostics : MonoBehaviour
{
	public Text _particleInfo;
	public Text _memoryInfo;

	public int _particleLimit = 5000;

	void Awake()
	{
		FCMemoryDebug.init();
	}

	void Update()
	{
		// Runs the refresh once every 30 frames to limit the cost of scanning all particle
		// systems.
		if (Time.frameCount % 30 != 0)
		{
			return;
		}

		UpdateParticleInfo();
		UpdateMemoryInfo();
	}

	void UpdateMemoryInfo()
	{
		// Both byte counts are shown in megabytes, free first, then used.
		_memoryInfo.text = string.Format("Memory (mb): {0:N2} / {1:N2}", FCMemoryDebug.Free/1024f/1024f, FCMemoryDebug.Used/1024f/1024f);
	}

	void UpdateParticleInfo()
	{
		_particleInfo.text = string.Empty;
		
		int particleCount = 0;
		
		string worstOffender = string.Empty;
		int worstOffenderCount = 0;
		
		ParticleSystem[] allParticles = GameObject.FindObjectsOfType<ParticleSystem>();
		foreach (ParticleSystem particles in allParticles)
		{
			// Strict comparison keeps the first system found when counts tie.
			if (particles.particleCount > worstOffenderCount)
			{
				worstOffenderCount = particles.particleCount;
				worstOffender = particles.name;
			}
			
			particleCount += particles.particleCount;
		}
		
		_particleInfo.color = Color.white;
		_particleInfo.text += "Total particles: " + particleCount + "\n";
		
		// The text turns red and names the busiest system only when the total reaches the limit;
		// with no particles anywhere, nothing is named.
		if (!string.IsNullOrEmpty(worstOffender) && particleCount >= _particleLimit)
		{
			_particleInfo.color = Color.red;
			_particleInfo.text += "Worst offender: " + worstOffender + "\n";
			_particleInfo.text += "   with: " + worstOffenderCount + "\n";
			
		}
	}
}
