/*
 * A lazily created singleton cache of fonts by name. LoadAll fills it with every font in the
 * Resources Fonts folder. GetFontForLang looks the name up, else loads Fonts/<lang>, else makes a
 * new Font with that name, and caches whatever it got, so a missing font is resolved once per
 * name.
 */
using UnityEngine;
using System.Collections.Generic;

public class FontsLocalization
{
	const string FontsFolder = "Fonts";

	static FontsLocalization _instance;

	private Dictionary<string, Font> fonts = new Dictionary<string, Font>();

	public static FontsLocalization Instance
	{
		get
		{
			if (_instance == null)
				_instance = new FontsLocalization();
			return _instance;
		}
	}

	public void LoadAll()
	{
		foreach (Font font in Resources.LoadAll<Font>(FontsFolder))
			fonts[font.name] = font;
	}

	public void UnloadAll()
	{
		fonts.Clear();
		Resources.UnloadUnusedAssets();
	}

	public static Font GetFontForLang(string lang)
	{
		Font font;
		if (!Instance.fonts.TryGetValue(lang, out font))
		{
			font = Resources.Load<Font>(FontsFolder + "/" + lang);
			if (font == null)
				font = new Font(lang);
			Instance.fonts[lang] = font;
		}
		return font;
	}
}
