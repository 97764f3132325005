// Small working replacement of the Ferr2D terrain path: only the members the game's scripts call.
using System.Collections.Generic;
using UnityEngine;

// The terrain's outline as points local to this object.
public class Ferr2D_Path : MonoBehaviour {
	public List<Vector2> pathVerts = new List<Vector2>();

	// The local rectangle enclosing all points (empty at the origin when there are none).
	public Rect GetBounds() {
		if (pathVerts.Count == 0)
			return new Rect(0.0f, 0.0f, 0.0f, 0.0f);
		float xMin = pathVerts[0].x, xMax = pathVerts[0].x, yMin = pathVerts[0].y, yMax = pathVerts[0].y;
		foreach (Vector2 p in pathVerts) {
			xMin = System.Math.Min(xMin, p.x);
			xMax = System.Math.Max(xMax, p.x);
			yMin = System.Math.Min(yMin, p.y);
			yMax = System.Math.Max(yMax, p.y);
		}
		return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
	}
}
