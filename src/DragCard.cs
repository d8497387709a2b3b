/*
 * Handles pointer input on a card in a solitaire-style UI. A press lifts the card, and the cards
 * after it in its pile, into a temporary drag pile. Dragging moves that pile with the pointer. On
 * release, a short movement is treated as a click; otherwise a raycast looks for a target pile.
 * Accepted drops move the cards to a table or suit pile, and anything left flies back to its
 * source through a coroutine that eases the drag pile toward its destination. A static list of
 * active drag piles, and the IsDragging flag derived from it, is shared by every card.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Класс логики игрового объекта класса "Карта"
/// </summary>
public class DragCard : MonoBehaviour, IDragHandler, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// Set when a press on a face-down table card is redirected to that pile's first visible card;
    /// later drag, click and release events are forwarded to it until release.
    /// </summary>
    private DragCard targetCard;
    /// <summary>
    /// Temporary pile holding the lifted cards; null when this card has no drag or flight in
    /// progress.
    /// </summary>
    private PileDrag dragPile;
    private Vector2 dragStartedPosition;
    /// <summary>
    /// Flight duration in seconds, used when FlyToPile or FlyToPos gets a non-positive time.
    /// </summary>
    private float autoFlightTime = 0.25f;

    /// <summary>
    /// Makes the take sound play once per press; cleared on release.
    /// </summary>
    bool takeSoundPlayed;
    /// <summary>
    /// Lets OnPointerUp act only after OnPointerDown accepted a press.
    /// </summary>
    bool wasDown;

    public static bool IsDragging
    {
        get { return isDragging; }
        set { isDragging = value; }
    }

    /// <summary>
    /// OnPointerDown uses this to refuse a new drag while a drag pile lifted from the same pile
    /// type is still active.
    /// </summary>
    public static bool DraggingPilesContainsSourcePileType(PileType type)
    {
        return draggingPiles.Any(p => p.SourcePile.Type == type);
    }

    public Card CardScript { get; set; }

    private static bool isDragging = false;

    private Pile GetPileFromRaycast(List<RaycastResult> results)
    {
        // Removes hits on cards that are inside this drag pile, so the cards under the pointer are
        // not taken as their own target.
        results = results.Where(a => a.gameObject.GetComponent<CardView>() == null || !dragPile.HasCard(a.gameObject.GetComponent<DragCard>().CardScript)).ToList();

        if (results.Count > 0)
        {
            // A hit whose parent has a PileView wins and is resolved to a pile by type through
            // GameScript; otherwise the first card hit gives its own pile.
            var s = results.FirstOrDefault(a => a.gameObject.transform.parent.GetComponent<PileView>() != null);
            if (s.Equals(default(RaycastResult)) == false)
                return SingleScript<GameScript>.I.GetTargetPile(s.gameObject.transform.parent.GetComponent<PileView>().PileType);

            s = results.FirstOrDefault(a => a.gameObject.GetComponent<CardView>() != null);
            if (s.Equals(default(RaycastResult)) == false)
                return s.gameObject.GetComponent<DragCard>().CardScript.CardPile;
        }

        return null;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (!wasDown)
            return;
        wasDown = false;

        takeSoundPlayed = false;
        if (targetCard != null)
        {
            targetCard.OnPointerUp(eventData);
            targetCard = null;
            return;
        }
        if (dragPile == null)
            return;

        // A squared distance under 200 is a movement of less than about 14.1 units. For example, a
        // (10, 9) move gives 181 and counts as a click, while (10, 10) gives 200 and is handled as
        // a drop.
        if ((dragStartedPosition - eventData.position).sqrMagnitude < 200f)
        {
            OnPointerClick(eventData);
            return;
        }

        var hit = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, hit);

        var targetPile = GetPileFromRaycast(hit);

        if (targetPile != null)
        {
            // A table drop may hold any number of cards and is checked against the drag pile's
            // first card; a suit drop below accepts exactly one card.
            if (targetPile.Type.In(Pile.TableTypes) && dragPile.CardsCount > 0 && CardPlaceChecker.CanPlaceCardOnTablePile(dragPile.FirstCard, targetPile))
            {
                dragPile.GetCardList().ForEach(c => c.IsDragging = false);
                targetPile.AddCards(dragPile.GetCardList());
                // The first card is read before ResetDrag clears the drag pile, so it can still be
                // passed to CardVisualAdded.
                var card = dragPile.GetCardList().First();
                ResetDrag();
                targetPile.CardVisualAdded(card, true);
                SingleScript<GameScript>.I.pilesToRedraw.Add(targetPile);
            }
            if (targetPile.Type.In(Pile.SuitTypes) && dragPile.CardsCount == 1 && CardPlaceChecker.CanPlaceCardOnSuitPile(dragPile.FirstCard, targetPile))
            {
                var c = dragPile.TakeTopCard(); c.IsDragging = false;
                targetPile.AddCard(c);
                // A card placed on a suit pile can no longer be picked up through this component.
                c.view.GetComponent<DragCard>().enabled = false;
                ResetDrag();
                targetPile.CardVisualAdded(c, true);
                SingleScript<GameScript>.I.pilesToRedraw.Add(targetPile);
            }
        }
        // ResetDrag nulls dragPile after an accepted drop, so this runs only for a rejected drop
        // and sends the cards back to their source.
        if (dragPile != null && dragPile.CardsCount > 0)
        {
            FlyToPile(dragPile.SourcePile);
        }

        SingleScript<GameScript>.I.FireUpdate();
    }


    //наведение + нажатие кнопки
    public void OnPointerDown(PointerEventData eventData)
    {
        // Ignores a press on a card that is already moving, or one whose pile type already has an
        // active drag, unless the pile is Solitaire_Bottom.
        if (CardScript.IsDragging || (CardScript.CardPile.Type != PileType.Solitaire_Bottom /* чтобы не драгалась колода  */ && DraggingPilesContainsSourcePileType(CardScript.CardPile.Type)))
            return;

        wasDown = true;
        // A face-down table card whose pile top is visible and idle hands the press to the pile's
        // first visible card instead of lifting itself.
        if (CardScript.IsVisible == false && CardScript.CardPile is PileTable && CardScript.CardPile.LastCard.IsVisible &&
            !CardScript.CardPile.LastCard.IsDragging)
        {
            targetCard = CardScript.CardPile.FirstVisibleCard.view.GetComponent<DragCard>();
            targetCard.OnPointerDown(eventData);
            return;
        }
        var cp = CardScript.CardPile;
        // Face-down cards cannot be lifted unless they are in Solitaire_Bottom. Suit pile cards
        // cannot be lifted outside a solo game.
        if (((CardScript.IsVisible == false && cp.Type != PileType.Solitaire_Bottom))
            ||
            (SingleScript<GameScript>.I.isSoloGame == false && cp is PileSuit))
            return;
        // For Solitaire_Bottom the drag pile is created but left empty with no source, so nothing
        // is lifted.
        dragPile = new PileDrag(SingleScript<GameScript>.I.PileDragParent);
        if (cp.Type != PileType.Solitaire_Bottom)
        {
            InitDragPile();
            if (!draggingPiles.Contains(dragPile))
                draggingPiles.Add(dragPile);
            IsDragging = true;
            dragPile.Cards.ForEach(c => c.IsDragging = true);
        }

        // Compared with the release position in OnPointerUp to tell a click from a drag.
        dragStartedPosition = eventData.position;
    }

    // при перетаскивании карты
    public void OnDrag(PointerEventData eventData)
    {
        if (!takeSoundPlayed)
        {
            SoundController.PlaySound(AudioClipName.cards_card_take);
            takeSoundPlayed = true;
        }
        if (targetCard != null)
        {
            targetCard.OnDrag(eventData);
            return;
        }
        if (dragPile == null)
            return;

        if (dragPile.CardsCount > 0)
        {
            // Shifts the drag pile by the pointer's per-event delta, then redraws it.
            Vector2 pos = dragPile.view.transform.position;
            pos += eventData.delta;
            dragPile.view.transform.position = pos;

            dragPile.DrawPile();
        }
    }


    // нажатие кнопки
    public void OnPointerClick(PointerEventData eventData)
    {
        if (targetCard != null)
        {
            targetCard.OnPointerClick(eventData);
            return;
        }

        // Clicking a deck card draws from the deck, if it still has cards, instead of moving this
        // card.
        if (CardScript.CardPile is PileDeck)
        {
            if (CardScript.CardPile.CardsCount > 0)
                SingleScript<GameScript>.I.DrawCardFromDeck();

            return;
        }

        if (dragPile.SourcePile == null)
        {
            Debug.LogError("SOURCE PILE NULL");
            return;
        }
        // Sends the card to the first suitable pile that does not already hold it; the extra take
        // sound is skipped when that pile is the source.
        var suitablePiles = SingleScript<GameScript>.I.PilesSuitableForCard(CardScript, dragPile.CardsCount == 1);
        foreach (var pile in suitablePiles)
        {
            if (pile.HasCard(CardScript) == false)
            {
                if (pile != dragPile.SourcePile)
                    SoundController.PlaySound(AudioClipName.cards_card_take);

                FlyToPile(pile);
                return;
            }
        }
        // With no suitable pile, the cards go straight back to the source. The list is copied
        // first because ResetDrag empties the drag pile.
        if (dragPile != null && dragPile.CardsCount > 0)
        {
            var cards = new List<Card>(dragPile.GetCardList());
            Pile pile = dragPile.SourcePile;

            ResetDrag();
            pile.AddCards(cards);
            pile.CardVisualAdded(cards.Last(), true);
            SingleScript<GameScript>.I.FireUpdate();
        }
    }

    /// <summary>
    /// Инициализация перемещаемой карты
    /// </summary>
    /// <param name="takeAllCards"></param>
    private void InitDragPile(bool takeAllCards = true)
    {
        // Remembering the source lets a rejected drop or a failed click return the cards.
        dragPile.SourcePile = CardScript.CardPile;
        if (takeAllCards)
            dragPile.AddCards(CardScript.CardPile.TakeCardsToEnd(CardScript));
        else
        {
            CardScript.CardPile.RemoveCard(CardScript);
            dragPile.AddCard(CardScript);
        }
        // The drag pile starts at this card's position, so lifting does not make it jump.
        dragPile.view.transform.position = transform.position;
        dragPile.DrawPile();
    }

    /// <summary>
    /// Функция перемещения перетаскиваемой карты
    /// </summary>
    /// <param name="pile"></param>
    /// <param name="time"></param>
    /// <param name="takeAllCards"></param>
    public void FlyToPile(Pile pile, float time = -1f, bool takeAllCards = true)
    {
        // An emptied drag pile is discarded, so a new one is built from the card's current pile.
        if (dragPile != null && dragPile.CardsCount == 0)
            ResetDrag();

        if (dragPile == null)
        {
            dragPile = new PileDrag(SingleScript<GameScript>.I.PileDragParent);
            InitDragPile(takeAllCards);
        }

        if (!draggingPiles.Contains(dragPile))
            draggingPiles.Add(dragPile);


        IsDragging = true;
        dragPile.Cards.ForEach(c => c.IsDragging = true);

        GetComponent<UnityEngine.UI.Image>().raycastTarget = false;  // важное для наведения (например, когда фризится моментально в место назначения)
        StartCoroutine(FlyCoroutine(pile, time));
    }

    /// <summary>
    ///  Корутина для перемещения карты
    /// </summary>
    /// <param name="pile"></param>
    /// <param name="time"></param>
    /// <returns></returns>
    private IEnumerator FlyCoroutine(Pile pile, float time)
    {
        // The cards are added to the destination before the animation starts. The loop below only
        // moves the drag pile's view.
        pile.AddCards(CardScript.CardPile.Cards);

        Vector3 startPosition = dragPile.view.transform.position;
        float curTime = 0f;
        float flightTime = (time > 0f) ? time : autoFlightTime;

        while (curTime < flightTime)
        {
            if (SingleScript<GameScript>.I.State != GameState.Paused)
            {
                curTime += Time.deltaTime;
                if (dragPile == null)
                    yield break;
                // Progress t = curTime / flightTime is eased with easeInOutExpo, and the
                // destination's free position is read again each frame. At the default 0.25 s and
                // 60 fps, t grows by about 0.067 per frame. Paused frames do not advance the time.
                dragPile.view.transform.position = startPosition + (pile.FreeCardPosition() - startPosition) * CustomTweensHelper.easeInOutExpo(curTime / flightTime);
                SingleScript<GameScript>.I.pilesToRedraw.Add(dragPile);
            }
            yield return null;
        }

        var cards = CardScript.CardPile.GetCardsToEnd(CardScript);
        // Face-down cards landing on Waste are turned face up, and face-up cards landing on
        // Solitaire_Bottom are turned face down.
        if ((pile.Type == PileType.Waste && cards[0].IsVisible == false) || (pile.Type == PileType.Solitaire_Bottom && cards[0].IsVisible == true))
            cards.ForEach(c => { c.Flip(); });
        if (dragPile != null)
            ResetDrag();

        pile.CardVisualAdded(cards.First(), true);

        // On Waste, only the top card becomes clickable again.
        if (pile.Type != PileType.Waste || pile.LastCard == CardScript)
            GetComponent<UnityEngine.UI.Image>().raycastTarget = true;

        SingleScript<GameScript>.I.FireUpdate();
    }

    /// <summary>
    /// Сброс состояния перетаскивания
    /// </summary>
    private void ResetDrag()
    {
        // The global flag is cleared only when no other card's drag pile is still active.
        dragPile.Cards.ForEach(c => c.IsDragging = false);
        dragPile.Reset();
        draggingPiles.Remove(dragPile);
        dragPile = null;
        if (draggingPiles.Count == 0)
            IsDragging = false;
    }

    /// <summary>
    /// Resets every active drag pile for all cards at once; the per-card dragPile fields are left
    /// as they are.
    /// </summary>
    public static void CleanDraggingPiles()
    {
        draggingPiles.ForEach(p => p.Reset());
        draggingPiles.Clear();
        isDragging = false;
    }

    private static List<PileDrag> draggingPiles = new List<PileDrag>();

    /// <summary>
    /// Works like FlyToPile but targets a fixed position and lifts only this card, because
    /// InitDragPile gets false.
    /// </summary>
    public void FlyToPos(Vector3 position, float time = -1f)
    {
        if (dragPile != null && dragPile.CardsCount == 0)
            ResetDrag();

        if (dragPile == null)
        {
            dragPile = new PileDrag(SingleScript<GameScript>.I.PileDragParent);
            InitDragPile(false);
        }

        if (!draggingPiles.Contains(dragPile))
            draggingPiles.Add(dragPile);


        IsDragging = true;
        dragPile.Cards.ForEach(c => c.IsDragging = true);

        GetComponent<UnityEngine.UI.Image>().raycastTarget = false;
        StartCoroutine(FlyCoroutine(position, time));
    }

    /// <summary>
    /// Unlike the pile version, this moves no cards into any pile, flips nothing and leaves
    /// raycastTarget off.
    /// </summary>
    private IEnumerator FlyCoroutine(Vector3 position, float time)
    {
        Vector3 startPosition = dragPile.view.transform.position;
        float curTime = 0f;
        float flightTime = (time > 0f) ? time : autoFlightTime;

        while (curTime < flightTime)
        {
            if (SingleScript<GameScript>.I.State != GameState.Paused)
            {
                curTime += Time.deltaTime;
                if (dragPile == null)
                    yield break;
                dragPile.view.transform.position = startPosition + (position - startPosition) * CustomTweensHelper.easeInOutExpo(curTime / flightTime);
                SingleScript<GameScript>.I.pilesToRedraw.Add(dragPile);
            }
            yield return null;
        }
        if (dragPile != null)
            ResetDrag();

        SingleScript<GameScript>.I.FireUpdate();
    }
}
