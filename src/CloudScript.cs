/*
 * Connects game code to an mLab document store and to PlayFab. It saves and loads recorded games,
 * decks and player profiles, picks a stored game or opponents to play against, and updates ratings
 * after a result. Every operation is asynchronous and chains callbacks, so work that needs earlier
 * data runs inside the previous call's success delegate. Ratings come from
 * CloudScriptSessionUserInfo and feed ELO and tier calculations. Recently used deck and player ids
 * are kept there in capped lists so the same content is not served again soon. Failures reach a
 * fail delegate, become a fallback value, or are only logged, depending on the method.
 */
using LitJson;
using UnityEngine;
using System;
using System.Collections.Generic;
using PlayFab.ClientModels;
using PlayFab.ServerModels;
using PlayFab;
using PlayFab.Json;
using System.Linq;

/// <summary>
/// Work with mLab, PlayFab cloud script
/// </summary>
public class CloudScript : SingleScript<CloudScript>
{
    #region Game

    /// <summary>
    /// Update game in database in mLab cloud
    /// </summary>
    /// <param name="game"></param>
    public void UpdateGame(MLabGame game)
    {
        // Upserts the whole serialized game under its _id in the SKGames collection; no success or
        // error callback is passed, so the caller learns nothing of the outcome.
        SSingleton<MLabCalls>.I.UpdateDocument(MLabCalls.Collection.SKGames, game._id, JsonWrapper.SerializeObject(game), null, null, false);
    }

    /// <summary>
    ///  Update or add a deck in database in mLab cloud
    /// </summary>
    /// <param name="deck"></param>
    public void AddDeck(MLabDeck deck)
    {
        // Same upsert as UpdateGame but into SKDecks, keyed by the deck's _id, so saving an
        // existing deck replaces the stored one.
        SSingleton<MLabCalls>.I.UpdateDocument(MLabCalls.Collection.SKDecks, deck._id, JsonWrapper.SerializeObject(deck), null, null, false);
    }

    /// <summary>
    /// Loads one deck document by id and parses it with SKJson; errors are logged and then reported
    /// through fail.
    /// </summary>
    public void GetDeckById(string id, Action<MLabDeck> callback, Action fail)
    {
        SSingleton<MLabCalls>.I.GetDocument(MLabCalls.Collection.SKDecks, id, delegate (string str)
        {
            callback.Call(SKJson.FromJson<MLabDeck>(str));
        }, delegate (string error)
        {
            Debug.LogError(error);
            fail.Call();
        });
    }

    /// <summary>
    /// Game counterpart of GetDeckById, reading from SKGames; GetRandomGame uses it to fetch the
    /// full record after choosing from a list that excluded moves.
    /// </summary>
    public void GetGameById(string id, Action<MLabGame> callback, Action fail)
    {
        SSingleton<MLabCalls>.I.GetDocument(MLabCalls.Collection.SKGames, id, delegate (string str)
        {
            callback.Call(SKJson.FromJson<MLabGame>(str));
        }, delegate (string error)
        {
            Debug.LogError(error);
            fail.Call();
        });
    }

    public void GetGamesCountByDeckId(string deckId, Action<int> callback)
    {
        // The id is pasted into the query as is, so deckId "d1" yields q={"deckId":"d1"}. On error
        // the failure is only logged and callback is never called, so a caller such as SaveGame
        // simply stops.
        SSingleton<MLabCalls>.I.GetDocumentsCount(MLabCalls.Collection.SKGames, "q={\"deckId\":\"" + deckId + "\"}", delegate (int count)
        {
            callback.Call(count);
        }, delegate (string error)
        {
            Debug.LogError(error);
        });
    }

