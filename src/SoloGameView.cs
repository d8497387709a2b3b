/*
 * Holds the solo game's on-screen score, moves and timer text and the pile layout, reached through
 * the static instance set in Awake; Init clears the readouts and hides the win text.
 */
using System;
using UnityEngine;
using TMPro;

public class SoloGameView : MonoBehaviour
{
	[Serializable]
	public class PilesParents : SerializableDictionary<PileType, Transform>
	{
	}

	public static SoloGameView I;

	public TextMeshProUGUI timer;
	public TextMeshProUGUI score;
	public TextMeshProUGUI moves;
	public GameObject winnerText;
	public RectTransform piles;
	public Vector2 iPhoneXPilesPos;

	public PilesParents pilesParents;

	private void Awake()
	{
		I = this;
		if(IPhoneXChecker.isX)
		{
			piles.anchoredPosition = iPhoneXPilesPos;
		}
	}

	public void Init()
	{
		winnerText.SetActive(false);
		SetScore(0);
		SetMoves(0);

		SetTime(0);
	}
	public void SetScore(int newScore)
	{
		score.text = "Score: " + newScore;
	}

	public void SetMoves(int newMoves)
	{
		moves.text = "Moves: " + newMoves;
	}

	/// <summary>
	/// Splits seconds into whole minutes and leftover seconds and zero-pads seconds below 10, so
	/// 125.7 gives 2 and 5, shown as 2:05.
	/// </summary>
	public void SetTime(float time)
	{
		int minutes = (int)(time / 60f);
		int seconds = (int)(time % 60);

		timer.text = "Time: " + minutes + ":" + (seconds >= 10 ? seconds.ToString() : ("0" + seconds));
	}

	public void Win()
	{
		winnerText.SetActive(true);
	}
}
