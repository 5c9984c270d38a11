/*
 * Shakes the camera once, at the chosen strength, when the object starts.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class ShakeCameraEffect : MonoBehaviour
{
	public ShakeOptions Power = ShakeOptions.medium;
	// Use this for initialization
	void Start ()
	{
		CameraEffect.Shake(Power);
	}
}
