// Stand-in for the camera blur image effect: keeps its settings and draws nothing.
using UnityEngine;

public class Blur : MonoBehaviour
{
    public float blurSize;
}
