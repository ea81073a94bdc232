/*
 * Draws a full-screen loading view with immediate-mode GUI: a cropped background, a centred logo
 * and a status line along the bottom. Textures not assigned in the inspector are loaded from
 * Resources, and setTip replaces the text that OnGUI reads on each pass.
 */
using UnityEngine;
public class miniLoader : MonoBehaviour {

	public Texture logo;
	Texture bg;

	Rect rect ;
	GUIStyle sk;

	Rect screenRect;
	System.Text.StringBuilder tip;

	// Use this for initialization
	void Start () {
		tip = new System.Text.StringBuilder(string.Empty);
		sk = new GUIStyle();
		sk.alignment = TextAnchor.MiddleCenter;
		sk.normal.textColor = Color.white;
		sk.fontSize = 20;
		if(logo == null)
		{
			logo = Resources.Load("splash") as Texture;
		}
		if(bg == null)
		{
			bg = Resources.Load("black") as Texture;
		}
		// Integer centring uses the logo size at Start, e.g. a 1280-wide screen with a 400-wide
		// logo gives x = 440; the rects are not rebuilt if the screen resizes.
		float posx = (Screen.width - logo.width)/2;
		float posy = (Screen.height - logo.height)/2;
		rect = new Rect (posx, posy, logo.width, logo.height);
		screenRect = new Rect (0, 0, Screen.width, Screen.height);
	}

	void OnDestroy()
	{
		GameObject.Destroy (logo);
		logo = null;
	}

	void OnGUI()
	{
		GUI.DrawTexture(screenRect,bg,ScaleMode.ScaleAndCrop);
		GUI.DrawTexture (rect, logo, ScaleMode.StretchToFill, true);
		GUI.Label(new Rect(0, Screen.height - 30, Screen.width, 30), tip.ToString(),sk);
	}

	public void setTip(string tips)
	{
		tip = new System.Text.StringBuilder(tips);
	}
}
