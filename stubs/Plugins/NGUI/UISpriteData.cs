// Stand-in for NGUI's UISpriteData: a named sprite's size in an atlas.
/// <summary>
/// One sprite of an atlas.
/// </summary>

[System.Serializable]
public class UISpriteData
{
	public string name;
	public int width;
	public int height;

	public UISpriteData () { }
	public UISpriteData (string name, int width, int height) { this.name = name; this.width = width; this.height = height; }
}
