/*
 * Builds one country map from config and progress, keeps a balloon idling on it, and animates
 * newly earned stars flying from a city to the balloon. FlyStars hides each new star, schedules
 * its flight through DeferredRun, and runs one FlyStar coroutine per star. A counter shared by
 * those coroutines fires the finish callback when the last star lands. FinishAllCoroutines stops
 * the tracked coroutines and destroys stars still in flight. City clicks and next-country requests
 * go out through two public delegates.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

public class WTCountry : MonoBehaviour
{

	[SerializeField] private List<WTCityItem> cities;
	[SerializeField] private Transform balloon;
	[SerializeField] private Transform starPrefab;
	public Action goToNextCountry;
	public Action<int> cityClicked;
	private int newStarsCount;
	private int curStarNum;
	private Action starsFinishedAction;
	private List<GameObject> starsGO = new List<GameObject>();

	private List<Coroutine> startedCoroutines = new List<Coroutine>();

	public void Init(WTCountryConfig config, WTCountryProgress progress)
	{
		// The loop is bounded by the progress entries, so the cities list and config.cities must
		// each have at least that many entries.
		for (int i = 0; i < progress.citiesProgress.Count; i++)
		{
			cities[i].InitCity(config.cities[i], progress.citiesProgress[i]);
		}
	}

	public void RunBalloonAnimation()
	{
		((RectTransform)balloon).anchoredPosition = new Vector2(-15.0f, 0.0f);

		Action playBalloonAnimAction =()=>
		{
			balloon.GetComponent<Animation>().Play("BalloonIdleAnimation");
		};

		DeferredRun.RunNextFrame(playBalloonAnimAction);
	}

	public void FinishAllCoroutines()
	{
		startedCoroutines.ForEach(StopCoroutine);
		startedCoroutines.Clear();

		starsGO.ForEach(Destroy);
		starsGO.Clear();
	}


	public void FlyStars(int cityNum, List<int> starNums, Action finishedAction)
	{
		// These fields are shared by every star of one call, so starting a new call before the
		// last one finishes resets the landing count.
		starsFinishedAction = finishedAction;
		newStarsCount = starNums.Count;
		curStarNum = 0;

		// With no stars, the callback fires at once and the loop below does nothing.
		if (newStarsCount == 0)
		{
			finishedAction();
		}

		for (int i = 0; i < starNums.Count; i++)
		{
			// A per-iteration copy, so each closure keeps its own index instead of the final loop
			// value.
			int curNum = i;
			cities[cityNum].DeactivateStar(starNums[curNum]);
			startedCoroutines.Add(DeferredRun.RunNextFrame(() =>
			{
				startedCoroutines.Add(DeferredRun.Run(curNum, () =>
				{
					cities[cityNum].ActivateStar(starNums[curNum]);

					startedCoroutines.Add(StartCoroutine(FlyStar(cities[cityNum].GetStar(starNums[curNum]))));
				}));
			}));
		}
	}

	private IEnumerator FlyStar(Transform startPoint)
	{
		// The curve's control point is the midpoint pushed 100 units down when the city is below
		// the balloon, and up otherwise. For example, start y=0 and balloon y=200 give a midpoint
		// at y=100 and a control point at y=0.
		Vector3 beziePointPosition = (balloon.transform.position + startPoint.position) / 2
							   + Vector3.up * ((startPoint.position.y <
							   balloon.transform.position.y) ? -100 : 100);

		float animationTime = 1.0f;
		float curTime = 0;

		// The star spins +15 degrees per frame when the balloon is up-right or down-left of the
		// city, and -15 otherwise.
		float rotSpeed = (balloon.transform.position.x > startPoint.position.x && balloon.transform.position.y > startPoint.position.y)
																			  || (balloon.transform.position.x < startPoint.position.x && balloon.transform.position.y < startPoint.position.y) ? 15 : -15;

		Transform star = Instantiate(starPrefab);
		star.SetParent(transform);
		star.localScale = Vector3.one;

		starsGO.Add(star.gameObject);

		while (curTime < animationTime)
		{
			curTime += Time.deltaTime;
			curTime = Mathf.Clamp(curTime, 0.0f, animationTime);
			float t = curTime / animationTime;

			// A quadratic Bezier curve, read against the balloon's current position. At t=0.5 the
			// star sits at 0.25·start + 0.5·control + 0.25·balloon.
			star.position = Mathf.Pow(1 - t, 2) * startPoint.position
							+ 2 * t * (1 - t) * beziePointPosition
							+ Mathf.Pow(t, 2) * balloon.position;


			Vector3 curRot = star.localRotation.eulerAngles;
			curRot += new Vector3(0, 0, rotSpeed);
			star.localRotation = Quaternion.Euler(curRot);
			yield return null;
		}

		// Only the coroutine that lands last sees the count equal newStarsCount and fires the
		// callback.
		curStarNum++;
		if (curStarNum == newStarsCount)
		{
			starsFinishedAction();
		}

		Destroy(star.gameObject);
	}

	public void CityClicked(int cityNum)
	{
		if (cityClicked != null)
			cityClicked(cityNum);
	}

	public void GoToNextCountry()
	{
		if (goToNextCountry != null)
			goToNextCountry();
	}

}
