/*
 * A message of an Int32 followed by up to MaxItems SimpleRecordBlock entries behind a UInt16
 * count. Every constructor preallocates each slot with an empty block, and ItemCount marks how
 * many leading entries Write sends and Read fills. Each path rejects a count larger than MaxItems:
 * the constructors throw, while Write and Read return false.
 */
using App.Session;

namespace Messages
{
    internal class ItemListMessage
    {
        private const ushort MaxItems = 255;

        public int Number;
        /// <summary>
        /// Each constructor allocates this MaxItems long, so any accepted count up to 255 indexes
        /// inside it.
        /// </summary>
        public SimpleRecordBlock[] Items;
        public ushort ItemCount;

        public ItemListMessage()
        {
            Number = 0;
            Items = new SimpleRecordBlock[MaxItems];
            for (ushort index = 0; index < MaxItems; index++)
            {
                Items[index] = new SimpleRecordBlock();
            }
            ItemCount = 0;
        }

        /// <summary>
        /// Throws on oversize counts; only the first itemCount blocks are deep-copied and the rest
        /// are empty.
        /// </summary>
        public ItemListMessage(ref int number, ref SimpleRecordBlock[] items, ref ushort itemCount)
        {
            if (itemCount > MaxItems)
            {
                throw new System.ArgumentOutOfRangeException(Private.PrivateClass.s());
            }
            Number = number;
            ItemCount = itemCount;
            Items = new SimpleRecordBlock[MaxItems];
            for (ushort index = 0; index < MaxItems; index++)
            {
                Items[index] = (index < ItemCount) ? new SimpleRecordBlock(ref items[index]) : new SimpleRecordBlock();
            }
        }

        public ItemListMessage(ref ItemListMessage other)
        {
            // ItemCount is public and may exceed capacity, so it is rechecked before the copy loop
            // indexes the source array.
            if (other.ItemCount > MaxItems)
            {
                throw new System.ArgumentOutOfRangeException(Private.PrivateClass.T());
            }
            Number = other.Number;
            ItemCount = other.ItemCount;
            Items = new SimpleRecordBlock[MaxItems];
            for (ushort index = 0; index < MaxItems; index++)
            {
                Items[index] = (index < ItemCount) ? new SimpleRecordBlock(ref other.Items[index]) : new SimpleRecordBlock();
            }
        }

        public ushort GetOpcode()
        {
            return 2009;
        }

        public bool Write(ref Protocol2.Buffer buffer)
        {
            if (ItemCount > MaxItems)
            {
                return false;
            }
            // Number and count go out before the blocks; Read expects exactly this order.
            if (!buffer.WriteInt32(Number) || !buffer.WriteUInt16(ItemCount))
            {
                return false;
            }
            for (ushort index = 0; index < ItemCount; index++)
            {
                if (!Items[index].Write(ref buffer))
                {
                    return false;
                }
            }
            return true;
        }

        public bool Read(ref Protocol2.Buffer buffer)
        {
            Number = buffer.ReadInt32();
            // A rejected count such as 300 stays in ItemCount after Read returns false, and then
            // Write refuses the message.
            ItemCount = buffer.ReadUInt16();
            if (ItemCount > MaxItems)
            {
                return false;
            }
            for (ushort index = 0; index < ItemCount; index++)
            {
                if (!Items[index].Read(ref buffer))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
