/*
 * Quest data whose progress lives in a shared IntValue. UpdateQuestValue counts matching entity
 * names, and GoalIsReached compares that count with the required value.
 */
using UnityEngine;

[System.Serializable]
public class Quest {
    public int questId;
    public IntValue currentQuestValue;
    public StringValue currentQuestMessage;

    //Signal for sending information about a quest's completion
    public SignalSender questCompleteSignal;

    public string requiredEntity;
    public int requiredQuestValue;
    public int experienceReward;

    public bool GoalIsReached (){
        return currentQuestValue.runtimeValue >= requiredQuestValue;
    }

    public void UpdateQuestValue (string entity) {
        if (requiredEntity == entity) {
            currentQuestValue.runtimeValue ++;
        }
    }

    public void Complete() {
        // Listeners run synchronously before the reset, so they still see the final message and
        // count.
        questCompleteSignal.Raise();
        currentQuestMessage.runtimeValue = "";
        currentQuestValue.runtimeValue = 0;
    }
}
