/// <summary>
/// Identifiers for the game's sound clips, such as card moves, points, the countdown, wins and
/// losses.
/// </summary>
public enum AudioClipName
{
    cards_avatar_moving,
    cards_button_click01,
    cards_card_put,
    cards_card_take,
    cards_cards_prevent,
    cards_cards_prevent_short,
    cards_cowntdown,
    cards_lose_game,
    cards_magic01,
    cards_players_list_appear,
    cards_points_player,
    cards_points_rival,
    cards_win_game,
    cards_win_tournament
}
