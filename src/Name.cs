using UnityEngine;

/// <summary>
/// A name tag: on Start a child TextMesh, Offset above the object, shows mName.
/// </summary>
public class Name : MonoBehaviour
{
    public string mName;
    public float Offset;
    public TextMesh mMesh;

    void Start()
    {
        GameObject tag = new GameObject("Name", typeof(TextMesh));
        tag.transform.SetParent(transform, false);
        tag.transform.localPosition = Vector3.up * Offset;
        mMesh = tag.GetComponent<TextMesh>();
        mMesh.text = mName;
    }
}
