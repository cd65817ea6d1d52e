using UnityEngine;

/// <summary>
/// Whether the sniper's scope is in use, so the stick aims instead of walking.
/// </summary>
public class UIRotate : MonoBehaviour
{
    public static bool ScopedIn;
}
