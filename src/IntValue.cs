/*
 * An integer asset shared between scripts, with runtimeValue reset to initialValue whenever Unity
 * deserializes it.
 */
using UnityEngine;

[CreateAssetMenu]
public class IntValue : ScriptableObject, ISerializationCallbackReceiver
{
    public int initialValue;

    [HideInInspector]
    public int runtimeValue;

    public void OnAfterDeserialize() {
        runtimeValue = initialValue;
    }

    public void OnBeforeSerialize() {
    }
}
