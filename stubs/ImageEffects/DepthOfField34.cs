// Stands in for the DepthOfField34 image effect (Unity 4 standard assets): holds its settings, renders nothing.
using UnityEngine;

public class DepthOfField34 : MonoBehaviour
{
	public float focalPoint = 1f;
	public float focalSize = 0f;
}
