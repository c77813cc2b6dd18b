// Stand-in for NGUI's widgets: only the fields the game's scripts set; nothing is drawn.
using UnityEngine;

public class UILabel : Component
{
	public string text = "";
}

public class UISprite : Component
{
	public string spriteName = "";
}

public class UITexture : Component
{
	public Texture mainTexture;
}
