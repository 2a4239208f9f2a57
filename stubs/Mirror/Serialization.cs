// Replaces Mirror: NetworkWriter/NetworkReader (little-endian binary), the Writer<T>/Reader<T>
// registries that the generated code fills, and the Write*/Read* methods it names.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Mirror
{
    public static class Writer<T> { public static Action<NetworkWriter, T> write; }
    public static class Reader<T> { public static Func<NetworkReader, T> read; }

    public class NetworkWriter
    {
        byte[] _buffer = new byte[64];
        public int Position;

        internal Span<byte> Take(int count)
        {
            if (Position + count > _buffer.Length) Array.Resize(ref _buffer, Math.Max(_buffer.Length * 2, Position + count));
            var span = _buffer.AsSpan(Position, count);
            Position += count;
            return span;
        }

        public void WriteBytes(byte[] bytes, int offset, int count) => bytes.AsSpan(offset, count).CopyTo(Take(count));

        public void Write<T>(T value)
        {
            // An unregistered writer throws here, while Mirror logs an error and writes nothing,
            // so a missing writer stops the caller instead of leaving the message short.
            var write = Writer<T>.write ?? throw new InvalidOperationException($"No writer found for {typeof(T)}. Its Writer<T> is not registered.");
            write(this, value);
        }

        public ArraySegment<byte> ToArraySegment() => new ArraySegment<byte>(_buffer, 0, Position);
        public byte[] ToArray() => _buffer.AsSpan(0, Position).ToArray();
    }

    public class NetworkReader
    {
        readonly ArraySegment<byte> _buffer;
        public int Position;

        public NetworkReader(byte[] bytes) : this(new ArraySegment<byte>(bytes)) { }
        public NetworkReader(ArraySegment<byte> segment) { _buffer = segment; }

        public int Remaining => _buffer.Count - Position;

        internal ArraySegment<byte> TakeSegment(int count)
        {
            if (count < 0 || count > Remaining)
                throw new EndOfStreamException($"ReadBytes can't read {count} bytes because it would read past the end of the stream. {this}");
            var segment = new ArraySegment<byte>(_buffer.Array, _buffer.Offset + Position, count);
            Position += count;
            return segment;
        }
        internal ReadOnlySpan<byte> Take(int count) => TakeSegment(count).AsSpan();

        public T Read<T>()
        {
            // An unregistered reader throws here, while Mirror logs an error and returns
            // default(T), so a missing reader stops the caller instead of going on with a default
            // value.
            var read = Reader<T>.read ?? throw new InvalidOperationException($"No reader found for {typeof(T)}. Its Reader<T> is not registered.");
            return read(this);
        }

        public override string ToString() => $"NetworkReader pos={Position} len={_buffer.Count}";
    }

    public static class NetworkWriterExtensions
    {
        public static void WriteByte(this NetworkWriter writer, byte value) => writer.Take(1)[0] = value;
        public static void WriteSByte(this NetworkWriter writer, sbyte value) => writer.Take(1)[0] = (byte)value;
        public static void WriteChar(this NetworkWriter writer, char value) => writer.WriteUInt16(value);
        public static void WriteBoolean(this NetworkWriter writer, bool value) => writer.Take(1)[0] = value ? (byte)1 : (byte)0;
        public static void WriteUInt16(this NetworkWriter writer, ushort value) => BinaryPrimitives.WriteUInt16LittleEndian(writer.Take(2), value);
        public static void WriteInt16(this NetworkWriter writer, short value) => BinaryPrimitives.WriteInt16LittleEndian(writer.Take(2), value);
        public static void WriteUInt32(this NetworkWriter writer, uint value) => BinaryPrimitives.WriteUInt32LittleEndian(writer.Take(4), value);
        public static void WriteInt32(this NetworkWriter writer, int value) => BinaryPrimitives.WriteInt32LittleEndian(writer.Take(4), value);
        public static void WriteUInt64(this NetworkWriter writer, ulong value) => BinaryPrimitives.WriteUInt64LittleEndian(writer.Take(8), value);
        public static void WriteInt64(this NetworkWriter writer, long value) => BinaryPrimitives.WriteInt64LittleEndian(writer.Take(8), value);
        public static void WriteSingle(this NetworkWriter writer, float value) => BinaryPrimitives.WriteSingleLittleEndian(writer.Take(4), value);
        public static void WriteDouble(this NetworkWriter writer, double value) => BinaryPrimitives.WriteDoubleLittleEndian(writer.Take(8), value);
        public static void WriteDecimal(this NetworkWriter writer, decimal value)
        {
            foreach (int part in decimal.GetBits(value)) writer.WriteInt32(part);
        }

        /// <summary>UTF-8 with a ushort prefix: 0 for null, else byte count + 1.</summary>
        public static void WriteString(this NetworkWriter writer, string value)
        {
            if (value == null) { writer.WriteUInt16(0); return; }
            var bytes = Encoding.UTF8.GetBytes(value);
            if (bytes.Length >= ushort.MaxValue) throw new IndexOutOfRangeException($"NetworkWriter.WriteString - Value too long: {bytes.Length} bytes. Limit: {ushort.MaxValue - 1} bytes");
            writer.WriteUInt16((ushort)(bytes.Length + 1));
            writer.WriteBytes(bytes, 0, bytes.Length);
        }

        /// <summary>A uint prefix: 0 for null, else count + 1; then the bytes.</summary>
        public static void WriteBytesAndSize(this NetworkWriter writer, byte[] buffer)
        {
            if (buffer == null) { writer.WriteUInt32(0); return; }
            writer.WriteUInt32(checked((uint)buffer.Length + 1));
            writer.WriteBytes(buffer, 0, buffer.Length);
        }
        public static void WriteBytesAndSizeSegment(this NetworkWriter writer, ArraySegment<byte> buffer)
        {
            if (buffer.Array == null) { writer.WriteUInt32(0); return; }
            writer.WriteUInt32(checked((uint)buffer.Count + 1));
            writer.WriteBytes(buffer.Array, buffer.Offset, buffer.Count);
        }

        public static void WriteVector2(this NetworkWriter writer, Vector2 value) { writer.WriteSingle(value.x); writer.WriteSingle(value.y); }
        public static void WriteVector3(this NetworkWriter writer, Vector3 value) { writer.WriteSingle(value.x); writer.WriteSingle(value.y); writer.WriteSingle(value.z); }
        public static void WriteVector4(this NetworkWriter writer, Vector4 value) { writer.WriteSingle(value.x); writer.WriteSingle(value.y); writer.WriteSingle(value.z); writer.WriteSingle(value.w); }
        public static void WriteVector2Int(this NetworkWriter writer, Vector2Int value) { writer.WriteInt32(value.x); writer.WriteInt32(value.y); }
        public static void WriteVector3Int(this NetworkWriter writer, Vector3Int value) { writer.WriteInt32(value.x); writer.WriteInt32(value.y); writer.WriteInt32(value.z); }
        public static void WriteColor(this NetworkWriter writer, Color value) { writer.WriteSingle(value.r); writer.WriteSingle(value.g); writer.WriteSingle(value.b); writer.WriteSingle(value.a); }
        public static void WriteColor32(this NetworkWriter writer, Color32 value) { writer.WriteByte(value.r); writer.WriteByte(value.g); writer.WriteByte(value.b); writer.WriteByte(value.a); }
        public static void WriteQuaternion(this NetworkWriter writer, Quaternion value) { writer.WriteSingle(value.x); writer.WriteSingle(value.y); writer.WriteSingle(value.z); writer.WriteSingle(value.w); }
        public static void WriteRect(this NetworkWriter writer, Rect value) { writer.WriteSingle(value.x); writer.WriteSingle(value.y); writer.WriteSingle(value.width); writer.WriteSingle(value.height); }
        public static void WritePlane(this NetworkWriter writer, Plane value) { writer.WriteVector3(value.normal); writer.WriteSingle(value.distance); }
        public static void WriteRay(this NetworkWriter writer, Ray value) { writer.WriteVector3(value.origin); writer.WriteVector3(value.direction); }
        public static void WriteMatrix4x4(this NetworkWriter writer, Matrix4x4 value)
        {
            for (int i = 0; i < 16; i++) writer.WriteSingle(value[i]);
        }
        public static void WriteGuid(this NetworkWriter writer, Guid value) => value.TryWriteBytes(writer.Take(16));
        public static void WriteUri(this NetworkWriter writer, Uri uri) => writer.WriteString(uri?.ToString());

        /// <summary>Objects travel as their netId (0 for none); a NetworkBehaviour adds its component index.</summary>
        public static void WriteNetworkIdentity(this NetworkWriter writer, NetworkIdentity value) => writer.WriteUInt32(value == null ? 0 : value.netId);
        public static void WriteNetworkBehaviour(this NetworkWriter writer, NetworkBehaviour value)
        {
            if (value == null || value.netId == 0) { writer.WriteUInt32(0); return; }
            writer.WriteUInt32(value.netId);
            writer.WriteByte((byte)value.ComponentIndex);
        }
        public static void WriteTransform(this NetworkWriter writer, Transform value) => writer.WriteNetworkIdentity(value == null ? null : value.GetComponent<NetworkIdentity>());
        public static void WriteGameObject(this NetworkWriter writer, GameObject value) => writer.WriteNetworkIdentity(value == null ? null : value.GetComponent<NetworkIdentity>());

        /// <summary>An int count (-1 for null), then each element through Writer&lt;T&gt;.</summary>
        public static void WriteList<T>(this NetworkWriter writer, List<T> list)
        {
            if (list == null) { writer.WriteInt32(-1); return; }
            writer.WriteInt32(list.Count);
            foreach (var item in list) writer.Write(item);
        }
        public static void WriteArray<T>(this NetworkWriter writer, T[] array)
        {
            if (array == null) { writer.WriteInt32(-1); return; }
            writer.WriteInt32(array.Length);
            foreach (var item in array) writer.Write(item);
        }
    }

    public static class NetworkReaderExtensions
    {
        public static byte ReadByte(this NetworkReader reader) => reader.Take(1)[0];
        public static sbyte ReadSByte(this NetworkReader reader) => (sbyte)reader.Take(1)[0];
        public static char ReadChar(this NetworkReader reader) => (char)reader.ReadUInt16();
        public static bool ReadBoolean(this NetworkReader reader) => reader.Take(1)[0] != 0;
        public static short ReadInt16(this NetworkReader reader) => BinaryPrimitives.ReadInt16LittleEndian(reader.Take(2));
        public static ushort ReadUInt16(this NetworkReader reader) => BinaryPrimitives.ReadUInt16LittleEndian(reader.Take(2));
        public static int ReadInt32(this NetworkReader reader) => BinaryPrimitives.ReadInt32LittleEndian(reader.Take(4));
        public static uint ReadUInt32(this NetworkReader reader) => BinaryPrimitives.ReadUInt32LittleEndian(reader.Take(4));
        public static long ReadInt64(this NetworkReader reader) => BinaryPrimitives.ReadInt64LittleEndian(reader.Take(8));
        public static ulong ReadUInt64(this NetworkReader reader) => BinaryPrimitives.ReadUInt64LittleEndian(reader.Take(8));
        public static float ReadSingle(this NetworkReader reader) => BinaryPrimitives.ReadSingleLittleEndian(reader.Take(4));
        public static double ReadDouble(this NetworkReader reader) => BinaryPrimitives.ReadDoubleLittleEndian(reader.Take(8));
        public static decimal ReadDecimal(this NetworkReader reader)
            => new decimal(new[] { reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32() });

        public static string ReadString(this NetworkReader reader)
        {
            ushort size = reader.ReadUInt16();
            return size == 0 ? null : Encoding.UTF8.GetString(reader.Take(size - 1));
        }

        public static byte[] ReadBytesAndSize(this NetworkReader reader)
        {
            uint count = reader.ReadUInt32();
            return count == 0 ? null : reader.Take(checked((int)(count - 1))).ToArray();
        }
        /// <summary>A segment of the reader's own buffer: valid only while that buffer is.</summary>
        public static ArraySegment<byte> ReadBytesAndSizeSegment(this NetworkReader reader)
        {
            uint count = reader.ReadUInt32();
            return count == 0 ? default : reader.TakeSegment(checked((int)(count - 1)));
        }

        public static Vector2 ReadVector2(this NetworkReader reader) => new Vector2(reader.ReadSingle(), reader.ReadSingle());
        public static Vector3 ReadVector3(this NetworkReader reader) => new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        public static Vector4 ReadVector4(this NetworkReader reader) => new Vector4(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        public static Vector2Int ReadVector2Int(this NetworkReader reader) => new Vector2Int(reader.ReadInt32(), reader.ReadInt32());
        public static Vector3Int ReadVector3Int(this NetworkReader reader) => new Vector3Int(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
        public static Color ReadColor(this NetworkReader reader) => new Color(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        public static Color32 ReadColor32(this NetworkReader reader) => new Color32(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
        public static Quaternion ReadQuaternion(this NetworkReader reader) => new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        public static Rect ReadRect(this NetworkReader reader) => new Rect(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        public static Plane ReadPlane(this NetworkReader reader) => new Plane(reader.ReadVector3(), reader.ReadSingle());
        public static Ray ReadRay(this NetworkReader reader) => new Ray(reader.ReadVector3(), reader.ReadVector3());
        public static Matrix4x4 ReadMatrix4x4(this NetworkReader reader)
        {
            var m = new Matrix4x4();
            for (int i = 0; i < 16; i++) m[i] = reader.ReadSingle();
            return m;
        }
        public static Guid ReadGuid(this NetworkReader reader) => new Guid(reader.Take(16));
        public static Uri ReadUri(this NetworkReader reader)
        {
            var text = reader.ReadString();
            return string.IsNullOrEmpty(text) ? null : new Uri(text);
        }

        /// <summary>Resolves a netId through NetworkIdentity.spawned; null when it isn't spawned here.</summary>
        public static NetworkIdentity ReadNetworkIdentity(this NetworkReader reader)
        {
            uint netId = reader.ReadUInt32();
            return netId != 0 && NetworkIdentity.spawned.TryGetValue(netId, out var identity) ? identity : null;
        }
        public static NetworkBehaviour ReadNetworkBehaviour(this NetworkReader reader)
        {
            var value = reader.ReadNetworkBehaviourSyncVar();
            if (value.netId == 0 || !NetworkIdentity.spawned.TryGetValue(value.netId, out var identity) || identity == null) return null;
            var behaviours = identity.NetworkBehaviours;
            return value.componentIndex < behaviours.Length ? behaviours[value.componentIndex] : null;
        }
        public static NetworkBehaviour.NetworkBehaviourSyncVar ReadNetworkBehaviourSyncVar(this NetworkReader reader)
        {
            uint netId = reader.ReadUInt32();
            return netId == 0 ? default : new NetworkBehaviour.NetworkBehaviourSyncVar(netId, reader.ReadByte());
        }
        public static Transform ReadTransform(this NetworkReader reader) { var identity = reader.ReadNetworkIdentity(); return identity != null ? identity.transform : null; }
        public static GameObject ReadGameObject(this NetworkReader reader) { var identity = reader.ReadNetworkIdentity(); return identity != null ? identity.gameObject : null; }

        public static List<T> ReadList<T>(this NetworkReader reader)
        {
            int count = reader.ReadInt32();
            if (count < 0) return null;
            var list = new List<T>(Math.Min(count, reader.Remaining));
            for (int i = 0; i < count; i++) list.Add(reader.Read<T>());
            return list;
        }
        public static T[] ReadArray<T>(this NetworkReader reader)
        {
            int count = reader.ReadInt32();
            if (count < 0) return null;
            if (count > reader.Remaining) throw new EndOfStreamException($"Received array that is too large: {count}");
            var array = new T[count];
            for (int i = 0; i < count; i++) array[i] = reader.Read<T>();
            return array;
        }
    }
}
