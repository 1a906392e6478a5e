// Stand-in for the Unity 4 engine (headless): cameras (projection between world, viewport and screen; nothing is drawn).
using System;

namespace UnityEngine {
	public sealed class Camera : Behaviour {
		internal float fieldOfView = 60f;     // vertical, degrees
		internal float farClipPlane = 1000f;

		internal Camera() {
		}

		public float nearClipPlane { get; internal set; } = 0.3f;
		public bool orthographic { internal get; set; }
		public float orthographicSize { get; set; } = 5f;

		internal float aspect { get { return (float)Screen.width / Screen.height; } }

		// The first enabled camera on an active object tagged MainCamera.
		public static Camera main {
			get {
				foreach (Camera c in (Camera[])Object.FindObjectsOfType(typeof(Camera))) {
					if (c.enabled && c.CompareTag("MainCamera")) {
						return c;
					}
				}
				return null;
			}
		}

		public void Render() {
		}

		// Half the view's width and height at distance z along the camera's forward.
		Vector2 HalfExtents(float z) {
			float h = orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(h * aspect, h);
		}

		Vector3 ToCamera(Vector3 world) { return Quaternion.Inverse(transform.rotation) * (world - transform.position); }
		Vector3 ToWorld(Vector3 local) { return transform.position + transform.rotation * local; }

		public Vector3 WorldToViewportPoint(Vector3 position) {
			Vector3 p = ToCamera(position);
			Vector2 half = HalfExtents(p.z);
			return new Vector3(0.5f + 0.5f * p.x / half.x, 0.5f + 0.5f * p.y / half.y, p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}

		internal Vector3 ViewportToWorldPoint(Vector3 position) {
			Vector2 half = HalfExtents(position.z);
			return ToWorld(new Vector3((2f * position.x - 1f) * half.x, (2f * position.y - 1f) * half.y, position.z));
		}

		public Vector3 ScreenToWorldPoint(Vector3 position) {
			return ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
		}

		// From the near plane, away from the eye (along forward when orthographic).
		public Ray ScreenPointToRay(Vector3 position) {
			Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 dir = orthographic ? transform.rotation * Vector3.forward : near - transform.position;
			return new Ray(near, dir);
		}
	}
}
