using System;
using System.IO;

using Mono.Data.Sqlite;
using UnityEngine;
using Beltato.Backend;
using System.Data.Common;

/// <summary>
/// This class is responsible for maintaning a single persistent connection
/// to use through the game. The use of Mono.Data.Sqlite(<see cref="http://www.mono-project.com/docs/database-access/providers/sqlite/"/>) is recommended.
/// 
/// The class is also responsible for checking the bundle version of the 
/// distribuited database and updating it accordingly.
/// </summary>
public class LocalConnector
{
    private Mono.Data.Sqlite.SqliteConnection _persistentSqliteConnection;
    private Mono.Data.Sqlite.SqliteCommand _persistentSqliteCommand;
    private Mono.Data.Sqlite.SqliteTransaction _persistentSqliteTransaction;
    private Mono.Data.Sqlite.SqliteDataReader _persistentSqliteDataReader;

    /// <summary>
    /// <para>
    /// Use this method from a root MonoBehavior from Unity
    /// to initializa the database at the start of the game
    /// </para>
    /// 
    /// <para>
    /// This method starts a persistent connection to the database to use with the game
    /// to have the certainty about its closing
    /// </para>
    /// </summary>
    public void AInitialize()
    {
        CreateOrUpdateDatabaseForCurrentPlataform();

        OpenPersistentDatabaseConnection();
    }

    #region CREATE / UPDATE DB
    /// <summary>
    /// Decides whether the local database can be kept or must be replaced from StreamingAssets.
    /// </summary>
    private void CreateOrUpdateDatabaseForCurrentPlataform()
    {
        CreateDatabaseEncrypted();
    }

    private void CreateDatabaseEncrypted()
    {
        bool updatedFile = false;

        // When both the encrypted and the decrypted copy exist, the decrypted one is taken as the
        // latest and is encrypted over the old file.
        if (DatabaseUtils.DBExists() && DatabaseUtils.DBDecryptedExists())
        {
            DatabaseUtils.DeleteDB();
            DatabaseUtils.EncryptDBFromTemp();
        }
        else if (DatabaseUtils.DBExists())
        {
            DatabaseUtils.DecryptDBToTemp();
        }
        else if (DatabaseUtils.DBDecryptedExists())
        {
            DatabaseUtils.EncryptDBFromTemp();
        }
        else
        {
            updatedFile = true;
        }

        // Even an existing database is replaced when its stored bundle version differs from the
        // running platform version.
        if (!updatedFile)
        {
            updatedFile = (CheckBundleVersion() != CurrentPlataformVersionManager.GetCurrentPlataformVersion());
        }

        if (updatedFile)
        {
            //Copy database from stream assets in any case
            DatabaseUtils.DeleteDB();
            DatabaseUtils.DeleteDecryptedDB();
            DatabaseUtils.CopyDatabaseFromStreamingAssets();
            DatabaseUtils.DecryptDBToTemp();
            // Stamps the new copy so the next start finds a matching version and keeps it.
            InsertBundleVersionDataInDatabase(CurrentPlataformVersionManager.GetCurrentPlataformVersion());
        }
    }
    #endregion
    public void UpdateDatabaseWithTempDatabase()
    {
        UpdateDatabaseFromTempDatabase();
    }

    private void UpdateDatabaseFromTempDatabase()
    {
        DatabaseUtils.EncryptDBFromTemp();
        //Delete the decrypted
        DatabaseUtils.DeleteDecryptedDB();
    }

    #region SQLITE CONNECTION MANAGERS
    /// <summary>
    /// Closes everything before encrypting, because the temp file is read while being encrypted.
    /// </summary>
    public void ApplicationQuitHandler()
    {
        _persistentSqliteDataReader?.Close();

        _persistentSqliteCommand?.Dispose();
        _persistentSqliteTransaction?.Dispose();
        _persistentSqliteConnection?.Close();

        //  Just in case
        GC.Collect();
        GC.WaitForPendingFinalizers();

        //As the game ended, we need to upload te database with encryption to assure concistency
        UpdateDatabaseWithTempDatabase();
    }

    private void OpenPersistentDatabaseConnection()
    {	//open connection to Sqlitedatabase
        try
        {
            this._persistentSqliteConnection = new Mono.Data.Sqlite.SqliteConnection(DatabaseUtils.DB_CONNECTOR_PATH);
            this._persistentSqliteConnection.Open();

            var cmd = this._persistentSqliteConnection.CreateCommand();
            // The rollback journal is kept, so a failed transaction can be rolled back.
            cmd.CommandText = "PRAGMA journal_mode = DELETE";
            cmd.ExecuteNonQuery();
        }
        catch (Mono.Data.Sqlite.SqliteException e)
        {
            Debug.Log("Sql exception " + e);
        }
    }

    public System.Data.IDbConnection GetPersistentSqliteConnection()
    {
        return this._persistentSqliteConnection;
    }
    #endregion
    #region GAMEOBJECTDB CONNECTION MANAGERS
    /// <summary>
    /// Replaces the persistent connection field; callers close it afterwards, so this must run
    /// before OpenPersistentDatabaseConnection and not after.
    /// </summary>
    private bool OpenDatabaseConnection()
    {	//open connection to Sqlitedatabase
        try
        {
            this._persistentSqliteConnection = new Mono.Data.Sqlite.SqliteConnection(DatabaseUtils.DB_CONNECTOR_PATH);
            this._persistentSqliteConnection.Open();
            return true;
        }
        catch (Mono.Data.Sqlite.SqliteException e)
        {
            Debug.Log("Sqlite Exception: " + e);
            return false;
        }
    }

