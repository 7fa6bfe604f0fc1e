/*
 * Keeps one instance, registered through SetSingleton, alive across scene loads.
 */
using UnityEngine;

public class Constants : Singleton<Constants> {
    void Awake() {
        SetSingleton();
        DontDestroyOnLoad(this);
    }
}
