using UnityEngine;

/// <summary>
/// A target held still by a kinematic Rigidbody until it is shot.
/// </summary>
public class Fallout : MonoBehaviour
{
    public void activatenow()
    {
        Rigidbody mRigidbody = GetComponent<Rigidbody>();
        mRigidbody.isKinematic = false;
        mRigidbody.useGravity = true;
    }
}
