/*
 * Encodes bytes to Base32 text with the RFC 4648 alphabet and '=' padding and decodes it back, as
 * used for one-time-password secrets; a small controller stores identity verification records
 * through the inherited set.
 */
using IdServer.Model;
using System;
using System.Web;

namespace IdServer
{
    public static class Base32Encoding
    {
        private static readonly char[] Base32Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567".ToCharArray();

        public static string ToString(byte[] data)
        {
            if (data == null || data.Length == 0)
                return string.Empty;

            // Every 5 bytes yield 8 characters, rounded up: 1 byte gives 8 slots, 20 bytes give
            // 32.
            int outputLength = (int)Math.Ceiling(data.Length / 5.0) * 8;
            char[] result = new char[outputLength];
            byte index;
            int bitBuffer = data[0];
            int bitsLeft = 8;
            int nextByte = 1;
            int resultIndex = 0;
            // Example for the single byte 0xFF: the top 5 bits give index 31 ('7'), the last 3
            // bits are shifted left by 2 to give index 28 ('4'), and the padding loop then writes
            // "74======".
            while (bitsLeft > 0 || nextByte < data.Length)
            {
                if (bitsLeft < 5)
                {
                    if (nextByte < data.Length)
                    {
                        // Older bits drift past the buffer's top on long inputs, but at most 12
                        // low bits are still unread and the 0x1F mask takes only those.
                        bitBuffer <<= 8;
                        bitBuffer |= data[nextByte++] & 0xFF;
                        bitsLeft += 8;
                    }
                    else
                    {
                        int pad = 5 - bitsLeft;
                        bitBuffer <<= pad;
                        bitsLeft += pad;
                    }
                }
                index = (byte)((bitBuffer >> (bitsLeft - 5)) & 0x1F);
                bitsLeft -= 5;
                result[resultIndex++] = Base32Chars[index];
            }
            while (resultIndex < outputLength)
                result[resultIndex++] = '=';
            return new string(result);
        }

        public static byte[] ToBytes(string base32String)
        {
            if (string.IsNullOrEmpty(base32String))
                return new byte[0];

            // Output size counts only whole bytes: "74======" trims to 2 characters, 10 bits, so 1
            // byte.
            int outputLength = base32String.TrimEnd('=').Length * 5 / 8;
            byte[] result = new byte[outputLength];
            int bitBuffer = 0;
            int bitBufferLength = 0;
            int resultIndex = 0;

            // Upper-casing lets lowercase input decode; decoding stops at the first '='.
            string upperBase32String = base32String.ToUpperInvariant();
            for (int i = 0; i < upperBase32String.Length; i++)
            {
                char currentChar = upperBase32String[i];
                if (currentChar == '=')
                    break;

                int value = Array.IndexOf(Base32Chars, currentChar);
                if (value < 0)
                    throw new ArgumentException("Invalid character in Base32 string.", "base32String");

                bitBuffer = (bitBuffer << 5) | value;
                bitBufferLength += 5;

                if (bitBufferLength >= 8)
                {
                    // The byte cast keeps the 8 bits just completed, and leftover bits stay
                    // counted in bitBufferLength; '7' then '4' give 1020 after 10 bits, shifted
                    // right by 2 to 255.
                    result[resultIndex++] = (byte)(bitBuffer >> (bitBufferLength - 8));
                    bitBufferLength -= 8;
                }
            }

            return result;
        }
    }

    public class IdentityVerificationCtrl : IdServerBaseCtrl<IdentityVerification>
    {
        public IdentityVerificationCtrl() : base()
        {
            model = new IdentityVerificationMgr();
        }
        /// <summary>
        /// Makes the protected set callable from outside, passing straight through to the base
        /// implementation.
        /// </summary>
        public string set2(IdentityVerification _object)
        {
            return set(_object);
        }
        protected override string set(IdentityVerification _object)
        { 
            return base.set(_object);
        }
    }
}
