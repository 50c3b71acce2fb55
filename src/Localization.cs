/*
 * Supplies translated strings from a JSON text resource named after the language, through a lazily
 * created singleton. SetLanguage replaces the table and refreshes every TextLocalize in the scene.
 * Localize falls back to the key itself when there is no table or no entry for it.
 */
using UnityEngine;
using System.Collections;


public class Localization : MonoBehaviour {

	private static Localization instance;
	public static Localization Instance {
		get {
			if (instance == null)
			{
				instance = GameObject.FindObjectOfType<Localization>();
				if (instance == null)
				{
					GameObject singleton = new GameObject("Localization");
					singleton.AddComponent<Localization>();
					DontDestroyOnLoad(singleton);
					instance = singleton.GetComponent<Localization>();
					// The default language is applied only when the instance is created here; an
					// instance found in the scene keeps a null table until SetLanguage is called.
					instance.SetLanguage(GetDefaultLanguage());
				}
			}
			return instance;
		}
	}

	private Hashtable dictionnary;

	public void SetLanguage(string language)
	{
		TextAsset txt = Resources.Load(language, typeof(TextAsset)) as TextAsset;

		if (txt != null)
		{
			dictionnary = txt.text.hashtableFromJson();
		}
		else
		{
			Debug.Log("Text asset for " + language + " not found");
			dictionnary = null;
		}

		TextLocalize[] textToLoc = GameObject.FindObjectsOfType<TextLocalize>();

		foreach (TextLocalize textloc in textToLoc)
		{
			textloc.Localize();
		}
	}

	public string Localize(string key)
	{
		if (dictionnary != null && dictionnary.Contains (key))
		{
			// Table values must be strings, or this cast throws.
			return (string)dictionnary[key];
		}
		else
		{
			return key;
		}
	}

	private static string GetDefaultLanguage()
	{
		// Any system language other than Spanish or French maps to English.
		string language = Application.systemLanguage.ToString ();
		Debug.Log("System language: " + language);
		
		if (language.Equals("Spanish"))
		{
			return "Spanish";
		}
		else if (language.Equals("French"))
		{
			return "French";
		}
		else
		{
			return "English";
		}
	}
}
