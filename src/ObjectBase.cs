/*
 * Holds a reflection filter for members declared directly on a type, of any visibility.
 */
using System.Reflection;

using UnityEngine;

public class ObjectBase
{

	public ObjectBase(){}

	static readonly BindingFlags flags =
		BindingFlags.DeclaredOnly |
		BindingFlags.Instance |
		BindingFlags.Static |
		BindingFlags.Public |
		BindingFlags.NonPublic;
}
