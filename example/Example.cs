// The start: plays the engine's part (Unity is not here) for every job of the scripts, and prints
// ServerController's list after each step.
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public static class Example
{
    /// <summary>
    /// Builds a networked plane whose isServer picks which copy a stub delivery reaches, so two
    /// planes may share a netId, as the host's server and client copies share 1; each of the five
    /// parts gets a PlaneCollisionController that starts attached.
    /// </summary>
    static GameObject Plane(string name, uint netId, bool isServer, string tag)
    {
        var plane = new GameObject(name) { tag = tag };
        var identity = plane.AddComponent<NetworkIdentity>();
        identity.netId = new NetworkInstanceId(netId);
        identity.isServer = isServer;
        var pC = plane.AddComponent<PlaneController>();
        pC.eL = Part("eL");
        pC.body = Part("body");
        pC.propellorTR = Part("propellorTR");
        pC.wing = Part("wing");
        pC.rudder = Part("rudder");
        return plane;
    }

    static Transform Part(string name)
    {
        var part = new GameObject(name);
        part.AddComponent<PlaneCollisionController>();
        return part.transform;
    }

    static void Print(string step, ServerController serverController)
    {
        System.Console.WriteLine("== " + step);
        foreach (var p in serverController._syncPlayerStats)
        {
            System.Console.WriteLine("   player " + p.playerID + ": alive " + p.isAlive + ", elevator " + p.eA + ", body " + p.bA
                + ", propellor " + p.pA + ", wing " + p.wA + ", rudder " + p.rA);
        }
    }

    public static void Main()
    {
        // Both flags are on, as on a host; later steps turn each one off to trigger the guards.
        NetworkServer.active = true;
        NetworkClient.active = true;

        var host = Plane("Host plane", 1, true, "Player");
        var server = host.AddComponent<ServerController>();
        Plane("Remote plane", 2, true, "NonLocalPlayer");
        // Tagged like a remote plane but with no NetworkIdentity or PlaneController, and on layer
        // 11.
        new GameObject("Layer 11 object") { tag = "NonLocalPlayer", layer = 11 };
        // SendMessage plays the engine: it calls Start on every component of the host that has
        // one, ServerController included.
        host.SendMessage("Start");
        Print("Start on the host's plane", server);

        var late = Plane("Late plane", 3, true, "NonLocalPlayer");
        // The late plane's wing is detached, and the plane exists only after Start, so only Update
        // can find it; the second Update repeats the check with the plane already listed.
        late.GetComponent<PlaneController>().wing.GetComponent<PlaneCollisionController>().isAttached = false;
        host.SendMessage("Update");
        host.SendMessage("Update");
        Print("Update twice with a late plane", server);

        var stats = server._syncPlayerStats.First(x => x.playerID.Value == 2);
        stats.pA = false;
        server.UpdatePlayerSettings(stats);
        Print("UpdatePlayerSettings for player 2, its propellor lost", server);

        // Same netId 1 as the host but isServer false, so commands from it reach the host's copy
        // and list changes reach it; it starts from the server's initial-state serialization.
        var client = Plane("Host plane (client copy)", 1, false, "Player").AddComponent<ServerController>();
        var writer = new NetworkWriter();
        server.OnSerialize(writer, true);
        client.OnDeserialize(new NetworkReader(writer.ToArray()), true);
        Print("Client copy after the initial state", client);
        // Not in the snapshot just taken.
        Plane("Plane joining before the client copy starts", 4, true, "NonLocalPlayer");
        client.gameObject.SendMessage("Start");
        client.gameObject.SendMessage("Update");
        Print("Server copy after Start and Update on the client copy", server);
        Print("Client copy", client);

        // First with the server inactive, then with the client inactive; the stub's Debug.LogError
        // writes any such errors to standard error.
        NetworkServer.active = false;
        client.UpdatePlayerSettings(stats);
        NetworkServer.active = true;
        NetworkClient.active = false;
        client.UpdatePlayerSettings(stats);
        Plane("Plane joining while no client runs", 5, true, "NonLocalPlayer");
        host.SendMessage("Update");
        Print("Guards logged their errors; server copy", server);
        Print("Client copy, unchanged", client);
        NetworkClient.active = true;

        var spinner = new GameObject("Spinner");
        spinner.AddComponent<WaitingRotater>();
        // If each call turns -0.4 about z, as ScriptTests expects, this prints (0.0, 0.0, -20.0),
        // since the stub never wraps angles.
        for (int i = 0; i < 50; i++)
        {
            spinner.SendMessage("FixedUpdate");
        }
        System.Console.WriteLine("== Spinner after 50 FixedUpdates: " + spinner.transform.eulerAngles);

        var waitingRoom = new GameObject("Waiting room").AddComponent<WaitingRoomController>();
        // The stub's Application.Quit only raises quitting, so a quit from OnClosedClicked prints
        // this line and Main still returns.
        Application.quitting += () => System.Console.WriteLine("== The application quits");
        waitingRoom.OnClosedClicked();
    }
}
