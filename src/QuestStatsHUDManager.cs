/*
 * Writes level, damage, max health and quest text from shared value assets whenever updateValues
 * is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestStatsHUDManager : MonoBehaviour
{
    public Text lvlText, dmgText, maxHealthText, questText;
    public IntValue lvl, maxHealth;
    public FloatValue damage;
    public StringValue quest;
    public IntValue currentQuestValue;
    
    public void updateValues() {
        lvlText.text = "LVL " + lvl.runtimeValue;
        dmgText.text = "DMG: " + damage.runtimeValue;
        maxHealthText.text = maxHealth.runtimeValue + "";
        // An empty quest clears the text. A progress line is appended only when the count is above
        // zero, so quest "X" with count 2 shows two lines.
        if (quest.runtimeValue != "") {
            string value = "";
            if (currentQuestValue.runtimeValue > 0) {
                value = "\n - Aktuální postup: " + currentQuestValue.runtimeValue;
            }
            questText.text = " - " + quest.runtimeValue + value;
        }
        else {
            questText.text = "";
        }
        
    }
}
