/*
 * Turns a distance into an animation time: the distance is eased with MathUtils.EaseOutQuart over
 * a 0 to 1000 range and then divided by a speed.
 */
using UnityEngine;

public static class PhysicsUtil
{
	public const float ACCELERATION = 2000f;

	public const float SPEED = 1300f;

	public const float SPEED_FOR_MOVE = 2500f;

	public const float SPEED_FOR_SWAP = 700f;

	public static float GetTimeFromDistance(float distance)
	{
		float result = 0f;
		distance = MathUtils.EaseOutQuart(0f, 1000f, distance / 1000f);
		result = distance / 1300f;
		return result;
	}

	public static float GetTimeFromDistanceForCubeMove(float distance)
	{
		float num = 0f;
		distance = MathUtils.EaseOutQuart(0f, 1000f, distance / 1000f);
		num = distance / 2500f;
		// A cube move never takes less than 0.1 seconds.
		if (num < 0.1f)
		{
			num = 0.1f;
		}
		return num;
	}

	public static float GetTimeFromDistanceForSwap(float distance)
	{
		float result = 0f;
		// Swap time is linear, distance / 7, with no easing.
		result = distance / 7f;
		return result;
	}
}
