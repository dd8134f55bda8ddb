// Stand-in for Unity's networking (UnityEngine.Networking) and its online match service: an
// in-memory matchmaker that keeps the matches created in this process, with their names, sizes,
// bets (carried as the match's Elo score) and players, and calls the lobby manager back as the
// service and the relay would. It is not a server; other players are simulated by the host.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Types
{
    public enum NetworkID : ulong { Invalid = ulong.MaxValue }
    public enum NodeID : ushort { Invalid = 0 }
}

namespace UnityEngine.Networking.Match
{
    public delegate void BasicResponseDelegate(bool success, string extendedInfo);
    public delegate void DataResponseDelegate<T>(bool success, string extendedInfo, T responseData);

    public class MatchInfo
    {
        public NetworkID networkId { get; internal set; }
        public NodeID nodeId { get; internal set; }
    }

    public class MatchInfoSnapshot
    {
        public NetworkID networkId { get; internal set; }
        public string name { get; internal set; }
        public int averageEloScore { get; internal set; }
        public int maxSize { get; internal set; }
        public int currentSize { get; internal set; }
    }

    public class NetworkMatch
    {
        internal sealed class Room
        {
            internal NetworkID id;
            internal string name;
            internal int elo;
            internal uint size;
            // Each player's lobby manager, or null for a player the host simulates.
            internal readonly Dictionary<NodeID, NetworkManager> players = new Dictionary<NodeID, NetworkManager>();
        }

        internal static readonly List<Room> rooms = new List<Room>();
        static ulong lastId;
        static ushort lastNode;
        readonly NetworkManager owner;

        /// <summary>A matchmaker for a player that the host simulates.</summary>
        public NetworkMatch() { }
        internal NetworkMatch(NetworkManager owner) { this.owner = owner; }

        public void CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, string publicClientAddress,
            string privateClientAddress, int eloScoreForMatch, int requestDomain, DataResponseDelegate<MatchInfo> callback)
        {
            Room room = new Room { id = (NetworkID)(++lastId), name = matchName, elo = eloScoreForMatch, size = matchSize };
            rooms.Add(room);
            callback(true, "", Enter(room));
        }

        public void ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, bool filterOutPrivateMatchesFromResults,
            int eloScoreTarget, int requestDomain, DataResponseDelegate<List<MatchInfoSnapshot>> callback) =>
            callback(true, "", rooms.Where(r => r.name.Contains(matchNameFilter)).Skip(startPageNumber * resultPageSize).Take(resultPageSize)
                .Select(r => new MatchInfoSnapshot { networkId = r.id, name = r.name, averageEloScore = r.elo, maxSize = (int)r.size, currentSize = r.players.Count })
                .ToList());

        /// <summary>On success the joining player hears first, then the players already in the match.</summary>
        public void JoinMatch(NetworkID netId, string matchPassword, string publicClientAddress, string privateClientAddress,
            int eloScoreForMatch, int requestDomain, DataResponseDelegate<MatchInfo> callback)
        {
            Room room = rooms.FirstOrDefault(r => r.id == netId);
            if (room == null || room.players.Count >= room.size)
            {
                callback(false, room == null ? "No such match" : "The match is full", null);
                return;
            }
            List<NetworkManager> present = room.players.Values.Where(m => m != null).ToList();
            callback(true, "", Enter(room));
            present.ForEach(m => m.OnServerConnect(new NetworkConnection()));
        }

        /// <summary>Takes the player out of the match; a match left empty is removed.</summary>
        public void DropConnection(NetworkID netId, NodeID dropNodeId, int requestDomain, BasicResponseDelegate callback)
        {
            Room room = rooms.FirstOrDefault(r => r.id == netId);
            bool dropped = room != null && room.players.Remove(dropNodeId);
            if (dropped && room.players.Count == 0)
                rooms.Remove(room);
            callback(dropped, dropped ? "" : "Not in that match");
        }

        internal static int PlayersIn(NetworkID netId) => rooms.FirstOrDefault(r => r.id == netId)?.players.Count ?? 0;

        MatchInfo Enter(Room room)
        {
            NodeID node = (NodeID)(++lastNode);
            room.players[node] = owner;
            return new MatchInfo { networkId = room.id, nodeId = node };
        }
    }
}

namespace UnityEngine.Networking
{
    public class NetworkConnection { }

    public class NetworkManager : MonoBehaviour
    {
        public NetworkMatch matchMaker;
        public MatchInfo matchInfo;
        public List<MatchInfoSnapshot> matches;
        /// <summary>Players in this manager's current match.</summary>
        public int numPlayers => matchInfo == null ? 0 : NetworkMatch.PlayersIn(matchInfo.networkId);

        public void StartMatchMaker() => matchMaker = new NetworkMatch(this);

        /// <summary>Hosting the new match: this player's own client connects to it.</summary>
        public virtual void OnMatchCreate(bool success, string extendedInfo, MatchInfo matchInfo)
        {
            if (success)
                Connect(matchInfo);
        }

        public virtual void OnMatchJoined(bool success, string extendedInfo, MatchInfo matchInfo)
        {
            if (success)
                Connect(matchInfo);
        }

        public virtual void OnMatchList(bool success, string extendedInfo, List<MatchInfoSnapshot> matchList) => matches = matchList;
        public virtual void OnDropConnection(bool success, string extendedInfo) => matchInfo = success ? null : matchInfo;
        public virtual void OnClientConnect(NetworkConnection conn) { }
        public virtual void OnServerConnect(NetworkConnection conn) { }

        void Connect(MatchInfo info)
        {
            matchInfo = info;
            OnClientConnect(new NetworkConnection());
        }
    }

    public class NetworkLobbyManager : NetworkManager
    {
        public override void OnClientConnect(NetworkConnection conn) => OnLobbyClientEnter();
        public override void OnServerConnect(NetworkConnection conn) => OnLobbyServerConnect(conn);
        public virtual void OnLobbyClientEnter() { }
        public virtual void OnLobbyServerConnect(NetworkConnection conn) { }
    }
}
