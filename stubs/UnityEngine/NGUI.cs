// Stand-in for NGUI: the widgets and the click listener that GameLoader calls.
using UnityEngine;

public class UIEventListener : MonoBehaviour {
	public delegate void VoidDelegate(GameObject go);
	public VoidDelegate onClick;
	public static UIEventListener Get(GameObject go)
	{
		return go.GetComponent<UIEventListener>() ?? go.AddComponent<UIEventListener>();
	}
}

// Setting the text prints it: the screen.
public class UILabel : MonoBehaviour {
	string t;
	public Font trueTypeFont;
	public string text {
		get { return t; }
		set { t = value; Debug.Log(gameObject.name + ": " + value); }
	}
}

public class UITexture : MonoBehaviour {
	public Texture mainTexture;
}
