using System.Collections;
using System.Collections.Generic;
using App.Session;
using Messages;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SerializationTests
    {
        [Fact]
        public void RoomLoginRecordRoundTripsThroughTheBuffer()
        {
            LedgerEntry sent = new LedgerEntry();
            sent.Reference = 77;
            sent.Delta = 2;
            sent.Position.Header = new WireString("MB_Demo002A");
            sent.Position.Counter = 1;
            sent.Position.Slots[0] = new IntWithString { Id = 1, Label = new WireString("first") };
            sent.Position.Slots[1] = new IntWithString { Id = 2, Label = new WireString("second") };
            sent.Position.SlotCount = 2;
            sent.Position.Tags[0] = new WireString("lobbyKey");
            sent.Position.TagCount = 1;

            Protocol2.Buffer buffer = new Protocol2.Buffer(8);
            Assert.True(sent.Write(ref buffer));
            LedgerEntry read = new LedgerEntry();
            Assert.True(read.Read(ref buffer));

            Assert.Equal(77UL, read.Reference);
            Assert.Equal(2, read.Delta);
            Assert.Equal("MB_Demo002A", read.Position.Header.Value);
            Assert.Equal(2, read.Position.SlotCount);
            Assert.Equal("second", read.Position.Slots[1].Label.Value);
            Assert.Equal("lobbyKey", read.Position.Tags[0].Value);
            Assert.Equal(0u, buffer.GetDataLen());
        }

        [Fact]
        public void TruncatedRecordFailsToReadWithoutThrowing()
        {
            Protocol2.Buffer buffer = new Protocol2.Buffer(16);
            buffer.WriteInt32(0);
            buffer.WriteUInt32(1000);   // a string length longer than what follows
            SequencedMessage read = new SequencedMessage();
            Assert.False(read.Read(ref buffer));
            Assert.Equal(0, buffer.ReadInt32());
        }

        [Fact]
        public void RpcValuesRoundTrip()
        {
            Hashtable table = new Hashtable { { "key", 5 }, { (byte)3, "three" } };
            object[] values = new object[] {
                null, true, (byte)7, (short)-3, 42, -5L, 3u, 9UL, 1.5f, 2.25, "text",
                new Vector3(1, 2, 3), new Quaternion(0, 0, 0.5f, 1), new Vector2(4, 5),
                new int[] { 1, 2, 3 }, new float[] { 0.5f }, new string[] { "a", "bc" }, new byte[] { 9, 8 },
                new object[] { 1, "x" }, table, new Dictionary<string, int> { { "d", 4 } },
            };
            WireByteBlock[] blocks = ValueSerializer.ToWireValues(ref values);
            object[] read = ValueSerializer.FromWireValues(ref blocks);

            Assert.Equal(values.Length, read.Length);
            for (int i = 0; i < 14; ++i) {
                Assert.Equal(values[i], read[i]);
            }
            Assert.Equal(new int[] { 1, 2, 3 }, read[14]);
            Assert.Equal(new float[] { 0.5f }, read[15]);
            Assert.Equal(new string[] { "a", "bc" }, read[16]);
            Assert.Equal(new byte[] { 9, 8 }, read[17]);
            Assert.Equal(new object[] { 1, "x" }, read[18]);
            Hashtable readTable = (Hashtable)read[19];
            Assert.Equal(5, readTable["key"]);
            Assert.Equal("three", readTable[(byte)3]);
            Assert.Equal(4, ((Dictionary<string, int>)read[20])["d"]);
        }

        [Fact]
        public void ParametersRoundTripByKey()
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object> {
                { 244, (byte)202 }, { 0, "brushs/on_brush 2" }, { 1, new Vector3(0.1f, 0.8f, 0) },
            };
            StringAndBlock[] entries = ParameterSerializer.A(ref parameters);
            Dictionary<byte, object> read = ParameterSerializer.A(ref entries);
            Assert.Equal(parameters, read);

            Hashtable table = new Hashtable { { "mode", 3 } };
            entries = ParameterSerializer.A(ref table);
            Assert.Equal(3, ParameterSerializer.A(ref entries, (ushort)entries.Length)["mode"]);

            Hashtable none = null;
            Assert.Empty(ParameterSerializer.A(ref none));
        }
    }
}
