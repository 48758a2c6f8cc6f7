/*
 * Planet record: id, radius and the radius relative to the standard.
 */
using UnityEngine;

public class entityPlanet {
	public string id;
	public float radius;
	public float radius_rate;
}
