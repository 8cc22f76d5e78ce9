// Stands in for Unity's old networking layer (UnityEngine.Networking), with no transport: a command or a
// list change is written to bytes and read again by the delegate registered for its hash, on the copy
// of the same netId in the scene (the server copy for a command, each client copy for a list change).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Networking
{
    public class CommandAttribute : Attribute
    {
    }

    public static class NetworkServer
    {
        /// <summary>
        /// A settable field here, which the example and tests flip; in Unity this and
        /// NetworkClient.active are read-only, set by the networking system.
        /// </summary>
        public static bool active;
    }

    public static class NetworkClient
    {
        public static bool active;
    }

    public static class NetworkCRC
    {
        /// <summary>
        /// Empty here; Unity records the script's name and channel for its CRC check between client
        /// and server.
        /// </summary>
        public static void RegisterBehaviour(string name, int channel)
        {
        }
    }

    public struct NetworkInstanceId
    {
        public NetworkInstanceId(uint value)
        {
            Value = value;
        }

        public uint Value { get; private set; }

        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b)
        {
            return a.Value == b.Value;
        }

        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b)
        {
            return a.Value != b.Value;
        }

        public override bool Equals(object obj)
        {
            return obj is NetworkInstanceId && this == (NetworkInstanceId)obj;
        }

        public override int GetHashCode()
        {
            return (int)Value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }

    public class NetworkWriter : BinaryWriter
    {
        public NetworkWriter() : base(new MemoryStream())
        {
        }

        public void Write(NetworkInstanceId value)
        {
            WritePackedUInt32(value.Value);
        }

        public void WritePackedUInt32(uint value)
        {
            // Uses BinaryWriter's 7-bit variable-length encoding, not Unity's own packed-integer
            // format.
            Write7BitEncodedInt((int)value);
        }

        public byte[] ToArray()
        {
            return ((MemoryStream)OutStream).ToArray();
        }
    }

    public class NetworkReader : BinaryReader
    {
        public NetworkReader(byte[] buffer) : base(new MemoryStream(buffer))
        {
        }

        public NetworkInstanceId ReadNetworkId()
        {
            return new NetworkInstanceId(ReadPackedUInt32());
        }

        public uint ReadPackedUInt32()
        {
            return (uint)Read7BitEncodedInt();
        }
    }

    public sealed class NetworkIdentity : MonoBehaviour
    {
        public NetworkInstanceId netId;
        /// <summary>
        /// Plain fields here; Unity's NetworkIdentity exposes netId and isServer as read-only
        /// properties set by the network.
        /// </summary>
        public bool isServer;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);
        static Dictionary<int, CmdDelegate> s_Delegates = new Dictionary<int, CmdDelegate>();

        public bool isServer { get { return GetComponent<NetworkIdentity>().isServer; } }
        public NetworkInstanceId netId { get { return GetComponent<NetworkIdentity>().netId; } }
        public uint syncVarDirtyBits { get; private set; }

        public void SetDirtyBit(uint dirtyBit)
        {
            syncVarDirtyBits |= dirtyBit;
        }

        public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            return false;
        }

        public virtual void OnDeserialize(NetworkReader reader, bool initialState)
        {
        }

        public virtual void PreStartClient()
        {
        }

        protected static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func)
        {
            s_Delegates[cmdHash] = func;
        }

        protected static void RegisterSyncListDelegate(Type invokeClass, int cmdHash, CmdDelegate func)
        {
            RegisterCommandDelegate(invokeClass, cmdHash, func);
        }

        /// <summary>
        /// Ignores channelId and cmdName and delivers at once in-process, without Unity's authority
        /// and connection checks.
        /// </summary>
        protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName)
        {
            Deliver(writer, GetType(), true);
        }

        // Reads the header (size, message type, hash, netId) and hands the rest to the delegate of that hash
        // on each copy in the scene with that netId whose isServer is toServer.
        internal static void Deliver(NetworkWriter writer, Type type, bool toServer)
        {
            foreach (var copy in GameObject.s_All.ToArray())
            {
                var reader = new NetworkReader(writer.ToArray());
                reader.ReadInt16();
                reader.ReadInt16();
                var func = s_Delegates[(int)reader.ReadPackedUInt32()];
                var identity = copy.GetComponent<NetworkIdentity>();
                if (identity != null && identity.netId == reader.ReadNetworkId() && identity.isServer == toServer)
                {
                    func((NetworkBehaviour)copy.GetComponent(type), reader);
                }
            }
        }
    }

    public abstract class SyncList<T> : IEnumerable<T>
    {
        /// <summary>
        /// Unity also has insert, remove, set and dirty operations; only these three exist here.
        /// </summary>
        public enum Operation
        {
            OP_ADD,
            OP_CLEAR,
            OP_REMOVEAT
        }

        public delegate void SyncListChanged(Operation op, int itemIndex);

        List<T> m_Objects = new List<T>();
        NetworkBehaviour m_Behaviour;
        int m_CmdHash;

        public SyncListChanged Callback;
        public int Count { get { return m_Objects.Count; } }

        public abstract void SerializeItem(NetworkWriter writer, T item);
        public abstract T DeserializeItem(NetworkReader reader);

        public void InitializeBehaviour(NetworkBehaviour beh, int cmdHash)
        {
            m_Behaviour = beh;
            m_CmdHash = cmdHash;
        }

        public void Add(T item)
        {
            m_Objects.Add(item);
            SendMsg(Operation.OP_ADD, m_Objects.Count - 1, item);
        }

        public void RemoveAt(int index)
        {
            m_Objects.RemoveAt(index);
            SendMsg(Operation.OP_REMOVEAT, index, default(T));
        }

        public void Clear()
        {
            m_Objects.Clear();
            SendMsg(Operation.OP_CLEAR, 0, default(T));
        }

        public void AddInternal(T item)
        {
            m_Objects.Add(item);
        }

        public int IndexOf(T item)
        {
            return m_Objects.IndexOf(item);
        }

        public T GetItem(int index)
        {
            return m_Objects[index];
        }

        public void HandleMsg(NetworkReader reader)
        {
            var op = (Operation)reader.ReadPackedUInt32();
            var index = (int)reader.ReadPackedUInt32();
            var item = DeserializeItem(reader);
            if (op == Operation.OP_ADD)
            {
                m_Objects.Add(item);
            }
            else if (op == Operation.OP_REMOVEAT)
            {
                m_Objects.RemoveAt(index);
            }
            else
            {
                m_Objects.Clear();
            }
            Callback?.Invoke(op, index);
        }

        void SendMsg(Operation op, int itemIndex, T item)
        {
            Callback?.Invoke(op, itemIndex);
            if (m_Behaviour == null || !m_Behaviour.isServer)
            {
                return;
            }
            var writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write((short)9);
            writer.WritePackedUInt32((uint)m_CmdHash);
            writer.Write(m_Behaviour.netId);
            writer.WritePackedUInt32((uint)op);
            writer.WritePackedUInt32((uint)itemIndex);
            SerializeItem(writer, item);
            NetworkBehaviour.Deliver(writer, m_Behaviour.GetType(), false);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_Objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public abstract class SyncListStruct<T> : SyncList<T> where T : struct
    {
    }
}
