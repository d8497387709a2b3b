/*
 * Picks a player's badge from the number of tournaments won, using a table of minimum counts.
 */
using System.Collections.Generic;

public static class BadgeProvider
{
    public class Badge
    {
        public BadgeType type;
        public int min;
    }

    /// <summary>
    /// Kept in ascending order of min, because ProvideBadge takes the last entry whose minimum is
    /// met.
    /// </summary>
    public static readonly List<Badge> badges = new List<Badge>
    {
        new Badge { type = BadgeType.None, min = 0 },
        new Badge { type = BadgeType.Rookie, min = 1 },
        new Badge { type = BadgeType.Amateur, min = 5 },
        new Badge { type = BadgeType.Pro, min = 15 },
        new Badge { type = BadgeType.Expert, min = 30 },
        new Badge { type = BadgeType.Master, min = 50 },
        new Badge { type = BadgeType.Legend, min = 100 }
    };

    public static BadgeType ProvideBadge(int tournamentsWon)
    {
        // For example, 20 wins meets the minimums 0, 1, 5 and 15 but not 30, so the answer is Pro;
        // a negative count matches no entry, and reading .type on the null result throws.
        return badges.FindLast(b => tournamentsWon >= b.min).type;
    }
}
