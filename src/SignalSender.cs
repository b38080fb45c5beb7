/*
 * A signal asset holding listeners. Raise calls each registered listener synchronously, and a
 * listener registered twice is called twice.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class SignalSender : ScriptableObject
{
    public List<SignalListener> listeners = new List<SignalListener>();

    public void Raise() {
        // Iterating backward keeps the loop valid if a listener removes itself during its
        // callback.
        for (int i = listeners.Count - 1; i >= 0; i--) {
            listeners[i].OnSignalRaised();
        }
    }

    public void RegisterListener(SignalListener listener) {
        listeners.Add(listener);
    }

    public void DeRegisterListener (SignalListener listener) {
        listeners.Remove(listener);
    }
}
