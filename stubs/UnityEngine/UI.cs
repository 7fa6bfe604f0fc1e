// Plain stand-in for Unity's UI, not Unity's code. There is no screen: setting a Text writes
// "text <line>" on standard output.
using System;

namespace UnityEngine.UI {
    public class Image : Behaviour {
        public Color color { get; set; } = Color.white;
    }

    public class Text : Behaviour {
        private string m_text = "";

        public Color color { get; set; } = Color.white;

        public string text {
            get { return m_text; }
            set {
                m_text = value;
                Console.WriteLine("text " + value);
            }
        }
    }
}
