/*
 * Popup with no behaviour of its own beyond the Popup base.
 */
using UnityEngine;

public class NoMovesHintPopup : Popup
{
}
