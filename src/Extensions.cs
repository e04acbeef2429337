using System.Collections.Generic;
using App.Data;
using UnityEngine;

public static class Extensions
{
	/// <summary>
	/// Adds the item unless it is already there; true when added.
	/// </summary>
	public static bool TryAdd<T>(this ICollection<T> collection, T item)
	{
		if (collection.Contains(item))
			return false;
		collection.Add(item);
		return true;
	}

	public static bool TryRemove<T>(this List<T> list, T item)
	{
		return list.Remove(item);
	}

	public static T FirstItem<T>(this List<T> list)
	{
		return list[0];
	}

	public static T LastItem<T>(this List<T> list)
	{
		return list[list.Count - 1];
	}

	/// <summary>
	/// A uniformly chosen item, or the default value for an empty list.
	/// </summary>
	public static T GetRandomItem<T>(this List<T> list)
	{
		return list.Count == 0 ? default(T) : list[Random.Range(0, list.Count)];
	}

	public static void Shuffle<T>(this List<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = Random.Range(0, i + 1);
			T item = list[i];
			list[i] = list[j];
			list[j] = item;
		}
	}

	public static DestinyStatus Add(this DestinyStatus status, DestinyStatus flag)
	{
		return status | flag;
	}

	public static bool Has(this DestinyStatus status, DestinyStatus flag)
	{
		return (status & flag) == flag;
	}

	public static T Get<T>(this GameObject go) where T : Component
	{
		return go.GetComponent<T>();
	}

	public static T GetOrCreate<T>(this GameObject go) where T : Component
	{
		return Unity.Components.Scene.Scene.GetOrCreate<T>(go);
	}

	/// <summary>
	/// Seconds played of the current state on layer 0.
	/// </summary>
	public static float GetCurrentTime(this Animator animator)
	{
		var state = animator.GetCurrentAnimatorStateInfo(0);
		return state.normalizedTime * state.length;
	}
}
