/*
 * Computes a 64-bit token from this assembly's identity and the metadata tokens of its own nested
 * types. The token is built once and then kept encrypted in a shared TeaCipher between calls.
 * ComputeToken first checks who called it, then under a lock decrypts the stored value. A zero
 * value means the token is not set yet, so it hashes the public key token, the assembly name and a
 * seed from the SeedComputer chain, XORs in a constant and encrypts the result back. The caller
 * checks walk the stack at fixed frame offsets, and NoInlining keeps those frames in place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

internal static class AssemblyIntegrity
{
    /// <summary>
    /// Created during type initialization. Its constructor stores an encryption of zero, so the
    /// first Decrypt in ComputeToken sees 0. It is also the lock object for the compute-and-store
    /// step.
    /// </summary>
    private static readonly TeaCipher cipher = new TeaCipher();

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static long ComputeToken()
    {
        // Returns 0 to a caller from another assembly, or when the method that called this one is
        // not declared in this assembly (see IsCallerInAssembly).
        if (Assembly.GetCallingAssembly() != typeof(AssemblyIntegrity).Assembly || !IsTrustedCaller())
        {
            return 0;
        }

        lock (cipher)
        {
            long licenseValue = cipher.Decrypt();

            // A token that itself hashes to 0 looks the same as the unset state, so it would be
            // recomputed on each call, with the same result.
            if (licenseValue == 0)
            {
                Assembly assembly = Assembly.GetExecutingAssembly();

                List<byte> data = new List<byte>();

                AssemblyName an;
                // If GetName throws, the AssemblyName is rebuilt by parsing FullName, which
                // carries the same name and public key token.
                try
                {
                    an = assembly.GetName();
                }
                catch
                {
                    an = new AssemblyName(assembly.FullName);
                }

                byte[] publicKeyToken = an.GetPublicKeyToken();
                // An empty token is treated like null, so no key bytes are added and the data
                // starts with the UTF-16 name bytes.
                if (publicKeyToken != null && publicKeyToken.Length == 0)
                {
                    publicKeyToken = null;
                }
                if (publicKeyToken != null)
                {
                    data.AddRange(publicKeyToken);
                }
                data.AddRange(System.Text.Encoding.Unicode.GetBytes(an.Name));

                int typeToken = GetMetadataToken(typeof(AssemblyIntegrity));
                // The call chain runs C to A, A to F, F to B and E, B to E, and E to D. D only
                // reads tokens, so the calls never loop back.
                int methodToken = SeedComputerC.Compute();

                // Interleaves the two ints byte by byte in a fixed order (type bits 16-23, method
                // 8-15, type 8-15, and so on). Each of the eight bytes appears once, and
                // reordering these lines changes the hash.
                data.Add((byte)(typeToken >> 16));
                data.Add((byte)(methodToken >> 8));
                data.Add((byte)(typeToken >> 8));
                data.Add((byte)methodToken);
                data.Add((byte)typeToken);
                data.Add((byte)(methodToken >> 16));
                data.Add((byte)(typeToken >> 24));
                data.Add((byte)(methodToken >> 24));

                UInt64 hashVal = 0;

                int numBytes = data.Count;

                // For each byte: add it, add a 20-bit left shift, then XOR a 12-bit right shift,
                // all in 64 bits. For example, from 0 with byte 1: 1, then 0x100001, then 0x100001
                // ^ 0x100 = 0x100101. Each byte is zeroed after use.
                for (int i = 0; i != numBytes; i++)
                {
                    hashVal += data[i];
                    hashVal += (hashVal << 20);
                    hashVal ^= (hashVal >> 12);

                    data[i] = 0;
                }

                // These final shift-and-mix steps spread the last bytes into the high bits before
                // the cast to long.
                hashVal += (hashVal << 6);
                hashVal ^= (hashVal >> 22);
                hashVal += (hashVal << 30);

                // The unchecked cast keeps the bit pattern, so hash values above long.MaxValue
                // become negative.
                licenseValue = unchecked((long)hashVal);
                licenseValue ^= -5464991432294850342L;

                cipher.Encrypt(licenseValue);
            }
            return licenseValue;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsTrustedCaller()
    {
        // Passing 2 makes IsCallerInAssembly inspect the caller of whichever method called
        // IsTrustedCaller.
        return IsCallerInAssembly(2);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsCallerInAssembly(int skipFrames)
    {
        // Frame 0 is IsCallerInAssembly and frame 1 is IsTrustedCaller, so frame skipFrames+1 = 3
        // is the caller of the checking method. For ComputeToken that is its outside caller; for
        // Decrypt it is ComputeToken; for Encrypt it is ComputeToken or the TeaCipher constructor.
        StackTrace stackTrace = new StackTrace();

        StackFrame calleeFrame = stackTrace.GetFrame(skipFrames + 1);

        MethodBase methodBase = calleeFrame?.GetMethod();

        Type callee = methodBase?.DeclaringType;

        // A frame declared on RuntimeMethodHandle fails the check, as does a missing frame or a
        // method with no declaring type.
        if (callee == typeof(RuntimeMethodHandle))
        {
            return false;
        }

        if (callee == null)
        {
            return false;
        }

        if (callee.Assembly != typeof(AssemblyIntegrity).Assembly)
        {
            return false;
        }

        return true;
    }

    private static int GetMetadataToken(Type type)
    {
        Type t = type;
        int token = t.MetadataToken;
        return token;
    }

    /// <summary>
    /// Each SeedComputer mixes metadata tokens of the nested types with fixed constants through
    /// BitMixer. The seed therefore changes whenever those tokens change, for example when nested
    /// types are added, removed or reordered.
    /// </summary>
    private sealed class SeedComputerA
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int Compute()
        {
            return BitMixer.Combine(GetMetadataToken(typeof(SeedComputerA)),
                BitMixer.Fold(BitMixer.Mix(GetMetadataToken(typeof(SeedComputerF)), GetMetadataToken(typeof(SeedComputerC))),
                    BitMixer.Fold(GetMetadataToken(typeof(SeedComputerB)) ^ -265782873, SeedComputerF.Compute())));
        }
    }

    private static class BitMixer
    {
        internal static int Combine(int pa, int pb)
        {
            return pa ^ (pb + 1818678048);
        }

        internal static int Mix(int pa, int pb)
        {
            return (pa + 46023946) ^ (pb + 289165713);
        }

        internal static int Fold(int pa, int pb)
        {
            // When pa equals pb, pa - pb is 0, so Fold(x, x) reduces to x ^ (x + 120425701).
            return pa ^ ((pb + 120425701) ^ (pa - pb));
        }
    }

    private sealed class SeedComputerB
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int Compute()
        {
            return BitMixer.Fold(BitMixer.Combine(SeedComputerE.Compute() ^ 527758446, GetMetadataToken(typeof(SeedComputerD))),
                BitMixer.Mix(GetMetadataToken(typeof(SeedComputerC)) ^ GetMetadataToken(typeof(SeedComputerA)), 1091115926));
        }
    }

    private sealed class SeedComputerC
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int Compute()
        {
            return BitMixer.Fold(BitMixer.Mix(GetMetadataToken(typeof(SeedComputerE)),
                    BitMixer.Fold(GetMetadataToken(typeof(SeedComputerC)), GetMetadataToken(typeof(SeedComputerF)))),
                SeedComputerA.Compute());
        }
    }

    /// <summary>
    /// Last link of the chain: it reads only tokens and calls no other Compute.
    /// </summary>
    private sealed class SeedComputerD
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int Compute()
        {
            return BitMixer.Fold(GetMetadataToken(typeof(SeedComputerD)),
                BitMixer.Combine(GetMetadataToken(typeof(SeedComputerC)),
                    BitMixer.Mix(GetMetadataToken(typeof(SeedComputerE)),
                        BitMixer.Fold(GetMetadataToken(typeof(SeedComputerB)),
                            BitMixer.Combine(GetMetadataToken(typeof(SeedComputerF)), GetMetadataToken(typeof(SeedComputerA)))))));
        }
    }

    /// <summary>
    /// Holds one 64-bit value as two encrypted 32-bit halves. Encrypt and Decrypt run the same 32
    /// XTEA-shaped rounds in opposite directions on signed ints, so &gt;&gt; is an arithmetic shift
    /// in both, and they stay exact inverses.
    /// </summary>
    private sealed class TeaCipher
    {
        /// <summary>
        /// Each call clones this array into a local and clears the clone afterward, so the static
        /// array is only ever read.
        /// </summary>
        private static readonly int[] KeyPlaceholder = new int[4];

        private int low;
        private int high;

        internal TeaCipher()
        {
            Encrypt(0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal long Decrypt()
        {
            // A rejected call gets a fixed nonzero value rather than the stored one, so it never
            // yields 0.
            if (Assembly.GetCallingAssembly() != typeof(TeaCipher).Assembly)
            {
                return 2918384;
            }

            if (!AssemblyIntegrity.IsTrustedCaller())
            {
                return 2918384;
            }

            int[] xxtea_key = (int[])KeyPlaceholder.Clone();

            int xxtea_v0 = low;
            int xxtea_v1 = high;

            const int delta = unchecked((int)0x9e3779b9);
            const int numRounds = 32;

            // Starts from the sum Encrypt ends with (32 times delta, wrapping). Each round undoes
            // Encrypt's two half-steps in reverse order, subtracting delta between them.
            int sum = unchecked(numRounds * delta);
            {
                for (int r = 0; r != numRounds; ++r)
                {
                    xxtea_v1 -= ((((xxtea_v0 << 4) ^ (xxtea_v0 >> 5)) + xxtea_v0) ^ (sum + xxtea_key[(sum >> 11) & 3]));
                    sum -= delta;
                    xxtea_v0 -= ((((xxtea_v1 << 4) ^ (xxtea_v1 >> 5)) + xxtea_v1) ^ (sum + xxtea_key[sum & 3]));
                }
            }

            for (int i = 0; i != 4; ++i)
            {
                xxtea_key[i] = 0;
            }

            // Casting v0 through uint stops sign extension. A low half of -1 and a high half of 1
            // rebuild to 0x1_FFFFFFFF, whereas a direct ulong cast would set all 64 bits.
            UInt64 device_id = (UInt64)xxtea_v1 << 32;
            device_id |= (uint)xxtea_v0;
            return unchecked((long)device_id);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Encrypt(long x)
        {
            if (Assembly.GetCallingAssembly() != typeof(TeaCipher).Assembly)
            {
                return;
            }

            if (!AssemblyIntegrity.IsTrustedCaller())
            {
                return;
            }

            int[] xxtea_key = (int[])KeyPlaceholder.Clone();

            const int delta = unchecked((int)0x9e3779b9);
            const int numRounds = 32;

            // Splits x into the low word v0 and the high word v1; for example, 0x1_FFFFFFFF gives
            // v0 = -1 and v1 = 1.
            int xxtea_v0 = ((int)((UInt64)((Int64)x) & 0xFFFFFFFF));
            int xxtea_v1 = ((int)(x >> 32));

            int sum = 0;
            {
                for (int r = 0; r != numRounds; ++r)
                {
                    xxtea_v0 += ((((xxtea_v1 << 4) ^ (xxtea_v1 >> 5)) + xxtea_v1) ^ (sum + xxtea_key[sum & 3]));
                    sum += delta;
                    xxtea_v1 += ((((xxtea_v0 << 4) ^ (xxtea_v0 >> 5)) + xxtea_v0) ^ (sum + xxtea_key[(sum >> 11) & 3]));
                }
            }

            for (int i = 0; i != 4; ++i)
            {
                xxtea_key[i] = 0;
            }

            // Only the encrypted halves are stored; no field keeps the plain value.
            low = xxtea_v0;
            high = xxtea_v1;
        }
    }

    private sealed class SeedComputerE
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int Compute()
        {
            return BitMixer.Combine(GetMetadataToken(typeof(SeedComputerB)),
                GetMetadataToken(typeof(SeedComputerD)) ^ BitMixer.Mix(GetMetadataToken(typeof(SeedComputerE)),
                    BitMixer.Fold(GetMetadataToken(typeof(SeedComputerA)), SeedComputerD.Compute())));
        }
    }

    private sealed class SeedComputerF
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int Compute()
        {
            return BitMixer.Mix(BitMixer.Mix(SeedComputerB.Compute(),
                    BitMixer.Combine(GetMetadataToken(typeof(SeedComputerF)), SeedComputerE.Compute())),
                GetMetadataToken(typeof(SeedComputerA)));
        }
    }
}
