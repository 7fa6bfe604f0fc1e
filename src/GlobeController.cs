/*
 * Turns keyboard, left-mouse drag and shake input into a tilt of the globe and into movement
 * values for the player. Update computes a target rotation and, during a shake, a target position;
 * FixedUpdate eases the transform toward both. Shake starts a timed shake, notifies SystemGame,
 * flings the live snow particles and spins the lantern. While a shake runs, SetMovement is not
 * called, so Player keeps the last values it was given.
 */
using UnityEngine;

public class GlobeController : MonoBehaviour {
    [SerializeField]
    private Player m_player = null;
    [SerializeField]
    private float m_horizontalRotationAmount = 15.0f;
    [SerializeField]
    private float m_verticalRotationAmount = 30.0f;
    [SerializeField]
    private float m_shakeDuration = 1.5f;
    [SerializeField]
    private float m_shakeScale = 20.0f;
    [SerializeField]
    private AnimationCurve m_shakeCurve = null;
    [SerializeField]
    private Rigidbody m_lantern = null;
    [SerializeField]
    private ParticleSystem m_snowParticleSystem = null;

    /// <summary>
    /// Reusable particle buffer, reallocated only when it is smaller than the system's
    /// maxParticles.
    /// </summary>
    private ParticleSystem.Particle[] m_snowParticles = null;
    private bool m_shaking = false;
    /// <summary>
    /// Seconds since the current shake began.
    /// </summary>
    private float m_shakeTimer = 0.0f;
    private Vector3 m_dragStartPosition;
    /// <summary>
    /// Starts false, so a drag begins only where the left button goes down, never from the zero
    /// start position.
    /// </summary>
    private bool m_dragging = false;
    /// <summary>
    /// Target position FixedUpdate moves toward; set in Start and by the shake offset.
    /// </summary>
    private Vector3 m_position;
    /// <summary>
    /// Target rotation FixedUpdate eases toward.
    /// </summary>
    private Quaternion m_rotation;

    /// <summary>
    /// Capturing the starting pose keeps the globe still until input changes the targets.
    /// </summary>
    private void Start () {
        m_position = transform.position;
        m_rotation = transform.rotation;
	}
	
	private void Update () {
        float horizontalMovement = 0.0f;
        float verticalMovement = 0.0f;

        if (m_shaking) {
            m_shakeTimer += Time.deltaTime;
            if (m_shakeTimer > m_shakeDuration) {
                m_shaking = false;
            }
            else {
                // The curve is sampled over normalized time: with a duration of 1.5, a timer of
                // 0.75 samples it at 0.5.
                float value = m_shakeCurve.Evaluate(m_shakeTimer / m_shakeDuration);
                Vector3 shakeDirection = (Vector3.up + Vector3.left).normalized;
                // Expressing the up-left diagonal in camera space makes the shake follow the view.
                shakeDirection = Camera.main.transform.TransformVector(shakeDirection);
                // The offset replaces the target position outright rather than adding to the Start
                // position.
                m_position = shakeDirection * m_shakeScale * value;
            }
        }
        else if (Input.GetKey(KeyCode.Space) || Input.GetMouseButtonDown(1)) {
            if (SystemGame.GetMoveEnabled()) {
                Shake();
            }
        }

        if (!m_shaking) {
            // The else-if makes left win when both are held, so each axis is -1, 0 or 1.
            if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A)) {
                horizontalMovement -= 1;
            }
            else if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D)) {
                horizontalMovement += 1;
            }

            if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W)) {
                verticalMovement += 1;
            }
            else if (Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S)) {
                verticalMovement -= 1;
            }

            if (!m_dragging) {
                if (Input.GetMouseButtonDown(0)) {
                    m_dragging = true;
                    m_dragStartPosition = Input.mousePosition;
                }
            }
            else if (Input.GetMouseButton(0)) {
                // Drag is measured from where the button went down, not from the previous frame.
                float horizontalDragAmount = Input.mousePosition.x - m_dragStartPosition.x;
                if (Mathf.Abs(horizontalDragAmount) > 20.0f) {
                    horizontalMovement = Mathf.Sign(horizontalDragAmount);
                }
                float verticalDragAmount = Input.mousePosition.y - m_dragStartPosition.y;
                if (Mathf.Abs(verticalDragAmount) > 20.0f) {
                    verticalMovement = Mathf.Sign(verticalDragAmount);
                }
                // Dividing by 50 turns a 100-pixel drag into (2, 0); the magnitude NormalizeMag
                // returns is clamped to at most one before being multiplied back onto the vector.
                Vector2 normalized = new Vector2(horizontalDragAmount, verticalDragAmount) / 50.0f;
                float mag = Utils.NormalizeMag(ref normalized);
                normalized *= Mathf.Clamp(mag, -1.0f, 1.0f);
                horizontalMovement = normalized.x;
                verticalMovement = normalized.y;
            }
            else {
                // Releasing the button ends the drag; the next press sets a new start point.
                m_dragging = false;
            }

            // When SystemGame disables movement, zeroing input also stops the player and levels
            // the globe.
            if (!SystemGame.GetMoveEnabled()) {
                verticalMovement = 0.0f;
                horizontalMovement = 0.0f;
            }

            m_player.SetMovement(horizontalMovement, verticalMovement);
        }

        // Vertical input tips about the camera's right axis and horizontal about its back axis:
        // full right input with 15 gives 15 degrees. Zero input gives the identity, so the globe
        // returns level.
        m_rotation = Quaternion.AngleAxis(verticalMovement * m_verticalRotationAmount, Camera.main.transform.rotation * Vector3.right) *
            Quaternion.AngleAxis(horizontalMovement * m_horizontalRotationAmount, Camera.main.transform.rotation * Vector3.back);
    }

    private void FixedUpdate() {
        // With a 0.02 step the factor is 0.2, covering a fifth of the remaining gap each physics
        // step.
        transform.position = Vector3.Lerp(transform.position, m_position, 10.0f * Time.fixedDeltaTime);
        transform.rotation = Quaternion.Slerp(transform.rotation, m_rotation, 10.0f * Time.fixedDeltaTime);
    }

    private void Shake() {
        m_shaking = true;
        m_shakeTimer = 0.0f;

        Singleton<SystemGame>.Get.OnShake();

        if (m_snowParticles == null || m_snowParticles.Length < m_snowParticleSystem.maxParticles) {
            m_snowParticles = new ParticleSystem.Particle[m_snowParticleSystem.maxParticles];
        }
        // GetParticles fills only live particles; its count bounds both the loop and SetParticles.
        var numParticles = m_snowParticleSystem.GetParticles(m_snowParticles);
        for (int i = 0; i < numParticles; ++i) {
            m_snowParticles[i].velocity = UnityEngine.Random.onUnitSphere * 15;
        }
        m_snowParticleSystem.SetParticles(m_snowParticles, numParticles);

        // Spins the lantern about its forward axis at 100 radians per second.
        m_lantern.angularVelocity = m_lantern.transform.forward * 100.0f;
    }
}
