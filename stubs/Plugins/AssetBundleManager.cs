// Stand-in of Unity's AssetBundleManager demo code (namespace AssetBundles): there is no bundle here, so every operation finishes with an error.
using System;
using System.Collections;
using UnityEngine;

namespace AssetBundles
{
	public class LoadedAssetBundle
	{
		public AssetBundle m_AssetBundle;
	}

	// an IEnumerator to yield: the request takes one frame, then it is done (here always with an error)
	public abstract class AssetBundleLoadOperation : IEnumerator
	{
		bool started, done;

		public string Error { get; private set; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			if (!started)
			{
				started = true;
				AssetBundleManager.OperationStarted();
				return true;
			}
			if (!done)
			{
				done = true;
				Error = Load();
				AssetBundleManager.OperationFinished();
				if (Error != null) Debug.Log("AssetBundleManager: " + Error);
			}
			return false;
		}

		public void Reset()
		{
		}

		public bool IsDone()
		{
			return done;
		}

		// loads and returns the error, null when loaded
		protected abstract string Load();
	}

	public class AssetBundleLoadManifestOperation : AssetBundleLoadOperation
	{
		readonly string platform;

		public AssetBundleLoadManifestOperation(string platform)
		{
			this.platform = platform;
		}

		protected override string Load()
		{
			string error;
			AssetBundleManager.GetLoadedAssetBundle(platform, out error);
			return error;
		}
	}

	public class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
	{
		readonly string bundleName;

		public AssetBundleLoadAssetOperation(string bundleName)
		{
			this.bundleName = bundleName;
		}

		protected override string Load()
		{
			string error;
			AssetBundleManager.GetLoadedAssetBundle(bundleName, out error);
			return error;
		}

		public T GetAsset<T>() where T : UnityEngine.Object
		{
			return null;
		}
	}

	public class AssetBundleManager
	{
		const string Platform = "Android";
		static string sourceDirectory = string.Empty;
		static int startedCount, finishedCount;

		// the share of the started loads that have finished
		public static float Progress
		{
			get { return startedCount == 0 ? 0f : (float)finishedCount / startedCount; }
		}

		public static void SetSourceAssetBundleDirectory(string relativePath)
		{
			sourceDirectory = relativePath;
		}

		public static AssetBundleLoadManifestOperation Initialize()
		{
			return new AssetBundleLoadManifestOperation(Platform);
		}

		public static LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName, out string error)
		{
			error = "There is no asset bundle " + assetBundleName + " in " + sourceDirectory;
			return null;
		}

		public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
		{
			return new AssetBundleLoadAssetOperation(assetBundleName);
		}

		internal static void OperationStarted()
		{
			startedCount++;
		}

		internal static void OperationFinished()
		{
			finishedCount++;
		}
	}
}
