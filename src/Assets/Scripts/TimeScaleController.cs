/*
 * Keeps the most recently constructed instance as a singleton. SetIngameTimescale changes
 * Time.timeScale only while it is above zero, so a pause at zero is not overridden.
 */
using UnityEngine;

public class TimeScaleController : MonoBehaviour
{
	const float DefaultTimescale = 1f;

	static TimeScaleController _instance;

	public TimeScaleController()
	{
		_instance = this;
	}

	public static TimeScaleController Instance { get { return _instance; } }

	public void SetIngameTimescale(float timescale)
	{
		if (Time.timeScale > 0f)
		{
			Time.timeScale = timescale;
		}
	}

	public void RestoreDefaultTimescale()
	{
		Time.timeScale = DefaultTimescale;
	}
}
