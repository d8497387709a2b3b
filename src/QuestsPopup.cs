/*
 * Shows daily or lifetime quests as a vertical stack of QuestsItem rows. On each show it first
 * clones the hints and magic target images once, picks a tab and rebuilds the rows; the two tab
 * buttons and ActiveQuestsContainer's update event rebuild them too. A rebuild destroys the old
 * rows, lays out unclaimed available quests with claimable ones first, sizes the content, swaps
 * the tab shadows, updates the claim badge on the other tab and centers the first row one frame
 * later. FixedUpdate keeps a countdown to the next timed quest refresh on the daily tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public  class  QuestsPopup :  Popup
{
	/// <summary>
	/// Row pitch: row i sits at y = -260 * i and the content is 260 * count high.
	/// </summary>
	const  float  ItemHeight =  260f;
	const  float  ItemPadding =  0f;

	#region Editor
	[SerializeField]  protected  QuestsItem  item_prefab;
	[SerializeField]  protected  RectTransform  content;

	[SerializeField]  protected  GameObject  btn_Daily_Shadow;
	[SerializeField]  protected  GameObject  btn_Lifetime_Shadow;

	[SerializeField]  protected  ScrollRectEnsureVisible  scrollFocus;

	[SerializeField]  protected  TextMeshProUGUI  lbl_timer;
	[SerializeField]  protected  GameObject  go_timer;

	[SerializeField]  protected  Image  target_magic;
	[SerializeField]  protected  Image  target_hints;

	[SerializeField]  protected  GameObject  go_dailyReadyToClaim;
	[SerializeField]  protected  TextMeshProUGUI  lbl_dailyReadyToClaim;

	[SerializeField]  protected  GameObject  go_lifetimeReadyToClaim;
	[SerializeField]  protected  TextMeshProUGUI  lbl_lifetimeReadyToClaim;
	#endregion

	/// <summary>
	/// Transparent clones of the target images, parented to the popup with centered anchors; built
	/// on the first show, reused after that and shared by every row.
	/// </summary>
	protected  List<Image>  target_hints_inst;
	protected  List<Image>  target_magic_inst;

	protected  List<QuestsItem>  curItems;
	protected  Quest.TimeType  curQuestsType;

	public  static  bool  CanOpen =  true;

	protected  override  void  InitPopup()
	{
		base.InitPopup();

		// Updates that arrive while the popup is inactive are ignored by QuestsUpdated.
		ActiveQuestsContainer.event_QuestsUpdated +=  QuestsUpdated; 
	}
	public  override  void  ShowPopup(object param)
	{
		base.ShowPopup(param);

		if(target_hints_inst ==  null)
		{
			target_hints_inst =  new List<Image>();

			// The clone drops its second child and keeps its first child's image, so the list
			// holds the clone and that child, both made fully transparent below.
			var instance = Instantiate(target_hints.gameObject, target_hints.transform.parent).GetComponent<Image>();
			Destroy(instance.transform.GetChild(1).gameObject);
			instance.rectTransform.anchorMin = Vector2.one * 0.5f;
			instance.rectTransform.anchorMax = Vector2.one * 0.5f;
			instance.rectTransform.SetParent(transform);
			target_hints_inst.Add(instance);
			target_hints_inst.Add(instance.transform.GetChild(0).GetComponent<Image>());

			target_hints_inst.Do(a => a.color = new Color(1f, 1f, 1f, 0f));
		}
		if(target_magic_inst ==  null)
		{
			target_magic_inst =  new List<Image>();

			var instance = Instantiate(target_magic.gameObject, target_magic.transform.parent).GetComponent<Image>();
			instance.rectTransform.anchorMin = Vector2.one * 0.5f;
			instance.rectTransform.anchorMax = Vector2.one * 0.5f;
			instance.rectTransform.SetParent(transform);
			target_magic_inst.Add(instance);

			target_magic_inst.Do(a => a.color = new Color(1f, 1f, 1f, 0f));
		}

		// Daily stays the default; lifetime is chosen only when no daily quest is claimable but
		// some lifetime quest is.
		var type =  Quest.TimeType.Daily;

		if(PlayerProfile.ActiveQuests.dailyQuests.Any(a => a.IsReadyToClaim()))
		{
			type =  Quest.TimeType.Daily;
		}
		else
		if(PlayerProfile.ActiveQuests.lifetimeQuests.Any(a => a.IsReadyToClaim()))
		{
			type =  Quest.TimeType.Lifetime;
		}

		ShowQuests(type);
		// Called directly so the timer is correct on the first frame rather than after the next
		// physics step.
		FixedUpdate();
	}
	public  void  QuestsUpdated()
	{
		if(gameObject.activeSelf)
		{
			ShowQuests(curQuestsType);
		}
	}
	/// <summary>
	/// The badge appears only on the tab not being shown; for example, the daily tab with 3
	/// claimable lifetime quests shows "3" on the lifetime button and hides the daily badge.
	/// </summary>
	void  UpdateReadyToClaimLabels()
	{
		if(curQuestsType ==  Quest.TimeType.Daily)
		{
			go_dailyReadyToClaim.SetActive(false);

			var lifetimeCount = PlayerProfile.ActiveQuests.lifetimeQuests.Count(a => a.IsReadyToClaim());
			lbl_lifetimeReadyToClaim.text = lifetimeCount.ToString();
			go_lifetimeReadyToClaim.SetActive(lifetimeCount >  0);
		}
		else
		{
			go_lifetimeReadyToClaim.SetActive(false);

			var dailyCount = PlayerProfile.ActiveQuests.dailyQuests.Count(a => a.IsReadyToClaim());
			lbl_dailyReadyToClaim.text = dailyCount.ToString();
			go_dailyReadyToClaim.SetActive(dailyCount >  0);
		}
	}
	void  ShowQuests(Quest.TimeType  timeType)
	{
		curQuestsType = timeType;

		if(curItems !=  null)
		{
			curItems.ForEach(a =>
				{
					Destroy(a.gameObject);
				});
			curItems.Clear();
		}

		curItems =  new List<QuestsItem>();

		var i =  0;

		var quests =  PlayerProfile.ActiveQuests.dailyQuests;
		if(timeType ==  Quest.TimeType.Lifetime)
		{
			quests = PlayerProfile.ActiveQuests.lifetimeQuests;
		}
		// Sorting by a bool in descending order puts claimable quests first, and the LINQ sort
		// keeps the original order inside each group; ToList gives a copy, so the profile's list
		// keeps its order.
		quests = quests.OrderByDescending(a => a.IsReadyToClaim()).ToList();

		for(var j =  0; j <  quests.Count; j++)
		{
			var quest =  quests[j];

			// i counts only placed rows, so positions stay contiguous: 5 quests with 2 skipped
			// give rows at 0, -260 and -520 and a content height of 780.
			if(quest.isClaimed ||  !quest.IsAvailable())
			{
				continue;
			}

			var newItem =  AddItem(i);
			newItem.Init(quest);

			curItems.Add(newItem);

			i++;
		}

		content.sizeDelta =  new Vector2(content.sizeDelta.x, (ItemHeight) * i);

		if(timeType ==  Quest.TimeType.Daily)
		{
			btn_Daily_Shadow.SetActive(false);
			btn_Lifetime_Shadow.SetActive(true);
		}
		else
		{
			btn_Daily_Shadow.SetActive(true);
			btn_Lifetime_Shadow.SetActive(false);
		}

		// With no rows, nothing is focused.
		DeferredRun.RunNextFrame(() =>
		{
			if(curItems.Count >  0)
			{
				scrollFocus.CenterOnItem(curItems[0].transform as  RectTransform);
			}
		});

		UpdateReadyToClaimLabels();
	}
	QuestsItem  AddItem(int curItemsCount)
	{
		// Scale and size are copied from the prefab after SetParent, because reparenting keeps the
		// world transform and can change them.
		var newItem =  Instantiate(item_prefab.gameObject).GetComponent<QuestsItem>();
		newItem.gameObject.SetActive(true);

		var rt =  newItem.transform as  RectTransform;

		rt.SetParent(content);
		rt.anchoredPosition =  new Vector3(0f, -(ItemHeight * curItemsCount), 0f);
		rt.localScale =  (item_prefab.transform as  RectTransform).localScale;
		rt.sizeDelta =  (item_prefab.transform as  RectTransform).sizeDelta;

		newItem.target_magic =  target_magic_inst;
		newItem.target_hints =  target_hints_inst;
		newItem.questsPopup =  this;

		return  newItem;
	}

	/// <summary>
	/// The click plays only when switching tabs, but pressing the current tab still rebuilds its
	/// rows.
	/// </summary>
	public  void  Btn_Daily()
	{
		if(curQuestsType !=  Quest.TimeType.Daily)
		{
			SoundController.PlaySound(AudioClipName.cards_button_click01);
		}

		ShowQuests(Quest.TimeType.Daily);
	}
	public  void  Btn_Lifetime()
	{
		if(curQuestsType !=  Quest.TimeType.Lifetime)
		{
			SoundController.PlaySound(AudioClipName.cards_button_click01);
		}
		
		ShowQuests(Quest.TimeType.Lifetime);
	}

	/// <summary>
	/// Timer example: 1h 5m 9s left gives "01:05:09" after the localized label, which is wrapped in
	/// a red color tag.
	/// </summary>
	void  FixedUpdate()
	{
		if(PlayerProfile.ActiveQuests.UpdateByTimeNeeded() ||  curQuestsType ==  Quest.TimeType.Lifetime)
		{
			go_timer.SetActive(false);
		}
		else
		{
			go_timer.SetActive(true);

			var time =  PlayerProfile.ActiveQuests.TimeToNextUpdateByTime();
			var format =   string.Format("{0:D2}:{1:D2}:{2:D2}", time.Hours, time.Minutes, time.Seconds);
			lbl_timer.text =  string.Format(lbl_timer_format, Localization.Value("quests.timeleft", true), format);
		}
	}

	const  string  lbl_timer_format =  "<color=#960001FF>{0}</color> {1}";
}
