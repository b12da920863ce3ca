// Stand-in for NGUI: the sprite and label widgets, which only hold their state.
using UnityEngine;

public class UISprite : MonoBehaviour
{
    public Color color = new Color(1, 1, 1, 1);
}

public class UILabel : MonoBehaviour
{
    public string text;
    public Color color = new Color(1, 1, 1, 1);
}
