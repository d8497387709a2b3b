/*
 * Editor-creatable asset holding a string-keyed Sprite dictionary; the concrete nested subclass
 * lets Unity serialize the generic dictionary.
 */
using UnityEngine;
using System;


[CreateAssetMenu(fileName = "DeckSpritesProvider", menuName = "Custom/DeckSpritesProvider", order = 0)]
public class DeckSpritesProvider : ScriptableObject
{
    public CardSpritesDictionary cardsSprites;
    [Serializable]
    public class CardSpritesDictionary : SerializableDictionary<string, Sprite> { }
}
