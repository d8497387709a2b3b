/*
 * Runs a Klondike-style solitaire session, either against an opponent (a live Photon player, a
 * recorded game, or a repeater) or as a scored solo game. Awake builds the thirteen piles on the
 * view's parent transforms and subscribes to PhotonEventsReceiver actions. StartGame(GameSettings)
 * picks the opponent and the deck, then hands the deck to PhotonEventsReceiver.OnEvent as a
 * GameStarted event; the receiver's gameStartedAction is subscribed to a callback that calls
 * StartGame(string[]), which builds, deals and flips the cards. Each card that lands on a pile
 * raises the static Pile.cardAdded, handled by CardAddedActions, which records undo, flips exposed
 * table cards, and then either scores and re-checks hints (versus) or updates the solo score.
 * Update advances game time, ticks the opponent, performs redraws batched by FireUpdate, and
 * declares a win once every suit pile holds 13 cards.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Collections;
using ExitGames.Client.Photon;

public class GameScript : SingleScript<GameScript>
{
    /// <summary>
    /// Board view for versus games; solo games draw through soloView instead, chosen by isSoloGame.
    /// </summary>
    [SerializeField]
    GameView view;

    PileDrag dragPile;

    /// <summary>
    /// Set by FireUpdate and consumed by Update, so any number of requests in one frame cause a
    /// single redraw pass over pilesToRedraw.
    /// </summary>
    bool updateTable;

    /// <summary>
    /// Bonus for completing all four suits: added to the player in WinGame and to the opponent when
    /// the AllKingsGot event arrives.
    /// </summary>
    public readonly int AllKingsGotPoints = 50;

    /// <summary>
    /// Filled once in InitPiles with Deck, Waste, seven table piles and four suit piles;
    /// DistributeCards indexes table piles as PileTable1 + i, so the seven table enum values are
    /// used as consecutive.
    /// </summary>
    public Dictionary<PileType, Pile> piles = new Dictionary<PileType, Pile>();

    List<Card> cardList = new List<Card>();

    List<Pile> tablePiles;
    List<Pile> suitPiles;
    /// <summary>
    /// Sources scanned by CheckHints: the waste first, then the seven table piles.
    /// </summary>
    List<Pile> pilesNeedHint;
    List<Pile> hintTargetPiles;

    /// <summary>
    /// Update draws every pile listed here and then empties the list; a pile added twice is drawn
    /// twice.
    /// </summary>
    public List<Pile> pilesToRedraw = new List<Pile>();

    /// <summary>
    /// Objects deactivated by Update wait here and are only destroyed in FinishGame.
    /// </summary>
    List<GameObject> toDestroyObjects = new List<GameObject>();
    List<GameObject> toDeactivateObjects = new List<GameObject>();

    int curPoints;
    public bool playerAllKings;
    /// <summary>
    /// Gap that toggles opponentFarAwayChanged: true when the opponent reaches player points + 10,
    /// false when the player climbs above opponent points - 10.
    /// </summary>
    int pointsDiffToShowMagicHint = 10;

    public int PlayerPoints { get { return curPoints; } }
    public int PlayerScoredCardsCount { get { return scoredCardNames.Count; } }

    int opponentPoints;
    public int OpponentPoints { get { return opponentPoints; } }
    public int OpponentScoredCardsCount { get { return opponentScoredCardNames.Count; } }
    /// <summary>
    /// True once 52 opponent card names have been recorded, judged only by the count.
    /// </summary>
    public bool OpponentAllKings { get { return opponentScoredCardNames.Count == 52; } }

    List<string> opponentScoredCardNames = new List<string>();
    List<string> scoredCardNames = new List<string>();

    /// <summary>
    /// Offset into decks; it is passed as deckSet + 1 and reduced modulo decks.Length, so with
    /// three decks and deckSet 0 the sprites come from decks[1].
    /// </summary>
    int deckSet;
    [SerializeField]
    DeckSpritesProvider[] decks;

    bool autoFlyToSuit = true;
    public bool AutoFlyToSuit
    {
        get { return autoFlyToSuit; }
        // The setter also persists the choice in PlayerProfile, so changes survive the session.
        set { autoFlyToSuit = value;
            PlayerProfile.AutoFlyToSuitEnabled = autoFlyToSuit;
        }
    }

    /// <summary>
    /// True while the waste is being turned back into the deck (or that turn is being undone); it
    /// blocks drawing, hints, move checks, undo recording and auto-flying from the waste.
    /// </summary>
    public bool wastePileBlocked { get; private set; }
    public bool RedrawAllowed { get; set; }

    GameState gameState = GameState.Waiting;
    public GameState State
    {
        get { return gameState; }
        set { gameState = value; }
    }

    /// <summary>
    /// A tie reports Won here; only FinishGame produces Draw.
    /// </summary>
    public GameState GameResult
    {
        get
        {
            return opponentPoints > curPoints ? GameState.Lost : GameState.Won;
        }
    }

    public bool GameStarted
    {
        get
        {
            return gameState == GameState.Play;
        }
    }

    /// <summary>
    /// These start as no-op lambdas so they can be invoked without null checks, unlike the actions
    /// below, which ClearCallbacks resets to null.
    /// </summary>
    public System.Action<bool> hintAvailableChanged = (b) => { };
    public System.Action<bool> movesAvailabilityChanged = (b) => { };
    public System.Action<bool> opponentFarAwayChanged = (b) => { };

    HintProvider hintProvider = new HintProvider();
    UndoProvider undoProvider = new UndoProvider();
    SavesProvider savesProvider;

    Opponent compOpponent;

    float timeSinceStartGame = 0;
    public float GameTime { get { return timeSinceStartGame; } }

    bool isUndoing;

    GameType curGameType;

    public UIAvatarModel opponentAvaModel;

    public bool gameEnded = false;

    public Action<bool> opponentFinishedGame;
    public Action<string, int> playerScoredCardAction;
    public Action playerFinishedGameAction;
    public Action playerWonGameAction;

    public bool isTournamentGame { get; private set; }
    public TournamentStage tournamentStage { get; private set; }

    public bool playerFinishedGame { get; private set; }

    int turnCount;

    /// <summary>
    /// Fired on the second waste turn and on every later one.
    /// </summary>
    public Action newGameAllowedAction = () => { };

    /// <summary>
    /// Parent transform for dragged stacks, taken from whichever view matches isSoloGame.
    /// </summary>
    public Transform PileDragParent
    {
        get
        {
            if(!isSoloGame)
            {
                return view.PlayerPileParent(PileType.Drag);
            }
            else
            {
                return soloView.pilesParents[PileType.Drag];
            }
        }
    }

    /// <summary>
    /// Delayed forced finish of a computer opponent after the player finishes; stopped on a win or
    /// when the opponent's finish event arrives.
    /// </summary>
    Coroutine finishGameCoroutine;

    #region available on loading

    /// <summary>
    /// isSoloGame and threeCard are read here, so their values must already be set when the
    /// component awakes; threeCard shifts the waste position before the piles are bound to their
    /// transforms.
    /// </summary>
    void Awake()
    {
        InitInstance();
        savesProvider = new PlayfabSavesProvider();
        if(threeCard)
        {
            view.SetPlayerWasteThreeCardPos();
        }
        InitPiles();
        PhotonEventsSubscribe();
    }
    
    /// <summary>
    /// Both branches build the same thirteen piles and differ only in where the parent transforms
    /// come from.
    /// </summary>
    void InitPiles()
    {
        if(!isSoloGame)
        {
            piles.Add(PileType.Deck, new PileDeck(view.PlayerPileParent(PileType.Deck)));
            piles.Add(PileType.Waste, new PileWaste(view.PlayerPileParent(PileType.Waste)));
            piles.Add(PileType.PileTable1, new PileTable(view.PlayerPileParent(PileType.PileTable1), PileType.PileTable1));
            piles.Add(PileType.PileTable2, new PileTable(view.PlayerPileParent(PileType.PileTable2), PileType.PileTable2));
            piles.Add(PileType.PileTable3, new PileTable(view.PlayerPileParent(PileType.PileTable3), PileType.PileTable3));
            piles.Add(PileType.PileTable4, new PileTable(view.PlayerPileParent(PileType.PileTable4), PileType.PileTable4));
            piles.Add(PileType.PileTable5, new PileTable(view.PlayerPileParent(PileType.PileTable5), PileType.PileTable5));
            piles.Add(PileType.PileTable6, new PileTable(view.PlayerPileParent(PileType.PileTable6), PileType.PileTable6));
            piles.Add(PileType.PileTable7, new PileTable(view.PlayerPileParent(PileType.PileTable7), PileType.PileTable7));
            piles.Add(PileType.PileSuitDiamond, new PileSuit(view.PlayerPileParent(PileType.PileSuitDiamond), PileType.PileSuitDiamond));
            piles.Add(PileType.PileSuitHeart, new PileSuit(view.PlayerPileParent(PileType.PileSuitHeart), PileType.PileSuitHeart));
            piles.Add(PileType.PileSuitSpade, new PileSuit(view.PlayerPileParent(PileType.PileSuitSpade), PileType.PileSuitSpade));
            piles.Add(PileType.PileSuitClub, new PileSuit(view.PlayerPileParent(PileType.PileSuitClub), PileType.PileSuitClub));
        }
        else
        {
            piles.Add(PileType.Deck, new PileDeck(soloView.pilesParents[PileType.Deck]));
            piles.Add(PileType.Waste, new PileWaste(soloView.pilesParents[PileType.Waste]));
            piles.Add(PileType.PileTable1, new PileTable(soloView.pilesParents[PileType.PileTable1], PileType.PileTable1));
            piles.Add(PileType.PileTable2, new PileTable(soloView.pilesParents[PileType.PileTable2], PileType.PileTable2));
            piles.Add(PileType.PileTable3, new PileTable(soloView.pilesParents[PileType.PileTable3], PileType.PileTable3));
            piles.Add(PileType.PileTable4, new PileTable(soloView.pilesParents[PileType.PileTable4], PileType.PileTable4));
            piles.Add(PileType.PileTable5, new PileTable(soloView.pilesParents[PileType.PileTable5], PileType.PileTable5));
            piles.Add(PileType.PileTable6, new PileTable(soloView.pilesParents[PileType.PileTable6], PileType.PileTable6));
            piles.Add(PileType.PileTable7, new PileTable(soloView.pilesParents[PileType.PileTable7], PileType.PileTable7));
            piles.Add(PileType.PileSuitDiamond, new PileSuit(soloView.pilesParents[PileType.PileSuitDiamond], PileType.PileSuitDiamond));
            piles.Add(PileType.PileSuitHeart, new PileSuit(soloView.pilesParents[PileType.PileSuitHeart], PileType.PileSuitHeart));
            piles.Add(PileType.PileSuitSpade, new PileSuit(soloView.pilesParents[PileType.PileSuitSpade], PileType.PileSuitSpade));
            piles.Add(PileType.PileSuitClub, new PileSuit(soloView.pilesParents[PileType.PileSuitClub], PileType.PileSuitClub));
        }

        tablePiles = new List<Pile>() {
            piles[PileType.PileTable1],
            piles[PileType.PileTable2],
            piles[PileType.PileTable3],
            piles[PileType.PileTable4],
            piles[PileType.PileTable5],
            piles[PileType.PileTable6],
            piles[PileType.PileTable7],
        };

        suitPiles = new List<Pile>() {
            piles[PileType.PileSuitDiamond],
            piles[PileType.PileSuitHeart],
            piles[PileType.PileSuitSpade],
            piles[PileType.PileSuitClub],
        };

        pilesNeedHint = new List<Pile>() {
            piles[PileType.Waste],
        };
        pilesNeedHint.AddRange(tablePiles);

        // Table piles followed by suit piles.
        hintTargetPiles = new List<Pile>();
        hintTargetPiles.AddRange(tablePiles);
        hintTargetPiles.AddRange(suitPiles);

        // Queues every pile for the first redraw once the state is Play.
        pilesToRedraw.AddRange(piles.Values);

        // Static event: this handler receives card additions from every pile.
        Pile.cardAdded += CardAddedActions;
    }

    /// <summary>
    /// Called at each StartGame, so listeners from a previous session are dropped and must
    /// subscribe again afterwards.
    /// </summary>
    void ClearCallbacks()
    {
        playerScoredCardAction = null;
        playerFinishedGameAction = null;
        playerWonGameAction = null;
    }

    public void StartGame(GameSettings settings)
    {
        ClearCallbacks();

        opponentScoredCardNames.Clear();
        curPoints = 0;
        opponentPoints = 0;

        playerFinishedGame = false;
        turnCount = 0;

        curGameType = settings.type;

        isTournamentGame = settings.isTournament;
        tournamentStage = settings.tournamentStage;

        opponentAvaModel = settings.opponentModel;
        view.InitView(PlayerProfile.PlayerAvatarModel, opponentAvaModel);

        
        // Only the PvC branch sets a rating; other modes keep it empty.
        oppRating = string.Empty;

        string[] shuffledDeck;
        switch (settings.type)
        {
            // In PvP only the master client shuffles and broadcasts; the other client returns
            // here, skipping the local start and the tutorial popup, and deals when the master's
            // GameStarted event arrives.
            case GameType.PvP:
                compOpponent = new LiveOpponent();
                if (!PhotonNetwork.player.IsMasterClient)
                    return;
                shuffledDeck = ShuffledDeck;
                PhotonEventsSender.RaiseEvent(NetworkEventType.GameStarted, shuffledDeck);
                break;
            case GameType.Solo:
                // A recorded solo game replays its stored deck; otherwise a fresh shuffle is used.
                if (settings.writtenGame != null)
                {
                    shuffledDeck = settings.writtenGame.deck;
                }
                else
                {
                    shuffledDeck = ShuffledDeck;
                }
                compOpponent = new RepeaterOpponent();
                break;
            case GameType.PvC:
                // PvC requires settings.writtenGame, whose deck, rating, moves and hash drive the
                // recorded opponent.
                shuffledDeck = settings.writtenGame.deck;
                oppRating = settings.writtenGame.rating;
                compOpponent = new WrittenGameOpponent(settings.writtenGame.moves, settings.writtenGame.gameHash, settings.speedModifyer);
                break;
            default:
                shuffledDeck = null;
                break;
        }
            
        // The local deck goes through the same receiver entry point as a network event, so every
        // mode ends up in StartGame(string[]).
        PhotonEventsReceiver.OnEvent((byte)NetworkEventType.GameStarted, shuffledDeck,0);
		if(!SaveManager.GetTutorialSeen())
			Popup.ShowPopup(PopupType.Tutorial);
    }

    /// <summary>
    /// During the Aces and Hints tutorial stages the given deck is replaced by the tutorial's first
    /// deck. Expects the previous cards to have been cleared by FinishGame, because GenerateCards
    /// appends to cardList.
    /// </summary>
    public void StartGame(string[] deck)
    {
        if (Tutorial.CurState == Tutorial.State.Aces || Tutorial.CurState == Tutorial.State.Hints)
        {
            deck = Tutorial.ProvideFirstDeck();
        }
        playerAllKings = false;
        GenerateCards(deck);
        SetCardDeck(deckSet + 1);
        DistributeCards();

        soloMovesCount = 0;
        savesProvider.SetDeck(deck);
        if (Pile.cardAdded != null)
        {
            // Next frame, card-added handling runs again for table 7's top card and then clears
            // undo, so nothing from the deal can be undone.
            DeferredRun.RunNextFrame(() =>
            {
                // Each synthetic CardAddedActions call is preceded by a decrement that offsets the
                // Move it can trigger in solo mode, so setup does not count as a player move.
                soloMovesCount--;
                Pile.cardAdded(piles[PileType.PileTable7], piles[PileType.PileTable7].LastCard);
                undoProvider.ClearUndo();
            });
        }

        timeSinceStartGame = 0;
        gameState = GameState.Play;

        // Resets any no-moves state left over from a previous game.
        movesAvailabilityChanged(false);

        soloMovesCount--;
        // Runs the card-added pipeline once on the fresh layout, which computes the initial hints
        // and move availability.
        CardAddedActions(tablePiles.Last(), tablePiles.Last().LastCard);

        pilesToRedraw.AddRange(piles.Values);
        FireUpdate();
    }
    public bool isSoloGame;
    int soloMovesCount = 0;

    /// <summary>
    /// Only solo games count moves; versus calls do nothing.
    /// </summary>
    public void Move()
    {
        if(isSoloGame)
        {
            soloMovesCount++;
            soloView.SetMoves(soloMovesCount);
        }
    }

    SoloScoreCalculator soloCalculator;
    public bool threeCard;

    public int hintsUsedCount;
    public SoloGameView soloView;

    public string oppRating;

    string[] soloDeck;

    /// <summary>
    /// isNew false reuses the stored soloDeck, which is how RestartSoloGame replays the same deal.
    /// Solo games use EmptySavesProvider, and FinishGame(false) clears the previous cards before
    /// the new deal.
    /// </summary>
    public void StartSoloGame(bool isNew)
    {
		UnityEngine.Debug.Log("Start solo");
        if(isNew)
            soloDeck = ShuffledDeck;

        savesProvider = new EmptySavesProvider();
        soloCalculator = new SoloScoreCalculator();
        soloView.Init();
        // Every score change is pushed straight to the solo view.
        soloCalculator.scoreChangedAction = soloView.SetScore;

        FinishGame(false);
        StartGame(soloDeck);
    }

    public void StartNewSoloGame()
    {
        UnityEngine.Debug.Log("Start new solo");
        StartSoloGame(true);
    }

    public void RestartSoloGame()
    {
        StartSoloGame(false);
    }

    /// <summary>
    /// Only runs game logic while the state is Play, so pausing or winning freezes the clock, the
    /// opponent and redraws.
    /// </summary>
    void Update()
    {
        if (State == GameState.Play)
        {
            // Time is bucketed into 30-second units, and one Every30Sec charge is applied per unit
            // crossed: going from 29.98 s to 30.01 s changes the unit from 0 to 1.
            int prevTimeUnit = (int)timeSinceStartGame / 30;
            timeSinceStartGame += Time.deltaTime;

            int curTimeUnit = (int)timeSinceStartGame / 30;
            if (isSoloGame && curTimeUnit != prevTimeUnit)
            {
                soloCalculator.ChangeScore(SoloScoringType.Every30Sec);
            }
            if (isSoloGame)
            {
                soloView.SetTime(timeSinceStartGame);
            }

            if (compOpponent != null)
                compOpponent.Update(timeSinceStartGame);

            if (updateTable)
            {
                pilesToRedraw.ForEach((p) =>
                {
                    p.DrawPile();
                });
                // Objects are only deactivated here; the actual Destroy waits for FinishGame.
                toDeactivateObjects.ForEach((go) =>
                {
                    go.SetActive(false);
                    toDestroyObjects.Add(go);
                });
                toDeactivateObjects.Clear();
                updateTable = false;
                pilesToRedraw.Clear();
            }
            // WinGame sets the state to Won, so this check fires at most once per game.
            if (!DragCard.IsDragging)
            {
                if (suitPiles.All(p => p.CardsCount == 13))
                    WinGame();
            }
        }
    }

    #endregion

    #region gameplay

    /// <summary>
    /// Only the top waste card keeps raycastTarget enabled, so the cards underneath cannot be
    /// clicked or dragged.
    /// </summary>
    public void CardAddedActions(Pile pile, Card card)
    {
        if (piles[PileType.Waste].CardsCount != 0)
        {
            if(pile.Type == PileType.Waste && piles[PileType.Waste].CardsCount > 1)
            {
                for (int i = 0; i < piles[PileType.Waste].CardsCount - 1; i++)
                {
                    piles[PileType.Waste].Cards[i].view.GetComponent<UnityEngine.UI.Image>().raycastTarget = false;
                }
            }
            piles[PileType.Waste].LastCard.view.GetComponent<UnityEngine.UI.Image>().raycastTarget = true;
        }

        if(!suitPiles.Contains(pile))
        {
            SoundController.PlaySound(AudioClipName.cards_card_put);
        }
        else
        {
            SoundController.PlaySound(AudioClipName.cards_points_player);
        }

        // Undo is recorded before flipping: RegisterUndo sees that the source pile has no visible
        // card left, and stores that its top must be flipped back, before FlipTablePiles turns it
        // face up.
        RegisterUndo(pile, card);
        FlipTablePiles(pile, card);
        if(!isSoloGame)
        {
            // Order matters: CheckHaveMoves returns early when CheckHints has queued any hint.
            CardAddedToSuit(pile, card);
            FlyCardsToSuit(pile, card);
            CheckHints(pile, card);
            CheckHaveMoves(pile, card);
        }
        else
        {
            // Moves within the same pile and cards returned during a waste turn are not counted.
            if (card.PrevPile != card.CardPile && !wastePileBlocked)
                Move();
            // Solo scoring is chosen by source and destination: waste to table or foundation,
            // table to foundation, or foundation back to table.
            if(card.PrevPile.Type == PileType.Waste)
            {
                if(tablePiles.Contains(card.CardPile))
                    soloCalculator.ChangeScore(SoloScoringType.WasteToTable);
                if(suitPiles.Contains(card.CardPile))
                    soloCalculator.ChangeScore(SoloScoringType.WasteToFoundation);
            }
            else if(tablePiles.Contains(card.PrevPile) && suitPiles.Contains(card.CardPile))
            {
                soloCalculator.ChangeScore(SoloScoringType.TableToFoundation);
            }
            else if(suitPiles.Contains(card.PrevPile) && tablePiles.Contains(card.CardPile))
            {
                soloCalculator.ChangeScore(SoloScoringType.FoundationToTable);
            }
        }
    }

    /// <summary>
    /// A scored card is worth 2 points, or 1 if the opponent already scored the same card name. If
    /// the opponent has 30 points, the threshold is 20, so going from 20 to 22 fires
    /// opponentFarAwayChanged(false). Undo is cleared so a scored card can never be taken back.
    /// </summary>
    void CardAddedToSuit(Pile pile, Card card)
    {
        if (pile is PileSuit)
        {
            int pts = 1;

            if (!opponentScoredCardNames.Contains(card.Name))
                pts++;

            int oldPlayerPts = curPoints;
            curPoints += pts;

            if (oldPlayerPts <= (opponentPoints - pointsDiffToShowMagicHint)
                && curPoints > (opponentPoints - pointsDiffToShowMagicHint))
            {
                opponentFarAwayChanged(false);
            }


            view.SetPlayerPoints(curPoints);

            undoProvider.ClearUndo();

            scoredCardNames.Add(card.Name);
            savesProvider.SaveMove(card.Name, timeSinceStartGame);

            if (playerScoredCardAction != null)
                playerScoredCardAction(card.Name, curPoints);
        }
    }

    /// <summary>
    /// Flips the face-down top of every table pile, except a pile that is the source of an active
    /// drag, so the card under a dragged stack stays hidden until it is dropped. Solo charges
    /// FlipTable for each flip.
    /// </summary>
    void FlipTablePiles(Pile pile, Card card)
    {
        foreach (Pile curPile in tablePiles)
        {
            if (curPile.CardsCount > 0
                && !curPile.LastCard.IsVisible
                && !DragCard.DraggingPilesContainsSourcePileType(curPile.Type)
               )
            {
                if(isSoloGame)
                {
                    soloCalculator.ChangeScore(SoloScoringType.FlipTable);
                }
                curPile.LastCard.Flip();
            }
        }  
    }

    /// <summary>
    /// Auto-moves the waste top (unless a turn is running) and each visible table top onto a suit
    /// pile that accepts it.
    /// </summary>
    void FlyCardsToSuit(Pile pile, Card card)
    {
        if (!AutoFlyToSuit)
            return;
        if (gameState != GameState.Play)
            return;
        if (!wastePileBlocked && piles[PileType.Waste].CardsCount > 0)
        {
            CheckCardForSuit(piles[PileType.Waste].LastCard);
        }

        foreach (Pile curPile in tablePiles)
        {
            if (curPile.CardsCount > 0 && curPile.LastCard.IsVisible)
            {
                CheckCardForSuit(curPile.LastCard);
            }
        }
    }

    void CheckCardForSuit(Card card)
    {
        if (DragCard.IsDragging)
            return;

        Pile p = SuitPileSuitableForCard(card);
        // A card currently in the Drag pile is never auto-flown.
        if (p != null && card.CardPile.Type != PileType.Drag)
        {
            card.view.GetComponent<DragCard>().FlyToPile(p);
        }
    }

    /// <summary>
    /// Rebuilds the hint queue from scratch. Table piles offer their first visible card, so the
    /// whole face-up run is moved, while the waste offers its top; the last visible card is also
    /// tried against the suit piles.
    /// </summary>
    void CheckHints(Pile pile, Card card)
    {
        hintProvider.ClearQueue();
        if(wastePileBlocked || DragCard.IsDragging)
        {
            hintAvailableChanged(false);
            return;
        }
        foreach (Pile curPile in pilesNeedHint)
        {
            Card fvc = (curPile.Type == PileType.Waste) ? curPile.LastVisibleCard : curPile.FirstVisibleCard;
            if (fvc != null)
            {
                List<Pile> targetPiles = TablePilesSuitableForCard(fvc);
                if (curPile.Type != PileType.Waste)
                {
                    // Moving a column with no hidden cards onto an empty table pile reveals
                    // nothing, so those targets are dropped.
                    targetPiles.RemoveAll(p =>
                        fvc.CardPile.InvisibleCardsCount == 0 && p.CardsCount == 0
                    );
                }
                hintProvider.AddHints(fvc, targetPiles);
                Card lvc = curPile.LastVisibleCard;
                if (lvc != null)
                {
                    Pile sp = SuitPileSuitableForCard(lvc);
                    if (sp != null)
                    {
                        hintProvider.AddHint(lvc, sp);
                    }
                }
            }
        }
        hintAvailableChanged(!hintProvider.isEmpty);
    }

    /// <summary>
    /// Runs only when no hint exists. Every card in the deck and waste, face-down ones included, is
    /// tested against table and suit piles, since the deck can be cycled. If any fits, the method
    /// returns; an empty deck, waste and table also returns silently. Otherwise it reports that no
    /// moves remain.
    /// </summary>
    void CheckHaveMoves(Pile pile, Card card)
    {
        if (!hintProvider.isEmpty || wastePileBlocked || DragCard.IsDragging)
            return;

        List<Card> visibleCards = new List<Card>();
        visibleCards.AddRange(piles[PileType.Deck].Cards);
        visibleCards.AddRange(piles[PileType.Waste].Cards);
        if (visibleCards.Count > 0)
        {
            foreach (Card c in visibleCards)
            {
                List<Pile> targetPiles = TablePilesSuitableForCard(c);
                if (targetPiles != null && targetPiles.Count > 0)
                    return;
                Pile suitPile = SuitPileSuitableForCard(c);
                if (suitPile != null)
                    return;
            }
        }
        if(visibleCards.Count == 0)
        {
            if (tablePiles.All(p => p.CardsCount == 0))
                return;
        }
        movesAvailabilityChanged(true);
    }

    /// <summary>
    /// Only real moves are recorded: not the return trip of an undo, not waste turning, not
    /// same-pile drops. The flag marks a source that is not the Deck, still has cards and no
    /// visible ones, because its top will be flipped and an undo must turn it back.
    /// </summary>
    public void RegisterUndo(Pile pile, Card card)
    {
        if (!isUndoing
            && !wastePileBlocked
           && card.PrevPile != null
           && card.PrevPile != pile)
        {
            undoProvider.RegisterUndo(new UndoModel(
                                          card,
                                          card.PrevPile,
                                          card.PrevPile.Type != PileType.Deck
                                      && card.PrevPile.CardsCount > 0
                                      && card.PrevPile.LastVisibleCard == null,
                                          false
                                      ));
        }
        // Reset on every card addition, so the first arrival after TryUndo consumes the flag.
        isUndoing = false;
    }


    #region cards

    /// <summary>
    /// Creates the 52 cards (ranks 1 to 13 for suits 0 to 3) and pushes them into the Deck pile in
    /// the array's order, matching each entry against Card.Name.
    /// </summary>
    public void GenerateCards(string[] cardNames)
    {
        for (int j = 1; j < 14; j++)
        {
            for (int i = 0; i < 4; i++)
            {
                Card c = new Card((Suit)i, (CardRank)j);
                cardList.Add(c);
            }
        }


        for (int i = 0; i < cardNames.Length; i++)
        {
            piles[PileType.Deck].AddCard(cardList.Find(c => c.Name == cardNames[i]));
        }
    }

    /// <summary>
    /// Column i receives i + 1 cards from the deck top (1 to 7, 28 in all, leaving 24), and only
    /// its last card is flipped.
    /// </summary>
    public void DistributeCards()
    {
        for (int i = 0; i < 7; i++)
        {
            Card c;
            for (int j = 0; j < i + 1; j++)
            {
                c = piles[PileType.Deck].TakeTopCard();
                piles[PileType.PileTable1 + i].AddCard(c);
            }
            piles[PileType.PileTable1 + i].LastCard.Flip();
        }

        Tutorial.HighlightAces(piles);
    }


    /// <summary>
    /// Returns the first accepting pile in Diamond, Heart, Spade, Club order, or null.
    /// </summary>
    public Pile SuitPileSuitableForCard(Card card)
    {
        foreach (Pile curPile in suitPiles)
        {
            if (CardPlaceChecker.CanPlaceCardOnSuitPile(card, curPile))
            {
                return curPile;
            }
        }
        return null;
    }

    List<Pile> TablePilesSuitableForCard(Card card)
    {
        List<Pile> resPiles = new List<Pile>();
        foreach (Pile curPile in tablePiles)
        {
            // The card's own pile is never a target.
            if (card.CardPile.Type == curPile.Type)
                continue;

            if (CardPlaceChecker.CanPlaceCardOnTablePile(card, curPile))
            {
                resPiles.Add(curPile);
            }
        }
        return resPiles;
    }


    /// <summary>
    /// A fitting suit pile wins outright: when one exists, table piles are not considered.
    /// </summary>
    public List<Pile> PilesSuitableForCard(Card card, bool checkSuitPiles)
    {
        if (checkSuitPiles)
        {
            Pile suitPile = SuitPileSuitableForCard(card);
            if (suitPile != null)
            {
                List<Pile> singlePile = new List<Pile>();
                singlePile.Add(suitPile);
                return singlePile;
            }
        }

        return TablePilesSuitableForCard(card);
    }

    /// <summary>
    /// Ignored during a waste turn. The previous waste top stops taking raycasts before new cards
    /// arrive.
    /// </summary>
    public void DrawCardFromDeck()
    {
        if (wastePileBlocked)
            return;
        if (piles[PileType.Deck].CardsCount > 0)
        {
            if(piles[PileType.Waste].CardsCount != 0)
            {
                piles[PileType.Waste].LastCard.view.GetComponent<UnityEngine.UI.Image>().raycastTarget = false;
            }

            // In three-card mode the waste is collapsed first, then up to three cards fly over,
            // fewer when the deck runs low (two left gives two).
            if(threeCard)
            {
                ((PileWaste)piles[PileType.Waste]).Collapse();
                for (int i = 0; i < 3 && piles[PileType.Deck].CardsCount > 0; i++)
                    piles[PileType.Deck].LastCard.view.GetComponent<DragCard>().FlyToPile(piles[PileType.Waste]);
            }
            else
            {
                piles[PileType.Deck].LastCard.view.GetComponent<DragCard>().FlyToPile(piles[PileType.Waste]);
            }            

            FireUpdate();
        }
    }
    #endregion

    int turnDeskSoundID = 0;
    /// <summary>
    /// The sound depends on waste size: more than 10 cards plays the long sound, 2 to 10 the short
    /// one, and 1 the single take. A turn-deck undo entry is recorded before the coroutine starts.
    /// </summary>
    public void TurnDeck()
    {
        if (DragCard.IsDragging || piles[PileType.Waste].CardsCount == 0)
            return;
        wastePileBlocked = true;

        if (piles[PileType.Waste].CardsCount > 10)
        {
            SoundController.PlaySound(AudioClipName.cards_cards_prevent);
        }
        else if (piles[PileType.Waste].CardsCount > 1)
        {
            SoundController.PlaySound(AudioClipName.cards_cards_prevent_short);
        }
        else if (piles[PileType.Waste].CardsCount > 0)
        {
            SoundController.PlaySound(AudioClipName.cards_card_take);
        }

        turnCount++;
        if(isSoloGame)
        {
            Move();
            soloCalculator.ChangeScore(SoloScoringType.RecycleWaste);
        }
        if (turnCount >= 2)
        {
            newGameAllowedAction();
        }
        undoProvider.RegisterUndo(new UndoModel(null, null, false, true));
        StartCoroutine(TurnDeckCoroutine());
    }

    /// <summary>
    /// Sends the waste top to the deck every 0.03 s until the waste is empty, then waits 0.15 s.
    /// Versus games then clear undo, so only solo turns can be undone. The block is lifted and move
    /// availability re-checked.
    /// </summary>
    IEnumerator TurnDeckCoroutine()
    {
        while (piles[PileType.Waste].CardsCount > 0)
        {
            Card c = piles[PileType.Waste].LastCard;
            c.view.GetComponent<DragCard>().FlyToPile(piles[PileType.Deck], 0.1f);
            yield return new WaitForSeconds(0.03f);
        }
        yield return new WaitForSeconds(0.15f);

        if (!isSoloGame)
        {
            undoProvider.ClearUndo();
        }
        wastePileBlocked = false;
        CheckHaveMoves(null, null);
    }

    /// <summary>
    /// Mirror of TurnDeckCoroutine: the deck flows back to the waste, and the block set by TryUndo
    /// is lifted at the end.
    /// </summary>
    IEnumerator UndoTurnDeckCoroutine()
    {
        while (piles[PileType.Deck].CardsCount > 0)
        {
            Card c = piles[PileType.Deck].LastCard;
            c.view.GetComponent<DragCard>().FlyToPile(piles[PileType.Waste], 0.1f);
            yield return new WaitForSeconds(0.03f);
        }
        yield return new WaitForSeconds(0.15f);
        wastePileBlocked = false;
    }

    /// <summary>
    /// Returns null for a type with no pile instead of throwing.
    /// </summary>
    public Pile GetTargetPile(PileType type)
    {
        if (!piles.ContainsKey(type))
            return null;
        return piles[type];
    }

    public bool PlayerScoredCard(string cardName)
    {
        return scoredCardNames.Contains(cardName);
    }

    #endregion

    #region update

    public void FireUpdate()
    {
        updateTable = true;
    }

    /// <summary>
    /// The object is deactivated on the next Update and destroyed at FinishGame.
    /// </summary>
    public void AddObjectsToDestroy(GameObject go)
    {
        toDeactivateObjects.Add(go);
        FireUpdate();
    }

    #endregion

    #region endgame

    /// <summary>
    /// Recorded and repeater opponents are forced to finish after a random 10–30 s; a live opponent
    /// gets no timer.
    /// </summary>
    public void PlayerFinishedGame()
    {
        playerFinishedGame = true;

        view.PlayerFinishedGame();
        if (compOpponent is WrittenGameOpponent)
        {
            finishGameCoroutine = DeferredRun.Run(UnityEngine.Random.Range(10f, 30f), ((WrittenGameOpponent)compOpponent).ForceFinishGame);
        }
        else if(compOpponent is RepeaterOpponent)
        {
            finishGameCoroutine = DeferredRun.Run(UnityEngine.Random.Range(10f, 30f), ((RepeaterOpponent)compOpponent).FinishGame);
        }

        if (playerFinishedGameAction != null)
            playerFinishedGameAction();
    }

    /// <summary>
    /// Adds the all-suits bonus. Solo applies the time bonus through the calculator; versus updates
    /// the points, stops the finish timer and shows the result popup.
    /// </summary>
    public void WinGame()
    {
        gameState = GameState.Won;
        curPoints += AllKingsGotPoints;
        playerAllKings = true;

        if (playerWonGameAction != null)
            playerWonGameAction();

        if(isSoloGame)
        {
            soloView.Win();
            soloCalculator.ChangeScore(SoloScoringType.BaseBonusForTime);
        }
        else
        {
            view.SetPlayerPoints(curPoints);
            StopGameEndingTimer();
            Popup.ShowPopup(PopupType.GameFinished, GameResult);
        }
    }

    public void StopGameEndingTimer()
    {
        view.StopGameEnding();
        if(finishGameCoroutine != null)
            StopCoroutine(finishGameCoroutine);
    }
    void LooseGame()
    {
        gameState = GameState.Lost;
    }

    /// <summary>
    /// Ignored while dragging. Undoing a turn counts as a move in solo and blocks the waste until
    /// UndoTurnDeckCoroutine finishes. For a card, the source's top is flipped back first when
    /// needed, then the card flies home; isUndoing keeps that flight from being recorded as a new
    /// undo.
    /// </summary>
    public void TryUndo()
    {
        if (DragCard.IsDragging)
            return;
        UndoModel undoModel = undoProvider.ProvideUndo();
        if (undoModel == null)
            return;
        isUndoing = true;

        SoundController.PlaySound(AudioClipName.cards_card_take);
        if(isSoloGame)
        {
            soloCalculator.ChangeScore(SoloScoringType.Undo);
        }

        if (undoModel.isTurnDeck)
        {
            Move();
            wastePileBlocked = true;
            StartCoroutine(UndoTurnDeckCoroutine());
        }
        else
		{
            if (undoModel.pileFlipped) {
                undoModel.pile.LastCard.Flip ();
            }
            undoModel.card.view.GetComponent<DragCard>().FlyToPile(undoModel.pile, 0.1f);
		}
    }

    /// <summary>
    /// The hint carries every card from the hinted card to the end of its pile, so a whole run is
    /// shown moving. The target is the pile origin when empty, otherwise a point shownDeltaY
    /// (scaled by lossyScale.y) below its last card.
    /// </summary>
    public HintViewModel GetHint()
    {
        HintModel hintModel = hintProvider.ProvideHint();
        if (hintModel == null)
            return null;
        List<string> names = hintModel.card.CardPile.GetCardsToEnd(hintModel.card).Select(c => c.Name).ToList();
        Vector2 pos = hintModel.card.view.transform.position;
        Vector2 targetPos = hintModel.pile.view.transform.position;
        if (hintModel.pile.CardsCount > 0)
        {
            targetPos = hintModel.pile.LastCard.view.transform.position;
            if (hintModel.pile.VisibleCardsCount > 1)
            {
                targetPos.y -= GameView.shownDeltaY * hintModel.pile.LastCard.view.transform.lossyScale.y;
            }
            else
            {
                targetPos.y -= GameView.shownDeltaY *
                hintModel.pile.LastCard.view.transform.lossyScale.y;

            }
        }

        return new HintViewModel(names, pos, targetPos, hintModel.pile);
    }

    /// <summary>
    /// Maps each suit pile's next needed card name to that pile, then takes the first matching card
    /// in cardList order found on a table pile, the waste or the deck, face-down or not, flips it
    /// if needed and flies it straight to its suit pile.
    /// </summary>
    public void Magic()
    {
        Dictionary<string, Pile> cardsNeededForSuitPiles = new Dictionary<string, Pile>();
        suitPiles.ForEach(p => cardsNeededForSuitPiles.Add(((PileSuit)p).NextCardName(), p));
        Card c = null;
        foreach (Card card in cardList)
        {
            if (tablePiles.Contains(card.CardPile) || card.CardPile.Type == PileType.Waste || card.CardPile.Type == PileType.Deck)
            {
                if (cardsNeededForSuitPiles.Keys.Contains(card.Name))
                {
                    c = card;
                    break;
                }
            }
        }
        if (c == null)
            return;

        pilesToRedraw.Add(c.CardPile);
        if (!c.IsVisible)
            c.Flip();
        c.view.gameObject.GetComponent<DragCard>().FlyToPile(cardsNeededForSuitPiles[c.Name], -1f, false);

        savesProvider.MagicUsed();
        FireUpdate();
    }

    /// <summary>
    /// Only counts toward hintsUsedCount when hintUsed is true.
    /// </summary>
    public void ShowHint(HintViewModel hintModel, bool hintUsed = false)
    {
        if(hintUsed)
        {
            hintsUsedCount++;
        }
        view.ShowHint(hintModel);
    }

    /// <summary>
    /// Resets points and turn count, clears the board and deals a fresh shuffle through the same
    /// receiver path as StartGame.
    /// </summary>
    public void RestartGame()
    {
        curPoints = 0;
        opponentPoints = 0;
        playerFinishedGame = false;
        turnCount = 0;
        FinishGame(false);
        PhotonEventsReceiver.OnEvent((byte)NetworkEventType.GameStarted, ShuffledDeck,0);
    }


    /// <summary>
    /// Builds a new array on every read with names "suit_rank" (suit 0–3, rank 1–13; index 14 is
    /// "1_2"), then shuffles it with Fisher–Yates. Random.Range's integer upper bound is exclusive,
    /// so i + 1 lets a card stay in place.
    /// </summary>
    public static string[] ShuffledDeck
    {
        get
        {
            string[] deck = new string[52];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 13; j++)
                {
                    deck[(i * 13) + j] = i + "_" + (j + 1);
                }
            }

            for (int i = deck.Length - 1; i > 0; i--)
            {
                int rnd2 = UnityEngine.Random.Range(0, i + 1);
                string temp = deck[i];
                deck[i] = deck[rnd2];
                deck[rnd2] = temp;
            }

            return deck;
        }
    }

    /// <summary>
    /// Empties every pile, destroys all card views and empties cardList, which must happen before
    /// the next GenerateCards. The resulting state comes from points: equal points give Draw. PvP
    /// also disconnects from Photon.
    /// </summary>
    public void FinishGame(bool deactivateView)
    {
        piles.Values.ToList().ForEach((a) =>
        {
            a.Clear();
        });
        cardList.ForEach(c =>
        {
            Destroy(c.view.gameObject);
        });
        cardList.Clear();
        DragCard.CleanDraggingPiles();

        scoredCardNames.Clear();
        hintsUsedCount = 0;

        opponentScoredCardNames.Clear();
        if(!isSoloGame)
        {
            view.SetPlayerPoints(curPoints);
            view.ResetOpponentCards();
        }

        undoProvider.ClearUndo();
        toDestroyObjects.ForEach(Destroy);
        toDestroyObjects.Clear();
        FireUpdate();

        gameState = PlayerPoints == OpponentPoints ? GameState.Draw : PlayerPoints > OpponentPoints ? GameState.Won : GameState.Lost;

        if (deactivateView)
            view.Disable();

        if (curGameType == GameType.PvP)
        {
            NetworkManager.I.DisconnectFromPhoton();
        }
    }

    /// <summary>
    /// Nothing is saved before the tutorial is passed. In PvC a Won result is reported as a win
    /// only when CheckLooseWithoutModifier(curPoints) returns true; otherwise it is reported as a
    /// loss.
    /// </summary>
    public void SaveGame(GameState result)
    {
        if (!Tutorial.IsPassed)
            return;
        if (result == GameState.Won)
        {
            savesProvider.SaveGame();
        }

        if (curGameType == GameType.PvC)
        {
            WrittenGameOpponent compOpp = (WrittenGameOpponent)compOpponent;
            switch (result)
            {
                case GameState.Lost:
                    PlayfabGamesSaver.HandleLoose(compOpp.GameHash);
                    break;
                case GameState.Won:
                    if (compOpp.CheckLooseWithoutModifier(curPoints))
                    {
                        PlayfabGamesSaver.HandleWin(compOpp.GameHash);
                    }
                    else
                    {
                        PlayfabGamesSaver.HandleLoose(compOpp.GameHash);
                    }
                    break;
                case GameState.Draw:
                    PlayfabGamesSaver.HandleDraw(compOpp.GameHash);
                    break;
                default:
                    break;
            }
        }

        UpdateGameHistory(result);
    }

    /// <summary>
    /// Keeps a string of '1' (won) and '0' (other) results, trimmed to the last 20; a 21st entry
    /// drops the oldest.
    /// </summary>
    void UpdateGameHistory(GameState result)
    {
        string history = SaveManager.GetGameHistory();
        history += result == GameState.Won ? 1 : 0;
        if (history.Length > 20)
            history = history.Substring(history.Length - 20);
        SaveManager.SetGameHistory(history);
    }

    void ChangeDeck()
    {
        // Cycles deckSet through the available decks, then applies the sprites using the same +1
        // offset as StartGame.
        deckSet = (deckSet + 1) % decks.Length;
        SetCardDeck(deckSet + 1);
    }

    public void SetCardDeck(int deck)
    {
        // The modulo keeps any index in range: with 3 decks, a value of 3 selects decks[0].
        deck %= decks.Length;
        foreach (Card c in cardList)
        {
            c.SetDeck(decks[deck]);
        }
        if (!isSoloGame)
        {
            view.SetDeck(decks[deck]);
        }
    }

    void ClearPiles()
    {
        piles.Values.ToList().ForEach((p) =>
        {
            p.Clear();
        });
    }

    /// <summary>
    /// Subscribed once from Awake, so the handlers live as long as this instance.
    /// </summary>
    void PhotonEventsSubscribe()
    {
        PhotonEventsReceiver.gameStartedAction += GameStartedPhotonEventCallback;
        PhotonEventsReceiver.cardScoredAction += CardScoredPhotonEventCallback;
        PhotonEventsReceiver.opponentFinishedGameAction += OpponentFinishedGamePhotonEventCallback;
        PhotonEventsReceiver.allKingsGotAction += AllKingsGotPhotonEventCallback;
    }

    void GameStartedPhotonEventCallback(object content)
    {
        StartGame((string[])content);
    }

    /// <summary>
    /// Content is an object array of card name and the opponent's total points; the total replaces
    /// opponentPoints. With the player on 20, the threshold is 30, so the opponent going from 28 to
    /// 31 fires opponentFarAwayChanged(true).
    /// </summary>
    void CardScoredPhotonEventCallback(object content)
    {
        int oldOppPoints = opponentPoints;

        SoundController.PlaySound(AudioClipName.cards_points_rival);

        string cardName = (string)((object[])content)[0];
        opponentPoints = (int)((object[])content)[1];
        opponentScoredCardNames.Add(cardName);
        view.SetOpponentCard(cardName, opponentPoints);

        int pointToShowMagic = curPoints + pointsDiffToShowMagicHint;
        if (oldOppPoints < pointToShowMagic && opponentPoints >= pointToShowMagic)
        {
            opponentFarAwayChanged(true);
        }    

    }

    /// <summary>
    /// Stops the forced-finish timer and reports whether the player is strictly ahead; a tie
    /// reports false.
    /// </summary>
    void OpponentFinishedGamePhotonEventCallback(object content)
    {
        if (finishGameCoroutine != null)
            StopCoroutine(finishGameCoroutine);
        if (opponentFinishedGame != null)
            opponentFinishedGame(curPoints > opponentPoints);
    }

    /// <summary>
    /// Pauses without hiding the view, adds the opponent's bonus and shows the result popup.
    /// </summary>
    void AllKingsGotPhotonEventCallback(object content)
    {
        PauseGame(false);
        opponentPoints += AllKingsGotPoints;
        view.SetOpponentCard(string.Empty, opponentPoints);
        Popup.ShowPopup(PopupType.GameFinished, GameResult);
    }

    #endregion

    /// <summary>
    /// Leaving Play stops Update's clock, opponent ticks, redraws and win check.
    /// </summary>
    public void PauseGame(bool disableView)
    {
        State = GameState.Paused;
        if (disableView)
        {
            view.Disable();
        }
    }

    public void UnpauseGame(bool blockEnableView = false)
    {
        State = GameState.Play;
        if (!blockEnableView)
        {
            view.Enable();
        }
    }
}
