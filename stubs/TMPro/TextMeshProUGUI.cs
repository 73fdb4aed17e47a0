// Stand-in for TextMeshPro's UI text: the text it holds, not its rendering.
using UnityEngine;

namespace TMPro;

public class TextMeshProUGUI : Component
{
    public string text;
}
