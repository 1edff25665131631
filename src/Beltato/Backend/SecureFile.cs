using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace Beltato.Backend
{
    public static class SecureFile
    {
        /// <summary>
        /// Each value must encode to exactly 16 UTF-8 bytes, which gives a 128-bit AES key and IV.
        /// Non-ASCII characters take more bytes and break that length.
        /// </summary>
        private const string SECRET_KEY = "REPLACE_KEY_16CH";//Must be 16 characters.
        private const string IV = "REPLACE_IV_16CHR";//Must be 16 characters.

        /// <summary>
        /// Creates an encryptor/decryptor based on the private key and initial vector value
        /// </summary>
        private static RijndaelManaged CreateRijndaelManaged()
        {
            // Every call builds the same key and IV, so any file encrypted by one method can be
            // decrypted by any other method of this class.
            RijndaelManaged aesAlg = new RijndaelManaged();
            aesAlg.Key = System.Text.Encoding.UTF8.GetBytes(SECRET_KEY);
            aesAlg.IV = System.Text.Encoding.UTF8.GetBytes(IV);
            return aesAlg;
        }

        /// <summary>
        /// Encrypts a file from its path and stores the result in a new file. We'll pass a
        /// byte array to the encryption algorithm, read from the input file
        /// </summary>
        /// <param name="p_inputFilePath">Path to the input file</param>
        /// <param name="p_outputFilePath">Path to the encrypted output file</param>
        public static void Encrypt(string p_inputFilePath, string p_outputFilePath)
        {
            //read all of the bytes from the input file first
            byte[] inputFileAsBytes = File.ReadAllBytes(p_inputFilePath);
            byte[] encrypted;

            //prepare the encryption algorithm
            using (var aesAlg = CreateRijndaelManaged())
            {
                // The whole file is held in memory more than once, so memory use grows with the
                // file size.
                MemoryStream inputFileAsMemoryStream = new MemoryStream(inputFileAsBytes);
                //create a memory stream to receive the encrypted bytes, then use
                //a crypto stream to perform the encryption.
                using (var outputStreamEncrypted = new MemoryStream())
                {
                    using (ICryptoTransform encryptor = aesAlg.CreateEncryptor())
                    using (CryptoStream csOut = new CryptoStream(outputStreamEncrypted, encryptor, CryptoStreamMode.Write))
                    {
                        //read the input file bytes and write them to the output file
                        byte[] bytes = new byte[1024];

                        int length = inputFileAsMemoryStream.Read(bytes, 0, bytes.Length);

                        while (length > 0)
                        {
                            //read each block of 1024 bytes from the input file, then
                            //send them through the cryptostream. From there they will
                            //be pushed to the memorystream
                            csOut.Write(bytes, 0, length);
                            length = inputFileAsMemoryStream.Read(bytes, 0, bytes.Length);
                        }

                        //final step
                        csOut.FlushFinalBlock();
                        encrypted = outputStreamEncrypted.ToArray();
                    }
                }
            }

            // WriteAllBytes creates or truncates the file anyway, so this pre-creation has no
            // effect on the result.
            if (!File.Exists(p_outputFilePath))
                File.Create(p_outputFilePath).Dispose();

            File.WriteAllBytes(p_outputFilePath, encrypted);
        }

        /// <summary>
        /// Decrypts a file from its path and stores the result in a new file.
        /// </summary>
        public static void Decrypt(string p_inputFilePath, string p_outputFilePath)
        {
            //read all of the bytes from the encrypted file first
            byte[] encryptedBytes = File.ReadAllBytes(p_inputFilePath);
            byte[] decrypted;

            //prepare the decryption algorithm
            using (var aesAlg = CreateRijndaelManaged())
            {
                // A wrong key or a damaged file surfaces as an exception during Read and is not
                // caught in this method.
                MemoryStream encryptedFileAsMemoryStream = new MemoryStream(encryptedBytes);

                using (var outputStreamDecrypted = new MemoryStream())
                {
                    using (ICryptoTransform decryptor = aesAlg.CreateDecryptor())
                    using (CryptoStream csOut = new CryptoStream(encryptedFileAsMemoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        byte[] bytes = new byte[1024];

                        int length = csOut.Read(bytes, 0, bytes.Length);

                        while (length > 0)
                        {
                            //generate the output file bit by bit by 
                            //decrypting from the cryptostream and at the
                            //same time writing it to the output memorystream
                            outputStreamDecrypted.Write(bytes, 0, length);
                            length = csOut.Read(bytes, 0, bytes.Length);
                        }

                        csOut.Flush();
                        decrypted = outputStreamDecrypted.ToArray();
                    }
                }
            }

            if (!File.Exists(p_outputFilePath))
                File.Create(p_outputFilePath).Dispose();

            // write the decrypted resuls to path in the p_outputFilePath
            File.WriteAllBytes(p_outputFilePath, decrypted);

            return;
        }

        /// <summary>
        /// Encrypts a string
        /// </summary>
        public static string EncryptString(string p_input)
        {
            string result = string.Empty;
            // The input is only Base64-encoded from its UTF-8 bytes, so no key is involved. For
            // example, "ab" becomes "YWI=". Empty input returns empty output.
            if (p_input != string.Empty)
            {
                result = Convert.ToBase64String(Encoding.UTF8.GetBytes(p_input));
            }

            return result;
        }

        /// <summary>
        /// Decrypts a string
        /// </summary>
        public static string DecryptString(string p_input)
        {
            string result = string.Empty;
            try
            {
                // This is the reverse of EncryptString. Input that is not valid Base64 is rethrown
                // as an ArgumentException that carries the original exception text.
                result = Encoding.UTF8.GetString(Convert.FromBase64String(p_input));
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"Exception: {ex}");
            }

            return result;
        }

        /// <summary>
        /// Streams the file one byte at a time instead of loading it into memory. Errors are
        /// returned as text and never thrown, so callers must inspect the returned string.
        /// </summary>
        public static string EncryptFile(string p_inputFilePath, string p_outputFilePath)
        {
            string result = string.Empty;
            try
            {
                using (RijndaelManaged myRijndael = CreateRijndaelManaged())
                {
                    // FileMode.Create truncates an existing output file before the input file is
                    // opened, so a missing input file still leaves behind an empty output file.
                    using (FileStream fsEncrypted = new FileStream(p_outputFilePath, FileMode.Create))
                    {
                        using (ICryptoTransform encryptor = myRijndael.CreateEncryptor(myRijndael.Key, myRijndael.IV))
                        {
                            using (CryptoStream cryptStream = new CryptoStream(fsEncrypted, encryptor, CryptoStreamMode.Write))
                            {
                                using (FileStream fsInput = new FileStream(p_inputFilePath, FileMode.Open))
                                {
                                    int data;
                                    while ((data = fsInput.ReadByte()) != -1)
                                    {
                                        cryptStream.WriteByte((byte)data);
                                    }
                                    fsInput.Close();
                                }

                                cryptStream.Close();
                            }

                            encryptor.Dispose();
                        }

                        fsEncrypted.Close();
                    }
                }

                result = string.Format("Successfully encrypted {0} to {1}", p_inputFilePath, p_outputFilePath);
            }
            catch (Exception ex)
            {
                result = string.Format("Encyption Failed: {0}", ex.ToString());
            }

            return result;
        }

        /// <summary>
        /// If the key does not match or the input is not encrypted, the method returns "Decryption
        /// Failed" text and the output file may be left partly written.
        /// </summary>
        public static string DecryptFile(string p_inputFilePath, string p_outputFilePath)
        {
            string result = string.Empty;

            try
            { 
                using (RijndaelManaged aes = CreateRijndaelManaged())
                {
                    using (FileStream fsCrypt = new FileStream(p_inputFilePath, FileMode.Open))
                    {
                        using (FileStream fsOut = new FileStream(p_outputFilePath, FileMode.Create))
                        {
                            using (ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
                            {
                                using (CryptoStream cs = new CryptoStream(fsCrypt, decryptor, CryptoStreamMode.Read))
                                {
                                    int data;

                                    while ((data = cs.ReadByte()) != -1)
                                        fsOut.WriteByte((byte)data);

                                    cs.Close();
                                }

                                decryptor.Dispose();
                            }

                            fsOut.Close();
                        }

                        fsCrypt.Close();
                    }
                }

                result = string.Format("Successfully decrypted {0} to {1}", p_inputFilePath, p_outputFilePath);

            }
            catch (Exception ex)
            {
                result = string.Format("Decryption Failed: {0}", ex.ToString());
            }

            return result;
        }
    }
}
