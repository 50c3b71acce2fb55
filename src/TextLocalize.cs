/*
 * Sets the sibling Text to the localized string for key on Start or when Localize is called.
 */
using UnityEngine.UI;
using UnityEngine;

[RequireComponent (typeof (Text))]
public class TextLocalize : MonoBehaviour
{
		public string key;

		void Start ()
		{
				Localize ();
		}

		public void Localize ()
		{
				Text text = GetComponent<Text> ();
				text.text = Localization.Instance.Localize (key);
		}
}
