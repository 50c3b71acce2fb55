// Stand-in for the Unity engine's assets and sound: AudioSource prints what it plays; nothing is drawn.
using System.Globalization;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public AudioClip(string name)
		{
			this.name = name;
		}
	}

	public class Sprite : Object
	{
		public Sprite(string name)
		{
			this.name = name;
		}
	}

	public class Material : Object
	{
		public Color color = Color.white;
		// The renderer that made this copy through Renderer.material.
		internal Renderer owner;

		public Material(string name)
		{
			this.name = name;
		}

		public Material(Material source)
		{
			name = source.name;
			color = source.color;
		}
	}

	public class Renderer : Component
	{
		public Material sharedMaterial;

		// As Unity: the first read gives this renderer a copy of its shared material, so changes stay on it.
		public Material material {
			get {
				if (sharedMaterial != null && sharedMaterial.owner != this) {
					Material copy = new Material(sharedMaterial);
					copy.name = sharedMaterial.name + " (Instance)";
					copy.owner = this;
					sharedMaterial = copy;
				}
				return sharedMaterial;
			}
			set { sharedMaterial = value; }
		}
	}

	public class AudioSource : Behaviour
	{
		public float volume = 1f;
		public bool loop;
		public AudioClip clip;

		public void Play()
		{
			Engine.Log("music: " + ClipName(clip) + " volume " + Volume() + (loop ? " loop" : ""));
		}

		public void PlayOneShot(AudioClip clip)
		{
			Engine.Log("sound: " + ClipName(clip) + " volume " + Volume());
		}

		string Volume()
		{
			return volume.ToString(CultureInfo.InvariantCulture);
		}

		static string ClipName(AudioClip clip)
		{
			return clip == null ? "none" : clip.name;
		}
	}
}
