/*
 * Shows a move hint. Copies of the suggested cards are stacked in a column, the card group and the
 * destination pile's top card are outlined, and the whole view slides from a start point to an end
 * point and then clears itself. InitHint runs FillHint, positions the view and starts RunHint.
 * ClearHint undoes what FillHint and SetHighlight built, and SetDeck runs it too. Card sprites
 * come from the deck given to SetDeck.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class HintView : MonoBehaviour
{
    [SerializeField] private Transform cardPrefab;

    private DeckSpritesProvider curDeck;
    private List<Transform> cards = new List<Transform>();
    private Coroutine hintCoroutine;

    [SerializeField] private RectTransform cardsRoot;
    [SerializeField] private RectTransform targetHighlight;
    [SerializeField] private RectTransform cardsHighlight;

    public void SetDeck(DeckSpritesProvider deck)
    {
        curDeck = deck;
        ClearHint();
    }

    public void InitHint(HintViewModel hintModel)
    {
        // A running hint is cleared before a new one is built, so cards from two hints never mix.
        if (hintCoroutine != null)
        {
            StopHint();
        }

        if (hintModel == null)
        {
            return;
        }

        FillHint(hintModel);
        transform.position = hintModel.startPoint;
        hintCoroutine = StartCoroutine(RunHint(hintModel.startPoint, hintModel.endPoint));
    }

    public void StopHint()
    {
        StopCoroutine(hintCoroutine);
        ClearHint();
    }

    private void FillHint(HintViewModel hintModel)
    {
        float cardsOffset = 0f;
        bool firstCardPlaced = false;
        foreach (string cardName in hintModel.cardNames)
        {
            Transform card = InstantiateCard(cardName);
            Vector3 pos = card.position;
            pos.y += cardsOffset;
            card.position = pos;
            if (!firstCardPlaced)
            {
                firstCardPlaced = true;
                // Offsets are in world space, scaled by the view's lossy scale. Example with scale
                // 1, firstShownDeltaY 30 and shownDeltaY 20: the cards sit at 0, -30, -50 and -70.
                cardsOffset -= GameView.firstShownDeltaY * transform.lossyScale.y;
            }
            else
            {
                cardsOffset -= GameView.shownDeltaY * transform.lossyScale.y;
            }

            cards.Add(card);
        }

        // Needs at least one card name, because First() throws on an empty list.
        SetHighlight(cardsHighlight, cards.First() as RectTransform, cards.Last() as RectTransform);
        if (hintModel.targetPile.LastCard != null)
        {
            SetHighlight(targetHighlight, hintModel.targetPile.LastCard.view.transform as RectTransform,
                hintModel.targetPile.LastCard.view.transform as RectTransform);
        }
        else
        {
            targetHighlight.gameObject.SetActive(false);
        }
    }

    private void SetHighlight(RectTransform highlight, RectTransform firstCard, RectTransform lastCard)
    {
        highlight.gameObject.SetActive(true);
        // Treats localPosition as the card centre. The box runs from the first card's top-right
        // corner to the last card's bottom-left corner, padded by 17 by 13. Example: first card at
        // (0,0) and last at (0,-50), both 100 by 140, give a size of (100,190), a highlight of 117
        // by 203, centred at (0,-22).
        float firstCardMaxX = firstCard.localPosition.x + firstCard.sizeDelta.x / 2;
        float firstCardMaxY = firstCard.localPosition.y + firstCard.sizeDelta.y / 2;
        float lastCardMinX = lastCard.localPosition.x - lastCard.sizeDelta.x / 2;
        float lastCardMinY = lastCard.transform.localPosition.y - lastCard.sizeDelta.y / 2;
        Vector2 size = new Vector2(firstCardMaxX - lastCardMinX, firstCardMaxY - lastCardMinY);
        highlight.sizeDelta = size + new Vector2(17f, 13f);
        // The image is only enabled once the position is set, one frame later. The target
        // highlight moves under the pile card's parent without keeping its world position, so its
        // localPosition is read in that card's space.
        DeferredRun.RunNextFrame(() =>
        {
            highlight.GetComponent<Image>().enabled = true;
            if (highlight == targetHighlight)
            {
                highlight.SetParent(lastCard.parent, false);
            }
            highlight.localPosition =
                new Vector3(lastCardMinX + size.x / 2, lastCardMinY + size.y / 2 + 3f, 0);
        });
       
    }

    private Transform InstantiateCard(string cardName)
    {
        Transform tr = Instantiate(cardPrefab, cardsRoot);
        tr.localPosition = Vector3.zero;
        tr.gameObject.SetActive(true);
        tr.GetComponent<Image>().sprite = curDeck.cardsSprites[cardName];
        return tr;
    }

    private IEnumerator RunHint(Vector2 startPoint, Vector2 endPoint)
    {
        Vector2 moveVector = endPoint - startPoint;
        float curTime = 0f;
        float flightTime = 0.5f;
        // The view moves for 0.5 seconds with exponential ease-in-out. The last step can use a
        // ratio a little above 1, because curTime passes flightTime before the loop checks it.
        while (curTime < flightTime)
        {
            curTime += Time.deltaTime;
            transform.position = startPoint + moveVector * (CustomTweensHelper.easeInOutExpo(curTime / flightTime));
            yield return null;
        }

        ClearHint();
    }

    private void ClearHint()
    {
        foreach (Transform card in cards)
        {
            Destroy(card.gameObject);
        }

        cards.Clear();
        targetHighlight.GetComponent<Image>().enabled = false;
        cardsHighlight.GetComponent<Image>().enabled = false;
        // Puts the target highlight back beside the cards highlight, undoing the reparenting done
        // in SetHighlight.
        targetHighlight.SetParent(cardsHighlight.parent);
        cardsHighlight.gameObject.SetActive(false);
        targetHighlight.gameObject.SetActive(false);
    }
}
