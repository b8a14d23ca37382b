// Stand-in for TMPro (TextMesh Pro): a UI text component that keeps its text.
namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text = string.Empty;
    }
}
