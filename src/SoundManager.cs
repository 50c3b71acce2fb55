using UnityEngine;

public class SoundManager : MonoBehaviour
{
		private static SoundManager instance;

		private AudioSource soundSource;
		private AudioSource musicSource;

		/// <summary>
		/// Every instance, created here or placed in a scene, gets two sources in Awake: one for
		/// one-shot sounds and one looping source for music.
		/// </summary>
		public static SoundManager Instance {
				get {
						if (instance == null) {
								instance = FindObjectOfType<SoundManager> ();
								if (instance == null) {
										GameObject go = new GameObject ("SoundManager", typeof (SoundManager));
										DontDestroyOnLoad (go);
										instance = go.GetComponent<SoundManager> ();
								}
						}
						return instance;
				}
		}

		void Awake ()
		{
				soundSource = gameObject.AddComponent<AudioSource> ();
				musicSource = gameObject.AddComponent<AudioSource> ();
				musicSource.loop = true;
		}

		void Start ()
		{
				// Both sources share the single VOLUME setting. It defaults to full volume when no
				// value is saved.
				soundSource.volume = PlayerPrefs.GetFloat (Setting.VOLUME.ToString (), 1f);
				musicSource.volume = PlayerPrefs.GetFloat (Setting.VOLUME.ToString (), 1f);
		}

		/// <summary>
		/// Sets sound effects and music alike.
		/// </summary>
		public void UpdateMusicVolume (float volume)
		{
				soundSource.volume = volume;
				musicSource.volume = volume;
		}

		public void PlaySound (AudioClip clip)
		{
				// PlayOneShot lets clips overlap instead of cutting off the previous one.
				soundSource.PlayOneShot (clip);
		}

		public void PlayMusic (AudioClip clip)
		{
				// Replaces and restarts any music already playing.
				musicSource.clip = clip;
				musicSource.Play ();
		}
}