    /// <summary>
    /// Stores a finished game only while its deck has fewer than MaxSavedGamesPerDeck saved games;
    /// with a limit of 5 and 5 games already stored, nothing is written. Otherwise it upserts the
    /// deck and then starts two independent requests. One stamps the game with the player's rating,
    /// tier and a playsCount of 1 and saves it. The other adds the deck to the recently played
    /// list.
    /// </summary>
    public void SaveGame(MLabGame game, MLabDeck deck)
    {
        GetGamesCountByDeckId(deck._id, delegate (int gamesWithThisDeckCount)
        {
            if (gamesWithThisDeckCount >= PlayfabTitleData.Settings.MaxSavedGamesPerDeck)
            {
                return;
            }

            AddDeck(deck);

            // The game is saved only inside the success delegate, after the rating and its tier
            // have been copied onto it.
            CloudScriptSessionUserInfo.GetCurrentUserRating(delegate (int rating)
            {
                int currentUserTier = ELO.RatingToTier(rating);

                game.rating = rating;

                game.ratingTier = currentUserTier;

                game.playsCount = 1;

                UpdateGame(game);
            }, null);

            CloudScriptSessionUserInfo.GetLastPlayedDeckIds(delegate (List<string> lastPlayedDecksIds)
            {
                // Drops the oldest ids from the front until there is room and then appends, so the
                // list stays at most MaxLastPlayedExcludedGames long; with a limit of 3, [a,b,c]
                // becomes [b,c,d].
                while (lastPlayedDecksIds.Count >= PlayfabTitleData.Settings.MaxLastPlayedExcludedGames)
                {
                    lastPlayedDecksIds.RemoveAt(0);
                }

                lastPlayedDecksIds.Add(game.deckId);

                CloudScriptSessionUserInfo.SetLastPlayedDeckIds(lastPlayedDecksIds);
            }, null);
        });
    }

    /// <summary>
    /// Applies an ELO update to both the player and the replayed stored game. A rating of 0 on
    /// either side is treated as 1000. This also covers a failed player-rating lookup, because
    /// GetCurrentUserRating reports 0 in that case.
    /// </summary>
    public void HandleGameResult(string gameHash, int result)
    {
        GetGameById(gameHash, delegate (MLabGame game)
        {
            if (game.rating == 0)
                game.rating = 1000;

            GetCurrentUserRating(delegate (int playerRating)
            {
                if (playerRating == 0)
                    playerRating = 1000;

                ELOResult eloResult = ELOCounter.CountELO(playerRating, game.rating, result);

                CloudScriptSessionUserInfo.SetCurrentUserRating(eloResult.rating);

                // Flips the outcome to the game's point of view; any other value, such as 0, is
                // passed through unchanged.
                if (result == 1)
                {
                    result = -1;
                }
                else if (result == -1)
                {
                    result = 1;
                }

                // Uses playerRating as it was before the update above, so both new ratings come
                // from the same pre-match pair.
                int newRating = ELOCounter.CountELO(game.rating, playerRating, result).rating;

                // Each handled result counts as one more play, and the tier query sorts on this
                // count.
                game.playsCount++;
                game.rating = newRating;
                game.ratingTier = ELO.RatingToTier(game.rating);

                UpdateGame(game);
            });
        }, null);
    }

    /// <summary>
    /// Reports the current user's rating, or 0 when the lookup fails, so callers always get a value
    /// and must map 0 to a default themselves.
    /// </summary>
    private void GetCurrentUserRating(Action<int> callback)
    {
        CloudScriptSessionUserInfo.GetCurrentUserRating(delegate (int rating)
        {
            callback.Call(rating);
        }, () =>
        {
            callback.Call(0);
        });
    }

