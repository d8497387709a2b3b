/*
 * Shows the tournament-won popup. On show it unlocks the tournament, fills in the score, the
 * tournament points and the leaderboard rank, and sets all of them to alpha zero. After a short
 * delay one coroutine chain fades them in one by one, flies ten point icons along a curve and
 * animates the contest progress. While that chain runs, blockButtons makes the close, escape and
 * subscription handlers return early. Closing stops the coroutines, resets the animators, destroys
 * icons still in flight and switches to the world tour screen, optionally through the rate-app
 * popup first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TournamentWonPopup : Popup
{
	[SerializeField]
	private TextMeshProUGUI curPoints;

	[SerializeField]
	private TextMeshProUGUI playerScore;

	[SerializeField]
	private TextMeshProUGUI leaderboardPosition;

	[SerializeField]
	private MagicContestProgress contest;

	[SerializeField]
	private Transform pointTarget;

	[SerializeField]
	private Animator startStarsAnim;

	[SerializeField]
	private Animator endStarsAnim;

	[SerializeField]
	private Transform scoreIcon;
	
	[SerializeField]
	private Transform beziePoint;

	[SerializeField]
	private Image totalScoreIcon;
	
	[SerializeField]
	private Image curScoreIcon;
	
	[SerializeField]
	private TextMeshProUGUI goNextButton;
	
	[SerializeField]
	private TextMeshProUGUI subscriptionIsOnText;
	
	[SerializeField]
	private TextMeshProUGUI subscriptionIsOffText;
	
	[SerializeField]
	private Image openSubscriptionButtonImage;
	
	private float iconStartPos;
	
	private bool blockButtons;

	private List<GameObject> flyingPoints = new List<GameObject>();

	protected override void InitPopup()
	{
		base.InitPopup();
		// The icon's original x is cached once so that ShowTextCoroutine can place icons relative
		// to it on every show, instead of adding offsets on top of earlier ones.
		iconStartPos = curScoreIcon.transform.localPosition.x;
	}

	public override void ShowPopup(object param)
	{
		base.ShowPopup(param);
		PlayerProfile.UnlockTournament(true);
		// The contest bar starts from the score before this tournament's points were added. A
		// return of -1 drops the "/record" suffix, so Score 500 with a next record of 800 shows
		// "500/800".
		int nextRecord = contest.Init(PlayerProfile.Score - PlayerProfile.curTournamentPoints);
		playerScore.text = PlayerProfile.Score.ToString() + ((nextRecord != -1) ? ("/" + nextRecord) : string.Empty);
		curPoints.text = PlayerProfile.curTournamentPoints.ToString();
		leaderboardPosition.text = (LeaderboardsManager.CurrentUserGlobalLeaderboardRank == -1) ? "N/A" : LeaderboardsManager.CurrentUserGlobalLeaderboardRank.ToString();
		playerScore.alpha = 0f;
		totalScoreIcon.color = new Color(totalScoreIcon.color.r, totalScoreIcon.color.g, totalScoreIcon.color.b, 0);
		curPoints.alpha = 0f;
		curScoreIcon.color = new Color(curScoreIcon.color.r, curScoreIcon.color.g, curScoreIcon.color.b, 0);
		leaderboardPosition.alpha = 0f;
		goNextButton.text = Localization.Value("tournamentwon_popup.next_city");
		subscriptionIsOffText.alpha = 0;
		openSubscriptionButtonImage.color = new Color(openSubscriptionButtonImage.color.r, openSubscriptionButtonImage.color.g, openSubscriptionButtonImage.color.b, 0);
		subscriptionIsOnText.alpha = 0;
		// The && binds tighter than ||, so the button is disabled when the subscription is on, or
		// when the tutorial is in neither the Done nor the FinalDone state.
		if (PlayerProfile.SubscriptionMagicOn || Tutorial.CurState != Tutorial.State.Done && Tutorial.CurState != Tutorial.State.FinalDone)
		{
			subscriptionIsOffText.transform.parent.GetComponent<Button>().enabled = false;
		}
		else
		{
			subscriptionIsOffText.transform.parent.GetComponent<Button>().enabled = true;
		}
		// Buttons stay locked until EffectsCoroutine sets this back to false at its very end.
		blockButtons = true;
		DeferredRun.Run(0.1f, () => { StartCoroutine(EffectsCoroutine()); });
	}

	private IEnumerator EffectsCoroutine()
	{
		yield return StartCoroutine(ShowTextCoroutine(curPoints, curScoreIcon));
		yield return StartCoroutine(ShowTextCoroutine(playerScore, totalScoreIcon));
		yield return StartCoroutine(ShowTextCoroutine(leaderboardPosition));

		if (PlayerProfile.SubscriptionMagicOn)
		{
			yield return StartCoroutine(ShowTextCoroutine(subscriptionIsOnText));
		}
		else
		{
			yield return StartCoroutine(ShowTextCoroutine(subscriptionIsOffText, openSubscriptionButtonImage, false));
		}
		startStarsAnim.Play("fx_starSplash");
		Coroutine flyCoroutine = null;
		// Starts one flight every 0.1s, ten in all, each lasting 1.3s, so they overlap. Only the
		// last one started is awaited, because with equal durations it finishes last.
		for (int i = 0; i < 10; i++)
		{
			flyCoroutine = StartCoroutine(FlyPoints());
			yield return new WaitForSeconds(0.1f);
		}
		yield return flyCoroutine;
		endStarsAnim.Play("fx_starSplash");
		yield return contest.SetProgressWithAnimation(PlayerProfile.Score);
		blockButtons = false;
	}

	private IEnumerator ShowTextCoroutine(TextMeshProUGUI text, Image img = null, bool moveImg = true)
	{
		float animationTime = .7f;
		float curTime = 0;
		if(img != null && moveImg)
		{
			// Puts the icon just right of the text's rendered width. The subscription button image
			// is passed with moveImg false, so it stays where it is.
			img.transform.localPosition = new Vector3(iconStartPos + text.renderedWidth, img.transform.localPosition.y, img.transform.localPosition.z);
		}
		while (curTime < animationTime)
		{
			curTime += Time.deltaTime;
			// Alpha rises linearly, for example to 0.5 after 0.35s, and reaches 1 at about 0.7s.
			var alpha = (1) * curTime / (animationTime);
			if (img != null)
			{
				img.color = new Color(img.color.r, img.color.g, img.color.b, alpha);
			}
			text.alpha = alpha;
			yield return null;
		}
	}
	
	private IEnumerator FlyPoints()
	{
		float animationTime = 1.3f;
		float curTime = 0;
		Transform points = Instantiate(scoreIcon);
		// The icon is tracked so that Close can destroy it if its coroutine is stopped mid-flight.
		flyingPoints.Add(points.gameObject);
		points.SetParent(scoreIcon.parent);
		points.localScale = Vector3.one;
		while(curTime < animationTime)
		{
			curTime += Time.deltaTime;
			// Clamping makes t end at exactly 1, so the last position is exactly pointTarget.
			curTime = Mathf.Clamp(curTime, 0, animationTime);
			float t = curTime / animationTime;
			// Quadratic Bezier from scoreIcon through control point beziePoint to pointTarget. At
			// t=0.5 the weights are 0.25, 0.5 and 0.25.
			points.position = (Mathf.Pow(1 - t, 2) * scoreIcon.position) + (2 * t * (1 - t) * beziePoint.position) +
			                  (Mathf.Pow(t, 2) * pointTarget.position);
			yield return null;
		}
		flyingPoints.Remove(points.gameObject);
		Destroy(points.gameObject);
	}

	public void Close(bool withRateApp)
	{
		if(blockButtons)
			return;
		// Stopped FlyPoints coroutines never reach their own Remove/Destroy, so the list cleanup
		// below handles those icons.
		StopAllCoroutines();
		endStarsAnim.Rebind();
		startStarsAnim.Rebind();
		contest.RebindAnimators();
		flyingPoints.ForEach((GameObject g) => Destroy(g));
		flyingPoints.Clear();
		CloseButton();
		Action changeScreen = () => { ScreenUI.ChangeScreen(ScreenType.WorldTour, PlayerProfile.curCountryNum); };
		if (withRateApp)
		{
			RateAppPopup.TryOpen(() => { changeScreen(); });
		}
		else
		{
			changeScreen();
		}
	}

	protected override void EscapeButtonPressed()
	{
		if(blockButtons)
			return;
		Close();
	}

	public void Close()
	{
		Close(true);
	}

	public void OpenSubscriptionPopup()
	{
		if(blockButtons)
			return;
		QuestsPopup.CanOpen = false;
		
		// Passing false skips the rate-app prompt before the subscription popup is shown.
		Close(false);
		Popup.ShowPopup(PopupType.Subscription);
	}
}
