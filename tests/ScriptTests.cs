/*
 * Checks the scripts under xUnit on the stub scene: each test starts with a server copy of netId 1
 * and both network flags on, builds planes through helpers that record every object, and Dispose
 * removes those objects from the scene. Client copies share netId 1 with isServer false and begin
 * from the server's initial-state serialization, so commands and list changes pass between the two
 * copies through the stub's in-process delivery. Two tests redirect Console output to read the
 * scripts' log and error lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// the tests share the stand-in's scene and flags
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ScriptTests : IDisposable
{
    List<GameObject> made = new List<GameObject>();
    ServerController server;

    public ScriptTests()
    {
        NetworkServer.active = true;
        NetworkClient.active = true;
        server = Plane(1, true, "Untagged").AddComponent<ServerController>();
    }

    public void Dispose()
    {
        // Without this the static scene list would keep earlier tests' planes, and later calls to
        // Start would find them.
        made.ForEach(UnityEngine.Object.Destroy);
    }

    GameObject Make(string name)
    {
        var go = new GameObject(name);
        made.Add(go);
        return go;
    }

    GameObject Plane(uint netId, bool isServer, string tag, bool wingAttached = true)
    {
        var plane = Make("plane " + netId);
        plane.tag = tag;
        var identity = plane.AddComponent<NetworkIdentity>();
        identity.netId = new NetworkInstanceId(netId);
        identity.isServer = isServer;
        var pC = plane.AddComponent<PlaneController>();
        pC.eL = Part();
        pC.body = Part();
        pC.propellorTR = Part();
        pC.wing = Part();
        pC.rudder = Part();
        pC.wing.GetComponent<PlaneCollisionController>().isAttached = wingAttached;
        return plane;
    }

    Transform Part()
    {
        var part = Make("part");
        part.AddComponent<PlaneCollisionController>();
        return part.transform;
    }

    /// <summary>
    /// Builds a client copy of netId 1 and loads the server's list as it stands now, through an
    /// initial-state OnSerialize and OnDeserialize round trip.
    /// </summary>
    ServerController ClientCopy()
    {
        var client = Plane(1, false, "Untagged").AddComponent<ServerController>();
        var writer = new NetworkWriter();
        server.OnSerialize(writer, true);
        client.OnDeserialize(new NetworkReader(writer.ToArray()), true);
        return client;
    }

    static uint[] Ids(ServerController serverController)
    {
        return serverController._syncPlayerStats.Select(x => x.playerID.Value).ToArray();
    }

    static ServerController.PlayerStatList Stats(uint id)
    {
        return new ServerController.PlayerStatList { playerID = new NetworkInstanceId(id), isAlive = true, wA = true };
    }

    [Fact]
    public void StartOnServerListsOwnAndNonLocalPlanesButNotLayer11()
    {
        Plane(2, true, "NonLocalPlayer", false);
        Plane(3, true, "NonLocalPlayer").layer = 11;
        var log = new StringWriter();
        Console.SetOut(log);
        server.gameObject.SendMessage("Start");
        // Expected order: the non-local plane 2 before the server's own plane 1, with plane 3 on
        // layer 11 left out.
        Assert.Equal(new uint[] { 2, 1 }, Ids(server));
        Assert.False(server._syncPlayerStats.GetItem(0).wA);
        Assert.True(server._syncPlayerStats.GetItem(1).wA);
        // The second add's index is Count - 1 = 2 - 1 = 1 in SendMsg, which passes it to the
        // list's Callback.
        Assert.Contains("List changed: OP_ADD at 1", log.ToString());
    }

    [Fact]
    public void UpdateOnServerAddsLatePlaneOnce()
    {
        server.gameObject.SendMessage("Start");
        // Created after Start, so only Update can pick it up; the second Update must not add it
        // again.
        Plane(2, true, "NonLocalPlayer");
        server.gameObject.SendMessage("Update");
        server.gameObject.SendMessage("Update");
        Assert.Equal(new uint[] { 1, 2 }, Ids(server));
    }

    [Fact]
    public void UpdatePlayerSettingsOnServerReplacesEntryOrAddsNewPlayer()
    {
        server.gameObject.SendMessage("Start");
        // Stats(1) should replace the existing entry for player 1 in place, while Stats(5) has no
        // entry and is appended.
        server.UpdatePlayerSettings(Stats(1));
        server.UpdatePlayerSettings(Stats(5));
        Assert.Equal(new[] { Stats(1), Stats(5) }, server._syncPlayerStats);
    }

    [Fact]
    public void ClientStartAndUpdateReachServerThroughCommands()
    {
        server.gameObject.SendMessage("Start");
        Plane(2, true, "NonLocalPlayer");
        var client = ClientCopy();
        client.gameObject.SendMessage("Start");
        // Made after the client's Start, so only the client's Update can report it; its wing is
        // detached but its rudder attached, hence wA false and rA true.
        Plane(4, true, "NonLocalPlayer", false);
        client.gameObject.SendMessage("Update");
        client.gameObject.SendMessage("Update");
        Assert.Equal(new uint[] { 1, 2, 4 }, Ids(server));
        Assert.False(server._syncPlayerStats.GetItem(2).wA);
        Assert.True(server._syncPlayerStats.GetItem(2).rA);
        // List changes on the server copy are delivered back to the isServer false copy, so both
        // lists must match.
        Assert.Equal(server._syncPlayerStats, client._syncPlayerStats);
    }

    [Fact]
    public void UpdatePlayerSettingsOnClientChangesServerEntryAndComesBack()
    {
        server.gameObject.SendMessage("Start");
        var client = ClientCopy();
        // A command from the client copy: the server's entry for player 1 is replaced, and the
        // change comes back to the client.
        client.UpdatePlayerSettings(Stats(1));
        Assert.Equal(new[] { Stats(1) }, server._syncPlayerStats);
        Assert.Equal(new[] { Stats(1) }, client._syncPlayerStats);
    }

    [Fact]
    public void DirtyUpdateCarriesTheList()
    {
        server.gameObject.SendMessage("Start");
        // With dirty bit 1 set, the non-initial OnSerialize is expected to return true and carry
        // the list, which a fresh client copy then rebuilds.
        server.SetDirtyBit(1);
        var writer = new NetworkWriter();
        Assert.True(server.OnSerialize(writer, false));
        var client = Plane(1, false, "Untagged").AddComponent<ServerController>();
        client.OnDeserialize(new NetworkReader(writer.ToArray()), false);
        Assert.Equal(server._syncPlayerStats, client._syncPlayerStats);
    }

    [Fact]
    public void GuardsLogErrorAndChangeNothing()
    {
        var errors = new StringWriter();
        Console.SetError(errors);
        var client = ClientCopy();
        NetworkServer.active = false;
        client.UpdatePlayerSettings(Stats(1));
        NetworkServer.active = true;
        NetworkClient.active = false;
        client.UpdatePlayerSettings(Stats(1));
        Assert.Empty(server._syncPlayerStats);
        server.gameObject.SendMessage("Start");
        Assert.Equal(new uint[] { 1 }, Ids(server));
        // NetworkClient.active is still false when Start adds entry 1, so the client copy must
        // stay empty and the third message is expected.
        Assert.Empty(client._syncPlayerStats);
        Assert.Contains("Command CmdUpdatePlayerSettings called on client.", errors.ToString());
        Assert.Contains("Command function CmdUpdatePlayerSettings called on server.", errors.ToString());
        Assert.Contains("SyncList _syncPlayerStats called on server.", errors.ToString());
    }

    [Fact]
    public void WaitingRotaterTurnsByMinusPoint4AboutZ()
    {
        var spinner = Make("spinner");
        spinner.AddComponent<WaitingRotater>();
        spinner.SendMessage("FixedUpdate");
        spinner.SendMessage("FixedUpdate");
        // Two steps of -0.4 give -0.8, compared to four decimals; the stub keeps the negative
        // angle without wrapping.
        Assert.Equal(-0.8f, spinner.transform.eulerAngles.z, 4);
    }

    [Fact]
    public void OnClosedClickedQuits()
    {
        bool quit = false;
        Action onQuit = () => quit = true;
        Application.quitting += onQuit;
        Make("waiting room").AddComponent<WaitingRoomController>().OnClosedClicked();
        // Unsubscribed afterwards because quitting is a static event that outlives this test.
        Application.quitting -= onQuit;
        Assert.True(quit);
    }
}
