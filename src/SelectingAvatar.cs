/*
 * One selectable avatar tile. Init loads its sprite by index and shows it deselected. Select
 * enlarges it to 1.1, swaps the border for the selection frame and reports its index through
 * selectedAction. The tile never deselects other tiles itself.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SelectingAvatar : MonoBehaviour 
{
	[SerializeField] private Image avatar;
	[SerializeField] private GameObject selection;
    [SerializeField] private GameObject border;

	private int num;
	private float baseScale = 1f;
	private float selectedScale = 1.1f;

	/// <summary>
	/// Starts as a no-op, so Select can call it before anyone subscribes.
	/// </summary>
	public Action<int> selectedAction = n => { };

	public Sprite AvaSprite {
		get {return avatar.sprite;}
	}

	public void Init (int avaNumber) 
	{
		EnableSelection(false);
		avatar.sprite = SingleScript<AvatarSpritesContainer>.I.avatars[avaNumber];
		num = avaNumber;
	}

	public void EnableSelection(bool enable) 
	{
		var sc = enable ? selectedScale : baseScale;
		transform.localScale = new Vector3(sc, sc, 1f);
		selection.SetActive(enable);
        border.SetActive(!enable);
	}

	public void Select() 
	{
		EnableSelection(true);
		selectedAction(num);
	}
}
