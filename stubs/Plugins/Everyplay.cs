// Stand-in of the Everyplay SDK (gameplay recording and sharing): not supported on this device; its calls keep their state.
using UnityEngine;

public static class Everyplay
{
	public delegate void WasClosedDelegate();
	public delegate void ReadyForRecordingDelegate(bool enabled);

	public static event WasClosedDelegate WasClosed = delegate { };
	public static event ReadyForRecordingDelegate ReadyForRecording = delegate { };

	static bool recording;

	public static bool IsSupported()
	{
		return false;
	}

	public static bool IsReadyForRecording()
	{
		return false;
	}

	public static bool IsRecording()
	{
		return recording;
	}

	public static void StartRecording()
	{
		recording = true;
	}

	public static void StopRecording()
	{
		recording = false;
	}

	public static void PauseRecording()
	{
	}

	public static void ResumeRecording()
	{
	}

	public static void SetMetadata(string key, object value)
	{
	}

	public static void SetThumbnailTargetTexture(Texture2D texture)
	{
	}

	// no video is recorded here, so the thumbnail texture keeps its pixels
	public static void TakeThumbnail()
	{
	}

	public static void Show()
	{
		Debug.Log("Everyplay is not supported on this device");
	}

	public static void ShowSharingModal()
	{
		Debug.Log("Everyplay is not supported on this device: nothing to share");
	}
}
