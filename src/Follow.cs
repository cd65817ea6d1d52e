using UnityEngine;

/// <summary>
/// Keeps the camera behind and above its target, looking at it, at the distance set for the kind
/// of target: a character, a car, a bike or one of the planes. The camera's heading swings round
/// to the target's gradually, so a player steered relative to the camera can turn.
/// </summary>
public class Follow : MonoBehaviour
{
    public Transform Target;
    float Distance = 3f;
    float Height = 1.5f;
    float Damping = 1f;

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
        float heading = Mathf.LerpAngle(transform.eulerAngles.y, Target.eulerAngles.y, Damping * Time.deltaTime);
        Vector3 back = Quaternion.Euler(new Vector3(0, heading, 0)) * Vector3.forward;
        transform.position = Target.position - back * Distance + Vector3.up * Height;
        transform.forward = Target.position - transform.position;
    }
}
