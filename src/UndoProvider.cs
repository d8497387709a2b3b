/*
 * Keeps undo records on a stack, so ProvideUndo returns the most recent first and null once it is
 * empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UndoProvider
{
    Stack<UndoModel> undoStack = new Stack<UndoModel>();

    /// <summary>
    /// RegisterUndo and ClearUndo both call SaveUndo before changing the stack.
    /// </summary>
    public void RegisterUndo(UndoModel model)
    {
        SaveUndo();
        undoStack.Push(model);
    }

    public UndoModel ProvideUndo()
    {
        if (undoStack.Count == 0)
        {
            return null;
        }

        return undoStack.Pop();
    }

    public void ClearUndo()
    {
        SaveUndo();
        undoStack.Clear();
    }

    void SaveUndo()
    {
        var curSessionString = JsonUtility.ToJson(undoStack.ToList());
    }
}
