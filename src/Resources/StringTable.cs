/*
 * Holds 44 UTF-8 strings stored as masked bytes and returns each one through its own numbered
 * getter. The static constructor unmasks the whole byte array once, before the type is first used,
 * so every later read sees plain UTF-8. Each getter first checks its slot in the shared cache. On
 * a miss it passes its fixed index, byte offset and byte length to the common decoder, which
 * stores the string in that slot, and later calls return the stored instance without touching the
 * bytes again.
 */
namespace Resources
{
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    internal class StringTable
    {
        /// <summary>
        /// After the static constructor finishes, this holds the unmasked UTF-8 bytes of every
        /// string back to back. The getters index into it by offset and length, and each range
        /// starts where the previous one ends: 0+15 gives 15 for the second string, 15+14 gives 29
        /// for the third, and so on up to 826+125 for the last.
        /// </summary>
        internal static byte[] EncodedBytes;
        /// <summary>
        /// Holds one slot per getter, 44 in all, indexed by the getter's number. A null slot means
        /// that string has not been decoded yet.
        /// </summary>
        internal static string[] StringCache;
        /// <summary>
        /// The index picks the cache slot, and the offset and length pick the bytes. The range must
        /// lie inside EncodedBytes, or Encoding.GetString throws ArgumentOutOfRangeException and
        /// nothing is cached.
        /// </summary>
        private static string DecodeString(int index, int offset, int length)
        {
            // Decodes only the given range, so GetString1 turns bytes 15 through 28 (14 bytes)
            // into its string.
            string value = System.Text.Encoding.UTF8.GetString(EncodedBytes, offset, length);
            // Storing the string before returning it is what lets later getter calls skip
            // decoding. If two threads miss at once, both decode the same bytes and the last store
            // stays in the slot.
            StringCache[index] = value;
            return value;
        }
        public static string GetString0()
        {
            // The ?? operator tests the slot first, so decoding for a slot runs only on calls that
            // find it still null.
            return StringCache[0] ?? DecodeString(0, 0, 15);
        }
        public static string GetString1()
        {
            // Starts at 15 because the first string took bytes 0 through 14.
            return StringCache[1] ?? DecodeString(1, 15, 14);
        }
        public static string GetString2()
        {
            return StringCache[2] ?? DecodeString(2, 29, 25);
        }
        public static string GetString3()
        {
            return StringCache[3] ?? DecodeString(3, 54, 42);
        }
        public static string GetString4()
        {
            return StringCache[4] ?? DecodeString(4, 96, 8);
        }
        public static string GetString5()
        {
            return StringCache[5] ?? DecodeString(5, 104, 6);
        }
        public static string GetString6()
        {
            return StringCache[6] ?? DecodeString(6, 110, 38);
        }
        public static string GetString7()
        {
            return StringCache[7] ?? DecodeString(7, 148, 5);
        }
        public static string GetString8()
        {
            return StringCache[8] ?? DecodeString(8, 153, 20);
        }
        public static string GetString9()
        {
            // Longer strings follow the same pattern: GetString9 spans 108 bytes from offset 173,
            // ending just before GetString10's offset of 281.
            return StringCache[9] ?? DecodeString(9, 173, 108);
        }
        public static string GetString10()
        {
            return StringCache[10] ?? DecodeString(10, 281, 3);
        }
        public static string GetString11()
        {
            return StringCache[11] ?? DecodeString(11, 284, 4);
        }
        public static string GetString12()
        {
            return StringCache[12] ?? DecodeString(12, 288, 5);
        }
        public static string GetString13()
        {
            return StringCache[13] ?? DecodeString(13, 293, 9);
        }
        public static string GetString14()
        {
            return StringCache[14] ?? DecodeString(14, 302, 4);
        }
        public static string GetString15()
        {
            return StringCache[15] ?? DecodeString(15, 306, 10);
        }
        public static string GetString16()
        {
            return StringCache[16] ?? DecodeString(16, 316, 2);
        }
        public static string GetString17()
        {
            return StringCache[17] ?? DecodeString(17, 318, 13);
        }
        public static string GetString18()
        {
            return StringCache[18] ?? DecodeString(18, 331, 5);
        }
        public static string GetString19()
        {
            return StringCache[19] ?? DecodeString(19, 336, 5);
        }
        public static string GetString20()
        {
            return StringCache[20] ?? DecodeString(20, 341, 3);
        }
        public static string GetString21()
        {
            return StringCache[21] ?? DecodeString(21, 344, 4);
        }
        public static string GetString22()
        {
            return StringCache[22] ?? DecodeString(22, 348, 4);
        }
        public static string GetString23()
        {
            return StringCache[23] ?? DecodeString(23, 352, 4);
        }
        public static string GetString24()
        {
            return StringCache[24] ?? DecodeString(24, 356, 4);
        }
        public static string GetString25()
        {
            return StringCache[25] ?? DecodeString(25, 360, 4);
        }
        public static string GetString26()
        {
            return StringCache[26] ?? DecodeString(26, 364, 12);
        }
        public static string GetString27()
        {
            return StringCache[27] ?? DecodeString(27, 376, 24);
        }
        public static string GetString28()
        {
            return StringCache[28] ?? DecodeString(28, 400, 37);
        }
        public static string GetString29()
        {
            return StringCache[29] ?? DecodeString(29, 437, 23);
        }
        public static string GetString30()
        {
            return StringCache[30] ?? DecodeString(30, 460, 9);
        }
        public static string GetString31()
        {
            return StringCache[31] ?? DecodeString(31, 469, 10);
        }
        public static string GetString32()
        {
            return StringCache[32] ?? DecodeString(32, 479, 12);
        }
        public static string GetString33()
        {
            return StringCache[33] ?? DecodeString(33, 491, 13);
        }
        public static string GetString34()
        {
            return StringCache[34] ?? DecodeString(34, 504, 25);
        }
        public static string GetString35()
        {
            return StringCache[35] ?? DecodeString(35, 529, 24);
        }
        public static string GetString36()
        {
            return StringCache[36] ?? DecodeString(36, 553, 2);
        }
        public static string GetString37()
        {
            return StringCache[37] ?? DecodeString(37, 555, 14);
        }
        public static string GetString38()
        {
            return StringCache[38] ?? DecodeString(38, 569, 27);
        }
        public static string GetString39()
        {
            return StringCache[39] ?? DecodeString(39, 596, 7);
        }
        public static string GetString40()
        {
            // This is the longest range, 141 bytes from 603, and it ends at 744, where GetString41
            // begins.
            return StringCache[40] ?? DecodeString(40, 603, 141);
        }
        public static string GetString41()
        {
            return StringCache[41] ?? DecodeString(41, 744, 39);
        }
        public static string GetString42()
        {
            return StringCache[42] ?? DecodeString(42, 783, 43);
        }
        public static string GetString43()
        {
            // This is the last entry. Slot 43 is the highest index that fits the 44-slot cache,
            // and its range ends at byte 951.
            return StringCache[43] ?? DecodeString(43, 826, 125);
        }
        /// <summary>
        /// The runtime runs this once, before the first access to any static member, so the getters
        /// and DecodeString never read masked bytes.
        /// </summary>
        static StringTable()
        {
            // Sized to match the 44 getters, indices 0 through 43. All slots start null, so the
            // first call to each getter decodes.
            StringCache = new string[44];
            // The bytes in this literal are not valid UTF-8 text until the loop below has run over
            // them.
            EncodedBytes = new byte[] { 238, 238, 251, 224, 233, 225, 229, 238, 140, 240, 212, 200, 210, 196, 204, 246, 206, 210, 204, 218, 214, 145, 253, 205, 194, 250, 211, 222, 216, 246, 196, 197, 230, 226, 235, 232, 250, 230, 227, 227, 162, 234, 227, 238, 232, 167, 233, 236, 233, 232, 241, 247, 249, 177, 223, 242, 252, 253, 245, 242, 226, 254, 250, 242, 8, 107, 78, 201, 193, 207, 52, 65, 58, 68, 56, 80, 63, 109, 196, 61, 93, 34, 124, 33, 89, 39, 86, 37, 71, 43, 87, 40, 114, 21, 116, 83, 142, 142, 155, 128, 137, 129, 133, 142, 145, 183, 169, 181, 165, 175, 172, 177, 174, 171, 171, 227, 241, 240, 175, 175, 164, 226, 233, 227, 226, 230, 226, 226, 4, 67, 91, 93, 73, 93, 2, 78, 78, 76, 85, 69, 9, 84, 80, 76, 78, 88, 80, 22, 86, 75, 72, 77, 65, 103, 81, 66, 93, 85, 85, 71, 72, 126, 124, 125, 97, 97, 79, 127, 103, 98, 116, 100, 98, 68, 107, 107, 116, 126, 123, 109, 119, 112, 114, 61, 116, 114, 121, 125, 115, 115, 58, 53, 41, 3, 13, 10, 5, 79, 21, 2, 23, 17, 64, 8, 8, 19, 1, 23, 20, 30, 12, 89, 29, 16, 18, 19, 23, 16, 4, 24, 25, 25, 90, 127, 146, 225, 144, 240, 150, 255, 148, 252, 98, 155, 231, 152, 194, 159, 227, 157, 240, 131, 237, 129, 249, 134, 216, 115, 114, 139, 250, 137, 251, 142, 214, 140, 40, 139, 113, 44, 119, 41, 140, 117, 5, 122, 36, 121, 3, 126, 34, 125, 16, 99, 9, 96, 56, 103, 22, 147, 184, 208, 197, 197, 213, 216, 196, 204, 250, 234, 251, 253, 235, 252, 233, 225, 231, 224, 244, 192, 234, 235, 229, 245, 243, 180, 241, 247, 250, 250, 228, 179, 250, 231, 253, 253, 184, 185, 199, 225, 131, 159, 139, 129, 175, 156, 159, 136, 150, 144, 207, 207, 142, 147, 137, 137, 212, 145, 136, 156, 153, 209, 150, 142, 220, 144, 131, 130, 216, 135, 154, 146, 228, 161, 184, 174, 224, 166, 175, 162, 236, 176, 182, 166, 232, 176, 161, 167, 183, 186, 182, 176, 184, 186, 175, 169, 166, 182, 168, 165, 249, 191, 160, 184, 70, 16, 8, 74, 70, 78, 94, 94, 71, 87, 29, 84, 82, 65, 9, 29, 91, 75, 72, 85, 87, 92, 93, 73, 91, 92, 94, 30, 92, 86, 66, 84, 121, 104, 122, 96, 126, 123, 55, 45, 97, 107, 97, 115, 117, 98, 112, 56, 111, 111, 126, 52, 38, 107, 121, 101, 102, 60, 115, 98, 101, 44, 52, 118, 2, 10, 26, 26, 11, 27, 81, 24, 22, 5, 77, 89, 15, 10, 5, 2, 31, 84, 8, 23, 25, 22, 17, 28, 21, 22, 95, 27, 6, 18, 19, 28, 39, 42, 47, 44, 97, 55, 97, 36, 33, 44, 46, 40, 43, 38, 35, 32, 117, 40, 46, 62, 117, 39, 49, 49, 51, 35, 32, 61, 63, 52, 53, 33, 195, 196, 198, 134, 195, 206, 194, 196, 196, 198, 211, 213, 141, 205, 215, 202, 212, 218, 200, 201, 210, 214, 223, 220, 198, 218, 223, 223, 153, 216, 215, 193, 239, 255, 165, 250, 250, 253, 233, 236, 239, 204, 203, 194, 233, 233, 240, 224, 244, 239, 181, 205, 231, 239, 249, 167, 178, 158, 154, 210, 247, 244, 252, 240, 199, 168, 135, 135, 154, 157, 131, 129, 216, 195, 142, 142, 203, 148, 144, 138, 136, 158, 245, 243, 188, 141, 147, 138, 129, 150, 130, 134, 159, 153, 144, 154, 189, 229, 187, 189, 167, 187, 175, 165, 134, 166, 179, 170, 178, 168, 180, 248, 174, 169, 173, 188, 229, 182, 186, 245, 245, 160, 181, 163, 160, 190, 183, 176, 125, 68, 90, 66, 75, 93, 11, 13, 75, 77, 0, 79, 71, 81, 77, 66, 91, 79, 87, 75, 23, 81, 93, 75, 91, 84, 81, 69, 89, 69, 26, 70, 111, 121, 126, 96, 109, 106, 91, 98, 112, 104, 101, 115, 40, 96, 97, 113, 72, 126, 127, 112, 109, 107, 110, 124, 102, 122, 127, 127, 101, 63, 61, 59, 30, 3, 13, 7, 70, 29, 31, 80, 92, 17, 19, 79, 0, 8, 22, 32, 27, 24, 16, 81, 12, 66, 66, 15, 92, 6, 30, 3, 19, 16, 29, 6, 62, 46, 58, 97, 103, 102, 101, 118, 42, 55, 52, 49, 53, 125, 107, 106, 41, 41, 46, 104, 103, 109, 104, 108, 100, 100, 126, 57, 37, 35, 51, 39, 132, 200, 196, 198, 219, 203, 131, 222, 214, 202, 212, 194, 206, 136, 142, 240, 212, 218, 218, 213, 219, 159, 200, 210, 146, 192, 196, 208, 196, 195, 148, 154, 170, 83, 34, 81, 55, 87, 60, 85, 51, 163, 88, 38, 95, 3, 92, 47, 66, 47, 64, 35, 71, 21, 69, 25, 152, 153, 154, 155, 223, 249, 231, 225, 139, 135, 132, 201, 163, 134, 143, 159, 141, 144, 143, 135, 146, 199, 161, 129, 157, 158, 216, 174, 155, 157, 170, 148, 151, 132, 194, 209, 164, 130, 154, 129, 163, 166, 173, 233, 167, 169, 236, 160, 171, 176, 179, 168, 168, 160, 234, 207, 2, 112, 0, 113, 6, 117, 252, 138, 183, 177, 134, 184, 179, 160, 230, 245, 120, 94, 70, 93, 71, 66, 73, 13, 251, 166, 249, 167, 6, 106, 77, 70, 72, 84, 75, 86, 88, 75, 28, 229, 151, 235, 128, 233, 145, 23, 237, 177, 211, 142, 40, 208, 132, 214, 143, 212, 132, 35, 217, 132, 222, 172, 220, 173, 194, 177, 192, 190, 199, 148, 50 };
            // Unmasks in place, so the array literal is the only copy. Because XOR undoes itself,
            // running this loop a second time would restore the masked bytes, which is why it must
            // run only once.
            for (int i = 0; i < EncodedBytes.Length; i++)
            {
                // Each byte is XORed with its own position and with 170. The result is an int, and
                // the byte cast keeps only its low 8 bits, so only the low byte of i counts and
                // the position part of the mask repeats every 256 bytes. For example, positions 3
                // and 259 get the same mask.
                EncodedBytes[i] = (byte)(EncodedBytes[i] ^ i ^ 170);
            }
        }
    }
}
