using UnityEngine;

public static class Utils
{
	// True in the frame in which the time passes a multiple of the increment.
	public static bool GetTimeIncrementPassed(float increment)
	{
		return Mathf.FloorToInt(Time.time / increment) != Mathf.FloorToInt((Time.time - Time.deltaTime) / increment);
	}

	public static float Snap(float value, float increment)
	{
		return Mathf.Round(value / increment) * increment;
	}

	public static Vector2 Snap(Vector2 value, float increment)
	{
		return new Vector2(Snap(value.x, increment), Snap(value.y, increment));
	}

	public static Vector3 Snap(Vector3 value, float increment)
	{
		return new Vector3(Snap(value.x, increment), Snap(value.y, increment), Snap(value.z, increment));
	}

	// Cubic ease in and out over 0..1
	public static float EaseCubic(float ratio)
	{
		ratio = Mathf.Clamp01(ratio);
		return ratio < 0.5f ? 4 * ratio * ratio * ratio : 1 - Mathf.Pow(2 - 2 * ratio, 3) * 0.5f;
	}

	// Accelerates the value towards the target; once past it, damps back towards it.
	public static float AccelerateWithDampening(float value, float target, float acceleration, float deltaTime, float dampening)
	{
		if ((target - value) * acceleration > 0)
		{
			return Mathf.MoveTowards(value, target, Mathf.Abs(acceleration) * deltaTime);
		}
		return Mathf.Lerp(value, target, dampening * deltaTime);
	}

	public static bool ApproximatelyZero(float value)
	{
		return Mathf.Approximately(value, 0);
	}

	public static bool MaskIsSet(int mask, int layer)
	{
		return BitMask.IsSet(mask, layer);
	}
}
