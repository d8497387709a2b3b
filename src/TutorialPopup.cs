/*
 * Shows the tutorial and help screens in a popup, choosing what to display from the parameter and
 * from Tutorial.CurState. A null parameter opens paged help with the game paused; an Action
 * parameter becomes the close callback, and the current tutorial state picks the view. Paged views
 * hide every managed object, then show only the entry at index cur, and close once cur runs past
 * the end. Closing marks the tutorial as seen and runs the close callback, which the hint view
 * wraps so it can restore its own changes first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TutorialPopup : Popup
{
	[SerializeField]
	private List<GameObject> helpObjects;
	[SerializeField]
	private List<GameObject> baseRulesObjects;
	[SerializeField]
	private RectTransform highlight;
	[SerializeField]
	private GameObject bg;
	[SerializeField]
	private GameObject acesView;
	[SerializeField]
	private RectTransform aceArrow1;
	[SerializeField]
	private RectTransform aceArrow2;
	[SerializeField]
	private GameObject hintView;
	[SerializeField]
	private GameObject tournamentView;
	[SerializeField]
	private GameObject magicView;
	[SerializeField]
	private GameObject undoView;
	[SerializeField]
	private GameObject magnetView;
	[SerializeField]
	private GameObject levelsView;
	[SerializeField]
	private GameObject worldTourView;
	[SerializeField]
	private GameObject worldTourViewStars;

	/// <summary>
	/// Index of the visible entry in curObjects; it only moves forward, and reaching
	/// curObjects.Count closes the popup.
	/// </summary>
	private int cur = 0;
	private List<GameObject> curObjects;
	private Action closeCallback;

	/// <summary>
	/// Builds a new list on every access; Union drops duplicates, so an object in both lists is
	/// hidden only once when everything is switched off.
	/// </summary>
	private List<GameObject> allObjects { get { return helpObjects.Union(baseRulesObjects).Union(new List<GameObject>() {
				acesView,
				hintView,
				tournamentView,
				magicView,
				undoView,
				magnetView,
				levelsView,
				worldTourView,
				worldTourViewStars
	}).ToList(); } }

	public override void ShowPopup (object param)
	{
		base.ShowPopup (param);
		bg.SetActive (true);
		// A non-null parameter must be an Action, or the cast throws; states with no branch leave
		// the views as they already were.
		if (param == null) {
			ShowHelp ();
		} else {
			closeCallback = (Action)param;
			if (Tutorial.CurState == Tutorial.State.BaseRules) {
				ShowBaseRules ();
			} else if (Tutorial.CurState == Tutorial.State.Aces) {
				ShowAces ();
			} else if (Tutorial.CurState == Tutorial.State.Hints) {
				ShowHint ();
			} else if (Tutorial.CurState == Tutorial.State.Tournament) {
				ShowTournament ();
			} else if (Tutorial.CurState == Tutorial.State.Magic) {
				ShowMagic ();
			} else if (Tutorial.CurState == Tutorial.State.Undo) {
				ShowUndo ();			
			} else if (Tutorial.CurState == Tutorial.State.Magnet) {
				ShowMagnet ();
			} else if (Tutorial.CurState == Tutorial.State.Levels) {
				ShowLevels ();
			} else if (Tutorial.CurState == Tutorial.State.Done) {
				ShowWorldTour ();
			} else if (Tutorial.CurState == Tutorial.State.WorldTourStars) {
				ShowWorldTourStars ();
			}
		}
	}

	private void ShowBaseRules ()
	{
		curObjects = baseRulesObjects;
		cur = 0;
		ShowTutorialStep ();
	}

	private void ShowHelp ()
	{
		curObjects = helpObjects;
		cur = 0;
		// The callback set below replaces any earlier one, so closing help always resumes the
		// paused game.
		GameScript.I.PauseGame (false);
		ShowTutorialStep ();
		closeCallback = () => {
			GameScript.I.UnpauseGame (false);

		};
	}

	private void ShowAces ()
	{		
		bg.SetActive (false);
		allObjects.ForEach (a => a.SetActive (false));
		acesView.SetActive (true);
		// The highlighted objects are moved under highlight, and the arrows placed, one frame
		// later rather than in this call.
		DeferredRun.RunNextFrame (() => {
			for (int i = 0; i < Tutorial.objectsToHighlight.Count; i++)
				Tutorial.objectsToHighlight [i].transform.SetParent (highlight);
			// The screen ratio is compared with 3:4, 9:16 and 1:2 portrait layouts; for example,
			// 1080x1920 gives 0.5625, so dr169 is 0 and the 16:9 anchors win.
			float r = GetCurRatio ();
			float dr43 = Mathf.Abs (0.75f - r);
			float dr169 = Mathf.Abs (0.5625f - r);
			float dr21 = Mathf.Abs (0.5f - r);
			float mdr = Mathf.Min (new float[] { dr21, dr169, dr43 });
			Vector2 arrow1Min = Vector2.zero;
			Vector2 arrow1Max = Vector2.zero;
			Vector2 arrow2Min = Vector2.zero;
			Vector2 arrow2Max = Vector2.zero;

			Vector2 o1_43 = new Vector2 (0.1184765f, 0.5116237f);       
			Vector2 o2_43 = new Vector2 (0.2497423f, 0.6228456f);
			Vector2 o3_43 = new Vector2 (0.4782368f, 0.5068787f);
			Vector2 o4_43 = new Vector2 (0.5707723f, 0.6143271f);

			Vector2 o1_169 = new Vector2 (0.1201642f, 0.623951f);       
			Vector2 o2_169 = new Vector2 (0.2466973f, 0.7213736f);
			Vector2 o3_169 = new Vector2 (0.4782368f, 0.641031f);
			Vector2 o4_169 = new Vector2 (0.5707723f, 0.7092999f);

			Vector2 o1_21 = new Vector2 (0.1249496f, 0.6563596f);       
			Vector2 o2_21 = new Vector2 (0.252641f, 0.7493853f);
			Vector2 o3_21 = new Vector2 (0.4684823f, 0.6689011f);
			Vector2 o4_21 = new Vector2 (0.5707723f, 0.7357765f);

			// On a tie, 4:3 is checked first, then 2:1, then 16:9; the last branch logs an error
			// and falls back to the 16:9 anchors.
			if (mdr == dr43) {
				arrow1Min = o1_43;
				arrow1Max = o2_43;
				arrow2Min = o3_43;
				arrow2Max = o4_43;
			} else if (mdr == dr21) {		
				arrow1Min = o1_21;
				arrow1Max = o2_21;
				arrow2Min = o3_21;
				arrow2Max = o4_21;
			} else if (mdr == dr169) {
				arrow1Min = o1_169;
				arrow1Max = o2_169;
				arrow2Min = o3_169;
				arrow2Max = o4_169;
			} else {
				Debug.LogError ("Unknown aspect ratio");
				arrow1Min = o1_169;
				arrow1Max = o2_169;
				arrow2Min = o3_169;
				arrow2Max = o4_169;
			}

			// Anchors are fractions of the parent rect, so each arrow stretches between its min
			// and max corners at any resolution.
			aceArrow1.anchorMin = arrow1Min;
			aceArrow1.anchorMax = arrow1Max;
			aceArrow2.anchorMin = arrow2Min;
			aceArrow2.anchorMax = arrow2Max;
		});
	}

	private void ShowHint ()
	{		
		bg.SetActive (false);
		allObjects.ForEach (a => a.SetActive (false));
		DeferredRun.RunNextFrame (() => {
			hintView.SetActive (true);
			// Only the first highlighted object is used; hintView becomes its child and is centred
			// on it.
			Tutorial.objectsToHighlight [0].transform.SetParent (highlight); 
			hintView.transform.SetParent (Tutorial.objectsToHighlight [0].transform);		
			hintView.transform.localPosition = Vector3.zero;
			Button hintButton = Tutorial.objectsToHighlight [0].GetComponentInChildren<Button> ();
			// The button's click event is swapped for one that closes the popup, puts the original
			// event back and then invokes it, so the first tap both closes the tutorial and still
			// performs the hint.
			Button.ButtonClickedEvent oldClickedEvent = hintButton.onClick;
			Button.ButtonClickedEvent newClickedEvent = new Button.ButtonClickedEvent ();
			newClickedEvent.AddListener (() => {
				CloseButton ();
				hintButton.onClick = oldClickedEvent; 
				oldClickedEvent.Invoke ();
			});
			hintButton.onClick = newClickedEvent;
			// The earlier callback is wrapped, so hintView returns under the popup before that
			// callback runs.
			Action oldCloseCallback = closeCallback;
			closeCallback = () => {
				hintView.transform.SetParent (transform);
				if (oldCloseCallback != null)
					oldCloseCallback ();
			};
		});
	}

	private void ShowTournament ()
	{
		allObjects.ForEach (a => a.SetActive (false));
		tournamentView.SetActive (true);
	}

	private void ShowMagic ()
	{
		allObjects.ForEach (a => a.SetActive (false));
		magicView.SetActive (true);
	}

	private void ShowUndo ()
	{
		allObjects.ForEach (a => a.SetActive (false));
		undoView.SetActive (true);
	}

	private void ShowMagnet ()
	{
		allObjects.ForEach (a => a.SetActive (false));
		magnetView.SetActive (true);
	}

	private void ShowLevels ()
	{
		allObjects.ForEach (a => a.SetActive (false));
		levelsView.SetActive (true);
	}

	private void ShowWorldTour ()
	{
		allObjects.ForEach (a => a.SetActive (false));
		worldTourView.SetActive (true);
	}

	private void ShowWorldTourStars ()
	{
		allObjects.ForEach (a => a.SetActive (false));
		worldTourViewStars.SetActive (true);
	}

	private void ShowTutorialStep ()
	{
		allObjects.ForEach (a => a.SetActive (false));
		for (int i = 0; i < curObjects.Count; i++) {
			curObjects [i].SetActive (i == cur);
		}
		if (cur == curObjects.Count)
			CloseButton ();
	}

	public void ContinueButton ()
	{
		SoundController.PlaySound (AudioClipName.cards_button_click01);
		// Tournament and Magic are shown in sequence: Continue on the tournament view advances the
		// state to Magic, and Continue on the magic view closes. Any other case moves to the next
		// page.
		if (Tutorial.CurState == Tutorial.State.Tournament && tournamentView.activeSelf) {
			Tutorial.CurState = Tutorial.State.Magic;
			ShowMagic ();
		} else if (Tutorial.CurState == Tutorial.State.Magic && magicView.activeSelf) {
			CloseButton ();
		} else {
			cur++;
			ShowTutorialStep ();
		}
	}

	public override void CloseButton ()
	{
		base.CloseButton ();
		// Every close, whatever view was shown, marks the tutorial as seen.
		SaveManager.SetTutorialSeen (true);
		if (closeCallback != null)
			closeCallback ();
	}

	protected override void EscapeButtonPressed ()
	{
		// Escape is ignored during the Aces and Hints steps, so the popup cannot be dismissed
		// there with the back key.
		if (Tutorial.CurState == Tutorial.State.Aces || Tutorial.CurState == Tutorial.State.Hints) {
			return;
		}
		base.EscapeButtonPressed ();
	}

	private static float GetCurRatio ()
	{
		// The dimensions are packed into a float Vector2, so the division is done in floating
		// point.
		Vector2 screenSize = new Vector2 (ScreenController.width, ScreenController.height);
		return screenSize.x / screenSize.y;
	}
}
