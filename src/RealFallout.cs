/*
 * Makes pieces shake and then drop out of sight when shake is set. Start records each piece's
 * start position and one countdown per piece. Update runs the countdowns, and mReset puts every
 * piece back and shows it again.
 */
using UnityEngine;

public class RealFallout : MonoBehaviour
{
    public GameObject[] FalloutPieces;
    public Vector3[] PosBegins;

    public float wiggleammount = 0.5f;
    public float fallSpeed = 2f;
    public float maxWiggle = 50f;

    public float[] wiggles;

    public bool shake;

    // Use this for initialization
    void Start()
    {
        PosBegins = new Vector3[FalloutPieces.Length];
        for(int I = 0; I < FalloutPieces.Length; I++)
        {
            PosBegins[I] = FalloutPieces[I].transform.position;
        }
        wiggles = new float[FalloutPieces.Length];
    }

    // Update is called once per frame
    void Update()
    {
        if(shake)
        {
            shake = false;
            // Four random picks, so a repeated index leaves fewer than four pieces shaking.
            for(int I = 0; I < 4; I++)
            {
                wiggle(Random.Range(0, wiggles.Length));
            }
        }
        for(int I = 0; I < wiggles.Length; I++)
        {
            if(wiggles[I] > 0)
            {
                // A countdown starts at 5. From 5 down to 4 the piece jitters up to ±wiggleammount
                // degrees per second on each axis. From 4 down to 0 it sinks at fallSpeed, 8 units
                // with the default 2, and then hides. The negative value left behind stops further
                // updates.
                if(wiggles[I] > 4)
                {
                    wiggles[I] -= Time.deltaTime;
                    FalloutPieces[I].transform.eulerAngles = new Vector3(FalloutPieces[I].transform.eulerAngles.x + Random.Range(-wiggleammount, wiggleammount) * Time.deltaTime,
                        FalloutPieces[I].transform.eulerAngles.y + Random.Range(-wiggleammount, wiggleammount) * Time.deltaTime,
                        FalloutPieces[I].transform.eulerAngles.z + Random.Range(-wiggleammount, wiggleammount) * Time.deltaTime);
                }
                else
                {
                    wiggles[I] -= Time.deltaTime;
                    Vector3 vec = FalloutPieces[I].transform.position;
                    vec.y -= Time.deltaTime * fallSpeed;
                    FalloutPieces[I].transform.position = vec;

                    if(wiggles[I] < 0)
                    {
                        FalloutPieces[I].SetActive(false);
                    }
                }
            }
        }
    }

    public void mReset()
    {
        for(int I = 0; I < FalloutPieces.Length; I++)
        {
            FalloutPieces[I].transform.position = PosBegins[I];
            // Rotation goes back to identity, not the recorded start rotation. Countdowns are left
            // running, so a piece still counting keeps moving.
            FalloutPieces[I].transform.rotation = Quaternion.identity;
            FalloutPieces[I].SetActive(true);
        }
    }

    public void wiggle(int ID)
    {
        wiggles[ID] = 5;
    }
}
