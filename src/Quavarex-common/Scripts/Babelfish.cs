/*
 * Returns a one-entry language list holding the script subtag of the current UI culture. ScriptOf
 * takes the first four-character subtag that starts with a letter, so "sr-Latn-RS" gives "Latn".
 * Without one, Chinese cultures get Hant for the zh-TW, zh-HK, zh-MO and zh-CHT names and Hans
 * otherwise, and other cultures get an empty string.
 */
using System.Collections.Generic;
using System.Globalization;

public static class Babelfish
{
    public class Language
    {
        public string script;
    }

    public static List<Language> GetAllLanguages()
    {
        var languages = new List<Language>();
        languages.Add(new Language { script = ScriptOf(CultureInfo.CurrentUICulture) });
        return languages;
    }

    static string ScriptOf(CultureInfo culture)
    {
        string[] parts = culture.Name.Split('-');
        foreach (string part in parts)
        {
            if (part.Length == 4 && char.IsLetter(part[0]))
            {
                return part;
            }
        }
        if (parts[0] != "zh")
        {
            return string.Empty;
        }
        switch (culture.Name)
        {
            case "zh-TW":
            case "zh-HK":
            case "zh-MO":
            case "zh-CHT":
                return "Hant";
            default:
                return "Hans";
        }
    }
}
