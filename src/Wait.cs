using System.Collections;
using UnityEngine;

public static class Wait
{
	// A coroutine on the behaviour that ends after the given seconds; yield it to wait.
	public static Coroutine WaitForTime(MonoBehaviour behaviour, float seconds)
	{
		return behaviour.StartCoroutine(CoroutineWait(seconds));
	}

	private static IEnumerator CoroutineWait(float seconds)
	{
		yield return new WaitForSeconds(seconds);
	}
}
