/*
 * Copies an IntValue into a UI slider on start and whenever UpdateValue is called. The maximum
 * asset is optional.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderBarManager : MonoBehaviour
{
    public Slider slider;
    public IntValue inputValue;
    public IntValue maxValue;

    private void Start() {
        UpdateValue();
    }
    
    public void UpdateValue() {
        if (maxValue != null) {
            slider.maxValue = maxValue.runtimeValue;
        }

        slider.value = inputValue.runtimeValue;
    }
}
