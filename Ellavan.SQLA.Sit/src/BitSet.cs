/*
 * Holds a set of non-negative integers as a growable array of 32-bit words, with value v stored as
 * bit v % 32 of word v / 32. The two factory methods build a set by growing the array and setting
 * bits through GetBit. After that, |, & and Except each return a new instance, so no public member
 * changes an existing set. Equality compares the word arrays length first, so & always trims
 * trailing zero words and Except trims them when right is at least as long.
 */
using System;
using System.Linq;
using System.Runtime.Remoting.Metadata.W3cXsd2001;

internal sealed class BitSet
{
  /// <summary>
  /// Zero-length for Empty; word i covers values 32 * i through 32 * i + 31.
  /// </summary>
  private Int32[] array = new Int32[0];

  private BitSet() { }

  private BitSet(Int32[] array)
  {
    this.array = array;
  }

  /// <summary>
  /// Shared instance with no words; == compares contents, so any set with a zero-length array
  /// equals it.
  /// </summary>
  public static readonly BitSet Empty = new BitSet();

  /// <summary>
  /// Sets only bit maxValue; e.g. 40 gives two words with bit 8 of word 1 set.
  /// </summary>
  public static BitSet CreateSingle(Int32 maxValue)
  {
    var result = new BitSet();
    result.GetBit(maxValue, true);
    return result;
  }

  /// <summary>
  /// Sets bits 0 to maxValue - 1. Starting from the top grows the array once, on the first call.
  /// E.g. 33 gives words {-1, 1}, and 0 or less gives no words.
  /// </summary>
  public static BitSet CreateFirst(Int32 maxValue)
  {
    var result = new BitSet();

    for (Int32 i = maxValue - 1; i >= 0; i--)
      result.GetBit(i, true);

    return result;
  }

  /// <summary>
  /// Word index for a value; e.g. 31 gives 0 and 32 gives 1.
  /// </summary>
  private static Int32 GetByteNumber(Int32 value)
  {
    return (Int32)Math.Floor(value / 32f);
  }

  /// <summary>
  /// Sets the bit when set is true and clears it otherwise, first growing the array so its word
  /// exists.
  /// </summary>
  private void GetBit(Int32 value, Boolean set)
  {
    Init(value);
    var byteNumber = GetByteNumber(value);
    var number = array[byteNumber];
    // For non-negative values the shift is 0 to 31, so it stays inside one Int32; setting bit 31
    // makes the word negative.
    var bit = 0x01 << (value % 32);

    if (set)
      array[byteNumber] = number | bit;
    else
      array[byteNumber] = number & ~bit;
  }

  /// <summary>
  /// Grows to exactly the words needed, keeping the existing words; new words start at zero.
  /// </summary>
  private void Init(Int32 value)
  {
    var len = GetByteNumber(value) + 1;

    if (array.Length >= len)
      return;

    var initial = new Int32[len];
    Array.Copy(array, initial, array.Length);
    this.array = initial;
  }

  /// <summary>
  /// ORs the common prefix and copies the longer set's remaining words unchanged. E.g. with lengths
  /// 1 and 3, word 0 is ORed and words 1 and 2 come from the longer set.
  /// </summary>
  public static BitSet operator |(BitSet left, BitSet right)
  {
    if (left == Empty && right == Empty)
      return Empty;

    Int32[] result;
    Int32 offset;

    if (left.array.Length <= right.array.Length)
    {
      result = new Int32[right.array.Length];
      offset = left.array.Length;
      Array.Copy(right.array, offset, result, offset, result.Length - offset);
    }
    else
    {
      result = new Int32[left.array.Length];
      offset = right.array.Length;
      Array.Copy(left.array, offset, result, offset, result.Length - offset);
    }

    for (var i = 0; i < offset; i++)
      result[i] = left.array[i] | right.array[i];

    return new BitSet(result);
  }

  /// <summary>
  /// The result has at most the shorter length, since a bit beyond it cannot be in both sets.
  /// </summary>
  public static BitSet operator &(BitSet left, BitSet right)
  {
    if (left == Empty || right == Empty)
      return Empty;

    var len = Math.Min(left.array.Length, right.array.Length);
    var array = new Int32[len];
    var lastNonEmpty = -1;

    for (var i = 0; i < len; i++)
    {
      var number = left.array[i] & right.array[i];

      if (number != 0)
        lastNonEmpty = i;

      array[i] = number;
    }

    // Here array.Length equals len, so trailing zero words are always cut. E.g. {5, 0, 0} becomes
    // {5}, and an all-zero result becomes length 0 and returns Empty.
    if (len >= array.Length && lastNonEmpty < array.Length)
      Array.Resize(ref array, lastNonEmpty + 1);

    return array.Length != 0 ? new BitSet(array) : Empty;
  }

  /// <summary>
  /// Copies this set and clears right's bits in the shared words; words past right's length stay as
  /// they are. E.g. {6, 1} except {2} gives {4, 1}.
  /// </summary>
  public BitSet Except(BitSet right)
  {
    var min = Math.Min(array.Length, right.array.Length);
    var result = new Int32[array.Length];
    Array.Copy(array, result, result.Length);
    var lastNonEmpty = -1;

    for (var i = 0; i < min; i++)
    {
      var number = array[i] & ~right.array[i];

      if (number != 0)
        lastNonEmpty = i;

      result[i] = number;
    }

    // Trims only when right covers every word of this set; otherwise the untouched upper words
    // keep the array at its full length.
    if (min >= result.Length && lastNonEmpty < result.Length)
      Array.Resize(ref result, lastNonEmpty + 1);

    return result.Length != 0 ? new BitSet(result) : Empty;
  }

  public override Boolean Equals(Object obj)
  {
    var right = obj as BitSet;

    if ((Object)right == null)
      return false;

    if (right.array.Length != this.array.Length)
      return false;

    for (var i = 0; i < right.array.Length; i++)
    {
      if (right.array[i] != array[i])
        return false;
    }

    return true;
  }

  /// <summary>
  /// XOR of all words; equal sets have equal words, so they get equal hashes.
  /// </summary>
  public override Int32 GetHashCode()
  {
    var result = 0;

    foreach (var i in array)
      result ^= i;

    return result;
  }

  public static bool operator ==(BitSet left, BitSet right)
  {
    if ((Object)left == (Object)right)
      return true;

    if ((Object)left == null || (Object)right == null)
      return false;

    return left.Equals(right);
  }

  public static bool operator !=(BitSet left, BitSet right)
  {
    return !(left == right);
  }

  /// <summary>
  /// Gives hex with the highest-value bits first. The word bytes are copied in memory order and
  /// reversed, then leading zeros are trimmed. On a little-endian machine {0x11} gives "11", and a
  /// set with no words gives an empty string.
  /// </summary>
  public String ToHexString()
  {
    var bytes = new Byte[array.Length * 4];
    Buffer.BlockCopy(array, 0, bytes, 0, bytes.Length);
    Array.Reverse(bytes);
    return new SoapHexBinary(bytes).ToString().TrimStart('0');
  }

  /// <summary>
  /// Returns a copy so callers cannot change the set's words.
  /// </summary>
  public Int32[] ToArray()
  {
    var result = new Int32[array.Length];
    Array.Copy(array, result, result.Length);
    return result;
  }
}
