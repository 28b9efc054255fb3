/*
 * Serializable pair mapping a WindowType to a prefab, under a Mapping inspector header.
 */
using System;
using UnityEngine;

[Serializable]
public struct WindowPrefabEntry
{
    [Header("Mapping")]
    public WindowType type;
    public GameObject prefab;
}
