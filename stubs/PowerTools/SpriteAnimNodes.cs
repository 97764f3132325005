// Small working replacement of the PowerTools sprite animation nodes: only the members the game's scripts call.
using UnityEngine;

namespace PowerTools {
	// Points attached to an animated sprite (e.g. a hand), given as positions local to this object.
	public class SpriteAnimNodes : MonoBehaviour {
		[SerializeField] private Vector2[] m_nodePositions = new Vector2[0];

		// World position of node n; the object's own position when that node has no data.
		public Vector3 GetPosition(int n) {
			if (n < 0 || n >= m_nodePositions.Length)
				return transform.position;
			Vector3 scale = transform.lossyScale;
			Vector3 local = new Vector3(m_nodePositions[n].x * scale.x, m_nodePositions[n].y * scale.y, 0.0f);
			return transform.position + transform.rotation * local;
		}
	}
}
