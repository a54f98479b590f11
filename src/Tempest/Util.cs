/*
 * Static helpers: a generic swap and cast, hex and text encoding, SHA-256 hashing, and lookup
 * tables that turn PlayerResult and GameType into display text and standard timings. Password
 * hashing takes two stages. BuildSaltedPasswordHash hashes a salt followed by a password hash.
 * BuildFinalPasswordHashString then hashes random bytes followed by that result and hex-encodes
 * it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

using Tempest.Messages;

namespace Tempest {
    /// Utility functions used all over the place.
    /// 
    public abstract class Util {
        public const int NETWORK_VERSION = 5;

        public static void Swap<T>(ref T a, ref T b) {
            T temp = a;
            a = b;
            b = temp;
        }

        /// <summary>
        /// Lazy: nothing is cast until the result is enumerated, and the source is read again on
        /// each enumeration. The U : T constraint makes every cast an upcast that cannot fail.
        /// </summary>
        public static IEnumerable<T> CastEnumerableType<T, U>(IEnumerable<U> list) where U : T {
            foreach (U element in list) {
                yield return (T)element;
            }
        }

        /// <summary>
        /// Writes two uppercase hex digits per byte, e.g. {0x0A, 0xFF} gives "0AFF"; an empty array
        /// gives an empty string.
        /// </summary>
        public static string ToHex(byte[] array) {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in array) {
                sb.AppendFormat("{0:X2}", b);
            }
            return sb.ToString();
        }

        public static byte[] FromHex(string hexString) {
            int length = hexString.Length;
            // An odd-length string gets its last character dropped: the array holds length / 2
            // bytes and the loop stops before a lone last character.
            // Any pair that is not valid hex becomes 0 instead of throwing.
            byte[] result = new byte[length / 2];
            for (int i = 0; i + 1 < length; i += 2) {
                try {
                    // Base-16 Convert.ToByte also accepts lowercase, so "0aff" parses the same as
                    // "0AFF".
                    result[i / 2] = Convert.ToByte(hexString.Substring(i, 2), 16);
                } catch {
                    result[i / 2] = 0;
                }
            }
            return result;
        }

        public static byte[] GetBytes(string str) {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetBytes(str);
        }

        /// <summary>
        /// Characters outside ASCII are encoded as '?', so different non-ASCII strings can give
        /// identical bytes.
        /// </summary>
        public static byte[] GetBytesAscii(string str) {
            ASCIIEncoding encoding = new ASCIIEncoding();
            return encoding.GetBytes(str);
        }

        /// <summary>
        /// The result is always 32 bytes, whatever the input length.
        /// </summary>
        public static byte[] GetHash(byte[] data) {
            SHA256Managed sha = new SHA256Managed();
            return sha.ComputeHash(data);
        }

        public static byte[] BuildSaltedPasswordHash(byte[] salt, byte[] hashedPassword) {
            // The salt goes first, then the password hash; any code that must reproduce this
            // digest has to join them in the same order.
            byte[] finalHashInput = new byte[salt.Length + hashedPassword.Length];
            salt.CopyTo(finalHashInput, 0);
            hashedPassword.CopyTo(finalHashInput, salt.Length);
            return GetHash(finalHashInput);
        }

        public static string BuildFinalPasswordHashString(byte[] randomBytes, byte[] saltedPasswordHash) {
            byte[] finalHashInput = new byte[randomBytes.Length + saltedPasswordHash.Length];
            randomBytes.CopyTo(finalHashInput, 0);
            saltedPasswordHash.CopyTo(finalHashInput, randomBytes.Length);
            // Returns 64 uppercase hex characters, so comparisons against it must use that case or
            // ignore case.
            return ToHex(GetHash(finalHashInput));
        }

        public static string GetResultString(PlayerResult result) {
            switch (result) {
                case PlayerResult.Abandon:
                return "Abandon";
                case PlayerResult.Alive:
                return "Alive";
                case PlayerResult.Draw:
                return "Draw";
                case PlayerResult.Loss:
                return "Loss";
                case PlayerResult.Win:
                return "Win";
                case PlayerResult.Resign:
                return "Resign";
                case PlayerResult.Timeout:
                return "Timeout";
                case PlayerResult.Abort:
                return "Abort";
                case PlayerResult.Aborted:
                return "Aborted";
            }
            // Any value not listed above maps to "Unknown".
            return "Unknown";
        }

        /// <summary>
        /// In every case the wait is ten times the per-square time. Every pair fits NewGameForm's
        /// 1–20 sliders after dividing by 100 and 1000; e.g. Bughouse 500 and 5000 give 5 and 5.
        /// Unlisted types get the Standard values.
        /// </summary>
        public static void GetStandardTimeSettings(GameType gameType, out int millisecondsPerSquare, out int millisecondsForWait) {
            switch (gameType) {
                case GameType.Standard:
                millisecondsPerSquare = 1000;
                millisecondsForWait = 10000;
                break;
                case GameType.StandardFourWay:
                case GameType.FourPlayerStandard:
                millisecondsPerSquare = 100;
                millisecondsForWait = 1000;
                break;
                case GameType.Crazyhouse:
                millisecondsPerSquare = 800;
                millisecondsForWait = 8000;
                break;
                case GameType.Bughouse:
                millisecondsPerSquare = 500;
                millisecondsForWait = 5000;
                break;
                case GameType.FourPlayerCrazyhouse:
                millisecondsPerSquare = 300;
                millisecondsForWait = 3000;
                break;
                default:
                millisecondsPerSquare = 1000;
                millisecondsForWait = 10000;
                break;
            }
        }

        public static string GetGameTypeName(GameType gameType) {
            switch (gameType) {
                case GameType.Standard:
                return "Standard";
                case GameType.StandardFourWay:
                return "Fast Standard";
                case GameType.FourPlayerStandard:
                return "Fast Four Way";
                case GameType.Crazyhouse:
                return "Crazyhouse";
                case GameType.FourPlayerCrazyhouse:
                return "Four Way Crazyhouse";
                case GameType.Bughouse:
                return "Bughouse";
            }
            // Any type not listed above maps to "Unknown".
            return "Unknown";
        }
    }
}
