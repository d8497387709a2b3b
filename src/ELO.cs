using UnityEngine;

public static class ELO
{
    // 100 rating points a tier, 1000 (the starting rating) in the middle of the tiers 0..14
    public static int RatingToTier(int rating)
    {
        return Mathf.Clamp((rating - 300) / 100, 0, 14);
    }
}
