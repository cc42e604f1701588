// Stand-in for the Unity engine's UI, TextMesh Pro and events: the members src/ calls.
namespace UnityEngine.UI
{
    public class Scrollbar : Component
    {
        public float value;
    }

    public class Toggle : Component
    {
        public bool isOn;
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TextMeshProUGUI : Component
    {
        public string text = "";
    }

    public class TMP_Dropdown : Component
    {
    }
}
