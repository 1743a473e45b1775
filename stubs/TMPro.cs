// Stand-in for TextMeshPro (TMPro): a UI text whose string is kept; drawing it is the renderer's.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : Component
    {
        public string text;
    }
}
