/*
 * Opens the touch keyboard pre-filled from the sibling input field, mirroring its settings, and
 * writes the typed text back once the keyboard reports done.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof(InputField))]
public class InputKeyboardOpener : MonoBehaviour
{
		InputField inputField;

		void Start ()
		{
				inputField = GetComponent<InputField> ();
		}

		public void OpenKeyboard ()
		{
				StartCoroutine (GetInput ());
		}

		IEnumerator GetInput ()
		{
				bool autocorrected = inputField.contentType == InputField.ContentType.Autocorrected;
				bool secure = inputField.contentType == InputField.ContentType.Password;
				string placeholder = string.Empty;
				// Only a Text placeholder supplies hint text; any other graphic leaves it empty.
				if (inputField.placeholder is Text) {
						placeholder = (inputField.placeholder as Text).text;
				}
    			
				TouchScreenKeyboard keyboard = TouchScreenKeyboard.Open (inputField.text, inputField.keyboardType, autocorrected, inputField.multiLine, secure, false, placeholder);
				// Polls once per frame.
				while (!keyboard.done) {
						yield return null;
				}

				inputField.text = keyboard.text;
		}
}
