/*
 * Serializable holder for one WTProgress, set by its constructor.
 */
using System;

[Serializable]
public class WTProgressModel
{
    public WTProgress wtProgress;

    public WTProgressModel(WTProgress wtProgress)
    {
        this.wtProgress = wtProgress;
    }
}
