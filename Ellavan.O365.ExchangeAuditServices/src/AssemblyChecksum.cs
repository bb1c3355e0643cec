/*
 * Computes a 64-bit value from this assembly's identity (its public key token and simple name) and
 * from metadata tokens of its own types. The value is cached only in encrypted form in a shared
 * TeaCipher instance. ComputeChecksum, DecryptBlock and EncryptBlock each return early unless the
 * calling assembly is this one and a fixed-depth stack frame belongs to a type declared in this
 * assembly. The first successful call finds the cache decrypting to zero, hashes the identity
 * bytes and stores the encrypted result; later calls only decrypt it. The Seed classes and Mixer
 * produce one of the two token inputs to the hash.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static class AssemblyChecksum
{
    /// <summary>
    /// This is the shared cache for the checksum and also the lock that serializes its first
    /// computation. The constructor encrypts zero, which is how an empty cache is recognised.
    /// </summary>
    private static TeaCipher _ekeys = new TeaCipher();
    /// <summary>
    /// Returns 0 when called from another assembly or when the stack check fails; otherwise it
    /// returns the cached or freshly computed value. Under the lock, a decrypted value of 0 means
    /// the value has not been computed yet, so a computed result that is itself 0 would be
    /// recomputed on every call. NoInlining keeps this method as its own stack frame, and both
    /// GetCallingAssembly and the frame index in isComp depend on that.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static long ComputeChecksum()
    {
        if (Assembly.GetCallingAssembly() != typeof(AssemblyChecksum).Assembly)
            return 0;
        if (!AssemblyChecksum.isValid())
        return 0;
        lock (_ekeys)
        {
            long num = _ekeys.DecryptBlock();
            if (num == 0L)
            {
                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                List<byte> byteList = new List<byte>();
                AssemblyName assemblyName;
                try
                {
                    assemblyName = executingAssembly.GetName();
                }
                catch
                {
                    assemblyName = new AssemblyName(executingAssembly.FullName);
                }
                byte[] publicKeyToken = assemblyName.GetPublicKeyToken();
                // An empty token is treated like a missing one, so only the name bytes and the
                // token bytes go into the hash.
                if (publicKeyToken != null && publicKeyToken.Length == 0)
                    publicKeyToken = (byte[])null;
                if (publicKeyToken != null)
                    byteList.AddRange((IEnumerable<byte>)publicKeyToken);
                // Encoding.Unicode is UTF-16 little-endian with two bytes per character, so a name
                // such as "Ab" adds the four bytes 41 00 62 00.
                byteList.AddRange((IEnumerable<byte>)Encoding.Unicode.GetBytes(assemblyName.Name));

                int metadataToken1 = AssemblyChecksum.GetMetadataToken(typeof(AssemblyChecksum));
                int metadataToken2 = AssemblyChecksum.SeedF.DeriveSeedF();
                // These eight bytes interleave the two 32-bit tokens in a fixed, non-sequential
                // order: bits 16–23 of the first, then bits 8–15 of the second, and so on.
                // Changing this order changes every result.
                byteList.Add((byte)(metadataToken1 >> 16));
                byteList.Add((byte)(metadataToken2 >> 8));
                byteList.Add((byte)(metadataToken1 >> 8));
                byteList.Add((byte)metadataToken2);
                byteList.Add((byte)metadataToken1);
                byteList.Add((byte)(metadataToken2 >> 16));
                byteList.Add((byte)(metadataToken1 >> 24));
                byteList.Add((byte)(metadataToken2 >> 24));
                int count = byteList.Count;
                ulong num1 = 0;
                // For each byte the code adds the byte, adds a 20-bit left shift, then xors in a
                // 12-bit right shift, with ulong wraparound. Starting from 0 with byte 1 this
                // gives 1, then 1048577, then 1048577 ^ 256 = 1048833. Each byte is zeroed once
                // consumed, so the list ends holding only zeros.
                for (int index = 0; index != count; ++index)
                {
                    num1 += (ulong)byteList[index];
                    num1 += num1 << 20;
                    num1 ^= num1 >> 12;
                    byteList[index] = (byte)0;
                }
                // Three more shift rounds run over the accumulated value, then a fixed 64-bit
                // constant is xored in before the result is encrypted into the cache.
                ulong num2 = num1 + (num1 << 6);
                ulong num3 = num2 ^ (num2 >> 22);
                ulong num4 = num3 + (num3 << 30);
                num = (long)num4;
                num ^= -8426390865016591236L;
                _ekeys.EncryptBlock(num);
            }
            return num;
        }
    }

    /// <summary>
    /// Delegates to isComp. Being its own non-inlined frame is part of the stack depth that isComp
    /// assumes.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool isValid()
    {
        if (!AssemblyChecksum.isComp())
            return false;
        return true;
    }

    /// <summary>
    /// Frame 0 is isComp, frame 1 is isValid and frame 2 is the guarded method (ComputeChecksum,
    /// DecryptBlock or EncryptBlock), so frame 3 is whoever called that method. The check fails
    /// when that caller is declared on RuntimeMethodHandle or has no declaring type, and passes
    /// only when the declaring type lives in this assembly.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool isComp()
    {
        StackFrame frame = new StackTrace().GetFrame(3);
        MethodBase method = frame == null ? null : frame.GetMethod();
        Type type = method == null ? (Type)null : method.DeclaringType;
        if (type == typeof(RuntimeMethodHandle))
            return false;
        if (type == (Type)null)
            return false;
        return type.Assembly == typeof(AssemblyChecksum).Assembly;
    }

    /// <summary>
    /// Returns the type's metadata token, which is fixed at build time by the type's row in the
    /// assembly's type table. Adding, removing or reordering types can change it, and with it the
    /// checksum.
    /// </summary>
    private static int GetMetadataToken(Type targetType)
    {
        Type type = targetType;
        int num = type.MetadataToken;
        return num;
    }

    /// <summary>
    /// Combines metadata tokens of the nested Seed classes through Mixer and recurses into SeedE
    /// and SeedC. The recursion always ends at SeedD, the only Derive method that calls no other
    /// Derive method.
    /// </summary>
    private sealed class SeedA
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int DeriveSeedA()
        {
            return AssemblyChecksum.Mixer.CombineAdd(AssemblyChecksum.Mixer.CombineAdd(AssemblyChecksum.SeedE.DeriveSeedE(), AssemblyChecksum.Mixer.CombineXor(AssemblyChecksum.GetMetadataToken(typeof(AssemblyChecksum.SeedA)), AssemblyChecksum.SeedC.DeriveSeedC())), AssemblyChecksum.GetMetadataToken(typeof(AssemblyChecksum.SeedB)));
        }
    }

    private sealed class SeedB
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int DeriveSeedB()
        {
            return AssemblyChecksum.Mixer.CombineXor(AssemblyChecksum.GetMetadataToken(typeof(AssemblyChecksum.SeedB)), AssemblyChecksum.Mixer.CombineMixed(AssemblyChecksum.Mixer.CombineAdd(AssemblyChecksum.GetMetadataToken(typeof(AssemblyChecksum.SeedA)), AssemblyChecksum.GetMetadataToken(typeof(AssemblyChecksum.SeedF))), AssemblyChecksum.Mixer.CombineMixed(AssemblyChecksum.GetMetadataToken(typeof(AssemblyChecksum.SeedE)) ^ 310089505, AssemblyChecksum.SeedA.DeriveSeedA())));
        }
    }

    /// <summary>
    /// These subtractions wrap on overflow unless the build enables checked arithmetic. For
    /// example, CombineXor(5, 859430795) is 5 ^ 0 = 5, CombineAdd(423952014, 1941740391) is 0 ^ 0 =
    /// 0, and CombineMixed(0, 744592187) is 0 ^ (0 ^ -744592187) = -744592187.
    /// </summary>
    private static class Mixer
    {
        internal static int CombineXor(int first, int second)
        {
            return first ^ (second - 859430795);
        }

        internal static int CombineAdd(int first, int second)
        {
            return (first - 423952014) ^ (second - 1941740391);
        }

        internal static int CombineMixed(int first, int second)
        {
            int num1 = second - 744592187;
            return first ^ (num1 ^ (first - second));
        }
    }

    private sealed class SeedC
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int DeriveSeedC()
        {
            return AssemblyChecksum.Mixer.CombineXor(AssemblyChecksum.GetMetadataToken(typeof(AssemblyChecksum.SeedE)), AssemblyChecksum.GetMetadataToken(typeof(AssemblyChecksum.SeedD)) ^ AssemblyChecksum.Mixer.CombineAdd(AssemblyChecksum.GetMetadataToken(typeof(AssemblyChecksum.SeedC)), AssemblyChecksum.Mixer.CombineMixed(AssemblyChecksum.GetMetadataToken(typeof(AssemblyChecksum.SeedB)), AssemblyChecksum.SeedD.DeriveSeedD())));
        }
    }

    private sealed class SeedD
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int DeriveSeedD()
        {
            return AssemblyChecksum.Mixer.CombineMixed(AssemblyChecksum.GetMetadataToken(typeof(AssemblyChecksum.SeedD)), AssemblyChecksum.Mixer.CombineXor(AssemblyChecksum.GetMetadataToken(typeof(AssemblyChecksum.SeedF)), AssemblyChecksum.Mixer.CombineAdd(AssemblyChecksum.GetMetadataToken(typeof(AssemblyChecksum.SeedC)), AssemblyChecksum.Mixer.CombineMixed(AssemblyChecksum.GetMetadataToken(typeof(AssemblyChecksum.SeedE)), AssemblyChecksum.Mixer.CombineXor(AssemblyChecksum.GetMetadataToken(typeof(AssemblyChecksum.SeedA)), AssemblyChecksum.GetMetadataToken(typeof(AssemblyChecksum.SeedB)))))));
        }
    }

    private sealed class SeedE
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int DeriveSeedE()
        {
            return AssemblyChecksum.Mixer.CombineMixed(AssemblyChecksum.Mixer.CombineXor(AssemblyChecksum.SeedC.DeriveSeedC() ^ 527758446, AssemblyChecksum.GetMetadataToken(typeof(AssemblyChecksum.SeedD))), AssemblyChecksum.Mixer.CombineAdd(AssemblyChecksum.GetMetadataToken(typeof(AssemblyChecksum.SeedF)) ^ AssemblyChecksum.GetMetadataToken(typeof(AssemblyChecksum.SeedB)), 1692692397));
        }
    }

    /// <summary>
    /// Entry point used by ComputeChecksum. Through DeriveSeedB it evaluates SeedA, SeedE, SeedC
    /// and SeedD, with SeedC and SeedD each evaluated twice.
    /// </summary>
    private sealed class SeedF
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int DeriveSeedF()
        {
            return AssemblyChecksum.Mixer.CombineMixed(AssemblyChecksum.Mixer.CombineAdd(AssemblyChecksum.GetMetadataToken(typeof(AssemblyChecksum.SeedC)), AssemblyChecksum.Mixer.CombineMixed(AssemblyChecksum.GetMetadataToken(typeof(AssemblyChecksum.SeedF)), AssemblyChecksum.GetMetadataToken(typeof(AssemblyChecksum.SeedA)))), AssemblyChecksum.SeedB.DeriveSeedB());
        }
    }

    /// <summary>
    /// Holds one 64-bit value, encrypted as the pair key1/key2 under a fixed four-word key.
    /// EncryptBlock writes the pair and DecryptBlock reads it back, so the two methods must stay
    /// exact inverses.
    /// </summary>
    private sealed class TeaCipher
    {
        private int key1;
        private int key2;

        internal TeaCipher()
        {
            this.EncryptBlock(0L);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal long DecryptBlock()
        {
            // When the guards fail, this returns a fixed non-zero number instead of decrypting and
            // leaves the stored pair untouched.
            if (Assembly.GetCallingAssembly() != typeof(AssemblyChecksum.TeaCipher).Assembly)
                return 2918384;
            if (!AssemblyChecksum.isValid())
                return 2918384;
            int[] key = new int[4];
            key[3] = 0x44444444;
            key[1] = 0x22222222;
            key[2] = 0x33333333;
            key[0] = 0x11111111;
            int num1 = this.key1;
            int num2 = this.key2;
            // The rounds run backwards from the sum EncryptBlock finishes with: 0x9E3779B9 × 32 =
            // 0x13C6EF3720, which truncates to 0xC6EF3720. Each round first undoes the second
            // half-step using key[sum >> 11 & 3], then steps the sum back and undoes the first
            // half-step using key[sum & 3].
            int num3 = unchecked((int)0xC6EF3720);
            int num4 = unchecked((int)0x9E3779B9);
            for (int index = 0; index != 32; ++index)
            {
                num2 -= (num1 << 4 ^ num1 >> 5) + num1 ^ num3 + key[num3 >> 11 & 3];
                num3 -= num4;
                num1 -= (num2 << 4 ^ num2 >> 5) + num2 ^ num3 + key[num3 & 3];
            }
            for (int index = 0; index != 4; ++index)
                key[index] = 0;
            // The high word goes to the top 32 bits. The low word is widened through uint so that
            // its sign bit cannot spill into the high half, which mirrors how EncryptBlock split
            // the value.
            ulong num5 = (ulong)num2 << 32;
            ulong num6 = (uint)num1;
            long num7 = (long)(num5 | num6);
            return num7;
        }

        /// <summary>
        /// Splits the value into a low word (num2) and a high word (num3), runs 32 rounds and
        /// stores the pair. If the guards fail, it returns without writing, so the previously
        /// stored pair remains.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void EncryptBlock(long value)
        {
            if (Assembly.GetCallingAssembly() != typeof(AssemblyChecksum.TeaCipher).Assembly)
                return;
            if (!AssemblyChecksum.isValid())
                return;
            int[] key = new int[4];
            key[1] = 0x22222222;
            key[0] = 0x11111111;
            key[2] = 0x33333333;
            key[3] = 0x44444444;
            int num1 = unchecked((int)0x9E3779B9);
            int num2 = unchecked((int)value);
            int num3 = (int)(value >> 32);
            int num4 = 0;
            long num5 = 0;
            while (num5 != 32L)
            {
                num2 += (num3 << 4 ^ num3 >> 5) + num3 ^ num4 + key[num4 & 3];
                num4 += num1;
                num3 += (num2 << 4 ^ num2 >> 5) + num2 ^ num4 + key[num4 >> 11 & 3];
                ++num5;
            }
            for (int index = 0; index != 4; ++index)
                key[index] = 0;
            this.key1 = num2;
            this.key2 = num3;
        }
    }
}
