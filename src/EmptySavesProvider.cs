/*
 * Saves provider that overrides nothing and keeps all base SavesProvider behaviour.
 */
using UnityEngine;

public class EmptySavesProvider : SavesProvider
{
}
