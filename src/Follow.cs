using UnityEngine;

/// <summary>
/// Keeps the camera behind and above its target, looking at it, at the distance set for the kind
/// of target: a character, a car, a bike or one of the planes.
/// </summary>
public class Follow : MonoBehaviour
{
    public Transform Target;
    float Distance = 3f;
    float Height = 1.5f;

    public void Retarget(Transform newTarget)
    {
        Target = newTarget;
        SetForChar();
    }

    public void SetForChar()
    {
        Distance = 3f;
        Height = 1.5f;
    }

    public void SetForCar()
    {
        Distance = 6f;
        Height = 2.5f;
    }

    public void SetForBike()
    {
        Distance = 4f;
        Height = 2f;
    }

    public void SetForPlane(int plane)
    {
        Distance = 10f + 2f * plane;
        Height = 4f;
    }

    void LateUpdate()
    {
        if (Target == null)
        {
            return;
        }
        Vector3 back = Target.forward;
        back.y = 0;
        transform.position = Target.position - back.normalized * Distance + Vector3.up * Height;
        transform.forward = Target.position - transform.position;
    }
}
