using UnityEngine;

/// <summary>
/// Points on a bike where the rider sits and puts hands, knees and feet.
/// </summary>
public class Bike : MonoBehaviour
{
    public Transform Seat;
    public Transform rKnee, lKnee;
    public Transform rHand, lHand;
    public Transform rLeg, lLeg;
}
