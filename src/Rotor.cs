/*
 * Swings this object between two rotations, Home and Offset. Each swing takes LerpSpeed seconds,
 * holds for StayTime, then the endpoints swap and it swings back.
 */
using UnityEngine;
using System.Collections;

public class Rotor : MonoBehaviour
{
    Quaternion Home;
    public Vector3 Offsete;
    public Quaternion Offset;
    public float LerpSpeed;
    public float StayTime;
    float lastStill;
    bool Going = true;
    // Use this for initialization
    void Start()
    {
        Home = transform.rotation;
        // Offset is an absolute rotation from the Offsete angles, not one relative to Home.
        Offset = Quaternion.Euler(Offsete);
    }
    void OnEnable()
    {
        Home = transform.rotation;
        Offset = Quaternion.Euler(Offsete);
        // Switching the object off ends a hold's coroutine, so the swing starts afresh here.
        Going = true;
        lastStill = Time.time;
    }
    void OnDisable()
    {
        // Home holds whichever endpoint the current swing started from, so that is where the
        // object is left.
        transform.rotation = Home;
    }

    void FixedUpdate()
    {
        if (Time.time - lastStill < LerpSpeed)
        {
            // LerpSpeed works as a duration: with 2, one second in gives the halfway rotation.
            transform.rotation = Quaternion.Slerp(Home, Offset, (Time.time - lastStill) / LerpSpeed);
        }
        else if (Going)
        {
            // Going ensures only one hold coroutine starts per swing.
            Going = false;
            StartCoroutine(SwapAfterStay());
        }
    }

    IEnumerator SwapAfterStay()
    {
        yield return new WaitForSeconds(StayTime);
        Going = true;
        Quaternion Switcharo = Home;
        lastStill = Time.time;
        Home = Offset;
        Offset = Switcharo;
    }
}
