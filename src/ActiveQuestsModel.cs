/*
 * Serializable wrapper that keeps one container of active quests, set once by the constructor.
 */
using System;

[Serializable]
public class ActiveQuestsModel
{
    public ActiveQuestsContainer activeQuests;

    public ActiveQuestsModel(ActiveQuestsContainer activeQuests)
    {
        this.activeQuests = activeQuests;
    }
}
