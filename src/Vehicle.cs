using UnityEngine;

/// <summary>
/// A car, bike, tank or plane. A plane hands its axes on to its PlaneScript; the others drive
/// themselves each physics step: force along the forward from the input's y, steering from its x.
/// </summary>
public class Vehicle : MonoBehaviour
{
    public enum VehicleType { Plane, Car, Bike, Tank }

    public VehicleType vehicle;
    public Rigidbody mRigidbody;
    public Car mCar;
    public PlaneScript mPlane;

    const float Power = 20f;
    const float SteerSpeed = 60f;

    Vector2 InputAxis = new Vector2();
    Vector2 TorqueAxis = new Vector2();

    void Awake()
    {
        mRigidbody = GetComponent<Rigidbody>();
        mCar = GetComponent<Car>();
        mPlane = GetComponent<PlaneScript>();
    }

    public void SetInputAxis(Vector2 axis)
    {
        InputAxis = axis;
        if (mPlane != null)
        {
            mPlane.InputAxis = axis;
        }
    }

    public Vector2 GetInputAxis()
    {
        return InputAxis;
    }

    public void SetTorqueAxis(Vector2 axis)
    {
        TorqueAxis = axis;
        if (mPlane != null)
        {
            mPlane.TorqueAxis = axis;
        }
    }

    public Vector2 GetTorqueAxis()
    {
        return TorqueAxis;
    }

    void FixedUpdate()
    {
        if (vehicle == VehicleType.Plane)
        {
            return;
        }
        mRigidbody.AddForce(transform.forward * InputAxis.y * Power * mRigidbody.mass);
        transform.Rotate(new Vector3(0, InputAxis.x * SteerSpeed * Time.deltaTime, 0));
    }
}
