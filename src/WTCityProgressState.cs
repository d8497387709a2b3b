/*
 * Bit flags of a city's progress; Locked is 0, no flag set.
 */
using System;

[Flags]
public enum WTCityProgressState
{
    Locked = 0,
    Opened = 1,
    Passed = 2,
    Star1 = 4,
    Star2 = 8,
    Star3 = 16
}
