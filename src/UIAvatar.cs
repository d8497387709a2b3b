/*
 * Player card reused across screens. SetType shows one layout per context, and SetPlayer copies
 * avatar, name, score and badge from a UIAvatarModel into every label or image in the matching
 * lists. With needSelection, a selection frame and arrows replace the plain border, and
 * DisableArrows goes back to the plain border. StartFinding hides the card until SetPlayer shows
 * it again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIAvatar : MonoBehaviour
{
	public enum UIAvatarType
	{
		Training,
		Tournament,
		Score,
		GameFinished,
		Leaderboard,
        Messenger,
	}

	#region Nested classes
	/// <summary>
	/// A serializable dictionary, so the type-to-layout map can be set in the inspector.
	/// </summary>
	[Serializable]
	public class UIAvatarTypeLayout : SerializableDictionary<UIAvatarType, GameObject> {}
	#endregion

	#region Variables
	//Layout objects
	[SerializeField] UIAvatarTypeLayout typeLayouts;

	//Unity objects
	[SerializeField] Image avatar;
    [SerializeField] GameObject avaBorder;
    [SerializeField] GameObject playerSelection;

	[SerializeField] List<TextMeshProUGUI> names;
	[SerializeField] List<Image> badges;
    [SerializeField] List<GameObject> arrows;

	[SerializeField] List<TextMeshProUGUI> scoreLabels;

	[SerializeField] GameObject avaLoadWaitingAnim;

	[SerializeField] Sprite defaultAvatar;

    UIAvatarModel avaModel;
	//Properties
    public UIAvatarModel Model { get { return avaModel; } }
	#endregion

	#region Public functions
	public void StartFinding()
	{
		gameObject.SetActive(false);
        playerSelection.SetActive(false);
	}

    public void SetType(UIAvatarType type) 
	{
		// A type with no layout entry leaves every layout hidden.
		if(typeLayouts.ContainsKey(type))
			typeLayouts[type].SetActive(true);

		foreach(var t in typeLayouts.Keys)
			if(t != type)
				typeLayouts[t].SetActive(false);
	}

    public void SetPlayer(UIAvatarModel model, bool needSelection = false) 
	{
        avaModel = model;
		gameObject.SetActive(true);

        avaBorder.SetActive(!needSelection);
        playerSelection.SetActive(needSelection);
        arrows.ForEach(g => g.SetActive(needSelection));

		avatar.sprite = model.avatarSprite;
		// Each list may hold several targets, and all of them receive the same value.
		names.ForEach(n => n.text = model.name);

		SetScore(model.score);

		if(model.badge == BadgeType.None) 
		{
            badges.ForEach(b => b.gameObject.SetActive(false));
		}
		else 
		{
            // Every badge image gets the same sprite, looked up by the model's badge type.
            badges.ForEach(b => { b.gameObject.SetActive(true); b.sprite = SOSingleton<BadgeSpritesProvider>.I.badgeSprites[model.badge]; });
		}
	}

	public void SetScore(int score) 
	{
        // Only the labels change; the stored model's score is left as it was.
        scoreLabels.ForEach(a => a.text = score.ToString());
	}

    public void DisableArrows() 
	{
        arrows.ForEach(a => a.SetActive(false));
        avaBorder.SetActive(true);
        playerSelection.SetActive(false);
	}

	public void SetWaitingActive(bool isActive) 
	{
        avaLoadWaitingAnim.SetActive(isActive);
	}
    #endregion
}
