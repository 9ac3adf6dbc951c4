/*
 * Unlocks a native file-decryption library with a seed/key exchange, then reads decrypted file
 * contents through it. The constructor gets a seed from the library, turns it into a key with
 * seedAndkeyAlgorithm and passes the key back. It throws if the library rejects the key, so an
 * instance exists only after an accepted exchange. read uses the library's two-step protocol: ask
 * for a buffer size, then fill a managed array. Load and entry-point failures from either step
 * become ApplicationException with localized text.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;


namespace ECULogger
{
    class CCryptoLib
    {
        public static readonly string encryption_header = "ENCRYPTED by RalleNix.dll";
        /// <summary>
        /// Bit positions in the seed that seedAndkeyAlgorithm samples: A picks the rotation
        /// direction, B, C, D and E build the four-bit rotation count, and F and G build the
        /// two-bit operand selector.
        /// </summary>
        const int A = 20, B = 1, C = 7, D = 22, E = 18, F = 12, G = 26;
        const int RIGHT = 0;
        const int LEFT = 1;

        // Import functions from RalleNix.dll
        [DllImport("RalleNix.dll")]
        protected static extern int getReadFileBufferSize(string filename, ref uint decryptBufferSize);
        [DllImport("RalleNix.dll")]
        protected static extern int readFile(string filename, ref byte buffer, ref uint bufferSize);
        [DllImport("RalleNix.dll")]
        protected static extern int writeFile(string filename, ref byte buffer, uint bufferSize);
        [DllImport("RalleNix.dll")]
        protected static extern int readFileO(string filename, ref object P, ref uint DataSize);
        [DllImport("RalleNix.dll")]
        protected static extern int writeFileO(string filename, ref object P, uint DataSize);
        [DllImport("RalleNix.dll")]
        static extern uint getSeed();
        [DllImport("RalleNix.dll")]
        static extern int setKey(uint key);


        public CCryptoLib()
        {
            try
            {
                // The key sent to setKey is derived from this exact seed, and any nonzero result
                // from setKey counts as a rejected key.
                uint seed = getSeed();
                uint key = seedAndkeyAlgorithm(seed);
                if (setKey(key) != 0)
                {
                    throw new ApplicationException(strings.txtErrCryptKeyInv);
                }
            }
            catch (DllNotFoundException e)
            {
                // P/Invoke resolves the library lazily, so a missing DLL or a missing export shows
                // up here on the first native call rather than when the class loads.
                throw new ApplicationException(strings.txtLibrary + " RalleNix.dll " + strings.txtNotFound + ": " + e.Message);
            }
            catch (EntryPointNotFoundException e)
            {
                throw new ApplicationException(strings.txtLibrary + " RalleNix.dll " + strings.txtInvVersion + ": " + e.Message);
            }
        }


        // read file, return data, throw exception on error
        public byte[] read(string file)
        {
            try
            {
                uint decryptBufferSize = 0;
                // The size query comes first: a nonzero status and a reported size of zero both
                // end in the size error, so a zero-length array is never allocated.
                if (getReadFileBufferSize(file, ref decryptBufferSize) == 0 && decryptBufferSize > 0)
                {
                    byte[] ba = new byte[decryptBufferSize];
                    // Passing ref ba[0] hands the native side a pointer to the first element,
                    // pinned for the call, so the library writes the decrypted bytes straight into
                    // the managed array.
                    if (readFile(file, ref ba[0], ref decryptBufferSize) == 0)
                    {
                        return ba;
                    }
                    else
                    {
                        throw new ApplicationException(strings.txtErrCryptData + ": " + Path.GetFileNameWithoutExtension(file));
                    }
                }
                else
                {
                    throw new ApplicationException(strings.txtErrCryptSize + ": " + Path.GetFileNameWithoutExtension(file));
                }
            }
            catch (DllNotFoundException e)
            {
                throw new ApplicationException(strings.txtLibrary + " RalleNix.dll " + strings.txtNotFound + ": " + e.Message);
            }
            catch (EntryPointNotFoundException e)
            {
                throw new ApplicationException(strings.txtLibrary + " RalleNix.dll " + strings.txtInvVersion + ": " + e.Message);
            }
        }


        // seed and key algorithm
        private uint seedAndkeyAlgorithm(uint seed)
        {
            // Derives the key by rotating the seed and combining the seed with the rotation
            // result. Example: seed 0x00000002 has bit 20 clear (rotate right), bit 1 set so
            // nibble_h is 8, and bits 12 and 26 clear so nibble_l is 0. Rotating right by 8 gives
            // 0x02000000, and the OR with the seed returns 0x02000002.
            byte pos = (byte)((seed >> A) & 0x00000001);
            byte nibble_h = (byte)((((seed >> B) & 0x00000001) << 3) | (((seed >> C) & 0x00000001) << 2) | (((seed >> D) & 0x00000001) << 1) | ((seed >> E) & 0x00000001));
            byte nibble_l = (byte)((((seed >> F) & 0x00000001) << 1) | ((seed >> G) & 0x00000001));
            uint x1, x2;

            // direction + rotation
            if (pos == RIGHT)
            {
                // nibble_h ranges from 0 to 15. When it is 0, C# masks the shift count of 32 to 0,
                // so x2 equals the seed and Q equals the seed.
                x1 = seed >> nibble_h;
                x2 = seed << (32 - nibble_h);
            }
            else
            {
                x1 = seed << nibble_h;
                x2 = seed >> (32 - nibble_h);
            }
            uint Q = x1 | x2; // rotation result

            // operand
            if (nibble_l == 0x00) // OR operand
            {
                return seed | Q;
            }
            else if (nibble_l == 0x01) // AND operand
            {
                return seed & Q;
            }
            else if (nibble_l == 0x10) // EXOR operand
            {
                return seed ^ Q;
            }
            else // ignore operand
            {
                return Q;
            }
        }

    }
}
