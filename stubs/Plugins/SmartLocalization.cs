// Stand-in of the Smart Localization 2.x plugin: LanguageManager loads one key=value file a language (Resources "Localization/<code>"), LocalizedText writes its Text from it.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SmartLocalization
{
	public class SmartCultureInfo
	{
		public string languageCode;

		public SmartCultureInfo(string languageCode)
		{
			this.languageCode = languageCode;
		}
	}

	public class LanguageManager : MonoBehaviour
	{
		public const string ResourceFolder = "Localization/";
		public const string DefaultLanguage = "en";
		// the culture of this device
		public static string DeviceLanguage = "en";

		public delegate void ChangeLanguageEventHandler(LanguageManager thisLanguageManager);
		public ChangeLanguageEventHandler OnChangeLanguage;

		static LanguageManager instance;
		SmartCultureInfo loadedCulture;
		Dictionary<string, string> texts = new Dictionary<string, string>();

		public static LanguageManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType<LanguageManager>();
					if (instance == null)
					{
						var go = new GameObject("LanguageManager");
						DontDestroyOnLoad(go);
						instance = go.AddComponent<LanguageManager>();
					}
				}
				return instance;
			}
		}

		public static bool HasInstance
		{
			get { return instance != null; }
		}

		public SmartCultureInfo CurrentlyLoadedCulture
		{
			get
			{
				EnsureLoaded();
				return loadedCulture;
			}
		}

		void Awake()
		{
			if (instance == null) instance = this;
			EnsureLoaded();
		}

		void EnsureLoaded()
		{
			if (loadedCulture == null) Load(DefaultLanguage);
		}

		public void ChangeLanguage(SmartCultureInfo cultureInfo)
		{
			ChangeLanguage(cultureInfo.languageCode);
		}

		public void ChangeLanguage(string languageCode)
		{
			if (!Load(languageCode))
			{
				Debug.LogError("LanguageManager: language not supported: " + languageCode);
				return;
			}
			if (OnChangeLanguage != null) OnChangeLanguage(this);
		}

		public bool IsLanguageSupported(string languageCode)
		{
			return !string.IsNullOrEmpty(languageCode) && Resources.Load<TextAsset>(ResourceFolder + languageCode) != null;
		}

		public SmartCultureInfo GetDeviceCultureIfSupported()
		{
			// Unlike the plugin, which reads the device's own culture, this stub takes
			// DeviceLanguage as the device culture, so it is "en" unless something sets the field.
			return IsLanguageSupported(DeviceLanguage) ? new SmartCultureInfo(DeviceLanguage) : null;
		}

		public string GetTextValue(string key)
		{
			EnsureLoaded();
			string value;
			if (key != null && texts.TryGetValue(key, out value)) return value;
			Debug.LogError("LanguageManager: invalid key: " + key + " for language: " + (loadedCulture != null ? loadedCulture.languageCode : "none"));
			return null;
		}

		bool Load(string languageCode)
		{
			if (string.IsNullOrEmpty(languageCode)) return false;
			var asset = Resources.Load<TextAsset>(ResourceFolder + languageCode);
			if (asset == null) return false;
			texts = Parse(asset.text);
			loadedCulture = new SmartCultureInfo(languageCode);
			return true;
		}

		// one "key=value" a line; '#' starts a comment line; "\n" in a value is a line break
		static Dictionary<string, string> Parse(string content)
		{
			var result = new Dictionary<string, string>();
			foreach (var rawLine in content.Replace("\r", string.Empty).Split('\n'))
			{
				var line = rawLine.Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				int eq = line.IndexOf('=');
				if (eq <= 0) continue;
				result[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
			}
			return result;
		}
	}
}

namespace SmartLocalization.Editor
{
	public class LocalizedText : MonoBehaviour
	{
		public string localizedKey = "INSERT_KEY_HERE";
		Text textObject;
		bool subscribed;

		void OnEnable()
		{
			var languageManager = LanguageManager.Instance;
			languageManager.OnChangeLanguage += OnChangeLanguage;
			subscribed = true;
			OnChangeLanguage(languageManager);
		}

		void OnDisable()
		{
			if (subscribed && LanguageManager.HasInstance)
				LanguageManager.Instance.OnChangeLanguage -= OnChangeLanguage;
			subscribed = false;
		}

		public void ChangeKey(string key, bool refreshNow)
		{
			localizedKey = key;
			if (refreshNow) OnChangeLanguage(LanguageManager.Instance);
		}

		public void OnChangeLanguage(LanguageManager languageManager)
		{
			if (textObject == null) textObject = GetComponent<Text>();
			if (textObject != null) textObject.text = languageManager.GetTextValue(localizedKey);
		}
	}
}
