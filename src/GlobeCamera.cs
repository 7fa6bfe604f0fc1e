using UnityEngine;

/// <summary>
/// Follows its focus from m_distance / zoom back along its own forward; SetZoom eases the zoom.
/// </summary>
public class GlobeCamera : MonoBehaviour {
    [SerializeField]
    private Transform m_focus = null;
    [SerializeField]
    private float m_distance = 30.0f;

    private float m_zoom = 1.0f;
    private float m_zoomFrom = 1.0f;
    private float m_zoomTo = 1.0f;
    private float m_zoomTime = 0.0f;
    private float m_zoomTimer = 0.0f;

    /// <summary>
    /// Eases the zoom to its value over time seconds; 0 sets it at once.
    /// </summary>
    public void SetZoom(float zoom, float time) {
        m_zoomFrom = m_zoom;
        m_zoomTo = zoom;
        m_zoomTime = time;
        m_zoomTimer = 0.0f;
        if (time <= 0.0f) {
            m_zoom = zoom;
        }
    }

    public void SetFocus(Transform focus) {
        m_focus = focus;
    }

    private void Update() {
        if (m_zoomTimer < m_zoomTime) {
            m_zoomTimer += Time.deltaTime;
            m_zoom = Mathf.Lerp(m_zoomFrom, m_zoomTo, m_zoomTimer / m_zoomTime);
        }
        if (m_focus != null) {
            transform.position = m_focus.position - transform.forward * (m_distance / m_zoom);
        }
    }
}
