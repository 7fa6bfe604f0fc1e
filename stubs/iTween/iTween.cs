// Small replacement for the iTween tween library, not its code: each call adds a tween to the
// target that runs frame by frame, linearly, and ends at its end value.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour {
    private Action<float> m_apply;
    private float m_time;
    private float m_timer;

    public static Hashtable Hash(params object[] args) {
        var hash = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) {
            hash[args[i]] = args[i + 1];
        }
        return hash;
    }

    /// <summary>Moves to "position" over "time" seconds, in the parent's space when "islocal" is true.</summary>
    public static void MoveTo(GameObject target, Hashtable args) {
        bool isLocal = args["islocal"] is bool local && local;
        Transform transform = target.transform;
        Vector3 start = isLocal ? transform.localPosition : transform.position;
        Vector3 end = (Vector3)args["position"];
        Run(target, (float)args["time"], t => {
            if (isLocal) {
                transform.localPosition = Vector3.Lerp(start, end, t);
            }
            else {
                transform.position = Vector3.Lerp(start, end, t);
            }
        });
    }

    /// <summary>Shakes by up to "amount", less as it goes, for "time" seconds and ends where it began.</summary>
    public static void ShakePosition(GameObject target, Hashtable args) {
        Transform transform = target.transform;
        Vector3 start = transform.localPosition;
        Vector3 amount = (Vector3)args["amount"];
        Run(target, (float)args["time"], t => {
            float scale = 1 - t;
            var offset = new Vector3(UnityEngine.Random.Range(-amount.x, amount.x), UnityEngine.Random.Range(-amount.y, amount.y), UnityEngine.Random.Range(-amount.z, amount.z));
            transform.localPosition = start + offset * scale;
        });
    }

    /// <summary>Fades the target's renderer's colour to the given one.</summary>
    public static void ColorTo(GameObject target, Color color, float time) {
        Material material = target.GetComponent<Renderer>().material;
        Color start = material.color;
        Run(target, time, t => material.color = Color.Lerp(start, color, t));
    }

    private static void Run(GameObject target, float time, Action<float> apply) {
        var tween = target.AddComponent<iTween>();
        tween.m_time = time;
        tween.m_apply = apply;
    }

    private void Update() {
        m_timer += Time.deltaTime;
        m_apply(Mathf.Clamp(m_timer / m_time, 0, 1));
        if (m_timer >= m_time) {
            Destroy(this);
        }
    }
}
