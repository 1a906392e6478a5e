// Stand-in for the Unity 4 engine (headless): coroutines and what they can wait for.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class YieldInstruction {
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForFixedUpdate : YieldInstruction {
	}

	public sealed class WaitForEndOfFrame : YieldInstruction {
	}

	public class AsyncOperation : YieldInstruction {
		public bool isDone { get; internal set; }
	}

	public sealed class Coroutine : YieldInstruction {
		internal enum Wait { Frame, Time, FixedUpdate, EndOfFrame, Until }

		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator root;
		internal readonly string methodName;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal Wait wait;
		internal float resumeTime;
		internal int resumeFrame;
		internal System.Func<bool> until;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
			this.owner = owner;
			root = routine;
			this.methodName = methodName;
			stack.Push(routine);
		}

		internal void Stop() {
			done = true;
			owner.coroutines.Remove(this);
		}

		// Runs the routine up to its next yield and notes what it waits for.
		internal void Advance() {
			while (!done) {
				var top = stack.Peek();
				bool more;
				try {
					more = top.MoveNext();
				} catch (System.Exception e) {
					Engine.ReportException(e);
					more = false;
					stack.Clear();
				}
				if (!more) {
					if (stack.Count > 0) {
						stack.Pop();
					}
					if (stack.Count == 0) {
						Stop();
						return;
					}
					continue;
				}
				object y = top.Current;
				wait = Wait.Frame;
				resumeFrame = Engine.frameCount + 1;
				if (y is IEnumerator) {
					stack.Push((IEnumerator)y);
					continue;
				}
				if (y is WaitForSeconds) {
					wait = Wait.Time;
					resumeTime = Time.time + ((WaitForSeconds)y).seconds;
				} else if (y is WaitForFixedUpdate) {
					wait = Wait.FixedUpdate;
				} else if (y is WaitForEndOfFrame) {
					wait = Wait.EndOfFrame;
				} else if (y is Coroutine) {
					var other = (Coroutine)y;
					wait = Wait.Until;
					until = () => other.done;
				} else if (y is AsyncOperation) {
					var op = (AsyncOperation)y;
					wait = Wait.Until;
					until = () => op.isDone;
				} else if (y is WWW) {
					var www = (WWW)y;
					wait = Wait.Until;
					until = () => www.isDone;
				}
				return;
			}
		}
	}
}
