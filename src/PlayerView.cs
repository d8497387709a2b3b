/*
 * Shows the player's name, avatar and score, and exposes the transform that parents each pile
 * type.
 */
using System;
using GameAnalyticsSDK;
using PrototypesForPublish.Moves;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class PlayerView : MonoBehaviour {
    
    [Serializable] public class PilesParents : SerializableDictionary<PileType, Transform> {}

    public PilesParents pilesParents;

    [SerializeField] private TextMeshProUGUI score;
    [SerializeField] private TextMeshProUGUI name;
    [SerializeField] private Image avatar;
    [SerializeField] private Vector3 threeCardWastePos;
    

    public void SetInfo(UIAvatarModel model) {
        this.name.text = model.name;
        this.avatar.sprite = model.avatarSprite;
    }

    public void SetScore(int score)
    {
        this.score.text = score.ToString();
    }

    public void SetThreeCardWastePos()
    {
        // Moves the waste pile's parent to the serialized threeCardWastePos. pilesParents must
        // contain a Waste entry, or the lookup throws.
        pilesParents[PileType.Waste].localPosition = threeCardWastePos;
    }

}
