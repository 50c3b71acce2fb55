/*
 * Draws a normally distributed float using the polar Box–Muller method, rejecting points outside
 * the unit circle.
 */
using UnityEngine;

public class RandomNormal
{
		public static float NormalDeviationRandom (float mean, float stdDev)
		{

				float x1, x2, w, y1;

				do {

						x1 = 2f * Random.value - 1f;
						x2 = 2f * Random.value - 1f;

						w = x1 * x1 + x2 * x2;

				} while (w >= 1f);

				float normDev = Mathf.Sqrt (-2f * Mathf.Log (w) / w);

				y1 = x1 * normDev;

				return y1 * stdDev + mean;
		}
}
