/*
 * Displays an opponent's name, avatar and score, plus the latest card on each suit pile. It uses a
 * serialized map from pile type to image and a deck that supplies the card sprites.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OpponentView : MonoBehaviour
{
    private DeckSpritesProvider deck;

    [Serializable] public class SuitDictionary : SerializableDictionary<PileType, Image>{};
    
    [SerializeField] private SuitDictionary images;

    [SerializeField] private TextMeshProUGUI score;
    [SerializeField] private TextMeshProUGUI name;
    [SerializeField] private Image avatar;

    private Dictionary<PileType, Sprite> defaultSprites = new Dictionary<PileType, Sprite>();

    public void SetInfo(UIAvatarModel model)
    {
        this.name.text = model.name;
        this.avatar.sprite = model.avatarSprite;
    }

    private void Awake()
    {
        // Records each pile image's starting sprite under its pile type.
        foreach (PileType key in images.Keys)
        {
            defaultSprites.Add(key, images[key].sprite);
        }
    }

    public void SetScore(int score)
    {
        this.score.text = score.ToString();
    }

    public void SetDeck(DeckSpritesProvider deck)
    {
        this.deck = deck;
    }

    /// <summary>
    /// SetDeck must be called first. The card's first character picks the pile image, which is then
    /// shown and given that card's sprite.
    /// </summary>
    public void SetCard(string cardName)
    {
        images[PileTypeFromCardName(cardName)].gameObject.SetActive(true);
        images[PileTypeFromCardName(cardName)].sprite = deck.cardsSprites[cardName];
    }

    /// <summary>
    /// Maps the leading digit to a suit pile, for example "1…" gives PileSuitHeart. Any other first
    /// character throws NotImplementedException.
    /// </summary>
    PileType PileTypeFromCardName(string cardName)
    {
        switch (cardName[0])
        {
            case '0':
                return PileType.PileSuitDiamond;
            case '1':
                return PileType.PileSuitHeart;
            case '2':
                return PileType.PileSuitSpade;
            case '3':
                return PileType.PileSuitClub;
        }

        throw new NotImplementedException();
    }

    public void Reset()
    {
        // Hides every pile image and sets the score text back to 0.
        foreach (PileType key in images.Keys)
        {
            images[key].gameObject.SetActive(false);
        }
        score.text = "0";
    }
}
