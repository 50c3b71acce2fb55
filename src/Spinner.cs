/*
 * Turns the object one full turn per second about Z, negative direction.
 */
using UnityEngine;

public class Spinner : MonoBehaviour
{
		void Update ()
		{
				transform.Rotate (0, 0, -360 * Time.deltaTime);
		}
}
