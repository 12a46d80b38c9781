/*
 * Defines length-prefixed wire types that serialize themselves into and out of a Protocol2.Buffer:
 * a UTF-8 string, a byte array, a tagged byte block, and records built from them. Each type's
 * Write appends its fields in declaration order, and its Read decodes them in that same order.
 * Both stop and return false at the first nested call that reports failure. Composite types call
 * their members' Write and Read in turn, so a record's byte layout is its members' layouts placed
 * end to end. Copy constructors build new nested instances, and the ref parameters on constructors
 * are only read, never assigned back. The disposable types release nested data from the outside in
 * through Dispose.
 */
using System;
using System.Text;


namespace App.Session
{
/** 文字列型(サイズ付き) */
internal class WireString
{
/** 文字列データ */
public String Value;

/// <summary>
/// Goes on the wire as a 4-byte unsigned length counting UTF-8 bytes, not characters, followed by
/// those bytes; for example "aé" is written as length 3 and then 3 bytes.
/// </summary>
public WireString()
{
// Starts as the empty string, so Write on a default instance emits a zero length and no payload
// bytes.
Value = String.Empty;
}

public WireString(String value)
{
Value = value;
}

public WireString(ref String value)
{
Value = value;
}

public WireString(ref WireString other)
{
Value = other.Value;
}

/// <summary>
/// Requires the exact WireString type, so an instance of a derived class never compares equal to a
/// WireString.
/// </summary>
public override Boolean Equals(Object obj)
{
return typeof(WireString) == obj.GetType() && Value == ((WireString)obj).Value;
}

/// <summary>
/// Every instance hashes to 0, which stays consistent with Equals for any Value.
/// </summary>
public override Int32 GetHashCode()
{
return 0;
}

/** 構造体から送信バッファへ適用する */
public Boolean Write(ref Protocol2.Buffer buffer)
{
// Value must not be null here, since Encoding.GetBytes(string) throws ArgumentNullException for
// null; an empty string yields zero bytes.
Byte[] bytes = System.Text.Encoding.UTF8.GetBytes(Value);
// The prefix is the encoded byte count, so the reader can allocate and read exactly that many
// bytes before decoding.
if (!buffer.WriteUInt32((UInt32)bytes.Length)) {
return false;
}
if (!buffer.Write(bytes, (UInt32)bytes.Length)) {
return false;
}
return true;
}

/** 受信バッファから構造体へ適用する */
public Boolean Read(ref Protocol2.Buffer buffer)
{
UInt32 bs = buffer.ReadUInt32();
// A declared length larger than what GetDataLen reports is refused before the array is allocated,
// so a corrupt prefix such as 0xFFFFFFFF does not lead to a huge allocation unless the buffer
// reports that much.
if (bs > buffer.GetDataLen()) {
return false;
}
var data = new Byte[bs];
if (!buffer.Read(ref data, bs)) {
return false;
}
// Value is assigned only after all bytes were read, so on any earlier failure it keeps its
// previous text.
Value = System.Text.Encoding.UTF8.GetString(data);
return true;
}
}

/** 可変長バイナリ型(サイズ付き) */
public class WireBytes : IDisposable
{
/** バイナリデータ */
public Byte[] Bytes;

/// <summary>
/// Uses the same layout as WireString but with raw bytes: a 4-byte unsigned count and then the
/// bytes unchanged; a default instance writes a zero count.
/// </summary>
public WireBytes()
{
Bytes = new Byte[0];
}

/// <summary>
/// Copies the input into a new array, so later changes to the caller's array do not reach this
/// instance; a one-byte input is copied by direct assignment, and a zero-length input yields an
/// empty array.
/// </summary>
public WireBytes(Byte[] bytes)
{
Bytes = new Byte[bytes.Length];
if (bytes.Length == 1) {
Bytes[0] = bytes[0];
} else {
Array.Copy(bytes, Bytes, bytes.Length);
}
}

public WireBytes(ref Byte[] bytes)
{
Bytes = new Byte[bytes.Length];
if (bytes.Length == 1) {
Bytes[0] = bytes[0];
} else {
Array.Copy(bytes, Bytes, bytes.Length);
}
}

public WireBytes(ref WireBytes other)
{
Bytes = new Byte[other.Bytes.Length];
if (other.Bytes.Length == 1) {
Bytes[0] = other.Bytes[0];
} else {
Array.Copy(other.Bytes, Bytes, other.Bytes.Length);
}
}

/// <summary>
/// Copies length bytes from unmanaged memory at data into a managed array; data must point to at
/// least that many readable bytes, and a negative length makes new Byte[length] throw
/// OverflowException.
/// </summary>
public unsafe WireBytes(IntPtr data, Int32 length)
{
Bytes = new Byte[length];
if (length == 1) {
Bytes[0] = *((Byte*)data.ToPointer());
} else {
System.Runtime.InteropServices.Marshal.Copy(data, Bytes, 0, length);
}
}

public override Boolean Equals(Object obj)
{
// Compares contents, so two copies holding the same bytes are equal.
return typeof(WireBytes) == obj.GetType() && System.Linq.Enumerable.SequenceEqual(Bytes, ((WireBytes)obj).Bytes);
}

public override Int32 GetHashCode()
{
return 0;
}

/** 構造体から送信バッファへ適用する */
public Boolean Write(ref Protocol2.Buffer buffer)
{
// Count and bytes come from the current array, so Write must not be called after Dispose has set
// Bytes to null.
if (!buffer.WriteUInt32((UInt32)Bytes.Length)) {
return false;
}
if (!buffer.Write(Bytes, (UInt32)Bytes.Length)) {
return false;
}
return true;
}

/** 受信バッファから構造体へ適用する */
public Boolean Read(ref Protocol2.Buffer buffer)
{
UInt32 bs = buffer.ReadUInt32();
if (bs > buffer.GetDataLen()) {
return false;
}
// The old array is replaced before the bytes are read, so after a failure past the length check
// the earlier contents are already gone.
Bytes = new Byte[bs];
if (!buffer.Read(ref Bytes, bs)) {
return false;
}
return true;
}

/// <summary>
/// Dispose(true) drops the array, and the disposed flag makes any later call a no-op.
/// </summary>
public void Dispose()
{
Dispose(true);
GC.SuppressFinalize(this);
}

private Boolean disposed;

protected virtual void Dispose(Boolean disposing)
{
if (disposed) {
return;
}
if (disposing) {
// Only the managed reference is dropped; this type holds nothing unmanaged to release.
Bytes = null;
}
disposed = true;
}
}

/** 汎用データ */
internal class WireByteBlock : IDisposable
{
/** 種別 */
public Byte Tag;
/** 本体 */
public WireBytes Payload;

/// <summary>
/// Wire layout is one tag byte followed by the WireBytes payload; for example tag 7 with payload
/// {1, 2} takes 1 + 4 + 2 = 7 bytes.
/// </summary>
public WireByteBlock()
{
Tag = 0;
Payload = new WireBytes();
}

/// <summary>
/// The payload goes through the WireBytes copy constructor, so this block never shares its byte
/// array with the argument.
/// </summary>
public WireByteBlock(ref Byte tag, ref WireBytes payload)
{
Tag = tag;
Payload = new WireBytes(ref payload);
}

public WireByteBlock(ref WireByteBlock other)
{
Tag = other.Tag;
Payload = new WireBytes(ref other.Payload);
}

/** 構造体から送信バッファへ適用する */
public Boolean Write(ref Protocol2.Buffer buffer)
{
if (!buffer.WriteUInt8(Tag)) {
return false;
}
if (!Payload.Write(ref buffer)) {
return false;
}
return true;
}

/** 受信バッファから構造体へ適用する */
public Boolean Read(ref Protocol2.Buffer buffer)
{
// The tag is read without a failure check; only the payload read can make this method return
// false.
Tag = buffer.ReadUInt8();
if (!Payload.Read(ref buffer)) {
return false;
}
return true;
}

public void Dispose()
{
Dispose(true);
GC.SuppressFinalize(this);
}

private Boolean disposed;

protected virtual void Dispose(Boolean disposing)
{
if (disposed) {
return;
}
if (disposing) {
// The payload is disposed before the reference is dropped, so its own array is released as well.
Payload.Dispose();
Payload = null;
}
disposed = true;
}

/// <summary>
/// Disposes each non-null element and leaves the array and its slots in place.
/// </summary>
public static void DisposeAll(WireByteBlock[] items)
{
for (UInt32 i = 0; i < items.Length; i++) {
if (items[i] != null) {
items[i].Dispose();
}
}
}
}

/** 汎用プロパティ */
internal class StringAndBlock : IDisposable
{
/** プロパティキー */
public WireString Head;
/** プロパティバリュー */
public WireByteBlock Body;

/// <summary>
/// Serializes as a WireString key followed by a WireByteBlock: length-prefixed UTF-8 text, a tag
/// byte, then a length-prefixed payload.
/// </summary>
public StringAndBlock()
{
Head = new WireString();
Body = new WireByteBlock();
}

public StringAndBlock(ref WireString head, ref WireByteBlock body)
{
Head = new WireString(ref head);
Body = new WireByteBlock(ref body);
}

public StringAndBlock(ref StringAndBlock other)
{
Head = new WireString(ref other.Head);
Body = new WireByteBlock(ref other.Body);
}

/** 構造体から送信バッファへ適用する */
public Boolean Write(ref Protocol2.Buffer buffer)
{
if (!Head.Write(ref buffer)) {
return false;
}
if (!Body.Write(ref buffer)) {
return false;
}
return true;
}

/** 受信バッファから構造体へ適用する */
public Boolean Read(ref Protocol2.Buffer buffer)
{
// Head is decoded first; if it fails, Body is left untouched.
if (!Head.Read(ref buffer)) {
return false;
}
if (!Body.Read(ref buffer)) {
return false;
}
return true;
}

public void Dispose()
{
Dispose(true);
GC.SuppressFinalize(this);
}

private Boolean disposed;

protected virtual void Dispose(Boolean disposing)
{
if (disposed) {
return;
}
if (disposing) {
// Head holds nothing disposable and is only dropped, while Body is disposed so that its payload is
// released too.
Head = null;
Body.Dispose();
Body = null;
}
disposed = true;
}

public static void DisposeAll(StringAndBlock[] items)
{
for (UInt32 i = 0; i < items.Length; i++) {
if (items[i] != null) {
items[i].Dispose();
}
}
}
}

/// <summary>
/// Wire layout is the length-prefixed text followed by one flag byte.
/// </summary>
internal class StringWithFlag
{
public WireString Text;
public Byte Flag;

public StringWithFlag()
{
Text = new WireString();
Flag = 0;
}

public StringWithFlag(ref WireString text, ref Byte flag)
{
Text = new WireString(ref text);
Flag = flag;
}

public StringWithFlag(ref StringWithFlag other)
{
Text = new WireString(ref other.Text);
Flag = other.Flag;
}

/** 構造体から送信バッファへ適用する */
public Boolean Write(ref Protocol2.Buffer buffer)
{
if (!Text.Write(ref buffer)) {
return false;
}
if (!buffer.WriteUInt8(Flag)) {
return false;
}
return true;
}

/** 受信バッファから構造体へ適用する */
public Boolean Read(ref Protocol2.Buffer buffer)
{
if (!Text.Read(ref buffer)) {
return false;
}
Flag = buffer.ReadUInt8();
return true;
}
}

/// <summary>
/// Same layout and code as StringWithFlag; only the type differs, so one cannot be passed where the
/// other is expected.
/// </summary>
internal class StringWithFlagStrict
{
public WireString Text;
public Byte Flag;

public StringWithFlagStrict()
{
Text = new WireString();
Flag = 0;
}

public StringWithFlagStrict(ref WireString text, ref Byte flag)
{
Text = new WireString(ref text);
Flag = flag;
}

public StringWithFlagStrict(ref StringWithFlagStrict other)
{
Text = new WireString(ref other.Text);
Flag = other.Flag;
}

/** 構造体から送信バッファへ適用する */
public Boolean Write(ref Protocol2.Buffer buffer)
{
if (!Text.Write(ref buffer)) {
return false;
}
if (!buffer.WriteUInt8(Flag)) {
return false;
}
return true;
}

/** 受信バッファから構造体へ適用する */
public Boolean Read(ref Protocol2.Buffer buffer)
{
if (!Text.Read(ref buffer)) {
return false;
}
Flag = buffer.ReadUInt8();
return true;
}
}

/// <summary>
/// Wire layout is the name, one mode byte, then two 4-byte signed integers; a name "ab" gives 4 + 2
/// + 1 + 4 + 4 = 15 bytes.
/// </summary>
internal class StringWithHeaderInts
{
public WireString Name;
public Byte Mode;
public Int32 StartIndex;
public Int32 EndIndex;

public StringWithHeaderInts()
{
Name = new WireString();
Mode = 0;
StartIndex = 0;
EndIndex = 0;
}

public StringWithHeaderInts(ref WireString name, ref Byte mode, ref Int32 startIndex, ref Int32 endIndex)
{
Name = new WireString(ref name);
Mode = mode;
StartIndex = startIndex;
EndIndex = endIndex;
}

public StringWithHeaderInts(ref StringWithHeaderInts other)
{
Name = new WireString(ref other.Name);
Mode = other.Mode;
StartIndex = other.StartIndex;
EndIndex = other.EndIndex;
}

/** 構造体から送信バッファへ適用する */
public Boolean Write(ref Protocol2.Buffer buffer)
{
if (!Name.Write(ref buffer)) {
return false;
}
if (!buffer.WriteUInt8(Mode)) {
return false;
}
if (!buffer.WriteInt32(StartIndex)) {
return false;
}
if (!buffer.WriteInt32(EndIndex)) {
return false;
}
return true;
}

/** 受信バッファから構造体へ適用する */
public Boolean Read(ref Protocol2.Buffer buffer)
{
if (!Name.Read(ref buffer)) {
return false;
}
Mode = buffer.ReadUInt8();
// No relation between StartIndex and EndIndex is checked on read or on write.
StartIndex = buffer.ReadInt32();
EndIndex = buffer.ReadInt32();
return true;
}
}

/// <summary>
/// Holds up to 15 entries and 15 labels in fixed arrays; EntryCount and LabelCount give how many
/// leading slots are in use, and only those slots are written or read.
/// </summary>
internal class ComplexRecord
{
public WireString Title;
public Byte Kind;
public Byte Level;
public Byte Flags;
public StringAndBlock[] Entries;
public UInt16 EntryCount;
public WireString[] Labels;
public UInt16 LabelCount;

public ComplexRecord()
{
Title = new WireString();
Kind = 0;
Level = 0;
Flags = 0;
// Every slot gets an instance here because Read decodes into the existing slot objects instead of
// creating new ones.
Entries = new StringAndBlock[15];
for (UInt16 i = 0; i < 15; ++i) {
Entries[i] = new StringAndBlock();
}
EntryCount = 0;
Labels = new WireString[15];
for (UInt16 i = 0; i < 15; ++i) {
Labels[i] = new WireString();
}
LabelCount = 0;
}

public ComplexRecord(ref WireString title, ref Byte kind, ref Byte level, ref Byte flags, ref StringAndBlock[] entries, ref UInt16 entryCount, ref WireString[] labels, ref UInt16 labelCount)
{
// Counts above the 15 available slots are rejected before anything is copied.
if (entryCount > 15) {
throw new ArgumentOutOfRangeException(Private.PrivateClass.m());
}
if (labelCount > 15) {
throw new ArgumentOutOfRangeException(Private.PrivateClass.N());
}
Title = new WireString(ref title);
Kind = kind;
Level = level;
Flags = flags;
EntryCount = entryCount;
// Slots past the count are filled empty in this constructor, as in the default one, so reading into
// an instance built this way has slots to decode into.
Entries = new StringAndBlock[15];
for (UInt16 i = 0; i < 15; ++i) {
// Only the first EntryCount elements of entries are touched, so the argument array may be shorter
// than 15 as long as it holds that many.
Entries[i] = (i < EntryCount) ? new StringAndBlock(ref entries[i]) : new StringAndBlock();
}
LabelCount = labelCount;
Labels = new WireString[15];
for (UInt16 i = 0; i < 15; ++i) {
Labels[i] = (i < LabelCount) ? new WireString(ref labels[i]) : new WireString();
}
}

/// <summary>
/// Throws when the source holds a count above 15, which it can after a Read that rejected its
/// count.
/// </summary>
public ComplexRecord(ref ComplexRecord other)
{
if (other.EntryCount > 15) {
throw new ArgumentOutOfRangeException(Private.PrivateClass.n());
}
if (other.LabelCount > 15) {
throw new ArgumentOutOfRangeException(Private.PrivateClass.O());
}
Title = new WireString(ref other.Title);
Kind = other.Kind;
Level = other.Level;
Flags = other.Flags;
EntryCount = other.EntryCount;
Entries = new StringAndBlock[15];
for (UInt16 i = 0; i < 15; ++i) {
Entries[i] = (i < EntryCount) ? new StringAndBlock(ref other.Entries[i]) : new StringAndBlock();
}
LabelCount = other.LabelCount;
Labels = new WireString[15];
for (UInt16 i = 0; i < 15; ++i) {
Labels[i] = (i < LabelCount) ? new WireString(ref other.Labels[i]) : new WireString();
}
}

/** 構造体から送信バッファへ適用する */
public Boolean Write(ref Protocol2.Buffer buffer)
{
// Counts are checked before the first byte is written, so an out-of-range count sends nothing.
if (EntryCount > 15) {
return false;
}
if (LabelCount > 15) {
return false;
}
// Layout is title, kind, level, flags, a 2-byte entry count, the entries, a 2-byte label count,
// then the labels; a record with an empty title and no entries or labels takes 4 + 3 + 2 + 2 = 11
// bytes.
if (!Title.Write(ref buffer)) {
return false;
}
if (!buffer.WriteUInt8(Kind)) {
return false;
}
if (!buffer.WriteUInt8(Level)) {
return false;
}
if (!buffer.WriteUInt8(Flags)) {
return false;
}
if (!buffer.WriteUInt16(EntryCount)) {
return false;
}
for (UInt16 i = 0; i < EntryCount; ++i) {
if (!Entries[i].Write(ref buffer)) {
return false;
}
}
if (!buffer.WriteUInt16(LabelCount)) {
return false;
}
for (UInt16 i = 0; i < LabelCount; ++i) {
if (!Labels[i].Write(ref buffer)) {
return false;
}
}
return true;
}

/** 受信バッファから構造体へ適用する */
public Boolean Read(ref Protocol2.Buffer buffer)
{
if (!Title.Read(ref buffer)) {
return false;
}
Kind = buffer.ReadUInt8();
Level = buffer.ReadUInt8();
Flags = buffer.ReadUInt8();
// The count is stored before it is checked, so a rejected value above 15 stays in EntryCount, and
// Write on this instance returns false until the count is reset.
EntryCount = buffer.ReadUInt16();
if (EntryCount > 15) {
return false;
}
// Slots at or past the new count keep whatever an earlier Read or constructor put there; Write
// ignores them.
for (UInt16 i = 0; i < EntryCount; ++i) {
if (!Entries[i].Read(ref buffer)) {
return false;
}
}
LabelCount = buffer.ReadUInt16();
if (LabelCount > 15) {
return false;
}
for (UInt16 i = 0; i < LabelCount; ++i) {
if (!Labels[i].Read(ref buffer)) {
return false;
}
}
return true;
}
}

/// <summary>
/// Wire layout is the 4-byte signed Id first, then the length-prefixed label.
/// </summary>
internal class IntWithString
{
public Int32 Id;
public WireString Label;

public IntWithString()
{
Id = 0;
Label = new WireString();
}

public IntWithString(ref Int32 id, ref WireString label)
{
Id = id;
Label = new WireString(ref label);
}

public IntWithString(ref IntWithString other)
{
Id = other.Id;
Label = new WireString(ref other.Label);
}

/** 構造体から送信バッファへ適用する */
public Boolean Write(ref Protocol2.Buffer buffer)
{
if (!buffer.WriteInt32(Id)) {
return false;
}
if (!Label.Write(ref buffer)) {
return false;
}
return true;
}

/** 受信バッファから構造体へ適用する */
public Boolean Read(ref Protocol2.Buffer buffer)
{
Id = buffer.ReadInt32();
if (!Label.Read(ref buffer)) {
return false;
}
return true;
}
}

/// <summary>
/// Wire layout is one code byte first, then the length-prefixed message.
/// </summary>
internal class ByteWithString
{
public Byte Code;
public WireString Message;

public ByteWithString()
{
Code = 0;
Message = new WireString();
}

public ByteWithString(ref Byte code, ref WireString message)
{
Code = code;
Message = new WireString(ref message);
}

public ByteWithString(ref ByteWithString other)
{
Code = other.Code;
Message = new WireString(ref other.Message);
}

/** 構造体から送信バッファへ適用する */
public Boolean Write(ref Protocol2.Buffer buffer)
{
if (!buffer.WriteUInt8(Code)) {
return false;
}
if (!Message.Write(ref buffer)) {
return false;
}
return true;
}

/** 受信バッファから構造体へ適用する */
public Boolean Read(ref Protocol2.Buffer buffer)
{
Code = buffer.ReadUInt8();
if (!Message.Read(ref buffer)) {
return false;
}
return true;
}
}
}
