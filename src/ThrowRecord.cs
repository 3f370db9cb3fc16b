/*
 * Holds values captured for one throw: aim, positions, run speeds, javelin state, result distance,
 * and successful run taps keyed by a float.
 */
using UnityEngine;
using System.Collections.Generic;

public class ThrowRecord {
	public float javelinAngle;
	public float aimError;
	public Vector2 throwPosition;
	public float throwRunSpeed;
	public float weighedAvgRunSpeed;
	public Vector2 throwJavelinPosition;
	public Vector2 throwJavelinVelocity;
	public float throwResultDistance;
	public Dictionary<float, Vector2> runSuccessTaps = new Dictionary<float, Vector2> ();
}
