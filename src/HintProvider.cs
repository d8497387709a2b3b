/*
 * Keeps hints in a queue and hands them out in turn: ProvideHint dequeues the front hint and
 * enqueues it again at the back, so repeated calls cycle through every hint until ClearQueue
 * empties the queue, and an empty queue yields null.
 */
using System.Collections.Generic;
using UnityEngine;

public class HintProvider
{
    public bool isEmpty => hintQueue.Count == 0;

    Queue<HintModel> hintQueue = new Queue<HintModel>();

    public void ClearQueue()
    {
        hintQueue.Clear();
    }

    public void AddHints(Card card, List<Pile> suitablePiles)
    {
        suitablePiles.ForEach(p => AddHint(new HintModel(card, p)));
    }

    public void AddHints(List<HintModel> hints)
    {
        hints.ForEach(AddHint);
    }

    public void AddHint(Card card, Pile pile)
    {
        // A null pile adds no hint, while the list-based overloads add whatever they are given.
        if (pile != null)
        {
            AddHint(new HintModel(card, pile));
        }        
    }
    
    public void AddHint(HintModel hint)
    {
        hintQueue.Enqueue(hint);
    }

    public HintModel ProvideHint()
    {
        if (isEmpty)
        {
            return null;
        }
        else
        {
            var hint = hintQueue.Dequeue();

            AddHint(hint);

            return hint;
        }
    }        
}
