// Stand-in for TextMesh Pro (TMPro): a text component holding its string.
namespace TMPro
{
    public class TMP_Text : UnityEngine.Behaviour
    {
        public string text = "";
    }
}
