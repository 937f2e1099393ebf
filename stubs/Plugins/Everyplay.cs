// Stand-in of the Everyplay SDK (gameplay recording and sharing): not supported on this device; its calls keep their state.
using System.Collections.Generic;
using UnityEngine;

public static class Everyplay
{
	public delegate void WasClosedDelegate();
	public delegate void ReadyForRecordingDelegate(bool enabled);

	public static event WasClosedDelegate WasClosed = delegate { };
	public static event ReadyForRecordingDelegate ReadyForRecording = delegate { };

	static bool recording, paused;
	static Texture2D thumbnailTarget;
	static readonly Dictionary<string, object> metadata = new Dictionary<string, object>();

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

	public static bool IsPaused()
	{
		return paused;
	}

	public static void StartRecording()
	{
		recording = true;
		paused = false;
		metadata.Clear();
	}

	public static void StopRecording()
	{
		recording = false;
		paused = false;
	}

	public static void PauseRecording()
	{
		if (recording) paused = true;
	}

	public static void ResumeRecording()
	{
		paused = false;
	}

	public static void SetMetadata(string key, object value)
	{
		metadata[key] = value;
	}

	public static void SetThumbnailTargetTexture(Texture2D texture)
	{
		thumbnailTarget = texture;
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
