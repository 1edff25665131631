/*
 * Unity component exposing an AInitialize method whose body is empty.
 */
using UnityEngine;

public class BackgroundCamera : MonoBehaviour
{
    // Methods
    public void AInitialize()
    {
        
    }
}
