// Stand-in for Unity's UI package (UnityEngine.UI): Text and Image keep their text and sprite; nothing draws.
namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
    }
}
