/*
 * Supplies a binary reader and writer for each network message and data type the game sends, and
 * plugs them into Mirror's generic Writer<T>.write and Reader<T>.read slots. Each _Write_ method
 * emits fields in a fixed order, and its paired _Read_ method consumes them in exactly that order,
 * so the two must always change together. Otherwise every later field in the stream shifts.
 * Class-typed values start with a presence flag so that null survives the trip, while structs are
 * written bare. InitReadWriters fills every slot once before the first scene loads, and array and
 * list handlers depend on their element slots being filled there too.
 */
using System;
using UnityEngine;
using Mirror;

namespace Mirror
{
    public static class GeneratedNetworkCode
    {
        /// <summary>
        /// Ready, NotReady and AddPlayer messages carry no fields, so the writer emits zero bytes
        /// and the reader consumes none, returning a default instance. A field added to any of them
        /// needs matching code in both bodies.
        /// </summary>
        public static Mirror.ReadyMessage _Read_Mirror_ReadyMessage(NetworkReader reader)
        {
            return default(Mirror.ReadyMessage);
        }
        public static void _Write_Mirror_ReadyMessage(NetworkWriter writer, Mirror.ReadyMessage value)
        { }
        public static Mirror.NotReadyMessage _Read_Mirror_NotReadyMessage(NetworkReader reader)
        {
            return default(Mirror.NotReadyMessage);
        }
        public static void _Write_Mirror_NotReadyMessage(NetworkWriter writer, Mirror.NotReadyMessage value)
        { }
        public static Mirror.AddPlayerMessage _Read_Mirror_AddPlayerMessage(NetworkReader reader)
        {
            return default(Mirror.AddPlayerMessage);
        }
        public static void _Write_Mirror_AddPlayerMessage(NetworkWriter writer, Mirror.AddPlayerMessage value)
        { }
        /// <summary>
        /// Object initializers run in textual order, so this reads the string, then one operation
        /// byte, then one bool, matching _Write_Mirror_SceneMessage exactly.
        /// </summary>
        public static Mirror.SceneMessage _Read_Mirror_SceneMessage(NetworkReader reader)
        {
            return new Mirror.SceneMessage
            {
                sceneName = reader.ReadString(),
                sceneOperation = _Read_Mirror_SceneOperation(reader),
                customHandling = reader.ReadBoolean()
            };
        }
        /// <summary>
        /// The operation travels as a single byte. The cast does not check membership, so a byte
        /// outside the declared SceneOperation values produces an undeclared enum value rather than
        /// an error.
        /// </summary>
        public static SceneOperation _Read_Mirror_SceneOperation(NetworkReader reader)
        {
            return (SceneOperation)reader.ReadByte();
        }
        public static void _Write_Mirror_SceneMessage(NetworkWriter writer, Mirror.SceneMessage value)
        {
            writer.WriteString(value.sceneName);
            _Write_Mirror_SceneOperation(writer, value.sceneOperation);
            writer.WriteBoolean(value.customHandling);
        }
        /// <summary>
        /// Casting to byte keeps only the low 8 bits, so this layout works only while every
        /// SceneOperation value fits in 0 to 255.
        /// </summary>
        public static void _Write_Mirror_SceneOperation(NetworkWriter writer, SceneOperation value)
        {
            writer.WriteByte((byte)value);
        }
        /// <summary>
        /// Command and Rpc messages share one layout: a 4-byte netId, a 4-byte componentIndex and a
        /// 4-byte functionHash (12 header bytes), followed by the payload with its size. Both
        /// readers must keep this order in step with their writers.
        /// </summary>
        public static Mirror.CommandMessage _Read_Mirror_CommandMessage(NetworkReader reader)
        {
            return new Mirror.CommandMessage
            {
                netId = reader.ReadUInt32(),
                componentIndex = reader.ReadInt32(),
                functionHash = reader.ReadInt32(),
                payload = reader.ReadBytesAndSizeSegment()
            };
        }
        public static void _Write_Mirror_CommandMessage(NetworkWriter writer, Mirror.CommandMessage value)
        {
            writer.WriteUInt32(value.netId);
            writer.WriteInt32(value.componentIndex);
            writer.WriteInt32(value.functionHash);
            writer.WriteBytesAndSizeSegment(value.payload);
        }
        public static Mirror.RpcMessage _Read_Mirror_RpcMessage(NetworkReader reader)
        {
            return new Mirror.RpcMessage
            {
                netId = reader.ReadUInt32(),
                componentIndex = reader.ReadInt32(),
                functionHash = reader.ReadInt32(),
                payload = reader.ReadBytesAndSizeSegment()
            };
        }
        public static void _Write_Mirror_RpcMessage(NetworkWriter writer, Mirror.RpcMessage value)
        {
            writer.WriteUInt32(value.netId);
            writer.WriteInt32(value.componentIndex);
            writer.WriteInt32(value.functionHash);
            writer.WriteBytesAndSizeSegment(value.payload);
        }
        /// <summary>
        /// The spawn layout is netId, two one-byte flags, an 8-byte sceneId, the asset Guid, then
        /// position, rotation and scale, and finally the payload. Reordering a field on either side
        /// misreads everything after it.
        /// </summary>
        public static Mirror.SpawnMessage _Read_Mirror_SpawnMessage(NetworkReader reader)
        {
            return new Mirror.SpawnMessage
            {
                netId = reader.ReadUInt32(),
                isLocalPlayer = reader.ReadBoolean(),
                isOwner = reader.ReadBoolean(),
                sceneId = reader.ReadUInt64(),
                assetId = reader.ReadGuid(),
                position = reader.ReadVector3(),
                rotation = reader.ReadQuaternion(),
                scale = reader.ReadVector3(),
                payload = reader.ReadBytesAndSizeSegment()
            };
        }
        public static void _Write_Mirror_SpawnMessage(NetworkWriter writer, Mirror.SpawnMessage value)
        {
            writer.WriteUInt32(value.netId);
            writer.WriteBoolean(value.isLocalPlayer);
            writer.WriteBoolean(value.isOwner);
            writer.WriteUInt64(value.sceneId);
            writer.WriteGuid(value.assetId);
            writer.WriteVector3(value.position);
            writer.WriteQuaternion(value.rotation);
            writer.WriteVector3(value.scale);
            writer.WriteBytesAndSizeSegment(value.payload);
        }
        /// <summary>
        /// Spawn-started and spawn-finished messages, like Ready, have empty bodies: zero bytes
        /// written, a default value read.
        /// </summary>
        public static Mirror.ObjectSpawnStartedMessage _Read_Mirror_ObjectSpawnStartedMessage(NetworkReader reader)
        {
            return default(Mirror.ObjectSpawnStartedMessage);
        }
        public static void _Write_Mirror_ObjectSpawnStartedMessage(NetworkWriter writer, Mirror.ObjectSpawnStartedMessage value)
        { }
        public static Mirror.ObjectSpawnFinishedMessage _Read_Mirror_ObjectSpawnFinishedMessage(NetworkReader reader)
        {
            return default(Mirror.ObjectSpawnFinishedMessage);
        }
        public static void _Write_Mirror_ObjectSpawnFinishedMessage(NetworkWriter writer, Mirror.ObjectSpawnFinishedMessage value)
        { }
        /// <summary>
        /// Destroy and Hide bodies are identical, each just a 4-byte netId. Nothing in the bytes
        /// tells them apart, so the message type must already be known before one of these readers
        /// is chosen.
        /// </summary>
        public static Mirror.ObjectDestroyMessage _Read_Mirror_ObjectDestroyMessage(NetworkReader reader)
        {
            return new Mirror.ObjectDestroyMessage
            {
                netId = reader.ReadUInt32()
            };
        }
        public static void _Write_Mirror_ObjectDestroyMessage(NetworkWriter writer, Mirror.ObjectDestroyMessage value)
        {
            writer.WriteUInt32(value.netId);
        }
        public static Mirror.ObjectHideMessage _Read_Mirror_ObjectHideMessage(NetworkReader reader)
        {
            return new Mirror.ObjectHideMessage
            {
                netId = reader.ReadUInt32()
            };
        }
        public static void _Write_Mirror_ObjectHideMessage(NetworkWriter writer, Mirror.ObjectHideMessage value)
        {
            writer.WriteUInt32(value.netId);
        }
        /// <summary>
        /// Carries a netId followed by a sized payload, in the same order the writer below emits
        /// them.
        /// </summary>
        public static Mirror.UpdateVarsMessage _Read_Mirror_UpdateVarsMessage(NetworkReader reader)
        {
            return new Mirror.UpdateVarsMessage
            {
                netId = reader.ReadUInt32(),
                payload = reader.ReadBytesAndSizeSegment()
            };
        }
        public static void _Write_Mirror_UpdateVarsMessage(NetworkWriter writer, Mirror.UpdateVarsMessage value)
        {
            writer.WriteUInt32(value.netId);
            writer.WriteBytesAndSizeSegment(value.payload);
        }
        /// <summary>
        /// A ping holds one double. The pong below holds two doubles, and its reader takes
        /// clientTime before serverTime, the same order its writer uses.
        /// </summary>
        public static Mirror.NetworkPingMessage _Read_Mirror_NetworkPingMessage(NetworkReader reader)
        {
            return new Mirror.NetworkPingMessage
            {
                clientTime = reader.ReadDouble()
            };
        }
        public static void _Write_Mirror_NetworkPingMessage(NetworkWriter writer, Mirror.NetworkPingMessage value)
        {
            writer.WriteDouble(value.clientTime);
        }
        public static Mirror.NetworkPongMessage _Read_Mirror_NetworkPongMessage(NetworkReader reader)
        {
            return new Mirror.NetworkPongMessage
            {
                clientTime = reader.ReadDouble(),
                serverTime = reader.ReadDouble()
            };
        }
        public static void _Write_Mirror_NetworkPongMessage(NetworkWriter writer, Mirror.NetworkPongMessage value)
        {
            writer.WriteDouble(value.clientTime);
            writer.WriteDouble(value.serverTime);
        }
        /// <summary>
        /// The whole game-over message is a single boolean byte.
        /// </summary>
        public static Desynched.Menu.GameOverMenu.GameOverMessage _Read_Desynched_Menu_GameOverMenu_GameOverMessage(NetworkReader reader)
        {
            return new Desynched.Menu.GameOverMenu.GameOverMessage
            {
                GameOver = reader.ReadBoolean()
            };
        }
        public static void _Write_Desynched_Menu_GameOverMenu_GameOverMessage(NetworkWriter writer, Desynched.Menu.GameOverMenu.GameOverMessage value)
        {
            writer.WriteBoolean(value.GameOver);
        }
        /// <summary>
        /// Both time enums travel as a 4-byte int, unlike SceneOperation's single byte; for
        /// example, TimeMode value 2 is sent as the int 2. Their readers cast back with no range
        /// check.
        /// </summary>
        public static void _Write_Desynched_Time_TimeObjectType(NetworkWriter writer, Desynched.Time.TimeObjectType value)
        {
            writer.WriteInt32((int)value);
        }
        public static void _Write_Desynched_Time_TimeMode(NetworkWriter writer, Desynched.Time.TimeMode value)
        {
            writer.WriteInt32((int)value);
        }
        /// <summary>
        /// PhysicsData is a struct, so there is no presence flag: two floats of velocity (8 bytes)
        /// plus a 1-byte bool, 9 bytes in all.
        /// </summary>
        public static void _Write_Desynched_Network_PhysicsData(NetworkWriter writer, Desynched.Network.PhysicsData value)
        {
            writer.WriteVector2(value.Velocity);
            writer.WriteBoolean(value.Simulated);
        }
        public static Desynched.Time.TimeObjectType _Read_Desynched_Time_TimeObjectType(NetworkReader reader)
        {
            return (Desynched.Time.TimeObjectType)reader.ReadInt32();
        }
        public static Desynched.Time.TimeMode _Read_Desynched_Time_TimeMode(NetworkReader reader)
        {
            return (Desynched.Time.TimeMode)reader.ReadInt32();
        }
        public static Desynched.Network.PhysicsData _Read_Desynched_Network_PhysicsData(NetworkReader reader)
        {
            return new Desynched.Network.PhysicsData
            {
                Velocity = reader.ReadVector2(),
                Simulated = reader.ReadBoolean()
            };
        }
        /// <summary>
        /// Force is a class, so a leading flag marks presence. Null writes one false byte and
        /// stops. Any other value writes true, two 4-byte floats, an 8-byte Vector2 and a bool, 18
        /// bytes in total.
        /// </summary>
        public static void _Write_Desynched_Units_Force(Mirror.NetworkWriter writer, Desynched.Units.Force value)
        {
            if (value == null)
            {
                writer.WriteBoolean(false);
                return;
            }

            writer.WriteBoolean(true);
            writer.WriteSingle(value.Duration_Total);
            writer.WriteSingle(value.Duration_Remaining);
            writer.WriteVector2(value.TotalDistanceMoved);
            writer.WriteBoolean(value.LockMovement);
        }
        /// <summary>
        /// A false flag returns null without reading more. Otherwise a new Force is built with its
        /// parameterless constructor, and only these four fields are assigned, so any other Force
        /// field keeps its constructor default on the receiving side.
        /// </summary>
        public static Desynched.Units.Force _Read_Desynched_Units_Force(Mirror.NetworkReader reader)
        {
            if (!reader.ReadBoolean()) return null;
            Desynched.Units.Force instance = new Desynched.Units.Force();
            instance.Duration_Total =  reader.ReadSingle();
            instance.Duration_Remaining =  reader.ReadSingle();
            instance.TotalDistanceMoved =  reader.ReadVector2();
            instance.LockMovement =  reader.ReadBoolean();
            return instance;
        }
        /// <summary>
        /// Four boolean bytes, then the 4-byte StateTime float: 8 bytes per value, with no presence
        /// flag because the type is written as a struct.
        /// </summary>
        public static void _Write_Desynched_Units_AnimationData(NetworkWriter writer, Desynched.Units.AnimationData value)
        {
            writer.WriteBoolean(value.IsWalking);
            writer.WriteBoolean(value.IsDead);
            writer.WriteBoolean(value.IsCharging);
            writer.WriteBoolean(value.IsFlexing);
            writer.WriteSingle(value.StateTime);
        }
        public static Desynched.Units.AnimationData _Read_Desynched_Units_AnimationData(NetworkReader reader)
        {
            return new Desynched.Units.AnimationData
            {
                IsWalking = reader.ReadBoolean(),
                IsDead = reader.ReadBoolean(),
                IsCharging = reader.ReadBoolean(),
                IsFlexing = reader.ReadBoolean(),
                StateTime = reader.ReadSingle()
            };
        }
        /// <summary>
        /// WriteArray writes each element through the Writer&lt;ShotData&gt;.write slot, so this
        /// depends on that slot being filled in InitReadWriters.
        /// </summary>
        public static void _Write_Desynched_Weapons_Gun_Base_ShotData_array(NetworkWriter writer, Desynched.Weapons.Gun_Base.ShotData[] value)
        {
            writer.WriteArray(value);
        }
        /// <summary>
        /// A shot is Position then Direction, two Vector2s making 16 bytes; a three-shot array body
        /// is therefore 48 bytes plus the array's own length header.
        /// </summary>
        public static void _Write_Desynched_Weapons_Gun_Base_ShotData(NetworkWriter writer, Desynched.Weapons.Gun_Base.ShotData value)
        {
            writer.WriteVector2(value.Position);
            writer.WriteVector2(value.Direction);
        }
        /// <summary>
        /// ReadArray decodes each element through Reader&lt;ShotData&gt;.read, which must be set to
        /// the matching reader below.
        /// </summary>
        public static Desynched.Weapons.Gun_Base.ShotData[] _Read_Desynched_Weapons_Gun_Base_ShotData_array(NetworkReader reader)
        {
            return reader.ReadArray<Desynched.Weapons.Gun_Base.ShotData>();
        }
        public static Desynched.Weapons.Gun_Base.ShotData _Read_Desynched_Weapons_Gun_Base_ShotData(NetworkReader reader)
        {
            return new Desynched.Weapons.Gun_Base.ShotData
            {
                Position = reader.ReadVector2(),
                Direction = reader.ReadVector2()
            };
        }
        /// <summary>
        /// Uses the same presence-flag scheme as Force. A present value writes the flag, four
        /// floats (16 bytes), the weapon string and the 4-byte UnlocksMask, in that order.
        /// </summary>
        public static void _Write_PlayerData(Mirror.NetworkWriter writer, PlayerData value)
        {
            if (value == null)
            {
                writer.WriteBoolean(false);
                return;
            }

            writer.WriteBoolean(true);
            writer.WriteSingle(value.Position_X);
            writer.WriteSingle(value.Position_Y);
            writer.WriteSingle(value.CurrentHealth);
            writer.WriteSingle(value.MaxHealth);
            writer.WriteString(value.EquippedWeapon);
            writer.WriteInt32(value.UnlocksMask);
        }
        /// <summary>
        /// Reads the fields in the writer's exact order, into a fresh PlayerData; null comes back
        /// when the flag is false.
        /// </summary>
        public static PlayerData _Read_PlayerData(Mirror.NetworkReader reader)
        {
            if (!reader.ReadBoolean()) return null;
            PlayerData instance = new PlayerData();
            instance.Position_X =  reader.ReadSingle();
            instance.Position_Y =  reader.ReadSingle();
            instance.CurrentHealth =  reader.ReadSingle();
            instance.MaxHealth =  reader.ReadSingle();
            instance.EquippedWeapon =  reader.ReadString();
            instance.UnlocksMask =  reader.ReadInt32();
            return instance;
        }
        /// <summary>
        /// Casting to object makes this a plain reference comparison that skips
        /// UnityEngine.Object's overloaded ==. Only a truly null reference writes false, and a
        /// destroyed but still-referenced instance is written with its list.
        /// </summary>
        public static void _Write_Desynched_DialogueSystem_DialogueData(Mirror.NetworkWriter writer, Desynched.DialogueSystem.DialogueData value)
        {
            if ((object)value == null)
            {
                writer.WriteBoolean(false);
                return;
            }

            writer.WriteBoolean(true);
            _Write_System_Collections_Generic_List1_System_String(writer, value.conversationBlock);
        }
        /// <summary>
        /// WriteList encodes each string through the Writer&lt;string&gt;.write slot filled in
        /// InitReadWriters.
        /// </summary>
        public static void _Write_System_Collections_Generic_List1_System_String(Mirror.NetworkWriter writer, System.Collections.Generic.List<string> value)
        {
            writer.WriteList(value);
        }
        /// <summary>
        /// ScriptableObject types are created through ScriptableObject.CreateInstance rather than a
        /// constructor. Each received value is therefore a fresh instance with only
        /// conversationBlock filled in.
        /// </summary>
        public static Desynched.DialogueSystem.DialogueData _Read_Desynched_DialogueSystem_DialogueData(Mirror.NetworkReader reader)
        {
            if (!reader.ReadBoolean()) return null;
            Desynched.DialogueSystem.DialogueData instance = ScriptableObject.CreateInstance<Desynched.DialogueSystem.DialogueData>();
            instance.conversationBlock =  _Read_System_Collections_Generic_List1_System_String(reader);
            return instance;
        }
        public static System.Collections.Generic.List<string> _Read_System_Collections_Generic_List1_System_String(Mirror.NetworkReader reader)
        {
            return reader.ReadList<string>();
        }

