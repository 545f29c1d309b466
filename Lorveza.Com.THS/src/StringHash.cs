/*
 * Computes a 32-bit FNV-1a hash over a string's UTF-16 chars; null gives 0.
 */
using System.Runtime.CompilerServices;
using Lorveza.Com.THS.Storage;


internal sealed class StringHash
{
        internal static uint ComputeStringHash(string s)
        {
            uint res = 0;

            if (s != null)
            {
                res = FNV_BASIS;

                foreach (var c in s)
                {
                    // Each 16-bit char is XORed whole, not per byte, and the product wraps modulo
                    // 2^32.
                    res = (c ^ res) * FNV_PRIME;
                }
            }

            return res;
        }

        private const uint FNV_BASIS = 2166136261u;
        private const uint FNV_PRIME = 16777619u;
}
