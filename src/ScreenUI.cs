/*
 * A base for full-screen UI panels. Each panel registers itself by its ScreenType in Awake.
 * ChangeScreen hides the current panel before showing the requested one. Subclasses override the
 * activation hooks, the escape-key handler and the iPhone X layout.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScreenUI : MonoBehaviour
{
    [SerializeField] ScreenType type;

    public static Dictionary<ScreenType, ScreenUI> screens = new Dictionary<ScreenType, ScreenUI>();

    public static ScreenUI runtime;

    public static void ChangeScreen(ScreenType type, object param = null)
    {
        if (runtime != null) runtime.DeactivateScreen();
        // Throws if no screen of that type has run Awake, since the dictionary has no entry for
        // it.
        screens[type].ActivateScreen(param);
    }

    public static bool IsCurrent(ScreenType type)
    {
        return runtime != null && runtime.type == type;
    }

    void Awake()
    {
        InitScreen();
        if (IPhoneXChecker.isX) SetIPhoneXLayout();
    }

    protected virtual void InitScreen()
    {
        screens[type] = this;
    }

    public virtual void ActivateScreen(object param = null)
    {
        runtime = this;
        gameObject.SetActive(true);
    }

    public virtual void DeactivateScreen()
    {
        // Clears runtime only if this screen is current, so hiding a background screen leaves the
        // current one recorded.
        if (runtime == this) runtime = null;
        gameObject.SetActive(false);
    }

    public virtual void Update()
    {
        // Escape is ignored while a popup is showing or the event system is disabled; overrides of
        // Update must call the base method to keep this.
        if (!Popup.IsShowing && SingleScript<EventSystemEnabler>.I.eventSystem.enabled && Input.GetKeyUp(KeyCode.Escape))
        {
            EscapeButtonPressed();
        }
    }

    protected virtual void EscapeButtonPressed()
    {
    }

    protected virtual void SetIPhoneXLayout()
    {
    }
}
