/*
 * Named arguments for a scenario run, stored as boxed objects and read back typed through Get<T>,
 * plus a finish callback that ScenarioMng hands to the SceneCmd it starts.
 */
using System;
using System.Collections.Generic;

namespace Scenario {

// Scenarioの引数用
public class ScenarioArgs
{
	public TriggerCallback finishCallback;
	Dictionary<string, object> dict = new Dictionary<string, object>();

	public ScenarioArgs()
	{
	}

	public void Add(string varName, object obj, bool isOverride = true)
	{
		if(varName==null)
		{
			return;
		}

		// With isOverride, the newest value replaces any old one; without it, the first value for
		// a name is kept. A null name is ignored.
		if(isOverride == true)
		{
			if(dict.ContainsKey(varName) == true)
			{
				dict.Remove(varName);
			}
			
			dict.Add(varName, obj);
		}
		else
		{
			if(dict.ContainsKey(varName) == false)
			{
				dict.Add(varName, obj);
			}
		}
	}

	[System.Reflection.ObfuscationAttribute(Exclude=true)]
	object Get(string varName)
	{
		if(varName==null)
		{
			return null;
		}

		if(dict.ContainsKey(varName) == false)
		{
			return null;
		}

		return dict[varName];
	}

	[System.Reflection.ObfuscationAttribute(Exclude=true)]
	public T Get<T>(string varName, T defaultValue)
	{
		object rtn = Get(varName);

		if(rtn!=null)
		{
			switch(Type.GetTypeCode(typeof(T)))
			{
			case TypeCode.Single:
			{
				// An int stored for a float request is widened, so 3 comes back as 3.0f; any other
				// type mismatch throws InvalidCastException at the unboxing cast. A stored null
				// returns defaultValue.
				if(Type.GetTypeCode(rtn.GetType())==TypeCode.Int32)
				{
					float widened = (int)rtn;
					return (T)(object)widened;
				}
				else
				{
					return (T)rtn;
				}
			}
			}
			return (T)rtn;
		}

		return defaultValue;
	}
}

} // namespace Scenario