        /// <summary>
        /// Unity calls this once at startup, before the first scene's objects are loaded, so
        /// serialization triggered during scene startup finds every slot filled. Each line simply
        /// assigns a static slot, and a later assignment to the same slot would replace it.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void InitReadWriters()
        {
            // Built-in primitives, Unity value types and engine references map straight to
            // Mirror's own extension methods.
            Writer<byte>.write = NetworkWriterExtensions.WriteByte;
            Writer<sbyte>.write = NetworkWriterExtensions.WriteSByte;
            Writer<char>.write = NetworkWriterExtensions.WriteChar;
            Writer<bool>.write = NetworkWriterExtensions.WriteBoolean;
            Writer<ushort>.write = NetworkWriterExtensions.WriteUInt16;
            Writer<short>.write = NetworkWriterExtensions.WriteInt16;
            Writer<uint>.write = NetworkWriterExtensions.WriteUInt32;
            Writer<int>.write = NetworkWriterExtensions.WriteInt32;
            Writer<ulong>.write = NetworkWriterExtensions.WriteUInt64;
            Writer<long>.write = NetworkWriterExtensions.WriteInt64;
            Writer<float>.write = NetworkWriterExtensions.WriteSingle;
            Writer<double>.write = NetworkWriterExtensions.WriteDouble;
            Writer<decimal>.write = NetworkWriterExtensions.WriteDecimal;
            Writer<string>.write = NetworkWriterExtensions.WriteString;
            Writer<byte[]>.write = NetworkWriterExtensions.WriteBytesAndSize;
            Writer<ArraySegment<byte>>.write = NetworkWriterExtensions.WriteBytesAndSizeSegment;
            Writer<Vector2>.write = NetworkWriterExtensions.WriteVector2;
            Writer<Vector3>.write = NetworkWriterExtensions.WriteVector3;
            Writer<Vector4>.write = NetworkWriterExtensions.WriteVector4;
            Writer<Vector2Int>.write = NetworkWriterExtensions.WriteVector2Int;
            Writer<Vector3Int>.write = NetworkWriterExtensions.WriteVector3Int;
            Writer<Color>.write = NetworkWriterExtensions.WriteColor;
            Writer<Color32>.write = NetworkWriterExtensions.WriteColor32;
            Writer<Quaternion>.write = NetworkWriterExtensions.WriteQuaternion;
            Writer<Rect>.write = NetworkWriterExtensions.WriteRect;
            Writer<Plane>.write = NetworkWriterExtensions.WritePlane;
            Writer<Ray>.write = NetworkWriterExtensions.WriteRay;
            Writer<Matrix4x4>.write = NetworkWriterExtensions.WriteMatrix4x4;
            Writer<Guid>.write = NetworkWriterExtensions.WriteGuid;
            Writer<NetworkIdentity>.write = NetworkWriterExtensions.WriteNetworkIdentity;
            Writer<NetworkBehaviour>.write = NetworkWriterExtensions.WriteNetworkBehaviour;
            Writer<Transform>.write = NetworkWriterExtensions.WriteTransform;
            Writer<GameObject>.write = NetworkWriterExtensions.WriteGameObject;
            Writer<Uri>.write = NetworkWriterExtensions.WriteUri;
            // Message slots point at the hand-ordered methods above; a message type missing here
            // has no registered writer.
            Writer<Mirror.ReadyMessage>.write = _Write_Mirror_ReadyMessage;
            Writer<Mirror.NotReadyMessage>.write = _Write_Mirror_NotReadyMessage;
            Writer<Mirror.AddPlayerMessage>.write = _Write_Mirror_AddPlayerMessage;
            Writer<Mirror.SceneMessage>.write = _Write_Mirror_SceneMessage;
            Writer<Mirror.SceneOperation>.write = _Write_Mirror_SceneOperation;
            Writer<Mirror.CommandMessage>.write = _Write_Mirror_CommandMessage;
            Writer<Mirror.RpcMessage>.write = _Write_Mirror_RpcMessage;
            Writer<Mirror.SpawnMessage>.write = _Write_Mirror_SpawnMessage;
            Writer<Mirror.ObjectSpawnStartedMessage>.write = _Write_Mirror_ObjectSpawnStartedMessage;
            Writer<Mirror.ObjectSpawnFinishedMessage>.write = _Write_Mirror_ObjectSpawnFinishedMessage;
            Writer<Mirror.ObjectDestroyMessage>.write = _Write_Mirror_ObjectDestroyMessage;
            Writer<Mirror.ObjectHideMessage>.write = _Write_Mirror_ObjectHideMessage;
            Writer<Mirror.UpdateVarsMessage>.write = _Write_Mirror_UpdateVarsMessage;
            Writer<Mirror.NetworkPingMessage>.write = _Write_Mirror_NetworkPingMessage;
            Writer<Mirror.NetworkPongMessage>.write = _Write_Mirror_NetworkPongMessage;
            Writer<Desynched.Menu.GameOverMenu.GameOverMessage>.write = _Write_Desynched_Menu_GameOverMenu_GameOverMessage;
            Writer<Desynched.Time.TimeObjectType>.write = _Write_Desynched_Time_TimeObjectType;
            Writer<Desynched.Time.TimeMode>.write = _Write_Desynched_Time_TimeMode;
            Writer<Desynched.Network.PhysicsData>.write = _Write_Desynched_Network_PhysicsData;
            Writer<Desynched.Units.Force>.write = _Write_Desynched_Units_Force;
            // WriteNetworkBehaviour accepts any NetworkBehaviour, and C# method-group conversion
            // allows it for the PawnController slot because that type must derive from
            // NetworkBehaviour for this line to compile. PlayerPawn, below, reuses it the same
            // way.
            Writer<Desynched.Controller.PawnController>.write = NetworkWriterExtensions.WriteNetworkBehaviour;
            Writer<Desynched.Units.AnimationData>.write = _Write_Desynched_Units_AnimationData;
            // The array slot and its element slot are both set here, since the array writer looks
            // up the element writer at call time.
            Writer<Desynched.Weapons.Gun_Base.ShotData[]>.write = _Write_Desynched_Weapons_Gun_Base_ShotData_array;
            Writer<Desynched.Weapons.Gun_Base.ShotData>.write = _Write_Desynched_Weapons_Gun_Base_ShotData;
            Writer<PlayerData>.write = _Write_PlayerData;
            Writer<Desynched.DialogueSystem.DialogueData>.write = _Write_Desynched_DialogueSystem_DialogueData;
            Writer<System.Collections.Generic.List<string>>.write = _Write_System_Collections_Generic_List1_System_String;
            Writer<Desynched.Units.PlayerPawn>.write = NetworkWriterExtensions.WriteNetworkBehaviour;
            // Reader slots mirror the writer block, each paired with the extension or _Read_
            // method that undoes its writer's encoding.
            Reader<byte>.read = NetworkReaderExtensions.ReadByte;
            Reader<sbyte>.read = NetworkReaderExtensions.ReadSByte;
            Reader<char>.read = NetworkReaderExtensions.ReadChar;
            Reader<bool>.read = NetworkReaderExtensions.ReadBoolean;
            Reader<short>.read = NetworkReaderExtensions.ReadInt16;
            Reader<ushort>.read = NetworkReaderExtensions.ReadUInt16;
            Reader<int>.read = NetworkReaderExtensions.ReadInt32;
            Reader<uint>.read = NetworkReaderExtensions.ReadUInt32;
            Reader<long>.read = NetworkReaderExtensions.ReadInt64;
            Reader<ulong>.read = NetworkReaderExtensions.ReadUInt64;
            Reader<float>.read = NetworkReaderExtensions.ReadSingle;
            Reader<double>.read = NetworkReaderExtensions.ReadDouble;
            Reader<decimal>.read = NetworkReaderExtensions.ReadDecimal;
            Reader<string>.read = NetworkReaderExtensions.ReadString;
            Reader<byte[]>.read = NetworkReaderExtensions.ReadBytesAndSize;
            Reader<ArraySegment<byte>>.read = NetworkReaderExtensions.ReadBytesAndSizeSegment;
            Reader<Vector2>.read = NetworkReaderExtensions.ReadVector2;
            Reader<Vector3>.read = NetworkReaderExtensions.ReadVector3;
            Reader<Vector4>.read = NetworkReaderExtensions.ReadVector4;
            Reader<Vector2Int>.read = NetworkReaderExtensions.ReadVector2Int;
            Reader<Vector3Int>.read = NetworkReaderExtensions.ReadVector3Int;
            Reader<Color>.read = NetworkReaderExtensions.ReadColor;
            Reader<Color32>.read = NetworkReaderExtensions.ReadColor32;
            Reader<Quaternion>.read = NetworkReaderExtensions.ReadQuaternion;
            Reader<Rect>.read = NetworkReaderExtensions.ReadRect;
            Reader<Plane>.read = NetworkReaderExtensions.ReadPlane;
            Reader<Ray>.read = NetworkReaderExtensions.ReadRay;
            Reader<Matrix4x4>.read = NetworkReaderExtensions.ReadMatrix4x4;
            Reader<Guid>.read = NetworkReaderExtensions.ReadGuid;
            Reader<Transform>.read = NetworkReaderExtensions.ReadTransform;
            Reader<GameObject>.read = NetworkReaderExtensions.ReadGameObject;
            Reader<NetworkIdentity>.read = NetworkReaderExtensions.ReadNetworkIdentity;
            Reader<NetworkBehaviour>.read = NetworkReaderExtensions.ReadNetworkBehaviour;
            Reader<NetworkBehaviour.NetworkBehaviourSyncVar>.read = NetworkReaderExtensions.ReadNetworkBehaviourSyncVar;
            Reader<Uri>.read = NetworkReaderExtensions.ReadUri;
            Reader<Mirror.ReadyMessage>.read = _Read_Mirror_ReadyMessage;
            Reader<Mirror.NotReadyMessage>.read = _Read_Mirror_NotReadyMessage;
            Reader<Mirror.AddPlayerMessage>.read = _Read_Mirror_AddPlayerMessage;
            Reader<Mirror.SceneMessage>.read = _Read_Mirror_SceneMessage;
            Reader<Mirror.SceneOperation>.read = _Read_Mirror_SceneOperation;
            Reader<Mirror.CommandMessage>.read = _Read_Mirror_CommandMessage;
            Reader<Mirror.RpcMessage>.read = _Read_Mirror_RpcMessage;
            Reader<Mirror.SpawnMessage>.read = _Read_Mirror_SpawnMessage;
            Reader<Mirror.ObjectSpawnStartedMessage>.read = _Read_Mirror_ObjectSpawnStartedMessage;
            Reader<Mirror.ObjectSpawnFinishedMessage>.read = _Read_Mirror_ObjectSpawnFinishedMessage;
            Reader<Mirror.ObjectDestroyMessage>.read = _Read_Mirror_ObjectDestroyMessage;
            Reader<Mirror.ObjectHideMessage>.read = _Read_Mirror_ObjectHideMessage;
            Reader<Mirror.UpdateVarsMessage>.read = _Read_Mirror_UpdateVarsMessage;
            Reader<Mirror.NetworkPingMessage>.read = _Read_Mirror_NetworkPingMessage;
            Reader<Mirror.NetworkPongMessage>.read = _Read_Mirror_NetworkPongMessage;
            Reader<Desynched.Menu.GameOverMenu.GameOverMessage>.read = _Read_Desynched_Menu_GameOverMenu_GameOverMessage;
            Reader<Desynched.Time.TimeObjectType>.read = _Read_Desynched_Time_TimeObjectType;
            Reader<Desynched.Time.TimeMode>.read = _Read_Desynched_Time_TimeMode;
            Reader<Desynched.Network.PhysicsData>.read = _Read_Desynched_Network_PhysicsData;
            Reader<Desynched.Units.Force>.read = _Read_Desynched_Units_Force;
            Reader<Desynched.Units.AnimationData>.read = _Read_Desynched_Units_AnimationData;
            // Filling the array slot before its element slot is harmless: slots are only looked up
            // when a value is decoded, which happens after this method has returned.
            Reader<Desynched.Weapons.Gun_Base.ShotData[]>.read = _Read_Desynched_Weapons_Gun_Base_ShotData_array;
            Reader<Desynched.Weapons.Gun_Base.ShotData>.read = _Read_Desynched_Weapons_Gun_Base_ShotData;
            Reader<PlayerData>.read = _Read_PlayerData;
            Reader<Desynched.DialogueSystem.DialogueData>.read = _Read_Desynched_DialogueSystem_DialogueData;
            Reader<System.Collections.Generic.List<string>>.read = _Read_System_Collections_Generic_List1_System_String;
        }
    }
}
