/*
 * At startup, initializes the push notification service with the keys for the configured game,
 * then loads that game's main scene. Tankraid and unlisted games skip the push setup.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Initializer : MonoBehaviour {

    void Start()
    {
        Initialize();
            
        // Runs after Initialize, so the service is set up before the scene changes.
        SceneManager.LoadScene(GameConfigManager.mainSceneName);

    }

    void Initialize()
    {
        switch (GameConfigManager.gameId)
        {
            case "hellostranger":
                OneSignal.Init("ONESIGNAL_APP_ID_HELLOSTRANGER", "GOOGLE_PROJECT_NUMBER_HELLOSTRANGER");
                break;
                
            case "alice": OneSignal.Init("ONESIGNAL_APP_ID_ALICE", "GOOGLE_PROJECT_NUMBER_ALICE"); break;
            case "tankraid":
                break;
        }


    }


}
