/*
 * A string asset shared between scripts, with runtimeValue reset to initialValue whenever Unity
 * deserializes it.
 */
using UnityEngine;

[CreateAssetMenu]
public class StringValue : ScriptableObject, ISerializationCallbackReceiver
{
    public string initialValue;

    [HideInInspector]
    public string runtimeValue;

    public void OnAfterDeserialize() {
        runtimeValue = initialValue;
    }

    public void OnBeforeSerialize() {
    }
}
