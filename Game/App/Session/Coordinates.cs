/*
 * Holds three Int32 values and moves them through a Protocol2.Buffer in the fixed order Left, Top,
 * Depth. Write and Read share that order, and Write stops at the first write that fails.
 */
namespace App.Session
{
    internal class Coordinates
    {
        public int Left;
        public int Top;
        public int Depth;

        public Coordinates()
        {
            Left = 0;
            Top = 0;
            Depth = 0;
        }

        public Coordinates(ref int left, ref int top, ref int depth)
        {
            Left = left;
            Top = top;
            Depth = depth;
        }

        public Coordinates(ref Coordinates other)
        {
            Left = other.Left;
            Top = other.Top;
            Depth = other.Depth;
        }

        public bool Write(ref Protocol2.Buffer buffer)
        {
            return buffer.WriteInt32(Left)
                && buffer.WriteInt32(Top)
                && buffer.WriteInt32(Depth);
        }

        public bool Read(ref Protocol2.Buffer buffer)
        {
            Left = buffer.ReadInt32();
            Top = buffer.ReadInt32();
            Depth = buffer.ReadInt32();
            // Returns true whatever the buffer yielded, so a caller chaining records gets no read
            // failure from here.
            return true;
        }
    }
}
