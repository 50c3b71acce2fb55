/*
 * Rocks the object back and forth about Z between -8 and 8 degrees at 18 degrees per second,
 * clamping at each limit before reversing.
 */
using UnityEngine;

public class Spinner2 : MonoBehaviour
{
		float angle;
		bool increasing = true;
		float speed = 18f;
		float angleLimit = 8f;

		void Update ()
		{
				if (increasing) {
						angle += Time.deltaTime * speed;
						if (angle > angleLimit) {
								angle = angleLimit;
								increasing = false;
						}
				} else {
						angle -= Time.deltaTime * speed;
						if (angle < -angleLimit) {
								angle = -angleLimit;
								increasing = true;
						}
				}

				transform.localEulerAngles = new Vector3 (0, 0, angle);
		}
}