    /// <summary>
    /// Get games from mLab with given rating tier without moves.
    /// If ratingTier == -1 means no rating filter.
    /// </summary>
    public void GetGamesByTierWithoutMoves(bool guaranteedStar, int tier, Action<List<MLabGame>> callback, Action fail)
    {
        // Query pieces are joined with &. For tier 5 without the star filter the result is
        // q={"ratingTier":5}&&s={"playsCount": 1}&f={"moves": 0}. For tier -1 the q part is left
        // out.
        string query = string.Empty;

        if (tier != -1)
        {
            if (guaranteedStar)
            {
                // The star variant matches only games that have allKings set and used no magic.
                query = "q={\"ratingTier\":" + tier + ", \"allKings\":true, \"magicUsedCount\":0}&";
            }
            else
            {
                query = "q={\"ratingTier\":" + tier + "}&";
            }
        }

        // Sorts ascending by playsCount so the least played games come first; the projection then
        // drops the moves field, which callers fetch separately for the chosen game.
        query += "&s={\"playsCount\": 1}";

        query += "&f={\"moves\": 0}";

        //Maximum allowed game count for one search response - 
        //http://docs.mlab.com/reading-data/#limiting-size-of-response
        SSingleton<MLabCalls>.I.GetDocuments(MLabCalls.Collection.SKGames, 0, 200, query, delegate (string str)
        {
            // The response is unwrapped through MLabContainer, whose c field holds the parsed
            // games.
            var rez = MLabContainer<MLabGame>.FromString(str);

            callback.Call(rez.c);
        }, delegate (string error)
        {
            Debug.LogError(error);
            fail.Call();
        });
    }

    /// <summary>
    /// Get random game,including moves, with deck! Depending on the ratingTier.
    /// </summary>
    public void GetRandomGame(bool guaranteedStar, int ratingTier, int startTier, Action<PlayfabGamesSaver.SaveGameReqParam> callback, Action fail)
    {
        // Widens the search when a tier yields nothing new. The tier rises by one until the tier
        // tried is 14 or more, or is 2 above startTier; after that one search without a tier
        // filter is made. Starting at 5, it tries 5, 6, 7 and then all tiers, and if that is empty
        // too, fail is called.
        int maxDeltaTier = 2;

        GetGamesByTierWithoutMoves(guaranteedStar, ratingTier, delegate (List<MLabGame> games)
        {
            if (games == null)
                games = new List<MLabGame>();

            CloudScriptSessionUserInfo.GetLastPlayedDeckIds(delegate (List<string> lastPlayedDecksIds)
            {
                // Games whose deck was played recently are skipped, so the same recorded deck is
                // not served again soon.
                games.RemoveAll(a => lastPlayedDecksIds.Contains(a.deckId));

                if (games.Count == 0)
                {
                    if (ratingTier != -1)
                    {
                        int maxTier = 14;

                        if (ratingTier >= maxTier || ratingTier - startTier >= maxDeltaTier)
                        {
                            GetRandomGame(guaranteedStar, -1, startTier, callback, fail);
                        }
                        else
                        {
                            GetRandomGame(guaranteedStar, ratingTier + 1, startTier, callback, fail);
                        }
                    }
                    else
                    {
                        fail.Call();
                    }
                }
                else
                {

                    GetCurrentUserRating(delegate (int playerRating)
                    {
                        // Picks the game whose rating is closest to the player's; the strict <
                        // keeps the first of equally close games, which under the playsCount sort
                        // is the least played. If the rating lookup failed, playerRating is 0 and
                        // the lowest rated game wins.
                        MLabGame game = games[0];
                        int minDeltaRating = int.MaxValue;

                        games.ForEach(a =>
                        {
                            int deltaRating = Mathf.Abs(playerRating - a.rating);

                            if (deltaRating < minDeltaRating)
                            {
                                minDeltaRating = deltaRating;

                                game = a;
                            }
                        });

                        // The chosen deck is recorded right away, before its data is loaded, using
                        // the same capped-list rule as SaveGame.
                        while (lastPlayedDecksIds.Count >= PlayfabTitleData.Settings.MaxLastPlayedExcludedGames)
                        {
                            lastPlayedDecksIds.RemoveAt(0);
                        }

                        lastPlayedDecksIds.Add(game.deckId);

                        CloudScriptSessionUserInfo.SetLastPlayedDeckIds(lastPlayedDecksIds);

                        GetDeckById(game.deckId, delegate (MLabDeck deck)
                        {
                            // A deck response that parses to null is treated as a failure.
                            if (deck == null)
                            {
                                Debug.Log("Wrong deck");
                                fail.Call();
                                return;
                            }

                            // The game is loaded again by id because the list query dropped its
                            // moves; rating and tier are passed on as strings.
                            GetGameById(game._id, delegate (MLabGame mlabGame)
                            {
                                PlayfabGamesSaver.SaveGameReqParam loadedGame = new PlayfabGamesSaver.SaveGameReqParam();
                                loadedGame.gameHash = mlabGame._id;
                                loadedGame.deckHash = mlabGame.deckId;
                                loadedGame.rating = mlabGame.rating.ToString();
                                loadedGame.ratingTier = mlabGame.ratingTier.ToString();
                                loadedGame.moves = mlabGame.moves;
                                loadedGame.deck = deck.deck;

                                callback.Call(loadedGame);
                            }, fail);
                        }, fail);
                    });
                }
            }, fail);
        }, fail);
    }

