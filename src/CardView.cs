/*
 * Shows one card as a UI image. The game object's name is the sprite key for the front, and Flip
 * switches between that sprite and the deck's shared back sprite.
 */
using UnityEngine;
using UnityEngine.UI;


public class CardView : MonoBehaviour
{
    private Image cardImage;

    private bool frontVisible = false;

    private DeckSpritesProvider curDeck;
    private RectTransform rect;

    public Transform Parent
    {
        set
        {
            // Reparenting keeps the world scale, so the local scale is set back to one afterwards.
            rect.SetParent(value);
            rect.localScale = Vector3.one;
        }
    }

    private void Awake()
    {
        rect = GetComponent<RectTransform>();
        cardImage = GetComponent<Image>();
    }

    public void SetCurDeck(DeckSpritesProvider deck)
    {
        curDeck = deck;
        DrawCard();
    }

    public void SetCardName(string name)
    {
        gameObject.name = name;
    }

    public void SetPosition(Vector3 position)
    {
        rect.localPosition = position;
    }

    public void Flip()
    {
        frontVisible = !frontVisible;
        DrawCard();
    }

    public bool IsVisible()
    {
        return frontVisible;
    }

    /// <summary>
    /// SetCurDeck must be called before Flip, because this reads curDeck. When the card is face up,
    /// the name set by SetCardName must be a key in cardsSprites.
    /// </summary>
    private void DrawCard()
    {
        if (frontVisible)
        {
            cardImage.sprite = curDeck.cardsSprites[gameObject.name];
        }
        else
        {
            cardImage.sprite = curDeck.cardsSprites["back"];
        }
    }

    public void SetOnTop()
    {
        this.rect.SetAsLastSibling();
    }
}
