/*
 * Builds the file paths for a SQLite database kept in three places and moves it between them: a
 * bundled copy under streaming assets, an encrypted local copy in a folder under the user's
 * Documents directory, and a decrypted working copy beside it. CopyDatabaseFromStreamingAssets
 * seeds the local encrypted file from the bundled one. DecryptDBToTemp then writes the working
 * copy that DB_CONNECTOR_PATH points at, and EncryptDBFromTemp writes that copy back over the
 * encrypted file. Each delete first checks that its file exists, so deleting a missing file does
 * nothing.
 */
using System;
using System.IO;
using UnityEngine;

namespace Beltato.Backend
{
    public static class DatabaseUtils
    {
        public const string DB_NAME = "beltaTo.sqdb";
        public const string DB_NAME_DECRYPTED = "temp.sqdb";
        public const string DB_DUMP_NAME = "beltaTo.sql";
        /// <summary>
        /// These path properties are recomputed on every read rather than cached, so they follow
        /// the current Documents folder and Unity application paths.
        /// </summary>
        public static string DB_LOCAL_FOLDER { get { return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "Briratix", "Beltato", "DBData"); } }
        public static string DB_LOCAL { get { return Path.Combine(DB_LOCAL_FOLDER, DB_NAME); } }
        public static string DB_LOCAL_DECRYPTED { get { return Path.Combine(DB_LOCAL_FOLDER, DB_NAME_DECRYPTED); } }
        public static string DB_STREAMING_ASSETS { get { return Path.Combine(Application.streamingAssetsPath, DB_NAME); } }
        public static string DB_STREAMING_ASSETS_DECRYPTED { get { return Path.Combine(Application.streamingAssetsPath, DB_NAME_DECRYPTED); } }
        public static string DB_DUMP_FILEPATH { get { return Path.Combine(Application.dataPath, DB_DUMP_NAME); } }
        public static string DB_EXE_FILEPATH { get { return Path.Combine(Application.dataPath, "sqlite3.exe"); } }
        /// <summary>
        /// Connection string for the decrypted working copy. It spells out the same folder as
        /// DB_LOCAL_FOLDER instead of using that property, so a change to one must be made to the
        /// other.
        /// </summary>
        public static string DB_CONNECTOR_PATH { get { return "URI=file:" + Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "Briratix", "Beltato", "DBData", DB_NAME_DECRYPTED); } }

        public static bool DBStreamingAssetsExists()
        {
            return File.Exists(DB_STREAMING_ASSETS);
        }

        /// <summary>
        /// The folder check comes first, so a missing folder reports false without probing the
        /// file.
        /// </summary>
        public static bool DBExists()
        {
            return DBDirectoryExists() && File.Exists(DB_LOCAL);
        }

        public static bool DBDecryptedExists()
        {
            return DBDirectoryExists() && File.Exists(DB_LOCAL_DECRYPTED);
        }

        public static bool DBDirectoryExists()
        {
            return Directory.Exists(DB_LOCAL_FOLDER);
        }

        public static void DeleteDB()
        {
            if (DBExists())
            {
                File.Delete(DB_LOCAL);
            }
        }

        public static void DeleteDecryptedDB()
        {
            if (DBDecryptedExists())
            {
                File.Delete(DB_LOCAL_DECRYPTED);
            }
        }

        public static void DeleteStreamingAssetsDB()
        {
            if (DBStreamingAssetsExists())
            {
                File.Delete(DB_STREAMING_ASSETS);
            }
        }

        /// <summary>
        /// Any exception is logged, not rethrown, so callers get no failure signal. When there is
        /// no bundled copy, the existing local file is left untouched.
        /// </summary>
        public static void CopyDatabaseFromStreamingAssets()
        {
            try
            {
                if (DBStreamingAssetsExists())
                {
                    if (!DBDirectoryExists())
                    {
                        Directory.CreateDirectory(DB_LOCAL_FOLDER);
                    }

                    // Removes the old encrypted copy before copying; the copy below would also
                    // overwrite it.
                    DeleteDB();
                    CopyDatabaseFromStreamingAssetsPlatformSpecific();
                }
                else
                {
                    Debug.LogError("There is not streaming assets database to copy to local folder.");
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Error copying streaming assets DB to local folder: " + e);
            }
        }

        private static void CopyDatabaseFromStreamingAssetsPlatformSpecific()
        {
            Debug.Log(" Source  " + DB_STREAMING_ASSETS + File.Exists(DB_STREAMING_ASSETS));
            // Overwrite is true, so an existing local file never makes the copy fail.
            File.Copy(DB_STREAMING_ASSETS, DB_LOCAL, true);
        }

        public static void EncryptDBFromTemp()
        {
            // SecureFile.EncryptFile opens the output with FileMode.Create, replacing the
            // encrypted file. It reports failure through its returned string rather than by
            // throwing, and that string is not used here.
            SecureFile.EncryptFile(DB_LOCAL_DECRYPTED, DB_LOCAL);
        }

        public static void DecryptDBToTemp()
        {
            // Like EncryptDBFromTemp in reverse: the working copy is recreated from the encrypted
            // file, and success or failure comes back only as the ignored return string.
            SecureFile.DecryptFile(DB_LOCAL, DB_LOCAL_DECRYPTED);
        }
    }
}
