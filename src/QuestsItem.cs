/*
 * Draws one row of the quests popup for an ActiveQuest: icon, localized name, progress bar and
 * reward labels. Btn_Claim plays a fly-to-target animation for each visible reward icon and claims
 * the quest through PlayerProfile.ActiveQuests only after every animation has finished.
 * activeAnims is the shared counter that holds back the completion callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PrototypesForPublish.Moves;

public class QuestsItem : MonoBehaviour
{
	public TextMeshProUGUI lbl_name;
	public TextMeshProUGUI lbl_progress;

	public Sprite sprite_magic;
	public Sprite sprite_task;
	public Sprite sprite_tournament;
	public Sprite sprite_travel;
	public Sprite sprite_allKinkgs;

	public RectTransform progressBar;
	public float progressBar_minAnchor;
	public float progressBar_maxAnchor;
	public Image quest_icon;

	public TextMeshProUGUI lbl_magic_1;
	public TextMeshProUGUI lbl_magic_2;
	public TextMeshProUGUI lbl_hints_2;

	public GameObject go_reward_1;
	public GameObject go_reward_2;

	public GameObject go_btnClaim_shadow;

	private ActiveQuest activeQuest;


	public List<Image> target_magic;
	public List<Image> target_hints;


	public MovePosition ico_magic_1;
	public MovePosition ico_magic_2;
	public MovePosition ico_hints_2;


	public QuestsPopup questsPopup;


	public float startSpeed;
	public float maxSpeed;
	public float accel;
	public float dxCoeff;
	public float heightCoeff;




	/// <summary>
	/// Counts the reward-icon flights still running; the claim callback waits until this is back to
	/// zero.
	/// </summary>
	int activeAnims = 0;



	public void Init (ActiveQuest quest)
	{
		activeQuest = quest;

		quest_icon.sprite = GetQuestIcon (quest.GetQuest ().type);
		lbl_name.text = GetQuestName (activeQuest);

		// Progress is capped at the target, so a count of 7 against a target of 5 shows as 5/5.
		int curValue = Mathf.Min (quest.curValue, quest.GetQuest ().targetValue);
		int targetValue = quest.GetQuest ().targetValue;

		// The lifetime CountryPass quest uses curValue as a country index, so it shows as 0/1 or
		// 1/1 depending only on whether it can be claimed.
		if (quest.GetQuest ().timeType == Quest.TimeType.Lifetime &&
			quest.GetQuest ().type == Quest.Type.CountryPass)
		{
			if (quest.IsReadyToClaim ())
			{
				curValue = 1;
			}
			else
			{
				curValue = 0;
			}
			targetValue = 1;
		}

		lbl_progress.text = string.Format ("{0}/{1}", curValue, targetValue);
		float progress = (float)curValue / targetValue;

		var anchorMax = progressBar.anchorMax;
		// Moves the bar's right edge between the two anchors; with anchors 0.1 and 0.9 and
		// progress 0.5 it lands at 0.5.
		anchorMax.x = progressBar_minAnchor + (progressBar_maxAnchor - progressBar_minAnchor) * progress;
		progressBar.anchorMax = anchorMax;

		progressBar.sizeDelta = Vector2.zero;

		lbl_magic_1.text = quest.GetQuest ().reward_Magic.ToString ();
		lbl_magic_2.text = quest.GetQuest ().reward_Magic.ToString ();
		lbl_hints_2.text = quest.GetQuest ().reward_Hints.ToString ();

		// Quests with hints use the second layout (magic plus hints); the rest use the magic-only
		// first layout.
		if (quest.GetQuest ().reward_Hints > 0)
		{
			go_reward_1.SetActive (false);
			go_reward_2.SetActive (true);
		}
		else
		{
			go_reward_1.SetActive (true);
			go_reward_2.SetActive (false);
		}

		go_btnClaim_shadow.SetActive (!activeQuest.IsReadyToClaim ());

		// Scales the flight speeds by the square root of screen area against 1080x1920, so on
		// 540x960 the area ratio is 0.25 and the factor is 0.5.
		float baseSqr = 1080f * 1920f;
		float curSqr = ScreenController.width * ScreenController.height;
		float coeff = UnityEngine.Mathf.Sqrt (curSqr / baseSqr);
		startSpeed *= coeff;
		maxSpeed *= coeff;
		accel *= coeff;
	}

	public void Btn_Claim ()
	{
		if (activeQuest.IsReadyToClaim ())
		{
			SoundController.PlaySound (AudioClipName.cards_button_click01);
			// Input stays off during the flight and comes back one frame after the targets are
			// hidden, just before the claim runs.
			EventSystemEnabler.I.Disable ();
			Animate (() => 
			{
				target_hints.Do (a => 
				{
					a.color = new Color (1f, 1f, 1f, 0f);
				});
				target_magic.Do (a => 
				{
					a.color = new Color (1f, 1f, 1f, 0f);
				});

				DeferredRun.RunNextFrame (() => 
				{
					EventSystemEnabler.I.Enable ();
					PlayerProfile.ActiveQuests.ClaimQuest (activeQuest);
				});
			});
		}
	}

	/// <summary>
	/// Each Animate call raises activeAnims before it starts, so with the two-icon layout the
	/// callback runs once, after the second flight ends.
	/// </summary>
	public void Animate (Action callback)
	{
		if (go_reward_1.activeSelf)
		{
			Animate (ico_magic_1, target_magic, () => 
			{
				CheckAnimEnded (callback);
			});
		}
		if (go_reward_2.activeSelf)
		{
			Animate (ico_magic_2, target_magic, () => 
			{
				CheckAnimEnded (callback);
			});
			Animate (ico_hints_2, target_hints, () => 
			{
				CheckAnimEnded (callback);
			});
		}
	}
	void CheckAnimEnded (Action callback)
	{
		if (activeAnims > 0)
		{
			return;
		}
		callback.Call ();
	}

	void Animate (MovePosition anim, List<Image> target, Action callback)
	{
		activeAnims++;
		Action res = new Action (() => 
		{
			activeAnims--;
			anim.gameObject.SetActive (false);
			callback.Call ();
		});

		RectTransform trans = anim.transform as RectTransform;
		// The icon is moved under the popup so it can fly outside this row's bounds.
		anim.transform.SetParent (questsPopup.transform);
		Vector3 startScale = trans.localScale;

		// Target images fade in at alpha t*2 while the reward labels fade out at 1 - t*2. The icon
		// scales to twice its start size at t = 0.5 and back to its start size at t = 1; at t =
		// 0.25 or 0.75 it is 1.5 times its start size.
		Action<float, Vector3> posChanged = new Action<float, Vector3>((float t, Vector3 v) => 
		{
			target.Do (a => 
			{
				Color c = new Color (1f, 1f, 1f, t * 2);
				a.color = c;
				c = new Color (1f, 1f, 1f, 1f - t * 2);
			});

			Color c2 = new Color (1f, 1f, 1f, 1f - t * 2);
			lbl_magic_1.color = c2;
			lbl_hints_2.color = c2;
			lbl_magic_2.color = c2;

			var scale = startScale;
			if (t <= .5f)
			{
				scale = scale + startScale * t * 2;
			}
			else
			{
				scale = scale + startScale * (1f - (t - .5f) * 2f);
			}
			trans.localScale = scale;
		});

		anim.MovePositionByBezierTo (anim.transform.position, 
			target [0].transform.position, Quaternion.identity, Quaternion.identity, 
			res, startSpeed, true, heightCoeff, dxCoeff, accel, maxSpeed, 0f, 0f, 
			posChanged);
	}

	string GetQuestName (ActiveQuest activeQuest)
	{
		var quest = activeQuest.GetQuest ();
		var rez = Localization.Value (quest.name_key, warnIfNoKey: true);

		if (quest.type == Quest.Type.CityPass ||
		    quest.type == Quest.Type.TournamentWin ||
		    quest.type == Quest.Type.TournamentPlay ||
		    quest.type == Quest.Type.StarsGain ||
		    quest.type == Quest.Type.MagicUse)
		{
			return TryFormat (rez, quest.targetValue.ToString ());
		}
		else if (quest.type == Quest.Type.CountryPass)
		{
			// For CountryPass, curValue indexes the configured countries, and that country's name
			// is localized and put into the text.
			string country = SOSingleton<WTConfigProvider>.I.countries [activeQuest.curValue].countryName;
			country = Localization.Value (country, warnIfNoKey: true);
			return TryFormat (rez, country);
		}
		else if (quest.type == Quest.Type.CityPassThreeStars ||
		         quest.type == Quest.Type.AllKings)
		{
			return rez;
		}

		return quest.type.ToString ();
	}
	/// <summary>
	/// Uses the {0} placeholder when the text has one and formatting succeeds; otherwise it appends
	/// the argument to the end of the text.
	/// </summary>
	string TryFormat (string format, string arg)
	{
		if (format.Contains ("{0}"))
		{
			try
			{
				return string.Format (format, arg);
			}
			catch (System.Exception) {}
		}
		return format + arg;
	}

	Sprite GetQuestIcon (Quest.Type type)
	{
		if (type == Quest.Type.AllKings)
		{
			return sprite_allKinkgs;
		}
		if (type == Quest.Type.StarsGain || type == Quest.Type.CityPassThreeStars)
		{
			return sprite_task;
		}
		if (type == Quest.Type.TournamentWin || type == Quest.Type.TournamentPlay)
		{
			return sprite_tournament;
		}
		if (type == Quest.Type.CityPass || type == Quest.Type.CountryPass)
		{
			return sprite_travel;
		}
		if (type == Quest.Type.MagicUse)
		{
			return sprite_magic;
		}
		return sprite_task;
	}
}