    /// <summary>
    /// Returns the last bundleVersion row read, or an empty string when the table is empty, missing
    /// or the connection fails, which forces a fresh copy.
    /// </summary>
    private string CheckBundleVersion()
    {
        if (this.OpenDatabaseConnection())
        {
            string currentBundleVersion = string.Empty;

            using (this._persistentSqliteTransaction = this._persistentSqliteConnection.BeginTransaction())
            {
                using (this._persistentSqliteCommand = this._persistentSqliteConnection.CreateCommand())
                {
                    this._persistentSqliteCommand.Connection = this._persistentSqliteConnection;
                    this._persistentSqliteCommand.Transaction = this._persistentSqliteTransaction;

                    this._persistentSqliteCommand.CommandText = "SELECT * FROM BeltatoBundleVersionTable;";
                    try
                    {
                        this._persistentSqliteDataReader = this._persistentSqliteCommand.ExecuteReader();
                        while (this._persistentSqliteDataReader.Read())
                        {
                            currentBundleVersion = this._persistentSqliteDataReader.GetString(0);

                        }
                        this._persistentSqliteDataReader.Close();
                    }
                    catch (Mono.Data.Sqlite.SqliteException e)
                    {
                        Debug.Log("Sqlite Expception: " + e);
                        this._persistentSqliteTransaction.Rollback();
                    }
                }
            }
            this._persistentSqliteConnection.Close();
            return currentBundleVersion;
        }
        return string.Empty;
    }

    /// <summary>
    /// Method for insert data into the database.
    /// This method will handle the export of the database
    /// first. This method is used to create a new db from a dump
    /// in the records root folder.
    /// 
    /// There, it will be stored into a trackabble dump, and will be used as a "seed" to export
    /// the complete .db file, used for publication across the game.
    /// 
    /// Don't use this method to modify tables or datas inside game.
    /// </summary>
    public static string CreateStreamingAssetsDB()
    {
        Mono.Data.Sqlite.SqliteConnection persistentSqliteConnection = null;
        Mono.Data.Sqlite.SqliteCommand persistentSqliteCommand = null;
        //CREATE OR ERASE THE OLD DATABASE PATH
        Mono.Data.Sqlite.SqliteConnection.CreateFile(DatabaseUtils.DB_STREAMING_ASSETS);

        try
        {
            persistentSqliteConnection = new Mono.Data.Sqlite.SqliteConnection("URI=file:" + DatabaseUtils.DB_STREAMING_ASSETS);
            persistentSqliteConnection.Open();
        }
        catch (Mono.Data.Sqlite.SqliteException e)
        {
            Debug.Log("Sqlite Exception: " + e);
            return "Sqlite Exception: " + e;
        }


        using (persistentSqliteCommand = persistentSqliteConnection.CreateCommand())
        {
            persistentSqliteCommand.Connection = persistentSqliteConnection;

            // Read and execute SQL commands
            string fullPath = DatabaseUtils.DB_DUMP_FILEPATH;
            try
            {
                string s = string.Empty;
                //cicle the  StreamingAssets .sql file
                foreach (string line in File.ReadAllLines(fullPath))
                {
                    // Lines are joined with a space until one ends with ';', so a statement may
                    // span several lines but a ';' in the middle of a line does not split it.
                    s += " " + line;
                    // Execute only complete commands
                    if (s.EndsWith(";"))
                    {
                        persistentSqliteCommand.CommandText = s;
                        persistentSqliteCommand.ExecuteNonQuery();
                        s = String.Empty;
                    }
                }
            }
            catch (Mono.Data.Sqlite.SqliteException e)
            {
                Debug.Log("Sqlite Exception: " + e);
                return "Sqlite Exception: " + e;
            }
        }
        //Finalizes
        persistentSqliteConnection.Close();


        return "";
    }


    #endregion
    #region SIGLETON MANAGESRS

    private void InsertBundleVersionDataInDatabase(string bundleVersion)
    {
        this.OpenDatabaseConnection();
        using (this._persistentSqliteTransaction = this._persistentSqliteConnection.BeginTransaction())
        {
            using (this._persistentSqliteCommand = this._persistentSqliteConnection.CreateCommand())
            {
                this._persistentSqliteCommand.Connection = this._persistentSqliteConnection;
                this._persistentSqliteCommand.Transaction = this._persistentSqliteTransaction;


                // The table is emptied first so it always holds a single version row.
                this._persistentSqliteCommand.CommandText = "DELETE FROM BeltatoBundleVersionTable";
                try
                {
                    this._persistentSqliteCommand.ExecuteNonQuery();
                }
                catch (Mono.Data.Sqlite.SqliteException e)
                {
                    Debug.Log("Sqlite Exception: " + e);
                    this._persistentSqliteTransaction.Rollback();
                    this._persistentSqliteConnection.Close();
                    return;
                }
                this._persistentSqliteCommand.CommandText = "INSERT INTO BeltatoBundleVersionTable (bundleVersion, saveDate) VALUES(@bundleVersion, @saveDate)";
                this._persistentSqliteCommand.Parameters.AddWithValue("@bundleVersion", bundleVersion);
                this._persistentSqliteCommand.Parameters.AddWithValue("@saveDate", DateTime.Today.ToString("yyyy-MM-dd"));
                try
                {
                    this._persistentSqliteCommand.ExecuteNonQuery();
                    this._persistentSqliteTransaction.Commit();
                }
                catch (Mono.Data.Sqlite.SqliteException e)
                {
                    Debug.Log("Sqlite Exception: " + e);
                    this._persistentSqliteTransaction.Rollback();
                }
            }
        }
        this._persistentSqliteConnection.Close();
    }

    #endregion
}
