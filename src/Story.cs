using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the latest line of the story, such as a hint.
/// </summary>
public class Story : MonoBehaviour {
    [SerializeField]
    private Text m_text = null;

    public void AddStory(string line) {
        m_text.text = line;
    }
}
