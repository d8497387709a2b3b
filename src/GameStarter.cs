/*
 * Declares GameStarter, a class with no members.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Pun.UtilityScripts;
using UnityEngine;

public class GameStarter
{
    
}
