using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace LanteNor.Classes
{
    /// <summary>
    /// Holds one shared static key that Encrypt and Decrypt replace on every call, so concurrent
    /// calls with different passwords overwrite each other's key.
    /// </summary>
    public class Crypto
    {
        public static string defaultInputkey = "INPUT_KEY_PLACEHOLDER";

        private static string salt = "SALT_PLACEHOLDER";
        private static RijndaelManaged key = null;

        /// <summary>
        /// Key and IV are taken in that order from one derivation stream. With default sizes that
        /// is 32 key bytes, then 16 IV bytes. Swapping the order or sizes changes both values, and
        /// existing documents no longer decrypt.
        /// </summary>
        public static void UpdateCrypto(string inputkey)
        {
            key = new RijndaelManaged();

            // Characters outside ASCII become '?', which changes the derived key.
            var encoded = Encoding.ASCII.GetBytes(salt);

            var tmpKey = new Rfc2898DeriveBytes(inputkey, encoded);
            key.Key = tmpKey.GetBytes(key.KeySize / 8);
            key.IV = tmpKey.GetBytes(key.BlockSize / 8);
        }

        /// <summary>
        /// Encrypts only the first element with this tag name, including the tag itself. It is
        /// replaced by an EncryptedData element that Decrypt can read back with the same password.
        /// </summary>
        public static void Encrypt(XmlDocument Doc, string ElementName, string password)
        {
            if (Doc == null) throw new ArgumentNullException("Doc");
            if (ElementName == null) throw new ArgumentNullException("ElementToEncrypt");

            UpdateCrypto(password);

            if (key == null) throw new ArgumentNullException("Alg");

            // Find the specified element in the XmlDocument object and create a new XmlElemnt object.
            var elementToEncrypt = Doc.GetElementsByTagName(ElementName)[0] as XmlElement;
            if (elementToEncrypt == null) throw new XmlException("The specified element was not found");

            // Create a new EncryptedXml object.
            EncryptedXml exml = new EncryptedXml();

            // Encrypt the element using the symmetric key.
            byte[] rgbOutput = exml.EncryptData(elementToEncrypt, key, false);

            // Create an EncryptedData object and populate it.
            EncryptedData ed = new EncryptedData();

            // Specify the namespace URI of the Element type.
            ed.Type = EncryptedXml.XmlEncElementUrl;

            // Create an EncryptionMethod element so that the 
            // receiver knows which algorithm to use for decryption.
            string encryptionMethod = null;
            // The algorithm URI written into the document must match the key size used, or a
            // receiver decrypts with the wrong AES variant.
            switch (key?.KeySize)
            {
                case null:
                    throw new CryptographicException("The specified algorithm is not supported for XML Encryption.");
                case 128:
                    encryptionMethod = EncryptedXml.XmlEncAES128Url;
                    break;
                case 192:
                    encryptionMethod = EncryptedXml.XmlEncAES192Url;
                    break;
                case 256:
                    encryptionMethod = EncryptedXml.XmlEncAES256Url;
                    break;
            }

            ed.EncryptionMethod = new EncryptionMethod(encryptionMethod);

            // Add the encrypted element data to the  EncryptedData object.
            ed.CipherData.CipherValue = rgbOutput;

            // Replace the element from the original XmlDocument object  with the EncryptedData element.
            EncryptedXml.ReplaceElement(elementToEncrypt, ed, false);
        }

        /// <summary>
        /// Restores only the first EncryptedData element. The password must equal the one given to
        /// Encrypt, because key and IV are both derived from it.
        /// </summary>
        public static void Decrypt(XmlDocument Doc, string password)
        {
            // Check the arguments.  
            if (Doc == null) throw new ArgumentNullException("Doc");
            if (password == "") throw new ArgumentNullException("Password");

            UpdateCrypto(password);

            if (key == null) throw new ArgumentNullException("Alg");

            // Find the EncryptedData element in the XmlDocument.
            var encryptedElement = Doc.GetElementsByTagName("EncryptedData")[0] as XmlElement;
            if (encryptedElement == null) throw new XmlException("The EncryptedData element was not found.");

            // Create an EncryptedData object and populate it.
            var ed = new EncryptedData();
            ed.LoadXml(encryptedElement);

            // Create a new EncryptedXml object.
            var exml = new EncryptedXml();

            // Decrypt the element using the symmetric key.
            var rgbOutput = exml.DecryptData(ed, key);

            // Replace the encryptedData element with the plaintext XML element.
            exml.ReplaceData(encryptedElement, rgbOutput);
        }


        /// <summary>
        /// Output is Base64 of [4-byte IV length][IV][ciphertext], e.g. 4 + 16 + 16 bytes for a
        /// short string. Only the key is derived; the IV is the algorithm's own, and
        /// DecryptStringAES reads it from the prefix.
        /// </summary>
        public static string EncryptStringAES(string plainText, string sharedSecret)
        {
            if (string.IsNullOrEmpty(plainText))
                throw new ArgumentNullException("plainText");
            if (string.IsNullOrEmpty(sharedSecret))
                throw new ArgumentNullException("sharedSecret");

            string outStr = null;                       // Encrypted string to return
            RijndaelManaged aesAlg = null;              // RijndaelManaged object used to encrypt the data.

            try
            {
                // generate the key from the shared secret and the salt
                var key = new Rfc2898DeriveBytes(sharedSecret, _salt);

                // Create a RijndaelManaged object
                aesAlg = new RijndaelManaged();
                aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);

                // Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for encryption.
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    // prepend the IV
                    msEncrypt.Write(BitConverter.GetBytes(aesAlg.IV.Length), 0, sizeof(int));
                    // The length uses BitConverter's machine byte order, so both ends must share
                    // it.
                    msEncrypt.Write(aesAlg.IV, 0, aesAlg.IV.Length);
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                    }
                    // This must come after the inner usings close, since disposing them flushes
                    // the final padded block; ToArray still works on the closed MemoryStream.
                    outStr = Convert.ToBase64String(msEncrypt.ToArray());
                }
            }
            finally
            {
                // Clear the RijndaelManaged object.
                aesAlg?.Clear();
            }
            // Return the encrypted bytes from the memory stream.
            return outStr;
        }

        /// <summary>
        /// Reverses EncryptStringAES and needs the same secret and _salt. A wrong secret usually
        /// fails on padding with a CryptographicException.
        /// </summary>
        public static string DecryptStringAES(string cipherText, string sharedSecret)
        {
            if (string.IsNullOrEmpty(cipherText))
                throw new ArgumentNullException("cipherText");
            if (string.IsNullOrEmpty(sharedSecret))
                throw new ArgumentNullException("sharedSecret");

            // Declare the RijndaelManaged object
            // used to decrypt the data.
            RijndaelManaged aesAlg = null;

            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;

            try
            {
                // generate the key from the shared secret and the salt
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, _salt);
                using (MemoryStream msDecrypt = new MemoryStream(Convert.FromBase64String(cipherText)))
                {
                    // Create a RijndaelManaged object
                    // with the specified key and IV.
                    aesAlg = new RijndaelManaged();
                    aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
                    // Get the initialization vector from the encrypted stream
                    aesAlg.IV = ReadByteArray(msDecrypt);
                    // Create a decrytor to perform the stream transform.
                    ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                    // msDecrypt is now positioned past the IV, so only ciphertext goes through the
                    // decryptor.
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            finally
            {
                // Clear the RijndaelManaged object.
                aesAlg?.Clear();
            }
            return plaintext;
        }

        /// <summary>
        /// Shared by both string methods; changing it makes every previously encrypted string
        /// undecryptable.
        /// </summary>
        private static byte[] _salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Reads a 4-byte length prefix, then that many bytes. A short stream throws
        /// SystemException; a negative length throws OverflowException when allocating.
        /// </summary>
        private static byte[] ReadByteArray(Stream s)
        {
            byte[] rawLength = new byte[sizeof(int)];
            if (s.Read(rawLength, 0, rawLength.Length) != rawLength.Length)
            {
                throw new SystemException("Stream did not contain properly formatted byte array");
            }

            byte[] buffer = new byte[BitConverter.ToInt32(rawLength, 0)];
            if (s.Read(buffer, 0, buffer.Length) != buffer.Length)
            {
                throw new SystemException("Did not read byte array properly");
            }

            return buffer;
        }
    }
}
