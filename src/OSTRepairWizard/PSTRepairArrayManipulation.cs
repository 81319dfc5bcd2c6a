/*
 * Wraps a byte array with a movable cursor and reads single bytes, byte runs and integers from it.
 * Every read uses the shared position: some overloads advance it and others only peek, chosen by a
 * bool flag or by the overload called. Most reads that start at or past the end of the buffer
 * return a zeroed array or 0 instead of throwing. Integers are decoded with BitConverter in
 * machine byte order.
 */
using System;
using OSTRepairWizard;

namespace OSTRepairWizard
{
    public class PSTRepairArrayManipulation
    {
        public byte[] array;
        private long position;
        private int length;
public PSTRepairArrayManipulation(byte[] array)
{
    // Keeps the caller's array itself, not a copy, so changes made through either reference are
    // seen by the other.
    this.array = array;
    this.position = 0L;
    this.length = array.Length;
}
/// <summary>
/// The setter clamps negative values to 0, so setting -5 gives 0. There is no upper clamp; a
/// position past the end is accepted and left to each read to handle.
/// </summary>
public long Position
{
    get
    {
        return this.position;
    }
    set
    {
        this.position = value;
        if (value < 0L)
        {
            this.position = 0L;
        }
    }
}
/// <summary>
/// A true flag reads and moves forward one byte; false peeks. There is no end check, so a position
/// past the end throws from the array index.
/// </summary>
public byte ReadByte(bool flag)
{
    byte result;
    if (!flag)
    {
        result = this.array[checked((int)this.position)];
    }
    else
    {
        result = this.array[checked((int)this.position++)];
    }
    return result;
}
/// <summary>
/// Checks the whole range. With length 10, position 8 and size 4, the sum 12 is over 10, so four
/// zero bytes come back and the position is unchanged.
/// </summary>
public byte[] ReadBytes(int size)
{
    byte[] array = new byte[size];
    byte[] result;
    if (this.position + (long)size > (long)this.array.Length)
    {
        result = array;
    }
    else
    {
        int num = (int)this.position;
        Array.Copy(this.array, num, array, 0, size);
        this.position += size;
        result = array;
    }
    return result;
}
/// <summary>
/// Copies from the absolute index and never moves the position. The end test looks at the position,
/// not at the index.
/// </summary>
public byte[] ReadBytes(int size, int index)
{
    byte[] array = new byte[size];
    byte[] result;
    if (this.position >= this.array.Length)
    {
        result = array;
    }
    else
    {
        Array.Copy(this.array, index, array, 0, size);
        result = array;
    }
    return result;
}
/// <summary>
/// A false flag peeks and true advances by size. Only the start is tested, so a run that begins
/// inside the buffer but ends past it makes Array.Copy throw.
/// </summary>
public byte[] ReadBytes(int size, bool flag)
{
    byte[] array;
    byte[] result;
    if (!flag)
    {
        array = new byte[size];
        if (this.position >= this.array.Length)
        {
            result = array;
        }
        else
        {
            Array.Copy(this.array, (int)this.position, array, 0, size);
            result = array;
        }
    }
    else
    {
        array = new byte[size];
        if (this.position >= this.array.Length)
        {
            result = array;
        }
        else
        {
            Array.Copy(this.array, (int)this.position, array, 0, size);
            this.position = this.position + (long)size;
            result = array;
        }
    }
    return result;
}
/// <summary>
/// Decodes with ToInt32, which needs four bytes in the temporary array. Bytes 10 00 00 00 give 16.
/// A true flag always advances by 4, whatever size is.
/// </summary>
public int ReadNumber(int size, bool flag)
{
    byte[] array;
    int result;
    if (!flag)
    {
        array = new byte[size];
        if (this.position >= this.array.Length)
        {
            result = 0;
        }
        else
        {
            Array.Copy(this.array, (int)this.position, array, 0, size);
            result = BitConverter.ToInt32(array, 0);
        }
    }
    else
    {
        array = new byte[size];
        if (this.position >= this.array.Length)
        {
            result = 0;
        }
        else
        {
            Array.Copy(this.array, (int)this.position, array, 0, size);
            this.position += 4L;
            result = BitConverter.ToInt32(array, 0);
        }
    }
    return result;
}
/// <summary>
/// Decodes with ToInt64, which needs eight bytes. A true flag always advances by 8.
/// </summary>
public long ReadNumber(long size, bool flag)
{
    byte[] array;
    long result;
    if (!flag)
    {
        array = new byte[checked((int)size)];
        if (this.position >= this.array.Length)
        {
            result = 0L;
        }
        else
        {
            Array.Copy(this.array, (int)this.position, array, 0, (int)size);
            result = BitConverter.ToInt64(array, 0);
        }
    }
    else
    {
        array = new byte[checked((int)size)];
        if (this.position >= this.array.Length)
        {
            result = 0L;
        }
        else
        {
            Array.Copy(this.array, (int)this.position, array, 0, (int)size);
            this.position += 8L;
            result = BitConverter.ToInt64(array, 0);
        }
    }
    return result;
}
    }
}
