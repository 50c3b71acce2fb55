/*
 * Plays the assigned clip through the shared sound manager whenever the sibling button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof(Button))]
public class ButtonSound : MonoBehaviour
{
		public AudioClip clip;

		void Start ()
		{
				Button button = GetComponent<Button> ();
				button.onClick.AddListener (() => {
						SoundManager.Instance.PlaySound (clip);
				});
		}
}
