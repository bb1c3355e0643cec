/// <summary>
/// Decrypts data in place and returns it. An LCG seeded from key bytes 0 and 2 and from the length
/// yields two keystream bytes per step. Each is XORed together with key byte 1 and with the
/// previous ciphertext byte plus 3. The key needs at least three bytes.
/// </summary>
internal static class PayloadCipher
{
    public static byte[] Decrypt(byte[] key, byte[] data)
    {
        byte f = key[1];
        int count = data.Length;
        byte state = (byte)(count + 11 ^ f + 7);
        uint seed = ((uint) key[0] | ((uint) key[2] << 8)) + ((uint) state << 3);
        ushort num4 = 0;
        for (int i = 0; i < count; i++)
        {
            if ((i & 1) == 0)
            {
                seed = seed * 214013u + 2531011u;
                num4 = (ushort) (seed >> 0x10);
            }
            byte num5 = (byte) num4;
            num4 = (ushort) (num4 >> 8);
            byte num6 = data[i];
            data[i] = (byte) (num6 ^ f ^ state + 3 ^ num5);
            state = num6;
        }
        return data;
    }
}
