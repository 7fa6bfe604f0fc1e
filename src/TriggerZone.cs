/*
 * When an object with the configured name enters, sends m_message to SystemGame with this zone's
 * GameObject as argument.
 */
using UnityEngine;

public class TriggerZone : MonoBehaviour {
    [SerializeField]
    private string m_message;
    [SerializeField]
    private string m_triggerOnObjectName = "Player";

    void OnTriggerEnter(Collider collider) {
        if (collider != null && collider.gameObject != null && collider.gameObject.name == m_triggerOnObjectName) {
            Singleton<SystemGame>.Get.SendMessage(m_message, gameObject, SendMessageOptions.RequireReceiver);
        }
    }
}
