/*
 * Static relay for three events: a chosen answer id, a checkpoint id to load, and a language
 * change. Each Send method does nothing while no handler is subscribed, and handlers stay attached
 * until they unsubscribe.
 */
using UnityEngine;
using System;

public static class EventManager {
    public static event Action<string> ChooserEvent;
    public static event Action<string> LoadCheckpointEvent;
    public static event Action<SystemLanguage> ChangeLanguageEvent;

    public static void SendChooserEvent(string chosenId) {
        if (ChooserEvent != null) {
            ChooserEvent(chosenId);
        }
    }

    public static void SendLoadCheckpointEvent(string checkpointId) {
        if (LoadCheckpointEvent != null) {
            LoadCheckpointEvent(checkpointId);
        }
    }

    public static void SendChangeLanguageEvent(SystemLanguage language) {
        if (ChangeLanguageEvent != null) {
            ChangeLanguageEvent(language);
        }
    }
}
