/*
 * Mixes two hash codes: it rotates the first left by five bits, adds the first again, then XORs in
 * the second.
 */
using System;
using System.Runtime.CompilerServices;

namespace System.Numerics.Hashing
{
    public static class HashHelpers
    {
        public static readonly int RandomSeed = new Random().Next(Int32.MinValue, Int32.MaxValue);

        public static int Combine(int h1, int h2)
        {
            return ((h1 << 5) | (int)((uint)h1 >> 27)) + h1 ^ h2;
        }
    }
}
