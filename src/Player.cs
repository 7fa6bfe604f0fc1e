/*
 * Moves the player's rigidbody in camera-relative directions from the values GlobeController
 * passes to SetMovement, bobbing the model and playing footsteps. Each Update either freezes
 * position when both values are zero, or advances an animation timer, turns the body, moves it and
 * settles it onto the Ground layer with a raycast. The visibility setters toggle the stick, flame
 * and key, all hidden in Awake.
 */
using UnityEngine;

public class Player : MonoBehaviour {
    [SerializeField]
    private Transform m_model = null;
    [SerializeField]
    private Transform m_stick = null;
    [SerializeField]
    private GameObject m_flame = null;
    [SerializeField]
    private Transform m_key = null;
    [SerializeField]
    private AnimationCurve m_moveAnimationCurve = null;
    [SerializeField]
    private AudioCue m_soundFootstep = null;
    [SerializeField]
    private float m_groundOffset = 1.0f;
    [SerializeField]
    private float m_movementSpeed = 5.0f;

    /// <summary>
    /// Fetched in Awake; Update needs a Rigidbody on this object.
    /// </summary>
    private Rigidbody m_rigidBody;
    private float m_horizontalMovement;
    private float m_verticalMovement;
    /// <summary>
    /// Seconds moved in the current run; reset on stopping, which drops the bob to the curve's
    /// start.
    /// </summary>
    private float m_moveAnimationTimer;
    /// <summary>
    /// False on the first moving frame, so a footstep plays at once.
    /// </summary>
    private bool m_wasMoving;

    public void SetStickVisible(bool visible) {
        m_stick.gameObject.SetActive(visible);
    }

    public void SetStickFireVisible(bool visible) {
        m_flame.SetActive(visible);
    }

    public void SetKeyVisible(bool visible) {
        m_key.gameObject.SetActive(visible);
    }

    public void SetMovement(float h, float v) {
        m_horizontalMovement = h;
        m_verticalMovement = v;
    }

    public Vector3 GetStickPos() {
        return m_stick.transform.position;
    }

    public void Face(GameObject obj) {
        if (obj != null) {
            Face(obj.transform.position);
        }
    }

    /// <summary>
    /// The direction is flattened to horizontal; a target straight above or below gives a zero
    /// vector and leaves rotation unchanged.
    /// </summary>
    public void Face(Vector3 pos) {
        Vector3 toTarget = pos - transform.position;
        toTarget.y = 0;
        toTarget.Normalize();

        if (toTarget.sqrMagnitude > 0.0f) {
            transform.localRotation = Quaternion.LookRotation(toTarget, Vector3.up);
        }
    }

    private void Awake() {
        m_rigidBody = GetComponent<Rigidbody>();
        SetStickVisible(false);
        SetStickFireVisible(false);
        SetKeyVisible(false);
    }
    
	private void Update () {
	    if (m_verticalMovement == 0.0f && m_horizontalMovement == 0.0f) {
            // Freezing position while idle stops the body from sliding.
            m_rigidBody.constraints = RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotation;
            m_moveAnimationTimer = 0.0f;
            m_wasMoving = false;
        }
        else {
            float lastTimer = m_moveAnimationTimer;
            m_moveAnimationTimer += Time.deltaTime;
            // The interval is the time of the curve's last key, so the curve needs at least one
            // key.
            float footstepInterval = m_moveAnimationCurve.keys[m_moveAnimationCurve.length - 1].time;
            // A step plays when the timer, shifted by 0.05, wraps past an interval: with interval
            // 0.5, going from 0.53 to 0.56 compares 0.01 against 0.48 and plays.
            if (((m_moveAnimationTimer - 0.05f) % footstepInterval) < ((lastTimer - 0.05f) % footstepInterval) || !m_wasMoving) {
                m_soundFootstep.Play();
            }

            m_rigidBody.constraints = RigidbodyConstraints.FreezeRotation;

            // The body's up axis is flattened onto the horizontal and turned toward at rate 10
            // times deltaTime; a vertical up axis gives zero and skips the turn.
            Vector3 forward =  transform.up;
            forward.y = 0;
            forward.Normalize();
            if (forward.sqrMagnitude > 0.0f) {
                transform.localRotation = Quaternion.Slerp(transform.localRotation, Quaternion.LookRotation(forward, transform.up), 10.0f * Time.deltaTime);
            }

            // With speed 5 and full horizontal input, the player moves 5 units per second along
            // the camera's right axis.
            Vector3 delta = m_movementSpeed * m_horizontalMovement * Camera.main.transform.right + m_movementSpeed * m_verticalMovement * Camera.main.transform.forward;
            Vector3 pos = m_rigidBody.position + delta * Time.deltaTime;

            RaycastHit hit;
            // Casts down the body's up axis for up to 10 units; on a hit the position is lifted
            // m_groundOffset above the ground, otherwise it moves unadjusted.
            if (Physics.Raycast(pos, -transform.up, out hit, 10.0f, LayerMask.GetMask("Ground"))) {
                Debug.DrawLine(pos, hit.point, Color.red, 0, false);
                pos = hit.point + transform.up * m_groundOffset;
            }
            m_rigidBody.MovePosition(pos);
            m_wasMoving = true;
        }

        // Evaluated even when idle, where a timer of zero gives the curve's start value.
        float modelOffset = m_moveAnimationCurve.Evaluate(m_moveAnimationTimer);
        m_model.transform.localPosition = new Vector3(0.0f, 1.0f, 0.0f) * modelOffset;
    }
}
