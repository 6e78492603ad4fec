// Stand-in for TextMeshPro's UI text (TMPro; the engine and its text renderer are not rebuilt here): the text
// and its settings are kept, and the host's `screen` report lists the text where it would be drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro;

public enum TextAlignmentOptions { TopLeft, Center }

public class TMP_FontAsset : ScriptableObject { }

public class TextMeshProUGUI : Graphic
{
    [SerializeField] string m_text = "";
    [SerializeField] TMP_FontAsset m_fontAsset;
    [SerializeField] float m_fontSize = 36f;
    [SerializeField] TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;

    public string text { get => m_text; set => m_text = value ?? ""; }
    public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
    public float fontSize { get => m_fontSize; set => m_fontSize = value; }
    public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
}
