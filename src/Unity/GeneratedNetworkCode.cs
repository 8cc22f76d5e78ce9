/*
 * Converts the status list and single status entries to and from network bytes. A list is a ushort
 * count followed by each entry's fields in declaration order; a single entry is the same fields
 * without a count.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Unity
{
public class GeneratedNetworkCode
{
    static public void _ReadStructSyncListPlayerStatList_ServerController(NetworkReader reader, ServerController.SyncListPlayerStatList instance)
    {
        // The target is cleared first, so after reading it holds exactly the received entries,
        // with any earlier local contents replaced.
        ushort count = reader.ReadUInt16();
        instance.Clear();
        for (ushort i = 0; i < count; ++i)
        {
            instance.AddInternal(instance.DeserializeItem(reader));
        }
    }
    static public void _WriteStructSyncListPlayerStatList_ServerController(NetworkWriter writer, ServerController.SyncListPlayerStatList value)
    {
        // The count is sent as a ushort, which limits a list to 65535 entries.
        ushort count = (ushort)value.Count;
        writer.Write(count);
        for (ushort i = 0; i < count; ++i)
        {
            value.SerializeItem(writer, value.GetItem(i));
        }
    }
    /// <summary>
    /// Builds a fresh list for command arguments, so the instance's own synced list is left
    /// untouched.
    /// </summary>
    static public ServerController.SyncListPlayerStatList _ReadSyncListPlayerStatList_ServerController(NetworkReader reader)
    {
        var t = new ServerController.SyncListPlayerStatList();
        _ReadStructSyncListPlayerStatList_ServerController(reader, t);
        return t;
    }

    static public ServerController.PlayerStatList _ReadPlayerStatList_ServerController(NetworkReader reader)
    {
        return new ServerController.PlayerStatList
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
    static public void _WritePlayerStatList_ServerController(NetworkWriter writer, ServerController.PlayerStatList value)
    {
        writer.Write(value.playerID);
        writer.Write(value.isAlive);
        writer.Write(value.eA);
        writer.Write(value.bA);
        writer.Write(value.pA);
        writer.Write(value.wA);
        writer.Write(value.rA);
    }
}
}
