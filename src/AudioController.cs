/*
 * Flips the global sound or music flag and saves the settings straight away; Awake publishes the
 * latest instance through a static field.
 */
using UnityEngine;

public class AudioController : MonoBehaviour {
    public static AudioController instance;

    void Awake() {
        instance = this;
    }

    public void ToggleSound() {
        GlobalStat.soundEnabled = !GlobalStat.soundEnabled;
        GlobalStat.SaveSettings();
    }

    public void ToggleMusic() {
        GlobalStat.musicEnabled = !GlobalStat.musicEnabled;
        GlobalStat.SaveSettings();
    }
}
