using UnityEngine;

/// <summary>
/// The on-screen stick; its position, -1 to 1 on each axis, is read by everyone through InputAxis.
/// </summary>
public class JoyStick : MonoBehaviour
{
    public static Vector2 InputAxis = new Vector2();
}
