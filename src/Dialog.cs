/*
 * Runs an NPC conversation: while the player stands in range, each E press shows the next message,
 * and the press after the last message hands out this NPC's quest. If the player already holds an
 * NPC-type quest, the press completes it instead. The trigger callbacks set playerInRange and
 * raise the pop-up signal, and Update acts only when that flag is set. isPlayerReadyForQuest gates
 * everything on the shared nextQuestId matching this quest's id. GiveQuest advances that id, which
 * closes this NPC's dialog for good.
 */
using System;
using UnityEngine;
using TMPro;

public class Dialog : MonoBehaviour
{
    public GameObject dialogContainer;
    public TextMeshProUGUI dialogText;

    public string[] messages;
    private Boolean playerInRange;
    /// <summary>
    /// Messages still to show. It starts at messages.Length and only decreases, and no code here
    /// resets it.
    /// </summary>
    private int dialogWindowsCounter;
    private AudioSource audioSource;

    public SignalSender popUpSignal;
    public SignalSender questSignal;

    public Quest quest;
    public PlayerController player;
    public IntValue nextQuestId;

    public SignalSender kingBoss;

    // Start is called before the first frame update
    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        dialogWindowsCounter = messages.Length;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.E) && playerInRange)
        {
            audioSource.Play();
            // Taken only while no message has been shown yet (the counter is still full), so a
            // held NPC quest finishes on the first press instead of opening the dialog.
            if (player.quest != null && player.quest.requiredEntity == "NPC" && dialogWindowsCounter == messages.Length)
            {
                Debug.Log("NPC quest complete");
                player.giveXP(player.quest.experienceReward);
                player.quest.Complete();
                player.quest = null;
                questSignal.Raise();                
            }
            else if (dialogWindowsCounter > 0 && isPlayerReadyForQuest())
            {

                dialogWindowsCounter--;
                dialogContainer.SetActive(true);
                player.currentState = PlayerState.interact;

                // With three messages the counter goes 3→2, 2→1, 1→0, showing indices 0, 1 and 2
                // in order.
                dialogText.text = messages[messages.Length - 1 - dialogWindowsCounter];

            }
            else if (dialogWindowsCounter == 0 && isPlayerReadyForQuest())
            {
                dialogContainer.SetActive(false);
                player.currentState = PlayerState.idle;
                GiveQuest();
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        // Only the player's solid collider counts, and only while this NPC's quest is the next
        // one.
        if (collider.CompareTag("Player") && !collider.isTrigger && isPlayerReadyForQuest())
        {
            playerInRange = true;
            popUpSignal.Raise();
        }
    }
    private void OnTriggerExit2D(Collider2D collider)
    {
        if (collider.CompareTag("Player") && !collider.isTrigger && isPlayerReadyForQuest())
        {
            hidePopUp();
        }
    }

    private void hidePopUp()
    {
        playerInRange = false;
        popUpSignal.Raise();
        player.currentState = PlayerState.idle;
        dialogContainer.SetActive(false);
    }

    public Boolean isPlayerReadyForQuest()
    {
        return nextQuestId.runtimeValue == quest.questId && (player.quest == null || player.quest.requiredEntity == "NPC");
    }

    public void GiveQuest()
    {
        hidePopUp();
        quest.currentQuestMessage.runtimeValue = messages[messages.Length - 1];
        quest.currentQuestValue.runtimeValue = 0;
        // After this increment, isPlayerReadyForQuest fails for this NPC, so its dialog no longer
        // opens.
        nextQuestId.runtimeValue++;
        player.quest = quest;

        questSignal.Raise();
        Debug.Log("Quest was given");
        // kingBoss is optional and is raised only for a quest whose target is the King.
        if(kingBoss != null && quest.requiredEntity == "King")
        {
            kingBoss.Raise();
        }
    }

}
