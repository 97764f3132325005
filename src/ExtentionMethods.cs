using System.Collections.Generic;
using System.Net;
using UnityEngine;

public static class ExtentionMethods
{
	public static Vector3 WithX(this Vector3 vector, float x)
	{
		return new Vector3(x, vector.y, vector.z);
	}

	public static Vector3 WithY(this Vector3 vector, float y)
	{
		return new Vector3(vector.x, y, vector.z);
	}

	public static Vector3 WithZ(this Vector3 vector, float z)
	{
		return new Vector3(vector.x, vector.y, z);
	}

	public static Vector3 WithXY(this Vector3 vector, float x, float y)
	{
		return new Vector3(x, y, vector.z);
	}

	public static Vector2 WithX(this Vector2 vector, float x)
	{
		return new Vector2(x, vector.y);
	}

	public static Vector2 WithY(this Vector2 vector, float y)
	{
		return new Vector2(vector.x, y);
	}

	public static Vector3 WithZ(this Vector2 vector, float z)
	{
		return new Vector3(vector.x, vector.y, z);
	}

	public static Color WithAlpha(this Color color, float alpha)
	{
		return new Color(color.r, color.g, color.b, alpha);
	}

	public static bool IsIndexValid<T>(this IList<T> list, int index)
	{
		return index >= 0 && index < list.Count;
	}

	// Decodes the HTML entities the web service sends (&amp; &lt; &gt; &quot; &#39; &#NN; ...)
	public static string DecodeHtmlChars(this string text)
	{
		return WebUtility.HtmlDecode(text);
	}

	public static bool IsSet(this int mask, int layer)
	{
		return BitMask.IsSet(mask, layer);
	}

	public static bool IsInLayerMask(GameObject gameObject, LayerMask mask)
	{
		return BitMask.IsSet(mask.value, gameObject.layer);
	}

	// Direction along a surface with the given normal, to its right
	public static Vector2 GetTangentR(Vector2 normal)
	{
		return new Vector2(normal.y, -normal.x);
	}
}
