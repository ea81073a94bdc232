/*
 * Holds the loading screen's background object and tip label.
 */
using UnityEngine;

public class LoadingWindowData : MonoBehaviour {
	public GameObject GameBg;
	public UILabel tips;
}
