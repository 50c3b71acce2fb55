/*
 * Makes an object bob and rock around its starting pose, using three independent sine waves driven
 * by accumulated time.
 */
using UnityEngine;

public class Floating : MonoBehaviour {

	public float verticalTranslationSpeed = 5f;
	public float verticalTranslationAmplitude = 0.1f;
	public float pitchSpeed = 3f;
	public float pitchAmplitude = 6f;
	public float rollSpeed = 2f;
	public float rollAmplitude = 6f;

	private float time = 0f;
	private float initY = 0f;

	private void Start() {
		// The height is cached once so the bob centers on it; with amplitude 0.1, y stays within
		// initY ± 0.1.
		initY = transform.localPosition.y;
	}

	private void Update() {
		time += Time.deltaTime;
		
		transform.localPosition = new Vector3(transform.localPosition.x, initY + Mathf.Sin(time * verticalTranslationSpeed) * verticalTranslationAmplitude, transform.localPosition.z);
		// Pitch and roll are overwritten each frame, while the current yaw is kept.
		transform.localEulerAngles = new Vector3(Mathf.Sin(time * pitchSpeed) * pitchAmplitude, transform.localEulerAngles.y, Mathf.Sin(time * rollSpeed) * rollAmplitude);
	}
}
