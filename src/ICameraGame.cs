/*
 * Lets callers reach a camera's Transform and ask it to shake.
 */
using UnityEngine;

public interface ICameraGame
{
	Transform transform { get; }
	void Shake(float intensity, float duration, float falloff);
}
