// Stand-in for TextMesh Pro (TMPro). It cannot run here: text parts keep what they are given and draw
// nothing.
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Center = 514,
    }

    public class TMP_Text : MaskableGraphic
    {
        public string text;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public UnityEvent<string> onValueChanged { get; } = new UnityEvent<string>();
    }
}
