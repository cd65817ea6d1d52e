/*
 * Any rigidbody entering this trigger is moved to Ender's position and facing, with its linear and
 * angular velocity zeroed.
 */
using UnityEngine;

public class Teleporter : MonoBehaviour {

    public GameObject Ender;

    void OnTriggerEnter(Collider other)
    {
        if (other.attachedRigidbody != null)
        {
            other.attachedRigidbody.transform.position = Ender.transform.position;
            other.attachedRigidbody.angularVelocity = Vector3.zero;
            other.attachedRigidbody.velocity = Vector3.zero;
            other.attachedRigidbody.transform.forward = Ender.transform.forward;
        }
    }
}
