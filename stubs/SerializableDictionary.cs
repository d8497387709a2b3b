// Stands in for the Unity-serializable dictionaries (the game's own and RotaryHeart's asset): plain Dictionary subclasses.
using System.Collections.Generic;

public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
}

namespace RotaryHeart.Lib.SerializableDictionary
{
    public class SerializableDictionaryBase<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
