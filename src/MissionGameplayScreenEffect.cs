/*
 * Wraps the PlayableDirector that plays one screen effect of a given type. It exposes the effect's
 * duration and current time and lets callers change its speed or reset it.
 */
using System;
using static Valrovel.Data;
using UnityEngine;
using UnityEngine.Playables;

public class MissionGameplayScreenEffect : MonoBehaviour
{
	[SerializeField]
	private MissionEvent.EScreenEffectType type;

	[SerializeField]
	private PlayableDirector playableDirector;

	public MissionEvent.EScreenEffectType EffectType
	{
		get
		{
			return this.type;
		}
	}

	public double EffectDuration
	{
		get
		{
			return this.playableDirector.playableAsset.duration;
		}
	}

	public float PlaybackSpeed
	{
		set
		{
			try
			{
				// The speed is only set while the director has a valid graph, and any failure is
				// logged.
				if (this.playableDirector != null && this.playableDirector.playableGraph.IsValid())
				{
					this.playableDirector.playableGraph.GetRootPlayable(0).SetSpeed(value);
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("Cannot set the playable speed. " + ex);
			}
		}
	}

	public double PlaybackTime
	{
		get
		{
			return this.playableDirector.time;
		}
	}

	public void Stop()
	{
		// Rewinds to 0 before stopping, then evaluates so the effect shows its starting state.
		this.playableDirector.time = 0.0;
		this.playableDirector.Stop();
		this.playableDirector.Evaluate();
	}
}
