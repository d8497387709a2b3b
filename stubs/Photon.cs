// Stands in for Photon PUN (classic API) and its game server: no network, one local client; a second player joins or opens a room only when a test acts as one (PhotonStandIn).
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Pun.UtilityScripts;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public enum ReceiverGroup { Others = 0, All = 1, MasterClient = 2 }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers;
    }
}

namespace Photon.Pun
{
    public interface IPunCallbacks
    {
        void OnConnectedToMaster();
        void OnPhotonRandomJoinFailed(object[] codeAndMsg);
        void OnCreatedRoom();
        void OnJoinedRoom();
        void OnPhotonPlayerConnected(PhotonPlayer newPlayer);
    }
}

namespace Photon.Pun.UtilityScripts
{
    public static class PhotonStandIn
    {
        public const int OtherPlayerId = 2;
        public static readonly List<KeyValuePair<byte, object>> Sent = new List<KeyValuePair<byte, object>>();
        internal static Room OpenRoom;

        // The other client opens a room, as its master, for the player's JoinRandomRoom to find.
        public static void OpenRoomOfOther()
        {
            OpenRoom = new Room { Name = Guid.NewGuid().ToString(), PlayerCount = 1, MaxPlayers = 2, MasterClientId = OtherPlayerId };
        }

        public static void JoinOtherPlayer()
        {
            Room room = PhotonNetwork.room;
            if (room == null || room.PlayerCount >= room.MaxPlayers)
            {
                throw new InvalidOperationException("No open room to join");
            }
            room.PlayerCount++;
            var other = new PhotonPlayer(OtherPlayerId);
            PhotonNetwork.Callback(t => t.OnPhotonPlayerConnected(other));
        }

        public static void RaiseFromOther(byte eventCode, object content)
        {
            EngineLoop.Post(() =>
            {
                if (PhotonNetwork.room != null && PhotonNetwork.OnEventCall != null)
                {
                    PhotonNetwork.OnEventCall(eventCode, content, OtherPlayerId);
                }
            });
        }
    }
}

public class PhotonPlayer
{
    public readonly int ID;

    public PhotonPlayer(int id)
    {
        ID = id;
    }

    public bool IsMasterClient
    {
        get { return PhotonNetwork.room != null && PhotonNetwork.room.MasterClientId == ID; }
    }
}

public class RoomOptions
{
    public byte MaxPlayers;
}

public class Room
{
    public string Name;
    public int PlayerCount;
    public int MaxPlayers;
    public int MasterClientId;
}

public static class PhotonNetwork
{
    public delegate void EventCallback(byte eventCode, object content, int senderId);

    public static EventCallback OnEventCall;
    public static readonly PhotonPlayer player = new PhotonPlayer(1);
    public static bool connected { get; private set; }
    public static Room room { get; private set; }

    internal static void Callback(Action<IPunCallbacks> call)
    {
        EngineLoop.Post(() =>
        {
            foreach (var target in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().OfType<IPunCallbacks>())
            {
                call(target);
            }
        });
    }

    /// <summary>
    /// gameVersion is ignored and connecting succeeds at once.
    /// </summary>
    public static bool ConnectUsingSettings(string gameVersion)
    {
        connected = true;
        Callback(t => t.OnConnectedToMaster());
        return true;
    }

    public static bool JoinRandomRoom()
    {
        // The only room open to join is one the other client opened.
        room = PhotonStandIn.OpenRoom;
        PhotonStandIn.OpenRoom = null;
        if (room == null)
        {
            Callback(t => t.OnPhotonRandomJoinFailed(new object[] { (short)32760, "No match found" }));
        }
        else
        {
            room.PlayerCount++;
            Callback(t => t.OnJoinedRoom());
        }
        return connected;
    }

    /// <summary>
    /// Creating always succeeds, even with a name in use; nobody joins until
    /// PhotonStandIn.JoinOtherPlayer is called.
    /// </summary>
    public static bool CreateRoom(string roomName, RoomOptions roomOptions)
    {
        room = new Room { Name = roomName ?? Guid.NewGuid().ToString(), PlayerCount = 1, MaxPlayers = roomOptions.MaxPlayers, MasterClientId = player.ID };
        Callback(t => t.OnCreatedRoom());
        return connected;
    }

    /// <summary>
    /// Room and connection are dropped without any callback, while PUN reports a disconnect to its
    /// callbacks.
    /// </summary>
    public static void Disconnect()
    {
        room = null;
        connected = false;
    }

    /// <summary>
    /// sendReliable is ignored; the sender gets its own event back only with ReceiverGroup.All, and
    /// each event sent is recorded in PhotonStandIn.Sent.
    /// </summary>
    public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
    {
        if (room == null)
        {
            return false;
        }
        PhotonStandIn.Sent.Add(new KeyValuePair<byte, object>(eventCode, eventContent));
        if (options.Receivers == ReceiverGroup.All)
        {
            EngineLoop.Post(() => OnEventCall(eventCode, eventContent, player.ID));
        }
        return true;
    }
}
