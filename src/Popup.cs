/*
 * Base for every popup. On Awake each instance registers itself under its serialized type and
 * starts hidden. The static ShowPopup looks up the requested instance, closes whichever popup is
 * current and shows the new one drawn on top. One static reference tracks the current popup, and
 * Escape goes to the virtual close path only while the event system is enabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class Popup : MonoBehaviour
{
    [SerializeField] PopupType type;

    public static Dictionary<PopupType, Popup> popups = new Dictionary<PopupType, Popup>();

    private static Popup curPopup;
    public static Popup CurrentPopup
    {
        get { return curPopup; }
    }

    public static PopupType CurrentPopupType
    {
        get { return curPopup == null ? PopupType.None : CurrentPopup.type; }
    }

    public static bool IsShowing
    {
        get
        {
            return curPopup != null;
        }
    }

    void Awake()
    {
        InitPopup();
        ClosePopup();
    }

    public void Update()
    {
		if (SingleScript<EventSystemEnabler>.I.eventSystem.enabled && Input.GetKeyUp(KeyCode.Escape))
		{
			EscapeButtonPressed();
		}
	}

    public static void ShowPopup(PopupType type, object param = null)
    {
        // Types with no registered instance are silently ignored.
        if (!popups.ContainsKey(type)) return;
        if (curPopup != null) curPopup.ClosePopup();

        popups[type].ShowPopup(param);
		popups[type].transform.SetAsLastSibling();
    }

    protected virtual void InitPopup()
    {
        // Dictionary.Add throws ArgumentException if two popups share the same serialized type.
        popups.Add(type, this);
    }

    public virtual void ShowPopup(object param)
    {
        curPopup = this;
        gameObject.SetActive(true);
    }

    public virtual void ClosePopup()
    {
        curPopup = null;
        gameObject.SetActive(false);
    }

    public virtual void CloseButton()
    {
        SoundController.PlaySound(AudioClipName.cards_button_click01);
        ClosePopup();
    }

    protected virtual void EscapeButtonPressed()
    {
        CloseButton();
    }
}
