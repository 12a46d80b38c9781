/*
 * Round-trips message records and values through Protocol2.Buffer. Each Write appends to the
 * buffer and the matching Read consumes from the front, so several records can share one buffer if
 * they are read back in the order they were written. A final GetDataLen of 0 shows that the reads
 * took exactly the bytes the writes produced. Other tests check that a failed read returns false
 * rather than throwing, and that blocks built by copying read into arrays of their own. They also
 * cover ValueSerializer, which turns RPC arguments into wire blocks and back, and
 * ParameterSerializer, which converts keyed parameters.
 */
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
            sent.RoomId = 77;
            sent.PlayerId = 2;
            sent.Room.Header = new WireString("MB_Demo002A");
            sent.Room.HostId = 1;
            sent.Room.Slots[0] = new IntWithString { Id = 1, Label = new WireString("first") };
            sent.Room.Slots[1] = new IntWithString { Id = 2, Label = new WireString("second") };
            sent.Room.SlotCount = 2;
            sent.Room.Tags[0] = new WireString("lobbyKey");
            sent.Room.TagCount = 1;

            Protocol2.Buffer buffer = new Protocol2.Buffer(8);
            Assert.True(sent.Write(ref buffer));
            LedgerEntry read = new LedgerEntry();
            Assert.True(read.Read(ref buffer));

            // RoomId compares as a ulong (77UL), although it was set from the int literal 77.
            Assert.Equal(77UL, read.RoomId);
            Assert.Equal(2, read.PlayerId);
            Assert.Equal("MB_Demo002A", read.Room.Header.Value);
            Assert.Equal(2, read.Room.SlotCount);
            Assert.Equal("second", read.Room.Slots[1].Label.Value);
            Assert.Equal("lobbyKey", read.Room.Tags[0].Value);
            // Zero bytes are left, so the read consumed the whole record.
            Assert.Equal(0u, buffer.GetDataLen());
        }

        [Fact]
        public void TruncatedRecordFailsToReadWithoutThrowing()
        {
            Protocol2.Buffer buffer = new Protocol2.Buffer(16);
            buffer.WriteInt32(0);
            buffer.WriteUInt32(1000);   // a string length longer than what follows
            SequencedMessage read = new SequencedMessage();
            // The length field promises 1000 bytes that are not there, and Read reports false
            // instead of throwing.
            Assert.False(read.Read(ref buffer));
            // The test expects the failed Read to leave the read position at the start, so the
            // first Int32, 0, is read again.
            Assert.Equal(0, buffer.ReadInt32());

            // A slot cut short fails the whole record.
            SimpleRecordBlock sent = new SimpleRecordBlock();
            sent.Slots[0].Label = new WireString("first");
            sent.SlotCount = 1;
            Protocol2.Buffer whole = new Protocol2.Buffer(64);
            Assert.True(sent.Write(ref whole));
            byte[] bytes = whole.GetData();
            Protocol2.Buffer cut = new Protocol2.Buffer(64);
            cut.Write(bytes, (uint)bytes.Length - 7);   // the label's length stays, its text and the group count go
            // A shortened slot fails the whole record, not just that slot.
            Assert.False(new SimpleRecordBlock().Read(ref cut));
        }

        [Fact]
        public void CopiedRecordsReadLargerListsIntoEntriesOfTheirOwn()
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object> { { 1, "one" }, { 2, "two" } };
            StringAndBlock[] entries = ParameterSerializer.ToEntries(ref parameters);
            WireString[] tags = { new WireString("a"), new WireString("b") };
            // The counts and byte fields are passed by ref, so they must be variables: two is the
            // count 2, and flag fills the byte fields with 0.
            ushort two = 2;
            byte flag = 0;
            WireString header = new WireString("h");

            RecordBlock record = new RecordBlock();
            record.Slots[1].Label = new WireString("second");
            record.SlotCount = 2;
            record.Groups = entries;
            record.GroupCount = 2;
            record.Tags = tags;
            record.TagCount = 2;
            Protocol2.Buffer buffer = new Protocol2.Buffer(64);
            Assert.True(record.Write(ref buffer));
            RecordBlock emptyRecord = new RecordBlock();
            // Built from an empty record and then read a record with two tags, so the copy must
            // hold lists at least as long as those it reads.
            RecordBlock copiedRecord = new RecordBlock(ref emptyRecord);
            Assert.True(copiedRecord.Read(ref buffer));
            Assert.Equal("b", copiedRecord.Tags[1].Value);

            SimpleRecordBlock simple = new SimpleRecordBlock();
            simple.Groups = entries;
            simple.GroupCount = 2;
            Assert.True(simple.Write(ref buffer));
            SimpleRecordBlock emptySimple = new SimpleRecordBlock();
            SimpleRecordBlock copiedSimple = new SimpleRecordBlock(ref emptySimple);
            Assert.True(copiedSimple.Read(ref buffer));
            Assert.Equal(entries[1].Head.Value, copiedSimple.Groups[1].Head.Value);

            // SlotList and TagList go over the same entries and tags with count 2, then read back
            // into copies of empty lists.
            Assert.True(new SlotList(ref entries, ref two).Write(ref buffer));
            SlotList emptySlots = new SlotList();
            Assert.True(new SlotList(ref emptySlots).Read(ref buffer));
            Assert.True(new TagList(ref tags, ref two).Write(ref buffer));
            TagList emptyTags = new TagList();
            Assert.True(new TagList(ref emptyTags).Read(ref buffer));

            // A copied block reads into entries of its own, leaving the original as it was.
            LabeledBlock original = new LabeledBlock(ref flag, ref flag, ref header, ref flag, ref entries, ref two);
            LabeledBlock copy = new LabeledBlock(ref original);
            string head = entries[0].Head.Value;
            // A fresh entries array from the same parameters, with only the first Head changed, so
            // the read is visible as "other".
            StringAndBlock[] others = ParameterSerializer.ToEntries(ref parameters);
            others[0].Head = new WireString("other");
            Assert.True(new LabeledBlock(ref flag, ref flag, ref header, ref flag, ref others, ref two).Write(ref buffer));
            Assert.True(copy.Read(ref buffer));
            Assert.Equal("other", copy.Entries[0].Head.Value);
            // Both the original block and the array it was built from keep their first head after
            // the copy's read.
            Assert.Equal(head, original.Entries[0].Head.Value);
            Assert.Equal(head, entries[0].Head.Value);
            // All records written in this test were read back in order, leaving the buffer empty.
            Assert.Equal(0u, buffer.GetDataLen());
        }

        [Fact]
        public void RingBuffersOfOneTypeKeepTheirOwnArrays()
        {
            mrs.RingBuffer<float> first = new mrs.RingBuffer<float>(4, 2);
            mrs.RingBuffer<float> second = new mrs.RingBuffer<float>(1, 1);
            // Get returns an array whose length is the first constructor argument, 4.
            Assert.Equal(4, first.Get().Length);
            // Each instance must own its storage, even with the same element type.
            Assert.NotSame(first.IndexOf(0), second.IndexOf(0));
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
            // Indices 0 to 13 (null through Vector2) compare with Equal directly. The arrays, the
            // Hashtable and the Dictionary from index 14 on are checked by content or by key.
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
            // The byte key must come back as a byte, or the lookup by (byte)3 finds nothing.
            Assert.Equal("three", readTable[(byte)3]);
            Assert.Equal(4, ((Dictionary<string, int>)read[20])["d"]);

            // chars beyond ASCII must also round-trip.
            object[] letters = new object[] { 'A', 'é', 'ж' };
            blocks = ValueSerializer.ToWireValues(ref letters);
            Assert.Equal(letters, ValueSerializer.FromWireValues(ref blocks));
        }

        [Fact]
        public void ParametersRoundTripByKey()
        {
            Dictionary<byte, object> parameters = new Dictionary<byte, object> {
                { 244, (byte)202 }, { 0, "brushs/on_brush 2" }, { 1, new Vector3(0.1f, 0.8f, 0) },
            };
            StringAndBlock[] entries = ParameterSerializer.ToEntries(ref parameters);
            Dictionary<byte, object> read = ParameterSerializer.ToDictionary(ref entries);
            // Equal compares the two dictionaries by content, covering the keys 244 and 0, a
            // string with a slash and a space, and a Vector3 with fractions.
            Assert.Equal(parameters, read);

            Hashtable table = new Hashtable { { "mode", 3 } };
            entries = ParameterSerializer.ToEntries(ref table);
            // ToHashtable reads as many entries as the count it is given, here all of them.
            Assert.Equal(3, ParameterSerializer.ToHashtable(ref entries, (ushort)entries.Length)["mode"]);

            Hashtable none = null;
            // A null Hashtable gives an empty entries array rather than null.
            Assert.Empty(ParameterSerializer.ToEntries(ref none));
        }
    }
}
