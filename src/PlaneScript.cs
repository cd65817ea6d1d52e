/*
 * Applies forces and torques to this object's Rigidbody each physics step, using InputAxis as
 * throttle and TorqueAxis as steering. Heli picks helicopter lift along the body's up axis;
 * otherwise plane mode thrusts forward and derives lift from airspeed. Both modes scale linear
 * drag with speed, and OnA picks roll or yaw for sideways steering in the air.
 */
using UnityEngine;

public class PlaneScript : MonoBehaviour {

    public bool Heli;

    public float turnBooster = 0.01f;
    public float liftBooster = 100f;
    public float enginePower = 1500f;
    public float maxLift = 100f;
    public float distToGround = 0.1f;
    public float Ground = 0.2f;
    public float drag = 0.01f;
    public float Torque = 1f;

    Rigidbody rb;

    public Vector2 InputAxis = new Vector2();

    public Vector2 TorqueAxis = new Vector2();

    public float UpLift;

    public bool Grounded;
    public bool OnA;

	// Use this for initialization
	void Start () {
        rb = GetComponent<Rigidbody>();
    }

    void FixedUpdate()
    {
        float spd = rb.velocity.magnitude;
        if (Heli)
        {
            Grounded = false;
            // Throttle of 0.8 or more gives engine thrust scaled by input. Between 0 and 0.8 it
            // applies the stored UpLift, which this branch never recomputes. Zero or negative
            // throttle adds no vertical force.
            if (InputAxis.y > 0 && InputAxis.y >= 0.8f)
            {
                rb.AddForce(transform.up * InputAxis.y * enginePower);

            }
            else if (InputAxis.y < 0.8f && InputAxis.y > 0)
            {
                rb.AddForce(transform.up * UpLift);
                Grounded = true;
            }
            if (!OnA)
                rb.AddTorque(TorqueAxis.x * transform.forward * -1 * Torque);
            else
                rb.AddTorque(TorqueAxis.x * transform.up * Ground);
            rb.AddTorque(TorqueAxis.y * transform.right * Torque);

            rb.drag = Mathf.Clamp(drag * spd, 0f, 1);
            return;
        }
        else
        {
            // Pulls velocity a fraction turnBooster toward the nose each step, keeping its speed;
            // 0.01 turns it 1% of the way.
            rb.velocity = Vector3.Lerp(rb.velocity, transform.forward * rb.velocity.magnitude, turnBooster);

            if (InputAxis.y > 0)
            {
                rb.AddForce(transform.forward * InputAxis.y * enginePower);
            }
            else if (InputAxis.y < 0)
            {
                // Braking uses a fixed 45% of enginePower, 675 with defaults, however far the
                // stick is pulled.
                rb.AddForce(transform.forward * -enginePower * 0.45f);
            }

            Vector3 velocity = transform.InverseTransformDirection(rb.velocity);

            // Lift follows forward speed in body space: 0.5 m/s × 100 gives 50. The clamp gives 0
            // when flying backwards and reaches maxLift at 1 m/s with defaults.
            UpLift = velocity.z * liftBooster;

            UpLift = Mathf.Clamp(UpLift, 0, maxLift);
            rb.AddForce(Vector3.up * UpLift);
            // Bank-weighted extra lift: level wings add nothing, while a 90° roll adds half of
            // UpLift along the tilted up axis.
            rb.AddForce(transform.up * UpLift * (Mathf.Abs(Vector3.Dot(transform.right, Vector3.up)) * 0.5f));
            if (Grounded = isGrounded())
            {
                rb.AddTorque(TorqueAxis.x * transform.up * Ground);
                rb.AddTorque(TorqueAxis.x * transform.forward * -1 * Torque);
            }
            else if(!OnA)
                rb.AddTorque(TorqueAxis.x * transform.forward * -1 * Torque);
            else
                rb.AddTorque(TorqueAxis.x * transform.up * Ground);

            rb.AddTorque(TorqueAxis.y * transform.right * Torque);

            rb.drag = Mathf.Clamp(drag * spd, 0f, 1);
            rb.angularDrag = 0.05f * spd;
        }
    }

    bool isGrounded()
    {
        RaycastHit hit;
        // The ray starts 0.1 above the pivot. With distToGround at 0.1, a hit counts only between
        // that origin and pivot height, and never on the plane's own body.
        Physics.Raycast(transform.position + Vector3.up * 0.1f, -Vector3.up, out hit);
        if (hit.collider != null && hit.distance < distToGround && hit.rigidbody != rb)
            return true;

        return false;
    }
}
