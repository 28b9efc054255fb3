/*
 * An empty component marked obsolete; it holds no fields or behavior.
 */
using UnityEngine;

[System.Obsolete("Lifetime is now managed by ContactPointManager. This class is kept only for prefab compatibility.")]
public class ContactPoint : MonoBehaviour
{
}
