using UnityEngine;

/// <summary>
/// Spins its object about Torque, in its own axes (the shop's turntable).
/// </summary>
public class BetterRotate : MonoBehaviour
{
    public Vector3 Torque;
    const float Speed = 30f;

    void Update()
    {
        transform.Rotate(Torque * Speed * Time.deltaTime);
    }
}
