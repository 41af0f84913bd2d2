/*
 * Spins its object every frame, in edit mode too, at rotationAxis times scale degrees per second.
 * It restarts from the identity rotation each time it is enabled.
 */
using UnityEngine;

namespace Dorvenex.Compoents {
	[ExecuteInEditMode]
	public class Rotator : MonoBehaviour {
		public Vector3 rotationAxis;
		public float scale;
		private Transform _transform;

		private void Awake () {
			_transform = transform;	
		}

		// Update is called once per frame
		private void Update () {
	        float delta = Time.deltaTime;
			_transform.Rotate ( rotationAxis*delta*scale);
		}

		private void OnEnable () {
			_transform.rotation = Quaternion.identity;
		}
	}
}
