/*
 * Shows a list of checkpoint buttons built from GlobalStat each time the screen opens; pressing
 * one sends a load-checkpoint event with that checkpoint's id.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CheckpointListController : UtilityScreenController {
    public RectTransform checkpointPool;
    List<GameObject> checkpoints;
    GameObject buttonSample;

    protected override void Init() {
        base.Init();
        checkpoints = new List<GameObject>();
        buttonSample = Resources.Load<GameObject>("Prefabs/" + GameConfigManager.resourceFolder + "answerButton");
    }

    public override void OpenScreen() {
        // Rebuilt before the base opens the screen, so the list reflects the current GlobalStat
        // contents.
        InitCheckpoints();
        base.OpenScreen();
    }

    private void InitCheckpoints() {
        foreach (GameObject checkpoint in checkpoints) {
            checkpoint.GetComponent<Button>().onClick.RemoveAllListeners();
            Destroy(checkpoint);
        }
        checkpoints.Clear();

        // GlobalStat.checkpoints and checkpointsTime are read as parallel lists: entry i supplies
        // the id and the label text respectively.
        for (int i=0; i<GlobalStat.checkpoints.Count; i++) {
            AddCheckpointButton(GlobalStat.checkpoints[i], GlobalStat.checkpointsTime[i]);
        }
    }

    private void AddCheckpointButton(string checkpointId, string checkpointTitle) {
        GameObject checkpointButton = Instantiate(buttonSample);
        checkpoints.Add(checkpointButton);
        checkpointButton.transform.FindChild("text").GetComponent<Text>().text = checkpointTitle;
        AddCheckpointButtonListener(checkpointButton.GetComponent<Button>(), checkpointId);
        checkpointButton.GetComponent<RectTransform>().SetParent(checkpointPool, false);
    }

    /// <summary>
    /// Each call captures its own id, so every button sends the id it was built with.
    /// </summary>
    private void AddCheckpointButtonListener(Button button, string id) {
        button.onClick.AddListener(() => {
            EventManager.SendLoadCheckpointEvent(id);
        });
    }
}
