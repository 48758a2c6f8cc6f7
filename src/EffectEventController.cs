/*
 * Plays camera-shake animations at set times during a battle. Awake finds an Animator, first on
 * the "CameraShaker" object and otherwise on the main camera, and keeps it disabled until the
 * first shake. Update advances a battle clock and fires each timed event once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EffectEventController : MonoBehaviour
{
	public enum Category
	{
		Shake01,
		Side01,
		UpDown01
	}

	[Serializable]
	public class EffectEvent
	{
		public float timing;

		public Category category;

		public int param;
	}

	/// <summary>
	/// Events fire in list order, so the list must be sorted by ascending timing. An early entry
	/// placed after a later one waits for that later one.
	/// </summary>
	public List<EffectEvent> timing = new List<EffectEvent>();

	private float _time;

	private int _index;

	private Animator _target;

	public float time
	{
		get
		{
			return _time;
		}
	}

	private void Awake()
	{
		_time = 0f;
		_index = 0;
		if (_target == null)
		{
			GameObject cameraShaker = GameObject.Find("CameraShaker");
			if (cameraShaker != null)
			{
				_target = cameraShaker.GetComponent<Animator>();
			}
			if (_target != null)
			{
				_target.enabled = false;
			}
		}
		if (_target == null)
		{
			_target = Camera.main.GetComponent<Animator>();
			if (_target != null)
			{
				_target.enabled = false;
			}
		}
		// Without an Animator the component disables itself, so Update never runs.
		base.enabled = _target != null;
	}

	private void ShakeCamera(string trigger)
	{
		if (_target != null)
		{
			_target.enabled = true;
			_target.Play(trigger, 0, 0f);
		}
	}

	private void Update()
	{
		_time += EarthUtil.GetBattleDeltaTime();
		if (timing.Count <= 0)
		{
			return;
		}
		// Several events that are due in one frame all fire in that frame.
		while (timing.Count > _index && timing[_index].timing <= _time)
		{
			switch (timing[_index].category)
			{
			case Category.Shake01:
				ShakeCamera("Shake01");
				break;
			case Category.Side01:
				ShakeCamera("Side01");
				break;
			case Category.UpDown01:
				ShakeCamera("UpDown01");
				break;
			}
			_index++;
		}
		// When every event has fired, the component disables itself and the clock stops.
		if (timing.Count <= _index)
		{
			base.enabled = false;
		}
	}

	private IEnumerator Shake(int n)
	{
		Camera c = Camera.main;
		Vector3 o = c.transform.position;
		for (int i = 0; i < n; i++)
		{
			Vector3 p = o;
			p += c.transform.right * 0.2f * Mathf.Sin(Time.time * 30f);
			Camera.main.transform.position = p;
			yield return null;
		}
	}
}
