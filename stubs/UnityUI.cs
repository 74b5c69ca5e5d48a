// Stand-in for Unity's UI and TextMeshPro components (UnityEngine.UI, TMPro): they keep what is
// set on them. Not Unity's code; only the members that src/ and host/ call.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : Behaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
    }
}

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        public string text = "";
    }

    public class TMP_InputField : Behaviour
    {
        public string text = "";
    }

    public class TMP_Dropdown : Behaviour
    {
        public List<OptionData> options = new List<OptionData>();
        private int selected;

        /// <summary>
        /// The selected option's index, kept within the options.
        /// </summary>
        public int value
        {
            get => selected;
            set => selected = Math.Max(0, Math.Min(value, options.Count - 1));
        }

        public void ClearOptions()
        {
            options.Clear();
            selected = 0;
        }

        public void AddOptions(List<string> names)
        {
            options.AddRange(names.Select(n => new OptionData { text = n }));
        }

        public class OptionData
        {
            public string text;
        }
    }
}
