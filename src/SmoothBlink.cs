/*
 * Fades the sibling canvas renderer's alpha from 1 to 0 and back, one step per frame, clamping at
 * each end before reversing.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof(CanvasRenderer))]
public class SmoothBlink : MonoBehaviour
{
		CanvasRenderer canvasRenderer;
		bool fadeOut = true;
		float alpha = 1f;
		float speed = 2f;

		void Start ()
		{
				canvasRenderer = GetComponent<CanvasRenderer> ();
		}

		void Update ()
		{
				if (fadeOut) {
						// At speed 2, each half of the cycle takes half a second.
						alpha -= Time.deltaTime * speed;
						if (alpha <= 0f) {
								alpha = 0f;
								fadeOut = false;
						}
				} else {
						alpha += Time.deltaTime * speed;
						if (alpha >= 1f) {
								alpha = 1f;
								fadeOut = true;
						}
				}

				canvasRenderer.SetAlpha (alpha);
		}
}
