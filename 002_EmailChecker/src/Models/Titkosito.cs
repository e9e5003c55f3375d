/*
 * Encrypts and decrypts strings with Rijndael, using a key and IV both derived from a password,
 * and computes SHA-1 hex digests. The public Encrypt turns text into UTF-16 bytes, derives a key
 * of 16, 24 or 32 bytes and a 16-byte IV, passes them to the private byte Encrypt and returns
 * Base64. The public Decrypt reverses each of these steps. The class keeps no state, so calls are
 * independent, but a string only decrypts with the same password and bit count it was encrypted
 * with.
 */
using System;
using System.Linq;
using System.Text;

namespace EmailChecker.Models
{
    public class Titkosító
    {
        public Titkosító()
        {
        }

        /// <summary>
        /// Titkosít egy byte tömböt jelszóval és kezdőértékkel, aztán visszaadja a titkosítottat.
        /// </summary>
        /// <param name="inputData">Rawbyte bemenet</param>
        /// <param name="pwd">jelszó</param>
        /// <param name="iv">IV</param>
        /// <returns></returns>
        private byte[] Encrypt(byte[] inputData, byte[] pwd, byte[] iv)
        {
            System.IO.MemoryStream StreamMemory = new System.IO.MemoryStream();
            // Rijndael.Create gives the default 128-bit block, so the IV must be 16 bytes and the
            // key 16, 24 or 32 bytes; the default mode is CBC with PKCS7 padding.
            System.Security.Cryptography.Rijndael Rijndael = System.Security.Cryptography.Rijndael.Create();
            Rijndael.Key = pwd;
            Rijndael.IV = iv;

            System.Security.Cryptography.CryptoStream CryptoStream =
                new System.Security.Cryptography.CryptoStream(StreamMemory,
                    Rijndael.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write);
            CryptoStream.Write(inputData, 0, inputData.Length);
            // Closing the CryptoStream writes the final padded block, so reading the MemoryStream
            // before this would miss it; ToArray still works after the stream is closed. Output
            // length rounds up to the next multiple of 16, e.g. 10 input bytes give 16.
            CryptoStream.Close();

            byte[] outputData = StreamMemory.ToArray(); //Ez itt a kimeneti adat
            return outputData;
        }

        /// <summary>
        /// Titkosít jelszóval 128, 192 vagy 256 bites kulccsal
        /// </summary>
        /// <param name="inputData">Berakott adat</param>
        /// <param name="pwd">Jelszó</param>
        /// <returns></returns>
        public string Encrypt(string inputData, string pwd, int bits)
        {
            // UTF-16 gives two bytes per character, so "abc" becomes 6 bytes, padded to one
            // 16-byte block.
            byte[] bInputData =
                System.Text.Encoding.Unicode.GetBytes(inputData);

            System.Security.Cryptography.PasswordDeriveBytes pdb =
                new System.Security.Cryptography.PasswordDeriveBytes(pwd, new byte[]
                    {0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07}); // SALT_PLACEHOLDER

            if (bits == 128)
            {
                // The key is taken before the IV from the same derived stream, and each GetBytes
                // call continues where the last ended. Decrypt must therefore request the same
                // sizes in the same order to rebuild the identical pair.
                byte[] outputB = Encrypt(bInputData, pdb.GetBytes(16), pdb.GetBytes(16));
                return Convert.ToBase64String(outputB);
            }
            else if (bits == 192)
            {
                byte[] outputB = Encrypt(bInputData, pdb.GetBytes(24), pdb.GetBytes(16));
                return Convert.ToBase64String(outputB);
            }
            else if (bits == 256)
            {
                byte[] outputB = Encrypt(bInputData, pdb.GetBytes(32), pdb.GetBytes(16));
                return Convert.ToBase64String(outputB);
            }
            // Any other bit count skips encryption and returns the number as text, e.g. 64 gives
            // "64".
            return bits.ToString();
        }

        /// <summary>
        /// Decryptel az adaton
        /// </summary>
        /// <param name="encryptedData"></param>
        /// <param name="pwd"></param>
        /// <param name="iv"></param>
        /// <returns></returns>
        private byte[] Decrypt(byte[] encryptedData, byte[] pwd, byte[] iv)
        {
            System.IO.MemoryStream StreamMemory = new System.IO.MemoryStream();
            System.Security.Cryptography.Rijndael Rijndael = System.Security.Cryptography.Rijndael.Create();
            Rijndael.Key = pwd;
            Rijndael.IV = iv;

            System.Security.Cryptography.CryptoStream CryptoStream = new System.Security.Cryptography.CryptoStream(
                StreamMemory, Rijndael.CreateDecryptor(),
                    System.Security.Cryptography.CryptoStreamMode.Write);
            CryptoStream.Write(encryptedData, 0, encryptedData.Length);
            // With a wrong password or bit count, the padding check at close usually fails and
            // throws rather than returning unreadable bytes.
            CryptoStream.Close();

            byte[] decryptedData = StreamMemory.ToArray();
            return decryptedData;
        }

        /// <summary>
        /// Decryptel a bemenő szövegen.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="pwd"></param>
        /// <returns></returns>
        public string Decrypt(string str, string pwd, int bits)
        {
            // Throws FormatException if str is not valid Base64.
            byte[] bInputData =
                Convert.FromBase64String(str);

            System.Security.Cryptography.PasswordDeriveBytes pdb =
                new System.Security.Cryptography.PasswordDeriveBytes(pwd, new byte[]
                    {0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07}); // SALT_PLACEHOLDER
            if (bits == 128)
            {
                byte[] outputB = Decrypt(bInputData, pdb.GetBytes(16), pdb.GetBytes(16));
                return System.Text.Encoding.Unicode.GetString(outputB);
            }
            else if (bits == 192)
            {
                byte[] outputB = Decrypt(bInputData, pdb.GetBytes(24), pdb.GetBytes(16));
                return System.Text.Encoding.Unicode.GetString(outputB);
            }
            else if (bits == 256)
            {
                byte[] outputB = Decrypt(bInputData, pdb.GetBytes(32), pdb.GetBytes(16));
                return System.Text.Encoding.Unicode.GetString(outputB);
            }
            // For an unsupported bit count, the decoded bytes are joined as decimal numbers with
            // no separator, e.g. bytes 1, 20, 3 give "1203".
            return string.Concat<byte>(bInputData);
        }


        #region   ShaSegitok

        /// <summary>
        /// SHA1 hash-t számol
        /// </summary>
        /// <param name="text">Bemenetiadat</param>
        /// <param name="enc">A szöveg kódolása</param>
        /// <returns></returns>
        public static string CalculateSHA1(string text, Encoding enc)
        {
            byte[] buffer = enc.GetBytes(text);
            System.Security.Cryptography.SHA1CryptoServiceProvider cryptoTransformSHA1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();
            // BitConverter gives uppercase hex pairs joined by dashes; removing the dashes leaves
            // 40 hex characters for the 20-byte digest. The result depends on enc, so the same
            // text hashes differently under UTF-8 and UTF-16.
            string hash = BitConverter.ToString(cryptoTransformSHA1.ComputeHash(buffer)).Replace("-", "");
            return hash;
        }
        #endregion

    }
}
