/*
 * Controls one ship on a board. UpdateTransform snaps it onto the grid, and the tint and look
 * methods swap its renderer colors or materials. Shoot and CleanCanonExplosions spawn and remove
 * cannon flashes, and once destroyed is set, Update sinks and rocks the ship each frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class Boat : MonoBehaviour {
	public int type;
	public int length;
	
	public int col;
	public int row;
	public int rotation;
	
	public bool destroyed = false;

    public GameObject[] fires;
	public Transform[] canonPos;
	public Transform canonExplosionPrefab;


    public Renderer bodyRenderer;
    public Renderer sailRenderer;
    public Material classicMaterial;
    public Material pirateMaterial;

    /// <summary>
    /// destroyFactor ramps from 0 to 1 while sinking; destroyTimer accumulates time scaled by it
    /// and drives the rocking.
    /// </summary>
    private float destroyTimer = 0;
    private float destroyFactor = 0;

    private Color originalBodyColor;
    private Color originalSailColor;

    private List<GameObject> canonExplosions = new List<GameObject>();

    void Start () {
		this.destroyTimer = 0;
		this.destroyFactor = 0;
        // Read once here so ResetTint can undo SetInvalidTint.
        this.originalBodyColor = this.bodyRenderer.material.color;
        this.originalSailColor = this.sailRenderer.material.color;
	}
	
	void Update () {
		if (this.destroyed) {
			if (this.transform.localPosition.y > -5.0f) {
				// Rises 0.01 per frame and reaches 1 after 100 frames, so the sinking eases in.
				if (this.destroyFactor < 1.0f) {
					this.destroyFactor += 0.01f;
					if (this.destroyFactor > 1.0f) {
						this.destroyFactor = 1.0f;
					}
				}
				this.destroyTimer += Time.deltaTime * this.destroyFactor;
				// Sinks up to 0.016 units per frame; the outer check stops it once local y reaches
				// -5.
				this.transform.Translate(0, -0.016f * this.destroyFactor, 0);
				// Rocks the first child with two sines, up to 6 degrees about x and 9 about z.
				this.transform.GetChild(0).localEulerAngles  = new Vector3(	(Mathf.Sin(this.destroyTimer * 3.0f)) * 6.0f, 0, (Mathf.Sin(this.destroyTimer * 2.0f)) * 9.0f);
			}
		}
	}
	
	public void UpdateTransform () {
		// One unit per cell: col maps to x and row to z, e.g. col 3 row 7 gives (3, 0.1, 7); a
		// destroyed boat is placed straight at the sunk depth.
		this.transform.localPosition = new Vector3(this.col * 1.0f, this.destroyed ? -5.0f : 0.1f, this.row * 1.0f);
		this.transform.localEulerAngles = new Vector3(0.0f, this.rotation, 0.0f);
	}

    public void SetInvalidTint() {
        this.bodyRenderer.material.color = Color.red;
        this.sailRenderer.material.color = Color.red;
    }

    public void ResetTint() {
        this.bodyRenderer.material.color = this.originalBodyColor;
        this.sailRenderer.material.color = this.originalSailColor;
    }

    public void Shoot() {
		// Create canon explosions
        foreach (Transform cp in canonPos) {
			Transform canonExp = Instantiate(canonExplosionPrefab) as Transform;
			// Parented to the boat and tracked so CleanCanonExplosions can remove them later.
			canonExp.parent = this.transform;
			canonExp.localPosition = cp.localPosition;
			canonExplosions.Add(canonExp.gameObject);
		}
	}
	
	public void CleanCanonExplosions() {
		foreach(GameObject canonExp in canonExplosions) {
			Destroy(canonExp);
        }
        canonExplosions.Clear();
    }

    public void ClassicLook() {
        this.bodyRenderer.material = this.classicMaterial;
        this.sailRenderer.material = this.classicMaterial;
    }

    public void PirateLook() {
        this.bodyRenderer.material = this.pirateMaterial;
        this.sailRenderer.material = this.pirateMaterial;
    }
}
