// Stand-in for the Unity engine's UI components (UnityEngine.UI): plain state, no drawing.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Color32 color { get; set; } = new Color32(255, 255, 255, 255);
    }

    public class Text : Component
    {
        public string text { get; set; }
    }

    public class Toggle : Component
    {
        public bool isOn { get; set; }
    }

    public class Dropdown : Component
    {
        public class OptionData
        {
            public string text { get; set; }
        }

        public List<OptionData> options { get; } = new List<OptionData>();

        /// <summary>
        /// This stub stores the value as given, unlike Unity, which clamps it to the options and
        /// raises onValueChanged.
        /// </summary>
        public int value { get; set; }

        public void ClearOptions()
        {
            this.options.Clear();
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                this.options.Add(new OptionData { text = option });
            }
        }
    }
}
