using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

public static class UnityUtils
{
	/// <summary>
	/// Clones a GameObject or component's object as a sibling with the same local placement, and
	/// returns the clone of the same kind.
	/// </summary>
	public static T CloneUIElement<T>(this T original) where T : Object
	{
		var go = original as GameObject;
		var t = go != null ? go.transform : (original as Component).transform;
		return Object.Instantiate(original, t.parent);
	}

	/// <summary>
	/// Mathf.MoveTowards for long values.
	/// </summary>
	public static long MoveTowards(long current, long target, long maxDelta)
	{
		if (Math.Abs(target - current) <= maxDelta)
			return target;
		return current + Math.Sign(target - current) * maxDelta;
	}

	/// <summary>
	/// Moves t to target over duration seconds (scaled time) after delay, in world or local
	/// coordinates, then calls onComplete.
	/// </summary>
	public static IEnumerator MoveTransform(this Transform t, Vector3 target, float duration, float delay = 0, bool world = false, Action<Transform> onComplete = null)
	{
		if (delay > 0)
			yield return new WaitForSeconds(delay);
		Vector3 start = world ? t.position : t.localPosition;
		for (float time = 0; time < duration; )
		{
			yield return null;
			time += Time.deltaTime;
			SetPosition(t, Vector3.Lerp(start, target, time / duration), world);
		}
		SetPosition(t, target, world);
		if (onComplete != null)
			onComplete(t);
	}

	/// <summary>
	/// Moves and scales t in local space to the targets over seconds (scaled time).
	/// </summary>
	public static IEnumerator MoveAndScaleTransform(Transform t, Vector3 localPos, Vector3 localScale, float seconds)
	{
		Vector3 startPos = t.localPosition, startScale = t.localScale;
		for (float time = 0; time < seconds; )
		{
			yield return null;
			time += Time.deltaTime;
			t.localPosition = Vector3.Lerp(startPos, localPos, time / seconds);
			t.localScale = Vector3.Lerp(startScale, localScale, time / seconds);
		}
		t.localPosition = localPos;
		t.localScale = localScale;
	}

	/// <summary>
	/// Position of worldPos as seen by the main camera, as an anchored position in rect, taken from
	/// the rect's centre; clamp keeps it inside the rect.
	/// </summary>
	public static Vector2 GetCanvasCoordinated(RectTransform rect, Vector3 worldPos, bool clamp)
	{
		Vector3 screen = Camera.main.WorldToScreenPoint(worldPos);
		Vector2 size = rect.sizeDelta;
		var result = new Vector2((screen.x / Screen.width - 0.5f) * size.x, (screen.y / Screen.height - 0.5f) * size.y);
		if (clamp)
		{
			result.x = Mathf.Clamp(result.x, -size.x / 2, size.x / 2);
			result.y = Mathf.Clamp(result.y, -size.y / 2, size.y / 2);
		}
		return result;
	}

	private static void SetPosition(Transform t, Vector3 position, bool world)
	{
		if (world)
			t.position = position;
		else
			t.localPosition = position;
	}
}
