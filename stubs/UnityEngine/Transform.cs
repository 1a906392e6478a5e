// Stand-in for the Unity 4 engine (headless): the transform hierarchy.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	/// <summary>
	/// Holds local position, rotation and scale with a parent link and child list, and derives
	/// world values by walking up the parents; setting parent recomputes local values to keep world
	/// ones.
	/// </summary>
	public class Transform : Component, IEnumerable {
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentTransform;
		Vector3 localPos;
		Quaternion localRot = Quaternion.identity;
		Vector3 localScl = Vector3.one;

		public Transform parent {
			get { return parentTransform; }
			set {
				Vector3 pos = position;
				Quaternion rot = rotation;
				Vector3 scale = lossyScale;
				SetParentRaw(value);
				position = pos;
				rotation = rot;
				Vector3 parentScale = parentTransform == null ? Vector3.one : parentTransform.lossyScale;
				localScl = new Vector3(Divide(scale.x, parentScale.x), Divide(scale.y, parentScale.y), Divide(scale.z, parentScale.z));
			}
		}

		static float Divide(float a, float b) { return b == 0f ? a : a / b; }

		internal void SetParentRaw(Transform value) {
			if (parentTransform != null) {
				parentTransform.children.Remove(this);
			}
			parentTransform = value;
			if (value != null) {
				value.children.Add(this);
			}
		}

		internal void CopyLocal(Transform other) {
			localPos = other.localPos;
			localRot = other.localRot;
			localScl = other.localScl;
		}

		internal Transform root { get { return parentTransform == null ? this : parentTransform.root; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		public Transform Find(string name) {
			Transform t = this;
			foreach (var part in name.Split('/')) {
				Transform found = null;
				foreach (var child in t.children) {
					if (child.gameObject.name == part) {
						found = child;
						break;
					}
				}
				// Unlike Unity, whose Find returns null for a missing child, this stub makes a
				// blank placeholder child under a placeholder object and carries on down the path.
				if (found == null && t.gameObject.placeholder) {
					bool asset = Engine.buildingAsset;
					Engine.buildingAsset = t.gameObject.isAsset;
					var blank = new GameObject(part);
					Engine.buildingAsset = asset;
					blank.placeholder = true;
					blank.transform.SetParentRaw(t);
					found = blank.transform;
				}
				if (found == null) {
					return null;
				}
				t = found;
			}
			return t;
		}

		public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
		public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
		public Vector3 localScale { get { return localScl; } set { localScl = value; } }
		public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value); } }

		public Vector3 position {
			get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
			set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation {
			get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
			set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
		internal Vector3 right { get { return rotation * Vector3.right; } }

		internal Vector3 lossyScale {
			get { return parentTransform == null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl); }
		}

		internal Vector3 TransformPoint(Vector3 p) {
			return position + rotation * Vector3.Scale(lossyScale, p);
		}

		internal Vector3 InverseTransformPoint(Vector3 p) {
			Vector3 local = Quaternion.Inverse(rotation) * (p - position);
			Vector3 s = lossyScale;
			return new Vector3(Divide(local.x, s.x), Divide(local.y, s.y), Divide(local.z, s.z));
		}
	}
}
