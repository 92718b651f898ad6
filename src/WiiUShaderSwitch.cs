using UnityEngine;

// Simple pseudo class for use as a component to switch shaders at runtime
public class WiiUShaderSwitch : MonoBehaviour
{   
}