    #endregion

    #region Profile

    /// <summary>
    /// Save profile to mLab cloud
    /// </summary>
    private void SaveCurrentPlayerProfile(MLabProfile profile, Action callback, Action fail)
    {
        // Upserts the profile under the player's PlayFab id in SKUsers; callback runs on success,
        // and errors are logged and sent to fail.
        SSingleton<MLabCalls>.I.UpdateDocument(MLabCalls.Collection.SKUsers, NetworkManager.I.PlayFabId, JsonWrapper.SerializeObject(profile), callback, delegate (string error)
        {
            Debug.LogError(error);
            fail.Call();
        }, false);
    }

    public static bool CheckIfDocumentNotFoundInMLab(string response)
    {
        // Detects mLab's not-found reply by exact substring match, so any change in its spacing or
        // wording would make a missing document look like a real one.
        return response.IndexOf("{ \"message\" : \"Document not found\"}") != -1;
    }

    public void GetCurrentPlayerProfile(Action<MLabProfile> callback, Action fail)
    {
        SSingleton<MLabCalls>.I.GetDocument(MLabCalls.Collection.SKUsers, NetworkManager.I.PlayFabId, delegate (string str)
        {
            // A missing profile is reported as null through callback, not through fail, so
            // GetPlayerProfile can create one.
            if (CheckIfDocumentNotFoundInMLab(str))
            {
                callback.Call((MLabProfile)null);
                return;
            }

            MLabProfile rez = SKJson.FromJson<MLabProfile>(str);
            // The stored rating is replaced by the session rating as a string; a failed lookup
            // gives "0".
            GetCurrentUserRating(delegate (int rating)
            {
                rez.rating = rating.ToString();
                callback.Call(rez);
            });
        }, delegate (string error)
        {
            // Errors are not logged here, only passed to fail.
            fail.Call();
        });
    }

    public void SavePlayerProfile(PlayerProfile.PlayerData data, Action callback)
    { 
		// Updates the badge tag from the tournaments won count before saving the profile through
		// PlayerProfile.
		SaveBadge((int)(BadgeProvider.ProvideBadge(data.tournamentsWonCount)));

        PlayerProfile.TMP_SavePlayerProfile(callback);
    }

