/*
 * Re-raises this object's trigger entries as a weak event that carries this object and the
 * entering object.
 */
using Unity.Components.Events;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class ColliderScript : MonoBehaviour
{
	public WeakEvent<GameObject, GameObject> TriggerEnter = new WeakEvent<GameObject, GameObject>();

    void OnTriggerEnter(Collider other)
    {
		TriggerEnter.Invoke(gameObject, other.gameObject);
    }
}
