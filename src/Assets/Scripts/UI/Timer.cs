/*
 * Coroutine bodies to pass to StartCoroutine. They call back after a delay (once, or repeating for
 * as long as the coroutine runs) or on the next frame.
 */
using System;
using System.Collections;
using UnityEngine;

public static class Timer
{
	public static IEnumerator Start(float delay, bool repeat, Action callback)
	{
		do
		{
			yield return new WaitForSeconds(delay);
			callback();
		}
		while (repeat);
	}

	public static IEnumerator Start(float delay, Action callback)
	{
		return Start(delay, false, callback);
	}

	public static IEnumerator NextFrame(Action callback)
	{
		yield return null;
		callback();
	}
}
