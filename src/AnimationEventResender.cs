/*
 * Forwards two parameterless calls to two UnityEvents set in the inspector, logging each call's
 * name first when the debug flag is on.
 */
using UnityEngine;
using UnityEngine.Events;

public class AnimationEventResender : MonoBehaviour
{
    [SerializeField] private UnityEvent targetEvent;

    [SerializeField] private UnityEvent secondTargetEvent;

    [SerializeField] private bool _debug;

    private void InitiateEvent()
    {
        if (_debug)
            Debug.Log("InitiateEvent");

        targetEvent.Invoke();
    }

    private void InitiateSecondEvent()
    {
        if (_debug)
            Debug.Log("InitiateSecondEvent");

        secondTargetEvent.Invoke();
    }
}
