/*
 * A ScriptableObject asset holding a string array, which is null until assigned.
 */
using UnityEngine;

public class StringHolder : ScriptableObject
{
	public string[] content = null;
}
