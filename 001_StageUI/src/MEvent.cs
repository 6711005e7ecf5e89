/*
 * Provides two event types, one passing a payload and one without, that store subscribers as pairs
 * of a Unity object and a callback. Removing a listener only clears its object link. FireEvent
 * purges entries whose object was cleared or destroyed before invoking the rest. A removal made
 * during a fire therefore takes effect at once, without reshaping the list being iterated.
 */
using Object = UnityEngine.Object;
using System.Collections.Generic;

public class MEvent<T>
{
	private class SubsriberInfo
	{
		public Object carry;
		public System.Action<T> action;
	}
	
	
	private List<SubsriberInfo> _actList = new List<SubsriberInfo>();

	/// <summary>
	/// Adding the same object and delegate pair again is ignored. A pair added with a null object
	/// is stored but is purged before it is ever invoked.
	/// </summary>
	public void AddListener(Object linkedObject, System.Action<T> action)
	{
		foreach (var a in _actList)
		{
			if (a.carry == linkedObject && a.action == action)
			{
				return;
			}
		}
		_actList.Add(new SubsriberInfo() { carry = linkedObject, action = action});
	}

	public void RemoveAllListeners()
	{
		// Unlinks every entry, as RemoveListener does, so a FireEvent in progress skips them.
		foreach (var a in _actList) a.carry = null;
	}

	public void RemoveListener(
		Object linkedObject,
		System.Action<T> action)
	{
		foreach (var a in _actList)
		{
			if (a.carry == linkedObject && a.action == action)
			{
				a.carry = null;
			}
		}
	}

	/// <summary>
	/// Clears every entry tied to this object, whatever its callback.
	/// </summary>
	public void RemoveListener(Object linkedObject)
	{
		foreach (var a in _actList)
		{
			if (a.carry == linkedObject)
			{
				a.carry = null;
			}
		}
	}

	public void FireEvent(T data)
	{
		// Unity objects test false once destroyed, so subscribers whose object was destroyed are
		// dropped here without an explicit removal.
		_actList.RemoveAll((x) => !x.carry);

		// The bound is captured before the loop, so listeners added by a callback are appended
		// past it and first run on the next fire.
		int w = _actList.Count;
		for (int i = 0; i < w; i++)
		{
			var a = _actList[i];
			
			// This is checked again because a callback earlier in this same fire may have removed
			// this entry or destroyed its object.
			if(a.carry)
			{
				a.action?.Invoke(data);
			}
		}
	}
}


/// <summary>
/// Uses the same subscription and purge scheme as the generic MEvent, for callbacks that take no
/// data.
/// </summary>
public class MEvent
{
	private class SubsriberInfo
	{
		public Object carry;
		public System.Action action;
	}
	
	
	private List<SubsriberInfo> actList = new List<SubsriberInfo>();

	public void AddListener(Object linkedObject, System.Action action)
	{
		foreach (var a in actList)
		{
			if (a.carry == linkedObject && a.action == action)
			{
				return;
			}
		}
		actList.Add(new SubsriberInfo() { carry = linkedObject, action = action});
	}

	public void RemoveAllListeners()
	{
		foreach (var a in actList) a.carry = null;
	}

	public void RemoveListener(
		Object linkedObject,
		System.Action action)
	{
		foreach (var a in actList)
		{
			if (a.carry == linkedObject && a.action == action)
			{
				a.carry = null;
			}
		}
	}

	public void RemoveListener(Object linkedObject)
	{
		foreach (var a in actList)
		{
			if (a.carry == linkedObject)
			{
				a.carry = null;
			}
		}
	}

	public void FireEvent()
	{
		actList.RemoveAll((x) => !x.carry);

		//! INVOKE LIST CAN BE CHANGED VIA ADDLISTENER
		int w = actList.Count;
		for (int i = 0; i < w; i++)
		{
			var a = actList[i];
			
			if(a.carry)
			{
				a.action?.Invoke();
			}
		}
	}
}
