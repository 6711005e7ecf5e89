/*
 * Extension helpers on UnityEngine.Object that run callbacks after a delay in seconds, on the next
 * frame, or as timed cycles that report progress each frame. The linked object is checked with
 * Unity's null test after the delay and between frames, so destroying it ends the work. Exceptions
 * from callbacks are caught and logged by TryCall, and inside a cycle run they stop the run. The
 * void Run forms are fire-and-forget through Forget, while the RunAsync forms and the first Run
 * can be awaited.
 */
using System;
using UnityEngine;
using Cysharp.Threading.Tasks;

public static class MTask {
    /// <summary>
    /// Awaitable even though it is named Run. The async action receives the linked object, and it
    /// is skipped if the object was destroyed during the delay.
    /// </summary>
    async public static UniTask Run(this UnityEngine.Object linkedObject, float delayTime, Func<UnityEngine.Object, UniTask> actionAsync) {
		if (delayTime > 0) {
			await UniTask.Delay(TimeSpan.FromSeconds(delayTime));
		}

		if (linkedObject != null && actionAsync != null) {
			await actionAsync(linkedObject);
		}
	}

	public static void Run(this UnityEngine.Object linkedObject, float delayTime, Action action) {
		_RunAsync(linkedObject, delayTime, action).Forget();
	}

	async public static UniTask RunAsync(this UnityEngine.Object linkedObject, float delayTime, Action action) {
		await _RunAsync(linkedObject, delayTime, action);
	}

	async public static UniTask RunNextFrameAsync(Action action) {
		await UniTask.NextFrame();
		TryCall(action, "LinkedTask._RunDelay> ");
	}

	public static void RunNextFrame(Action action) {
		RunNextFrameAsync(action).Forget();
	}

	async private static UniTask _RunAsync(UnityEngine.Object linkedObject, float delayTime, Action action) {
		if (delayTime > 0) {
			await UniTask.Delay(TimeSpan.FromSeconds(delayTime));
		}

		if (linkedObject != null && action != null) {
			TryCall(action, "LinkedTask._RunDelay> ");
		}
	}

	public static void Run(this UnityEngine.Object linkedObject, float delayTime, int cylesCount, float cycleDuration,
								Action<float> actionDuringCycle,
								Action<int> onCycleDoneAction = null,
								Action onCompleteAction = null) {
		// A zero or negative cycle count or duration returns without scheduling anything.
		if (cylesCount <= 0 || cycleDuration <= 0) {
			return;
		}

		_RunAsync(linkedObject, delayTime, cylesCount, cycleDuration, actionDuringCycle, onCycleDoneAction, onCompleteAction).Forget();
	}

	public static void Run(this UnityEngine.Object linkedObject, float delayTime, float cycleDuration,
								Action<float> actionDuringCycle,
								Action onCompleteAction = null) {
		if (cycleDuration <= 0) {
			return;
		}

		_RunAsync(linkedObject, delayTime, 1, cycleDuration, actionDuringCycle, null, onCompleteAction).Forget();
	}

	async public static UniTask RunAsync(this UnityEngine.Object linkedObject, float cycleDuration,
								Action<float> actionDuringCycle,
								Action onCompleteAction = null) {
		await _RunAsync(linkedObject, 0, 1, cycleDuration, actionDuringCycle, null, onCompleteAction);
	}

	async public static UniTask RunAsync(this UnityEngine.Object linkedObject, float delayTime, int cylesCount, float cycleDuration,
								Action<float> actionDuringCycle,
								Action<int> onCycleDoneAction = null,
								Action onCompleteAction = null) {
		await _RunAsync(linkedObject, delayTime, cylesCount, cycleDuration, actionDuringCycle, onCycleDoneAction, onCompleteAction);
	}

	/// <summary>
	/// Core cycle loop. Within a cycle, actionDuringCycle gets currValue / cycleDuration clamped to
	/// 0..1, once per frame, with time measured in unscaled delta time. Example: cycleDuration 1
	/// with 0.3 s frames reports 0, 0.3, 0.6 and 0.9, then exits at 1.2, so 1 itself is not always
	/// reported.
	/// </summary>
	async private static UniTask _RunAsync(UnityEngine.Object linkedObject, float delayTime, int cylesCount, float cycleDuration,
								Action<float> actionDuringCycle,
								Action<int> onCycleDoneAction = null,
								Action onCompleteAction = null) {
		if (delayTime > 0) {
			await UniTask.Delay(TimeSpan.FromSeconds(delayTime));
		}

		if (linkedObject == null) {
			return;
		}

		float currValue = 0;
		int currCylesCount = 0;
		while (linkedObject != null && currCylesCount < cylesCount) {
			// With no per-frame callback, a cycle is just a plain wait of cycleDuration.
			if (actionDuringCycle == null) {
				await UniTask.Delay(TimeSpan.FromSeconds(cycleDuration));
			} else {
				while (linkedObject != null && currValue <= cycleDuration) {
					if (!TryCall(actionDuringCycle, Mathf.Clamp01(currValue / cycleDuration), "LinkedTask._RunAsync.actionDuringLoop> ")) {
						return;
					}
					currValue += Time.unscaledDeltaTime;
					await UniTask.Yield();
				}
			}

			if (linkedObject == null) {
				return;
			}

			currValue = 0;
			// The post-increment passes the zero-based index of the cycle just finished. A null
			// callback counts as success, so it does not end the loop.
			if (!TryCall(onCycleDoneAction, currCylesCount++, "LinkedTask._RunAsync.onCycleDoneAction> ")) {
				return;
			}

			await UniTask.Yield();
		}

		if (linkedObject != null) {
			TryCall(onCompleteAction, "LinkedTask._RunAsync.onCompleteAction> ");
		}
	}

	/// <summary>
	/// Returns false only when the callback throws; a null callback is treated as success.
	/// </summary>
	public static bool TryCall<T>(Action<T> call, T val, string msg2Log) {
		try	{
			call?.Invoke(val);
		}
		catch (Exception ex) {
			Debug.Log($"{msg2Log}> {ex}");
			return false;
		}

		return true;
	}

	public static bool TryCall(Action call, string msg2Log) {
		try	{
			call?.Invoke();
		}
		catch (Exception ex) {
			Debug.Log($"{msg2Log}> {ex}");
			return false;
		}

		return true;
	}
}
