/*
 * Serializable records for inspector lists: one spawns a prefab with placement and delay, the
 * other animates an item.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimElement
{
    public GameObject prefab;

    public Vector2 position;

    public Vector3 rotation;

    public float delay;

    public AnimElement()
    {
    }
}

[Serializable]
public class AnimItem
{
    public GameObject item;

    public MenuAnimType animType;

    public float animTime;

    public float delay;

    public AnimItem()
    {
    }
}