    /// <summary>
    /// Сохраняем новый бейдж, удаляем старые
    /// </summary>
    /// <param name="curBadge"></param>
    private void SaveBadge(int curBadge)
    {
        // Keeps only the current Badge_ tag. Tags from GetPlayerTags carry a title.<TitleId>.
        // prefix, which is stripped before comparing. With badge 2, a tag title.X.Badge_1 becomes
        // Badge_1 and is removed through cloud script, while Badge_2 is kept.
        string curBadgeName = "Badge_" + curBadge;

        PlayFab.ClientModels.GetPlayerTagsRequest request = new PlayFab.ClientModels.GetPlayerTagsRequest()
        {
            PlayFabId = NetworkManager.I.PlayFabId
        };

        PlayFabClientAPI.GetPlayerTags(request, rez => 
        {
            string namespaceToken = "title." + PlayFabSettings.TitleId + ".";

            if (rez != null && rez.Tags != null)
            {
                rez.Tags.Do(a =>
                {
                    if (a.Contains("Badge_") && a.Replace(namespaceToken, string.Empty) != curBadgeName)
                    {
                        string badge = a.Replace(namespaceToken, string.Empty);

                        PlayfabCallsProvider.ExecuteCloudScript(PlayfabCallsProvider.CloudScriptFunction.removePlayerTag, badge, null, null);
                    }
                });
            }

        },null, null, null);

        // The add request is sent as soon as the tag request starts, not after old badges are
        // removed.
        PlayfabCallsProvider.ExecuteCloudScript(PlayfabCallsProvider.CloudScriptFunction.addPlayerTag, "Badge_" + curBadge, null, null);
    }

    /// <summary>
    /// Create new profile if user with this id don't exist in mLab!
    /// </summary>
    public void GetPlayerProfile(Action<MLabProfile> callback, Action fail)
    {
        // New players get a default profile. The session rating is set to 1000, the shared
        // UsersCounter is read and raised by one, and the name follows it, so a counter of 41
        // gives Guest_42 and stores 42. The profile is saved before callback receives it.
        GetCurrentPlayerProfile(delegate (MLabProfile profile)
        {
            if (profile == null)
            {
                CloudScriptSessionUserInfo.SetCurrentUserRating(1000);

                GetUsersCounter(delegate (int counter)
                {
                    // If the counter cannot be read, GetUsersCounter reports 1, which gives
                    // Guest_2.
                    string chosenName = "Guest_" + (counter + 1);

                    MiscData newMiscData = new MiscData();
                    newMiscData._id = "UsersCounter";
                    newMiscData.value = counter + 1;

                    SSingleton<MLabCalls>.I.UpdateDocument(MLabCalls.Collection.SKMiscData, "UsersCounter", JsonWrapper.SerializeObject(newMiscData), null, null, false);

                    profile = new MLabProfile();

                    profile._id = NetworkManager.I.PlayFabId;
                    profile.facebookID = string.Empty;
                    profile.playerName = chosenName;
                    profile.avatarURL = string.Empty;
                    profile.tournamentUnlockTime = DateTime.MinValue.ToString();
                    profile.practiceUnlockTime = DateTime.MinValue.ToString();
                    profile.hintsCount = PlayfabTitleData.Settings.MaxHintsCount;
                    profile.freeMagicCount = 10;
                    profile.paidMagicCount = 0;
                    profile.freeTournamentUnlocks = 10;
                    profile.autoFlyToSuitEnabled = true;
                    profile.__badge = 0;
                    profile.tutorialState = "BaseRules";
                    profile.wtProgress = new WTProgress();

                    profile.activeQuests = new ActiveQuestsContainer();
                    profile.questsWindowWasOpened = false;

                    SaveCurrentPlayerProfile(profile, delegate
                    {
                        callback.Call(profile);
                    }, fail);
                });
            }
            else
            {
                callback.Call(profile);
            }
        }, fail);
    }

    /// <summary>
    /// Shape of a document in SKMiscData: an _id key and an integer value, as used for the users
    /// counter.
    /// </summary>
    [System.Serializable]
    public class MiscData
    {
        public string _id;
        public int value;
    }

    /// <summary>
    /// Reads the UsersCounter document; any error yields 1 instead of failing.
    /// </summary>
    private void GetUsersCounter(Action<int> callback)
    {
        SSingleton<MLabCalls>.I.GetDocument(MLabCalls.Collection.SKMiscData, "UsersCounter", delegate (string str)
        {
            MiscData rez = SKJson.FromJson<MiscData>(str);
            callback.Call(rez.value);
        },
        delegate (string error)
        {
            callback.Call(1);
        });
    }

    #endregion

    #region Opponent

