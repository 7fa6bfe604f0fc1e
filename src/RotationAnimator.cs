using System.Collections;
using UnityEngine;

/// <summary>
/// Turns its transform, and its children with it, by m_angle degrees about m_axis when played.
/// </summary>
public class RotationAnimator : MonoBehaviour {
    [SerializeField]
    private Vector3 m_axis = Vector3.up;
    [SerializeField]
    private float m_angle = 90.0f;

    public void Play(float time) {
        StartCoroutine(Turn(time));
    }

    private IEnumerator Turn(float time) {
        Quaternion start = transform.localRotation;
        for (float timer = 0.0f; timer < time; timer += Time.deltaTime) {
            transform.localRotation = Quaternion.AngleAxis(m_angle * timer / time, m_axis) * start;
            yield return null;
        }
        transform.localRotation = Quaternion.AngleAxis(m_angle, m_axis) * start;
    }
}
