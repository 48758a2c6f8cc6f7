// Stand-in for the NGUI widget kit: EventDelegate, a callback kept in a widget's event list.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// One entry of an event list (onChange, onFinished...). It calls either a delegate or a method
/// named on a target behaviour. A one-shot entry removes itself from the list it fired from.
/// </summary>
[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	[SerializeField]
	MonoBehaviour mTarget;

	[SerializeField]
	string mMethodName;

	public bool oneShot = false;

	Callback mCachedCallback;

	public EventDelegate()
	{
	}

	public EventDelegate(Callback call)
	{
		Set(call);
	}

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		Set(target, methodName);
	}

	public MonoBehaviour target
	{
		get { return mTarget; }
		set
		{
			mTarget = value;
			mCachedCallback = null;
		}
	}

	public string methodName
	{
		get { return mMethodName; }
		set
		{
			mMethodName = value;
			mCachedCallback = null;
		}
	}

	/// <summary>The entry names something to call.</summary>
	public bool isValid
	{
		get
		{
			if (mCachedCallback != null)
			{
				return true;
			}
			return mTarget != null && !string.IsNullOrEmpty(mMethodName);
		}
	}

	/// <summary>The entry's target, if any, is alive and enabled.</summary>
	public bool isEnabled
	{
		get
		{
			if (mCachedCallback != null)
			{
				MonoBehaviour mb = mCachedCallback.Target as MonoBehaviour;
				if ((object)mb != null)
				{
					return mb != null && mb.enabled;
				}
				return true;
			}
			return mTarget != null && mTarget.enabled;
		}
	}

	public void Set(Callback call)
	{
		Clear();
		if (call != null)
		{
			mCachedCallback = call;
			mTarget = call.Target as MonoBehaviour;
			mMethodName = call.Method.Name;
		}
	}

	public void Set(MonoBehaviour target, string methodName)
	{
		Clear();
		mTarget = target;
		mMethodName = methodName;
	}

	public void Clear()
	{
		mTarget = null;
		mMethodName = null;
		mCachedCallback = null;
	}

	Callback GetCallback()
	{
		if (mCachedCallback == null && mTarget != null && !string.IsNullOrEmpty(mMethodName))
		{
			MethodInfo method = null;
			for (Type t = mTarget.GetType(); t != null && method == null; t = t.BaseType)
			{
				// Only a method with no parameters and a void return is bound here. NGUI's
				// EventDelegate also binds methods that take parameters and passes them the values
				// from its parameter list.
				method = t.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			}
			if (method != null && method.ReturnType == typeof(void))
			{
				mCachedCallback = (Callback)Delegate.CreateDelegate(typeof(Callback), mTarget, method);
			}
		}
		return mCachedCallback;
	}

	/// <summary>Calls the entry. Returns false when there is nothing to call.</summary>
	public bool Execute()
	{
		Callback call = GetCallback();
		if (call == null)
		{
			if (mTarget != null && !string.IsNullOrEmpty(mMethodName))
			{
				mTarget.SendMessage(mMethodName, SendMessageOptions.DontRequireReceiver);
				return true;
			}
			return false;
		}
		MonoBehaviour mb = call.Target as MonoBehaviour;
		if ((object)mb != null && mb == null)
		{
			return false;
		}
		call();
		return true;
	}

	public override bool Equals(object obj)
	{
		if (obj == null)
		{
			return !isValid;
		}
		Callback call = obj as Callback;
		if (call != null)
		{
			Callback mine = GetCallback();
			if (mine != null)
			{
				return mine.Equals(call);
			}
			return (object)mTarget == call.Target && mMethodName == call.Method.Name;
		}
		EventDelegate del = obj as EventDelegate;
		if (del != null)
		{
			if (ReferenceEquals(this, del))
			{
				return true;
			}
			if (mCachedCallback != null && del.mCachedCallback != null)
			{
				return mCachedCallback.Equals(del.mCachedCallback);
			}
			return (object)mTarget == (object)del.mTarget && mMethodName == del.mMethodName;
		}
		return false;
	}

	public override int GetHashCode()
	{
		return mMethodName != null ? mMethodName.GetHashCode() : 0;
	}

	public override string ToString()
	{
		if (mTarget != null)
		{
			return mTarget.GetType().Name + "/" + mMethodName;
		}
		return mMethodName;
	}

	// ---- lists of entries ----

	/// <summary>
	/// Calls every entry of the list in order. One-shot entries are taken out once they have run.
	/// </summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
		{
			return;
		}
		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];
			// A null entry is taken out of the list here. NGUI's EventDelegate.Execute steps over
			// a null entry and leaves it in place.
			if (del == null)
			{
				list.RemoveAt(i);
				continue;
			}
			try
			{
				del.Execute();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			// The callback may have changed the list.
			if (i >= list.Count)
			{
				break;
			}
			if (list[i] != del)
			{
				continue;
			}
			if (del.oneShot)
			{
				list.RemoveAt(i);
				continue;
			}
			++i;
		}
	}

	public static bool IsValid(List<EventDelegate> list)
	{
		if (list != null)
		{
			for (int i = 0; i < list.Count; ++i)
			{
				EventDelegate del = list[i];
				if (del != null && del.isValid)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>Makes the callback the list's only entry.</summary>
	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null)
		{
			return null;
		}
		EventDelegate del = new EventDelegate(callback);
		list.Clear();
		list.Add(del);
		return del;
	}

	public static void Set(List<EventDelegate> list, EventDelegate del)
	{
		if (list != null)
		{
			list.Clear();
			list.Add(del);
		}
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		return Add(list, callback, false);
	}

	/// <summary>Adds the callback unless the list already holds it.</summary>
	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
	{
		if (list == null)
		{
			return null;
		}
		for (int i = 0; i < list.Count; ++i)
		{
			EventDelegate existing = list[i];
			if (existing != null && existing.Equals(callback))
			{
				return existing;
			}
		}
		EventDelegate del = new EventDelegate(callback);
		del.oneShot = oneShot;
		list.Add(del);
		return del;
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev)
	{
		Add(list, ev, ev != null && ev.oneShot);
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
	{
		if (list == null || ev == null)
		{
			return;
		}
		for (int i = 0; i < list.Count; ++i)
		{
			EventDelegate existing = list[i];
			if (existing != null && existing.Equals(ev))
			{
				return;
			}
		}
		EventDelegate copy = new EventDelegate();
		copy.mTarget = ev.mTarget;
		copy.mMethodName = ev.mMethodName;
		copy.mCachedCallback = ev.mCachedCallback;
		copy.oneShot = oneShot;
		list.Add(copy);
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list != null)
		{
			for (int i = 0; i < list.Count; ++i)
			{
				EventDelegate del = list[i];
				if (del != null && del.Equals(callback))
				{
					list.RemoveAt(i);
					return true;
				}
			}
		}
		return false;
	}

	public static bool Remove(List<EventDelegate> list, EventDelegate ev)
	{
		if (list != null)
		{
			for (int i = 0; i < list.Count; ++i)
			{
				EventDelegate del = list[i];
				if (del != null && del.Equals(ev))
				{
					list.RemoveAt(i);
					return true;
				}
			}
		}
		return false;
	}
}
