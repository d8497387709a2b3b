/*
 * Holds a serializable quest list and finds the first quest by id, by an active quest's target id,
 * or by type, time type and level. Every lookup returns null when the list is null or nothing
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class PlayfabTitleDataQuestsContainer
{
    public List<Quest> quests;

    public Quest GetQuest(string id)
    {
        if (quests == null)
            return null;

        return quests.FirstOrDefault(a => a.id == id);
    }

    public Quest GetQuest(ActiveQuest activeQuest)
    {
        if (quests == null || activeQuest == null)
            return null;

        return quests.FirstOrDefault(a => a.id == activeQuest.targetQuestId);
    }

    public Quest GetQuest(Quest.Type type, Quest.TimeType timeType, int level)
    {
        if (quests == null)
            return null;

        // A level of -1 matches any level, so (type, timeType, -1) returns the first quest of that
        // type and time type in list order.
        return quests.FirstOrDefault(a => (a.type == type && a.timeType == timeType && (level == -1 || a.level == level)));
    }
}
