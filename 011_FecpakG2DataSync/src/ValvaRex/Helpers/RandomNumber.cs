/*
 * Returns a random integer from 0 to max minus 1 from the cryptographic generator, by reading four
 * random bytes as an Int32, reducing it modulo max and negating a negative remainder.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace ValvaRex.Helpers
{
    public sealed class RandomNumber
    {
        private RandomNumber()
        {
        }

        private static RNGCryptoServiceProvider _Random = new RNGCryptoServiceProvider();
        private static byte[] bytes = new byte[4];

        public static int Next(int max)
        {
            if (max <= 0)
                throw new ArgumentOutOfRangeException("max");

            _Random.GetBytes(bytes);
            int val = BitConverter.ToInt32(bytes, 0) % max;
            if (val < 0) val = -val;
            return val;

        }
    }
}
