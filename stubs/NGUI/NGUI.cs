// Stand-in for the NGUI widgets the game uses: labels, sprites, panels, a grid that lays out its
// children, a centring helper and the button message that sends a method name to a target on click.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    [SerializeField] int mWidth = 100;
    [SerializeField] int mHeight = 100;
    [SerializeField] float mAlpha = 1f;
    public Color color = Color.white;
    public int width { get { return mWidth; } set { mWidth = value; } }
    public int height { get { return mHeight; } set { mHeight = value; } }
    public float alpha { get { return mAlpha; } set { mAlpha = value; } }
}

public class UILabel : UIWidget
{
    [SerializeField] string mText = string.Empty;
    public string text { get { return mText; } set { mText = value ?? string.Empty; } }
}

public class UISprite : UIWidget
{
    [SerializeField] string mSpriteName = string.Empty;
    public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
}

public class UIPanel : MonoBehaviour
{
    public float alpha = 1f;
}

/// <summary>Lays its active children out in cells, in child order.</summary>
public class UIGrid : MonoBehaviour
{
    public enum Arrangement { Horizontal, Vertical }
    public Arrangement arrangement = Arrangement.Horizontal;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public int maxPerLine = 0;
    public bool hideInactive = true;

    public void Reposition()
    {
        int i = 0;
        foreach (Transform child in transform)
        {
            if (hideInactive && !child.gameObject.activeSelf) continue;
            int line = maxPerLine > 0 ? i / maxPerLine : 0, cell = maxPerLine > 0 ? i % maxPerLine : i;
            child.localPosition = arrangement == Arrangement.Horizontal
                ? new Vector3(cell * cellWidth, -line * cellHeight, 0f)
                : new Vector3(line * cellWidth, -cell * cellHeight, 0f);
            i++;
        }
    }
}

/// <summary>Centres its scroll view on a child; the centred child is what was last centred on.</summary>
public class UICenterOnChild : MonoBehaviour
{
    public GameObject centeredObject { get; private set; }

    public void CenterOn(Transform target)
    {
        centeredObject = target.gameObject;
        var grid = target.parent;
        if (grid != null) grid.localPosition = new Vector3(-target.localPosition.x, -target.localPosition.y, grid.localPosition.z);
    }
}

/// <summary>On click, sends functionName to target (this object when unset), passing this object.</summary>
public class UIButtonMessage : MonoBehaviour
{
    public GameObject target;
    public string functionName;

    void OnClick()
    {
        if (string.IsNullOrEmpty(functionName)) return;
        var t = target != null ? target : gameObject;
        t.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
    }
}

public class UITexture : UIWidget
{
    public Texture mainTexture;
}
