/*
 * Static random source that sends each call either to UnityEngine.Random or to one shared
 * System.Random, chosen by UseUnityRandom (false as written).
 */
using UnityEngine;
using System;
public class Randomizer {
	static bool UseUnityRandom = false;
	private static System.Random monoRandomFloat = new System.Random();

	public static int Range (int a, int b){
		if (UseUnityRandom) {
			return UnityEngine.Random.Range (a, b);
		}
		return monoRandomFloat.Next (a, b);
	}

	public static float Range (float a, float b){
		if (UseUnityRandom) {
			return UnityEngine.Random.Range (a, b);
		} else {
			// Swaps reversed bounds, so Range(5, 1) scales over 1..5 and returns a value in [1,
			// 5).
			if (a > b) {
				var k = a;
				a = b;
				b = k;
			}
			return a + (float)monoRandomFloat.NextDouble () * (b - a);	
		}
	}

	public static float value{ get{
			if (UseUnityRandom) {
				return UnityEngine.Random.value;
			} else {
				return (float)monoRandomFloat.NextDouble ();
			}}
	}

	public static int seed{
		set{ 
			if (UseUnityRandom) {
				UnityEngine.Random.seed = value;
			} else {
				monoRandomFloat = new System.Random (value);
			}
			// Draws and discards one value after reseeding, so callers first see the second value
			// of the seeded sequence.
			monoRandomFloat.NextDouble ();
		}	
	}
}
