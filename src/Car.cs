using UnityEngine;

/// <summary>
/// The paint of a car: how many of its colours can be chosen (0 to 2), and the renderer whose
/// material colour and "_sColor" hold them.
/// </summary>
public class Car : MonoBehaviour
{
    public int Colors;
    public Renderer mRenderer;
}
