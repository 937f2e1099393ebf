// Stand-in of the UniAndroidPermission plugin (sanukin39): runtime permissions, all granted on this device.
using System;

public enum AndroidPermission
{
	WRITE_EXTERNAL_STORAGE
}

public static class UniAndroidPermission
{
	public static bool IsPermitted(AndroidPermission permission)
	{
		return true;
	}

	// a granted permission needs no explanation
	public static bool ShouldShowExplanation(AndroidPermission permission)
	{
		return !IsPermitted(permission);
	}

	public static void RequestPremission(AndroidPermission permission, Action onAllow = null, Action onDeny = null)
	{
		if (IsPermitted(permission))
		{
			if (onAllow != null) onAllow();
		}
		else if (onDeny != null)
		{
			onDeny();
		}
	}
}
