/*
 * Loads a per-language XML resource set, serves its strings through T, and picks a font and size
 * multiplier from inspector-assigned parallel arrays. Start stores the instance and calls Init,
 * which sets the static code, resources, font and multiplier read elsewhere; SaveResource writes a
 * set to a user file and makes it current.
 */
using UnityEngine;
using System;

public class Localization : MonoBehaviour
{
	public static string code = "default";
	static LocalizationResources _res;
	public static Font font;
	public static float fontSizeMultiplier;
	public static bool forceCopy = true;

	public Font[] fontList;
	public float[] fontSizeMultipliers;

	public static Localization inst;

	public static LocalizationResources res { get { return _res; } }

	public static string T( string key ) {
		// Returns null until Init or SaveResource has set the resources.
		if (_res != null)return _res.GetTextByName( key );return null;
	}

	public void Start() 
	{
		inst = this;
		Init();
	}

	public void Init(string code = "en-US") 
	{
		if(code == "default")
		{
			SystemLanguage sysLang = Application.systemLanguage;
			code = GetDefaultLanguageCode(System.Enum.GetName(sysLang.GetType(), sysLang));
		}

		string xmlStr = FileManager.LoadAppFile("LocalizationResources/" + code + ".xml");	
		// A missing or empty file falls back to empty resources under "en-US".
		if(xmlStr != string.Empty)
		{
			Localization.code = code;
			_res = XML.DeserializeObject<LocalizationResources>(xmlStr);
		}
		else
		{
			_res = new LocalizationResources();

			Localization.code = "en-US";
		}
        

        font = null;

		if (!string.IsNullOrEmpty(_res.FontName)) {
			font = Array.Find( fontList, (Font f) => f.name == _res.FontName );

			// Array.Find yields null when no name matches; fontSizeMultipliers must stay
			// index-aligned with fontList.
			if (font) {
				var fontIndex = Array.IndexOf( fontList, font );
				fontSizeMultiplier = fontSizeMultipliers[ fontIndex ];
			}
		}

		// some places want base font from Inspector. thus pile it anyway
		if (font == null) {
			// Needs a non-empty fontList, or this throws.
			font = fontList[ 0 ];
			fontSizeMultiplier = fontSizeMultipliers[ 0 ];
		}
	}

	public static void SaveResource( string code = "en-US", LocalizationResources r = null ) 
	{
		if(r == null)
			r = new LocalizationResources();

		string xmlStr = XML.SerializeObject(r);
		FileManager.SaveUserFile("LocalizationResources/" + code + ".xml", xmlStr);

		_res = r;
	}

    private static string GetDefaultLanguageCode(string defaultLanguage)
	{
		defaultLanguage.ToLower();
		return "en-US";
	}
}
