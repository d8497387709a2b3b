/*
 * Serializable GameObject list, and a dictionary of such lists per GameType.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ElementsList
{
    public List<GameObject> elements;
}

[Serializable]
public class ElementsByGameType : SerializableDictionary<GameType, ElementsList> {}
