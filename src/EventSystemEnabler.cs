/*
 * Turns the scene's UI event system on or off, and all UI input with it.
 */
using UnityEngine.EventSystems;

public class EventSystemEnabler : SingleScript<EventSystemEnabler>
{
    public EventSystem eventSystem;

    public void Enable()
    {
        eventSystem.enabled = true;
    }

    public void Disable()
    {
        eventSystem.enabled = false;
    }
}
