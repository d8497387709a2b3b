/// <summary>
/// Holds five fixed milestones, each a points threshold and a magic reward, with points rising from
/// 500 to 8000 and rewards from 1 to 10.
/// </summary>
public static class WeeklyContest
{
    public class Milestone
    {
        public int pointsToReach;
        public int magicReward;

        public Milestone(int pointsToReach, int magicReward)
        {
            this.pointsToReach = pointsToReach;
            this.magicReward = magicReward;
        }
    }

    public static readonly Milestone[] milestones =
    {
        new Milestone(500, 1),
        new Milestone(1500, 2),
        new Milestone(3000, 3),
        new Milestone(5000, 5),
        new Milestone(8000, 10)
    };
}
