/*
 * Spins this object around its own up axis at RotSpeed degrees per second, using unscaled time so
 * it keeps turning when the time scale is zero.
 */
using UnityEngine;

public class UIRotator : MonoBehaviour 
{
	public float RotSpeed = 15.0f;
	
    private void Update()
	{
        transform.Rotate(Vector3.up * RotSpeed * Time.unscaledDeltaTime);
	}
}
