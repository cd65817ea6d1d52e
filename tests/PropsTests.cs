using UnityEngine;
using Xunit;

public class PropsTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so this reset runs before each one and no state
    /// carries over between tests.
    /// </summary>
    public PropsTests() { EngineLoop.Reset(); }

    [Fact]
    public void TeleporterPutsAnEnteringBodyAtTheEnderStillAndFacingAlongIt()
    {
        var ender = new GameObject("Ender");
        ender.transform.position = new Vector3(10, 5, 10);
        ender.transform.forward = Vector3.right;
        var pad = new GameObject("Teleporter", typeof(BoxCollider), typeof(Teleporter));
        pad.GetComponent<BoxCollider>().isTrigger = true;
        pad.GetComponent<Teleporter>().Ender = ender;
        var body = new GameObject("Body", typeof(Rigidbody), typeof(BoxCollider));
        // The default unit boxes overlap here: the body spans 0.3 to 1.3 in height and the pad
        // spans -0.5 to 0.5. That lets the trigger fire within a single 0.02 step.
        body.transform.position = new Vector3(0, 0.8f, 0);
        Play.Run(0.02f);
        // The velocity is zeroed on arrival, so gravity from the step does not carry the body past
        // the ender.
        Assert.Equal(new Vector3(0, 0, 0), body.GetComponent<Rigidbody>().velocity);
        Assert.Equal(ender.transform.position, body.transform.position);
        Assert.True(Vector3.Distance(body.transform.forward, Vector3.right) < 0.01f);
    }

    [Fact]
    public void RotorSwingsToItsOffsetHoldsThenSwingsBack()
    {
        var rotor = new GameObject("Rotor", typeof(Rotor)).GetComponent<Rotor>();
        rotor.Offsete = new Vector3(0, 90, 0);
        rotor.LerpSpeed = 1;
        rotor.StayTime = 0.5f;
        // With LerpSpeed 1, the 90 degree swing takes about a second, so half a second in it is
        // near 45.
        Play.Run(0.5f);
        Assert.InRange(rotor.transform.eulerAngles.y, 40, 50);
        Play.Run(0.8f);
        Assert.InRange(rotor.transform.eulerAngles.y, 85, 90);
        Play.Run(1.2f);
        Assert.InRange(rotor.transform.eulerAngles.y, 0, 3);

        // Switched off while it holds at its offset again, it is back home and swings afresh once switched on.
        Play.Run(1.7f);
        rotor.gameObject.SetActive(false);
        Play.Run(0.1f);
        rotor.gameObject.SetActive(true);
        Play.Run(0.5f);
        Assert.InRange(rotor.transform.eulerAngles.y, 40, 50);
    }

    [Fact]
    public void RealFalloutPieceShakesSinksAndHidesThenResetBringsItBack()
    {
        var arena = new GameObject("Arena", typeof(RealFallout)).GetComponent<RealFallout>();
        var piece = new GameObject("Piece", typeof(BoxCollider));
        piece.transform.position = new Vector3(0, 110, 0);
        arena.FalloutPieces = new[] { piece };
        // The arena gets a moment to start before its first piece is triggered.
        Play.Run(0.1f);
        arena.wiggle(0);
        // For the first 0.9 seconds the piece only shakes and stays at 110.
        Play.Run(0.9f);
        Assert.Equal(110, piece.transform.position.y, 2);
        Assert.NotEqual(Quaternion.identity.eulerAngles, piece.transform.eulerAngles);
        Play.Run(2);
        // The piece sinks by 1.5 to 5 units and is hidden by the next check.
        Assert.InRange(piece.transform.position.y, 105, 108.5f);
        Play.Run(2.2f);
        Assert.False(piece.activeSelf);
        // The reset shows the piece again at its starting position.
        arena.mReset();
        Assert.True(piece.activeSelf);
        Assert.Equal(new Vector3(0, 110, 0), piece.transform.position);
    }

    static PlaneScript Plane(bool heli)
    {
        var plane = new GameObject("Plane", typeof(Rigidbody), typeof(BoxCollider), typeof(PlaneScript), typeof(Vehicle));
        plane.GetComponent<Rigidbody>().mass = 10;
        plane.transform.position = new Vector3(0, 50, 0);
        plane.GetComponent<PlaneScript>().Heli = heli;
        return plane.GetComponent<PlaneScript>();
    }

    [Fact]
    public void PlaneWithThrottleSpeedsUpAlongItsNoseGainsLiftAndBrakesInReverse()
    {
        PlaneScript plane = Plane(false);
        var body = plane.GetComponent<Rigidbody>();
        plane.GetComponent<Vehicle>().SetInputAxis(new Vector2(0, 1));
        Play.Run(1);
        Assert.True(Vector3.Dot(body.velocity, plane.transform.forward) > 20);
        // Full throttle for a second gives more than 20 units of forward speed and full lift.
        Assert.Equal(plane.maxLift, plane.UpLift);
        Assert.False(plane.Grounded);
        float speed = body.velocity.magnitude;
        // Reverse throttle brakes and sheds over 10 units of speed in half a second.
        plane.GetComponent<Vehicle>().SetInputAxis(new Vector2(0, -1));
        Play.Run(0.5f);
        Assert.True(body.velocity.magnitude < speed - 10);
    }

    [Fact]
    public void HeliAbove08ThrottleClimbs()
    {
        PlaneScript heli = Plane(true);
        heli.GetComponent<Vehicle>().SetInputAxis(new Vector2(0, 0.9f));
        Play.Run(1);
        // A throttle of 0.9 is above the 0.8 threshold, so the heli rises over 10 units from 50 in
        // a second.
        Assert.True(heli.transform.position.y > 60);
    }
}
