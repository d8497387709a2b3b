using UnityEngine;

public static class ELOCounter
{
    const float K = 32f;

    // result: 1 the player won, -1 the player lost, 0 a draw
    public static ELOResult CountELO(int playerRating, int opponentRating, int result)
    {
        float expected = 1f / (1f + Mathf.Pow(10f, (opponentRating - playerRating) / 400f));
        float score = (result + 1) / 2f;
        return new ELOResult { rating = playerRating + Mathf.RoundToInt(K * (score - expected)) };
    }
}
