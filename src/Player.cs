/*
 * Declares a Player component whose Start and Update are empty.
 */
using UnityEngine;

public class Player : ActiveComponent
{
    void Start()
    {
    }

    void Update()
    {
    }
}
