/*
 * Keeps a networked list of per-plane status entries, one per network id, each holding an alive
 * flag and the attachment flags of five plane parts, and fills it as planes appear. On the server,
 * entries go straight into the synchronized list. On a client, the same data is packed into a
 * command message that the server unpacks and applies, skipping ids already present. Clients
 * receive the list through OnSerialize and OnDeserialize for full or dirty-bit updates, and
 * through the registered sync-list handler for single changes. The static constructor sets the
 * message ids that each instance's Awake uses to bind the list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public partial class ServerController : NetworkBehaviour
{
    /// <summary>
    /// Client-side entry point for single list changes: applies the change read from the message to
    /// the local copy of the list on the instance the message was routed to.
    /// </summary>
    protected static void InvokeSyncList_syncPlayerStats(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("SyncList _syncPlayerStats called on server.");
            return;
        }
        ((ServerController)obj)._syncPlayerStats.HandleMsg(reader);
    }

    /// <summary>
    /// Server-side entry point for CmdAddPlayer messages. It reads the arguments in exactly the
    /// order CallCmdAddPlayer writes them (list, id, then six flags), so the two must change
    /// together.
    /// </summary>
    protected static void InvokeCmdCmdAddPlayer(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdAddPlayer called on client.");
            return;
        }
        ((ServerController)obj).CmdAddPlayer(Unity.GeneratedNetworkCode._ReadSyncListPlayerStatList_ServerController(reader), reader.ReadNetworkId(), reader.ReadBoolean(), reader.ReadBoolean(), reader.ReadBoolean(), reader.ReadBoolean(), reader.ReadBoolean(), reader.ReadBoolean());
    }

    /// <summary>
    /// Server-side counterpart of CallCmdUpdatePlayerSettings; the single entry is read with the
    /// same field layout it was written with.
    /// </summary>
    protected static void InvokeCmdCmdUpdatePlayerSettings(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdUpdatePlayerSettings called on client.");
            return;
        }
        ((ServerController)obj).CmdUpdatePlayerSettings(Unity.GeneratedNetworkCode._ReadPlayerStatList_ServerController(reader));
    }

    /// <summary>
    /// Sends an add request to the server. On a host the command runs in place with no message. On
    /// a pure client the arguments are written after a header, the command id and this object's net
    /// id, then sent on channel 0.
    /// </summary>
    public void CallCmdAddPlayer(SyncListPlayerStatList sL, NetworkInstanceId idIn, bool aliveIn, bool eAIN, bool bAIN, bool pAIN, bool wAIN, bool rAIN)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdAddPlayer called on server.");
            return;
        }
        if (isServer)
        {
            CmdAddPlayer(sL, idIn, aliveIn, eAIN, bAIN, pAIN, wAIN, rAIN);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdAddPlayer);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        
        // The whole current list travels with each request, ahead of the single entry's fields.
        Unity.GeneratedNetworkCode._WriteStructSyncListPlayerStatList_ServerController(networkWriter, sL);
        networkWriter.Write(idIn);
        networkWriter.Write(aliveIn);
        networkWriter.Write(eAIN);
        networkWriter.Write(bAIN);
        networkWriter.Write(pAIN);
        networkWriter.Write(wAIN);
        networkWriter.Write(rAIN);
        SendCommandInternal(networkWriter, 0, "CmdAddPlayer");
    }

    /// <summary>
    /// Same routing as CallCmdAddPlayer, but the message carries one entry instead of a list plus
    /// separate fields.
    /// </summary>
    public void CallCmdUpdatePlayerSettings(PlayerStatList pSL)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdUpdatePlayerSettings called on server.");
            return;
        }
        if (isServer)
        {
            CmdUpdatePlayerSettings(pSL);
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdUpdatePlayerSettings);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        Unity.GeneratedNetworkCode._WritePlayerStatList_ServerController(networkWriter, pSL);
        SendCommandInternal(networkWriter, 0, "CmdUpdatePlayerSettings");
    }

    /// <summary>
    /// Assigns the message ids and registers a handler under each. Each id here must equal the one
    /// the matching Call method writes, so that incoming messages reach these handlers.
    /// </summary>
    static ServerController()
    {
        kCmdCmdAddPlayer = -1381213181;
        RegisterCommandDelegate(typeof(ServerController), kCmdCmdAddPlayer, InvokeCmdCmdAddPlayer);
        kCmdCmdUpdatePlayerSettings = -1066839156;
        RegisterCommandDelegate(typeof(ServerController), kCmdCmdUpdatePlayerSettings, InvokeCmdCmdUpdatePlayerSettings);
        kList_syncPlayerStats = 944684997;
        RegisterSyncListDelegate(typeof(ServerController), kList_syncPlayerStats, InvokeSyncList_syncPlayerStats);
        NetworkCRC.RegisterBehaviour("ServerController", 0);
    }

    /// <summary>
    /// Copy of the sibling PlaneController's net id, taken once in Start.
    /// </summary>
    public NetworkInstanceId thisNetID;
    /// <summary>
    /// Held by the server and mirrored on clients; the add paths check entries by playerID before
    /// appending.
    /// </summary>
    public SyncListPlayerStatList _syncPlayerStats = new SyncListPlayerStatList();
    public PlaneController planeController;

    void OnListChanged(SyncListPlayerStatList.Operation op, int index)
    {
        Debug.Log("List changed: " + op + " at " + index);
    }

    void Start()
    {
        // With this callback set, every change to this instance's list logs its operation and
        // index through OnListChanged.
        _syncPlayerStats.Callback = OnListChanged;

        //get the planecontroller on same gameobject this is on
        planeController = gameObject.GetComponent<PlaneController>();

        thisNetID = planeController.netId;

        // Candidates are all objects tagged NonLocalPlayer plus this object itself; objects on
        // layer 11 are skipped in both branches.
        List<GameObject> list = new List<GameObject>(GameObject.FindGameObjectsWithTag("NonLocalPlayer"));
        list.Add(gameObject);

        foreach (var player in list.ToArray())
        {

            // Unlike CmdAddPlayer, this direct append on the server does not check for an existing
            // entry with the same id.
            if (isServer && player.layer != 11)
            {

                Debug.Log("Adding1 " + player.name);


                var pC = player.GetComponent<PlaneController>();

                // Each entry starts with isAlive false; the five flags are the isAttached values
                // of the PlaneCollisionController on the eL, body, propellorTR, wing and rudder
                // objects.
                AddPlayer(_syncPlayerStats, pC.netId, false,
                pC.eL.gameObject.GetComponent<PlaneCollisionController>().isAttached,
                pC.body.gameObject.GetComponent<PlaneCollisionController>().isAttached,
                pC.propellorTR.gameObject.GetComponent<PlaneCollisionController>().isAttached,
                pC.wing.gameObject.GetComponent<PlaneCollisionController>().isAttached,
                pC.rudder.gameObject.GetComponent<PlaneCollisionController>().isAttached
                );


            }
            else
            {
                if (player.layer != 11)
                {
                    var pC = player.GetComponent<PlaneController>();

                    Debug.Log("Adding2 " + player.name);

                    // On a host isServer is true, so this branch runs only on pure clients, where
                    // the request reaches the server as a command.
                    CallCmdAddPlayer(_syncPlayerStats, pC.netId, false,
                    pC.eL.gameObject.GetComponent<PlaneCollisionController>().isAttached,
                    pC.body.gameObject.GetComponent<PlaneCollisionController>().isAttached,
                    pC.propellorTR.gameObject.GetComponent<PlaneCollisionController>().isAttached,
                    pC.wing.gameObject.GetComponent<PlaneCollisionController>().isAttached,
                    pC.rudder.gameObject.GetComponent<PlaneCollisionController>().isAttached
                    );
                }
            }

        }



    }

    /// <summary>
    /// Checks every frame for tagged planes that have no entry yet, so planes that appear after
    /// Start still get one.
    /// </summary>
    void Update()
    {

        //find all the tagged objects

        List<GameObject> list = new List<GameObject>(GameObject.FindGameObjectsWithTag("NonLocalPlayer"));

        foreach (var player in list.ToArray())
        {
            var pC = player.GetComponent<PlaneController>();
            // On a client this check reads the local synced copy, so the command can be sent again
            // on each frame until the server's addition arrives; CmdAddPlayer drops the repeats.
            if (player.layer != 11 && _syncPlayerStats.ToList().Any(x => x.playerID == pC.netId) == false)
            {



                if (isServer)
                {
                    Debug.Log("Adding3 " + player.name);

                    AddPlayer(_syncPlayerStats, pC.netId, false,
                    pC.eL.gameObject.GetComponent<PlaneCollisionController>().isAttached,
                    pC.body.gameObject.GetComponent<PlaneCollisionController>().isAttached,
                    pC.propellorTR.gameObject.GetComponent<PlaneCollisionController>().isAttached,
                    pC.wing.gameObject.GetComponent<PlaneCollisionController>().isAttached,
                    pC.rudder.gameObject.GetComponent<PlaneCollisionController>().isAttached
                    );
                }
                else
                {
                    Debug.Log("Adding4 " + player.name);


                    CallCmdAddPlayer(_syncPlayerStats, pC.netId, false,
                    pC.eL.gameObject.GetComponent<PlaneCollisionController>().isAttached,
                    pC.body.gameObject.GetComponent<PlaneCollisionController>().isAttached,
                    pC.propellorTR.gameObject.GetComponent<PlaneCollisionController>().isAttached,
                    pC.wing.gameObject.GetComponent<PlaneCollisionController>().isAttached,
                    pC.rudder.gameObject.GetComponent<PlaneCollisionController>().isAttached
                    );
                }


            }

        }


    }
    /// <summary>
    /// One entry per plane. Values are written and read by position, so the field order must match
    /// SerializeItem, DeserializeItem and the read and write helpers in GeneratedNetworkCode.
    /// </summary>
    public struct PlayerStatList
    {
        public NetworkInstanceId playerID;
        public bool isAlive;
        public bool eA;
        public bool bA;
        public bool pA;
        public bool wA;
        public bool rA;
    }

    /// <summary>
    /// Runs on the server and ignores requests whose id already has an entry, so repeated client
    /// sends add at most one entry per id.
    /// </summary>
    [Command]
    void CmdAddPlayer(SyncListPlayerStatList sL, NetworkInstanceId idIn, bool aliveIn, bool eAIN, bool bAIN, bool pAIN, bool wAIN, bool rAIN)
    {
        if (_syncPlayerStats.ToList().Any(x => x.playerID == idIn) == false)
        {
            AddPlayer(_syncPlayerStats, idIn, aliveIn, eAIN, bAIN, pAIN, wAIN, rAIN);
        }

    }
    /// <summary>
    /// Builds an entry from the arguments and appends it to the given list without checking for
    /// duplicates; callers check first where they need to.
    /// </summary>
    void AddPlayer(SyncListPlayerStatList sL, NetworkInstanceId idIn, bool aliveIn, bool eAIN, bool bAIN, bool pAIN, bool wAIN, bool rAIN)
    {
        PlayerStatList pSL = new PlayerStatList
        {
            playerID = idIn,


            isAlive = aliveIn,
            eA = eAIN,
            bA = bAIN,
            pA = pAIN,
            wA = wAIN,
            rA = rAIN
        };

        Debug.Log(idIn);
        sL.Add(pSL);
    }
    /// <summary>
    /// Replaces the entry that has the same playerID by removing the old one and appending the new
    /// one, so an updated entry moves to the end of the list.
    /// </summary>
    [Command]
    void CmdUpdatePlayerSettings(PlayerStatList pSL)
    {
        try
        {
            // With no match, Find yields a default entry whose lookup typically gives no valid
            // position. The empty catch absorbs the resulting exception, so the new entry is still
            // appended.
            var index = _syncPlayerStats.IndexOf(_syncPlayerStats.ToList().Find(x => x.playerID == pSL.playerID));
            _syncPlayerStats.RemoveAt(index);
        }
        catch { }

        _syncPlayerStats.Add(pSL);


    }


    /// <summary>
    /// Public entry for other scripts; it goes through the command path so the change is applied on
    /// the server.
    /// </summary>
    public void UpdatePlayerSettings(PlayerStatList _pSL)
    {


        CallCmdUpdatePlayerSettings(_pSL);
    }

    /// <summary>
    /// Turns one entry into bytes and back for the sync list; both methods must handle the same
    /// fields in the same order.
    /// </summary>
    public class SyncListPlayerStatList : SyncListStruct<PlayerStatList>
    {
        public override void SerializeItem(NetworkWriter writer, PlayerStatList item) 
        {
            writer.Write(item.playerID);
            writer.Write(item.isAlive);
            writer.Write(item.eA);
            writer.Write(item.bA);
            writer.Write(item.pA);
            writer.Write(item.wA);
            writer.Write(item.rA);
        }
        public override PlayerStatList DeserializeItem(NetworkReader reader) 
        {
            return new PlayerStatList
            {
                playerID = reader.ReadNetworkId(),
                isAlive = reader.ReadBoolean(),
                eA = reader.ReadBoolean(),
                bA = reader.ReadBoolean(),
                pA = reader.ReadBoolean(),
                wA = reader.ReadBoolean(),
                rA = reader.ReadBoolean(),
            };
        }
    };
    void UNetVersion()
    {
    }
    static int kList_syncPlayerStats;
    static int kCmdCmdAddPlayer;
    static int kCmdCmdUpdatePlayerSettings;

    /// <summary>
    /// Binds the list to this behaviour under its registered id, which the static constructor has
    /// set before any instance wakes.
    /// </summary>
    void Awake()
    {
        _syncPlayerStats.InitializeBehaviour(this, kList_syncPlayerStats);
    }

    /// <summary>
    /// With forceAll, the full list is written with no dirty mask, matching OnDeserialize's
    /// initial-state read. Otherwise the mask is written once, followed by the list only when bit 0
    /// is set. The return value tells whether list data was written.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        if (forceAll)
        {
            Unity.GeneratedNetworkCode._WriteStructSyncListPlayerStatList_ServerController(writer, _syncPlayerStats);
            return true;
        }
        bool wroteSyncVar = false;
        if ((syncVarDirtyBits & 1u) != 0u)
        {
            if (!wroteSyncVar)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                wroteSyncVar = true;
            }
            Unity.GeneratedNetworkCode._WriteStructSyncListPlayerStatList_ServerController(writer, _syncPlayerStats);
        }
        if (!wroteSyncVar)
        {
            writer.WritePackedUInt32(syncVarDirtyBits);
        }
        return wroteSyncVar;
    }

    /// <summary>
    /// Mirrors OnSerialize: an initial-state read takes the list directly, and a later read takes
    /// the mask first and replaces the list only if bit 0 is set.
    /// </summary>
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            Unity.GeneratedNetworkCode._ReadStructSyncListPlayerStatList_ServerController(reader, _syncPlayerStats);
            return;
        }
        int dirty = (int)reader.ReadPackedUInt32();
        if ((dirty & 1) != 0)
        {
            Unity.GeneratedNetworkCode._ReadStructSyncListPlayerStatList_ServerController(reader, _syncPlayerStats);
        }
    }

    public override void PreStartClient()
    {
    }
}