    /// <summary>
    /// Get random opponent data, mostly used for tournament.
    /// </summary>
    public void GetOpponent(int neededPlayersCount, Action<List<MLabProfile>> callback, Action fail)
    {
        // On success, delivers neededPlayersCount profiles: real users first, then generated ones
        // if too few are available.
        GetCurrentPlayerProfile(delegate (MLabProfile profile)
        {
            int badge = 0;

            if (profile != null)
            {
                badge = profile.__badge;
            }

            // One SKUsers query sorted ascending by gamesCount and projected to name, avatar and
            // tournaments won; MongoDB projections still return _id, which the filters below
            // compare.
            string query = string.Empty;

            query += "&s={\"gamesCount\": 1}";
            query += "&f={\"playerName\": 1, \"avatarURL\": 1, \"tournamentsWonCount\": 1}";

            SSingleton<MLabCalls>.I.GetDocuments(MLabCalls.Collection.SKUsers, 0, 200, query, delegate (string str)
            {
                var rez = MLabContainer<MLabProfile>.FromString(str);

                List<MLabProfile> players = rez.c;

                CloudScriptSessionUserInfo.GetLastPlayedPlayersIds(delegate (List<string> LastPlayedPlayersIds)
                {
                    List<MLabProfile> playersAvailableToChoose = new List<MLabProfile>(players);
                    // Excludes recently played users and the player; if that leaves too few, only
                    // the player is excluded.
                    playersAvailableToChoose.RemoveAll(a => LastPlayedPlayersIds.IndexOf(a._id) != -1 || a._id == NetworkManager.I.PlayFabId);


                    if (playersAvailableToChoose.Count < neededPlayersCount)
                    {
                        //Added because player can lose several times in a row.
                        playersAvailableToChoose = new List<MLabProfile>(players);
                        playersAvailableToChoose.RemoveAll(a => a._id == NetworkManager.I.PlayFabId);
                    }

                    List<MLabProfile> newPlayers = new List<MLabProfile>();

                    // Draws random users without repeats, appending each pick to the capped
                    // recent-players list, until enough are chosen or the candidates run out.
                    while (newPlayers.Count < neededPlayersCount && playersAvailableToChoose.Count > 0)
                    {
                        int randi = UnityEngine.Random.Range(0, playersAvailableToChoose.Count);

                        MLabProfile player = playersAvailableToChoose[randi];
                        newPlayers.Add(player);
                        playersAvailableToChoose.Remove(player);

                        while (LastPlayedPlayersIds.Count >= PlayfabTitleData.Settings.MaxLastPlayedExcludedPlayers)
                        {
                            LastPlayedPlayersIds.RemoveAt(0);
                        }

                        LastPlayedPlayersIds.Add(player._id);
                    };


                    CloudScriptSessionUserInfo.SetLastPlayedPlayersIds(LastPlayedPlayersIds);

                    while (newPlayers.Count < neededPlayersCount)
                    {
                        MLabProfile newPlayer = new MLabProfile();
                        // Any shortfall is filled with made-up players named Player_ plus a number
                        // from 10000 to 99998, since the int overload of Random.Range excludes its
                        // upper bound; they copy the player's own tournaments won count, or 0 when
                        // there is no profile.
                        newPlayer.playerName = "Player_" + UnityEngine.Random.Range(10000, 99999);
                        newPlayer.avatarURL = string.Empty;

                        if (profile != null)
                        {
                            newPlayer.tournamentsWonCount = profile.tournamentsWonCount;
                        }
                        else
                        {
                            newPlayer.tournamentsWonCount = 0;
                        }

                        newPlayers.Add(newPlayer);
                    }

                    callback.Invoke(newPlayers);
                }, delegate
                {
                    // A failure to read the recent list or the users query sends null through
                    // callback; only a failed profile read calls fail.
                    callback.Call((List<MLabProfile>)null);
                });
            }, delegate (string error)
            {
                callback.Call((List<MLabProfile>)null);
            });
        }, fail);
    }

    #endregion
}
