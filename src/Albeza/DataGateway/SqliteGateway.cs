/*
 * Static gateway that runs SELECT, INSERT, UPDATE and DELETE requests against one SQLite file,
 * whose location comes from the stored path and name. Each public method either uses a connection
 * the caller passes in or opens a fresh one through Sqlite_OpenDatabaseConnection and disposes it
 * when done. SQL text is built by SqliteQueryConstructor, which receives both the request object
 * and the command it will run on. Writes run inside a transaction and return 1 on commit, or 0
 * after a rollback on SqliteException. Reads return each row as a dictionary from column name to
 * string.
 */
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Albeza.DataGateway
{
	public static class SqliteGateway
	{
		// ************************
		//		INITIALIZATION
		// ************************ 
		#region INITIALIZATION

		#region PUBLIC FIELD __________________________
		public static void SetDatabasePath(string p_path)
		{
			// The path is read each time a connection opens, so a change affects only connections
			// opened afterwards.
			_databasePath = p_path;
		}

		public static void SetDatabaseName(string p_name)
		{
			_databaseName = p_name;
		}
		#endregion
		#endregion

		// ***********************
		//		PUBLIC METHODS
		// *********************** 
		#region PUBLIC METHODS

		#region QUERY SELECT ____________________________________
		public static int SelectDataCountFromTable(string p_tableName)
		{
			int result = 0;
			// Opens its own connection and disposes it on return, whatever the outcome.
			using (SqliteConnection _connection = Sqlite_OpenDatabaseConnection())
			{
				using (SqliteCommand _command = _connection.CreateCommand())
				{
					SqliteSelect _sqliteSelect = new SqliteSelect(p_tableName);
					// A single COUNT key with no column names; the count is read by position
					// below, not by name.
					_sqliteSelect.AddSqliteKey(SelectType.COUNT, null);
					_command.Connection = _connection;
					_command.CommandText = SqliteQueryConstructor.BuildSelectQuery(_sqliteSelect, _command);
					try
					{
						using (var reader = _command.ExecuteReader())
						{
							// The loop keeps the first column of the last row read; with no row,
							// or after a logged SqliteException, the method returns 0.
							while (reader.Read())
								result = reader.GetInt32(0);
						}
					}
					catch (SqliteException e)
					{
						Debug.LogError(e.ToString());
					}
				}
			}

			return result;
		}

		/// <summary>
		/// The caller owns p_sqliteConnection; it is used but not closed here, so several calls can
		/// share one open connection.
		/// </summary>
		public static List<Dictionary<string, string>> SelectDataFromTable(SqliteConnection p_sqliteConnection, SqliteSelect p_sqliteSelect)
		{
			return Sqlite_SelectData(p_sqliteConnection, p_sqliteSelect);
		}

		public static List<Dictionary<string, string>> SelectDataFromTable(SqliteSelect p_sqliteSelect)
		{
			return Sqlite_SelectData(p_sqliteSelect);
		}

		public static List<Dictionary<string, string>> SelectDataFromTables(SqliteMultipleSelect p_sqliteSelects)
		{
			return Sqlite_SelectData(p_sqliteSelects);
		}
		#endregion
		#region QUERY INSERT ____________________________________
		/// <summary>
		/// Same contract as the other connection-taking overloads: the caller opens and disposes
		/// the connection.
		/// </summary>
		public static int InsertDataOnTable(SqliteConnection p_sqliteConnection, SqliteInsert p_sqliteInsert)
		{
			return Sqlite_InsertData(p_sqliteConnection, p_sqliteInsert);
		}

		public static int InsertDataOnTable(SqliteInsert p_sqliteInsert)
		{
			return Sqlite_InsertData(p_sqliteInsert);
		}

		/// <summary>
		/// Inserts all Data Sent on the given Connection
		/// This will fail if ANY of the data causes a Unique constraint violation
		/// </summary>
		public static int InsertListOfDataOnTable(SqliteConnection p_sqliteConnection, List<SqliteInsert> p_listInsert)
		{
			return Sqlite_InsertListOfData(p_sqliteConnection, p_listInsert);
		}

		/// <summary>
		/// Opens a Single Connection to the Database and Inserts all Data Sent
		/// This will fail if ANY of the data causes a Unique constraint violation
		/// </summary>
		public static int InsertListOfDataOnTable(List<SqliteInsert> p_listInsert)
		{
			return Sqlite_InsertListOfData(p_listInsert);
		}
		#endregion
		#region QUERY UPDATE ____________________________________
		public static int UpdateDataOnTable(SqliteConnection p_sqliteConnection, SqliteUpdate p_sqliteUpdate)
		{
			return Sqlite_UpdateData(p_sqliteConnection, p_sqliteUpdate);
		}

		public static int UpdateDataOnTable(SqliteUpdate p_sqliteUpdate)
		{
			return Sqlite_UpdateData(p_sqliteUpdate);
		}

		/// <summary>
		/// Opens a Single Connection to the Database and Updates all Data Sent
		/// </summary>
		public static int UpdateListOfDataOnTable(List<SqliteUpdate> p_listSqliteUpdate)
		{
			return Sqlite_UpdateListOfData(p_listSqliteUpdate);
		}
		#endregion
		#region QUERY DELETE ____________________________________
		/// <summary>
		/// Deletes all Data Sent on the given Connection
		/// </summary>
		public static int DeleteListOfDataOnTable(SqliteConnection p_sqliteConnection, List<SqliteDelete> p_listInsert)
		{
			return Sqlite_DeleteListData(p_sqliteConnection, p_listInsert);
		}

		/// <summary>
		/// Opens a Single Connection to the Database and Deletes all Data Sent
		/// </summary>
		public static int DeleteListOfDataOnTable(List<SqliteDelete> p_listSqlDelete)
		{
			return Sqlite_DeleteListData(p_listSqlDelete);
		}

		public static int DeleteDataFromTable(SqliteDelete p_sqliteDelete)
		{
			return Sqlite_DeleteData(p_sqliteDelete);
		}
		#endregion
		#region INSERT or UPDATE QUERIES
		/// <summary>
		/// Will do either a single Insert or Update based on Data Sent,
		/// It Returns TRUE if it did an Insert or Update, returns FALSE otherwise.
		/// </summary>
		public static bool InsertOrUpdateData(Dictionary<string, string> p_dictData, string p_tableName, string[] p_arrayWhere)
		{
			bool result = false;
			try
			{
				using (SqliteConnection _connection = Sqlite_OpenDatabaseConnection())
				{
					// Every key of p_dictData becomes a selected column, so the stored row comes
					// back with the same key set and can be compared value by value.
					string[] keys = new string[p_dictData.Count];
					int keyIndex = 0;
					foreach (string key in p_dictData.Keys)
					{
						keys[keyIndex] = key;
						keyIndex++;
					}
					SqliteSelect sqlSelect = new SqliteSelect(p_tableName);
					sqlSelect.AddSqliteKey(SelectType.NONE, keys);
					// Each name in p_arrayWhere must also be a key in p_dictData; otherwise the
					// indexer throws KeyNotFoundException, the outer catch logs it, and the method
					// returns false without writing.
					for (int i = 0; i < p_arrayWhere.Length; i++)
					{
						sqlSelect.AddSqliteWhere(p_arrayWhere[i], p_dictData[p_arrayWhere[i]], WhereType.EQUAL);
					}

					bool exists = false;
					bool hasValueChanged = false;
					// Values come back through Sqlite_SelectData, which turns booleans into
					// "0"/"1" and reformats dates. A stored true therefore reads as "1", and
					// passing "true" for that column counts as a change every time.
					var list = SelectDataFromTable(_connection, sqlSelect);

					if (list.Count > 0)
					{
						exists = true;
						// Only the first matching row is compared; further rows that match the
						// where columns are ignored.
						foreach (var item in list[0]) //dictionary
						{
							if (p_dictData.ContainsKey(item.Key))
							{
								if (p_dictData[item.Key] != item.Value)
								{
									// A difference counts only if at least one side is not blank.
									// Stored "" against a new null, or "  " against "", leaves
									// hasValueChanged false, while "5" against "6" sets it.
									if (!string.IsNullOrWhiteSpace(p_dictData[item.Key]) || !string.IsNullOrWhiteSpace(item.Value))
									{
										hasValueChanged = true;
										break;
									}
								}
							}
						}
					}

					if (exists)
					{
						// Update header - IF the value has changed
						if (hasValueChanged)
						{
							// Update has occurred
							result = true;

							// The update sets every column in p_dictData, including the where
							// columns, which keep their own values.
							SqliteUpdate sqlUpdate = new SqliteUpdate(p_tableName, p_dictData);
							for (int i = 0; i < p_arrayWhere.Length; i++)
							{
								sqlUpdate.AddSqliteWhere(p_arrayWhere[i], p_dictData[p_arrayWhere[i]], WhereType.EQUAL);
							}
							UpdateDataOnTable(_connection, sqlUpdate);
						}
					}
					else
					{
						// Insert the header
						result = true;

						SqliteInsert sqlInsert = new SqliteInsert(p_tableName, p_dictData);
						// Runs on the already open connection, in its own transaction.
						InsertDataOnTable(_connection, sqlInsert);
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogError(e.ToString());
			}
			return result;
		}

		// Opens a single connection and inserts or updates a list of Data sent
		public static bool InsertOrUpdateListOfDataOnTable(List<Dictionary<string, string>> p_listDictData, string p_tableName, string[] p_arrayWhere)
		{
			bool result = false;
			try
			{
				// A single connection serves every item. Each insert or update still commits in
				// its own transaction, so if item j throws, items before j stay written and the
				// catch returns the result reached so far.
				using (SqliteConnection _connection = Sqlite_OpenDatabaseConnection())
				{
					for (int j = 0; j < p_listDictData.Count; j++)
					{
						var item = p_listDictData[j];
						string[] keys = new string[item.Count];
						int keyIndex = 0;
						foreach (string key in item.Keys)
						{
							keys[keyIndex] = key;
							keyIndex++;
						}
						SqliteSelect sqlSelect = new SqliteSelect(p_tableName);
						sqlSelect.AddSqliteKey(SelectType.NONE, keys);
						for (int i = 0; i < p_arrayWhere.Length; i++)
						{
							sqlSelect.AddSqliteWhere(p_arrayWhere[i], item[p_arrayWhere[i]], WhereType.EQUAL);
						}

						bool exists = false;
						bool hasValueChanged = false;
						var list = SelectDataFromTable(_connection, sqlSelect);

						// Sqlite_SelectData returns a list in every shown path, so the count check
						// below is what decides existence.
						if (list != null)
						{
							if (list.Count > 0)
							{
								exists = true;
								foreach (var list_item in list[0]) //dictionary
								{
									if (item.ContainsKey(list_item.Key))
									{
										// Unlike InsertOrUpdateData, there is no blank exemption
										// here: a stored "" against a new null counts as a change
										// and triggers an update.
										if (item[list_item.Key] != list_item.Value)
										{
											hasValueChanged = true;
											break;
										}
									}
								}
							}
						}

						if (exists)
						{
							// Update header - IF the value has changed
							if (hasValueChanged)
							{
								// Update has occurred
								result = true;

								SqliteUpdate sqlUpdate = new SqliteUpdate(p_tableName, item);
								for (int i = 0; i < p_arrayWhere.Length; i++)
								{
									sqlUpdate.AddSqliteWhere(p_arrayWhere[i], item[p_arrayWhere[i]], WhereType.EQUAL);
								}
								UpdateDataOnTable(_connection, sqlUpdate);
							}
						}
						else
						{
							// Insert the header
							result = true;

							SqliteInsert sqlInsert = new SqliteInsert(p_tableName, item);
							InsertDataOnTable(_connection, sqlInsert);
						}
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogError(e.ToString());
			}
			return result;
		}
		#endregion
		#region Connection Methods
		public static void ForceStopAllConnections()
		{
			// Acts only on the connection held in _currentConnection. Connections opened by the
			// query methods are closed by their own using blocks.
			if (_currentConnection != null)
			{
				_currentConnection.Close();
			}
		}
		#endregion
		#endregion

		// ***********************
		//		 PRIVATE FIELDS	
		// ***********************
		#region PRIVATE FIELDS

		private static string _databasePath = string.Empty;
		/// <summary>
		/// Combined with _databasePath by Path.Combine on every open. Both default to the empty
		/// string until the setters run.
		/// </summary>
		private static string _databaseName = string.Empty;

		private static SqliteConnection _currentConnection;
		#endregion

		// ***********************
		//      PRIVATE METHODS
		// ***********************
		#region PRIVATE METHODS

		private static SqliteConnection Sqlite_OpenDatabaseConnection()
		{
			try
			{
				// The combined file path is passed as the connection string itself.
				SqliteConnection _connection = new SqliteConnection(Path.Combine(_databasePath, _databaseName));
				_connection.Open();
				var _sqlCommand = _connection.CreateCommand();
				// Sets SQLite's rollback-journal mode, in which the journal file is deleted when
				// each transaction ends. It runs on every open, before the connection is handed
				// out.
				string _sql = "PRAGMA journal_mode = DELETE";
				_sqlCommand.CommandText = _sql;
				_sqlCommand.ExecuteNonQuery();
				return _connection;
			}
			catch (Exception e)
			{
				Debug.LogError(e.ToString());
				return null;
			}
		}

		#region INSERT QUERY
		private static int Sqlite_InsertData(SqliteInsert p_insert)
		{
			// The connection lives only for this one insert and is disposed after the result is
			// returned.
			using (SqliteConnection _connection = Sqlite_OpenDatabaseConnection())
			{
				return Sqlite_InsertData(_connection, p_insert);
			}
		}

		/// <summary>
		/// Inserts a single SqliteInsert into a table.
		/// </summary>
		/// <returns>Returns 1 on success, 0 on fail.</returns>
		private static int Sqlite_InsertData(SqliteConnection p_sqliteConnection, SqliteInsert p_insert)
		{
			// One transaction per row, so a failing row rolls back only itself.
			using (SqliteTransaction transaction = p_sqliteConnection.BeginTransaction())
			{
				using (SqliteCommand _command = p_sqliteConnection.CreateCommand())
				{
					_command.Connection = p_sqliteConnection;
					_command.Transaction = transaction;
					try
					{
						// Building the query sits inside the try, but only SqliteException is
						// caught. Other exceptions leave this method and reach the caller.
						_command.CommandText = SqliteQueryConstructor.BuildInsertQuery(p_insert, _command);
						_command.ExecuteNonQuery();
						transaction.Commit();
						return 1;
					}
					catch (SqliteException e)
					{
						transaction.Rollback();
						Debug.LogError(e);
						return 0;
					}
				}
			}
		}
		private static int Sqlite_InsertListOfData(List<SqliteInsert> p_listInsert)
		{
			using (SqliteConnection _connection = Sqlite_OpenDatabaseConnection())
			{
				return Sqlite_InsertListOfData(_connection, p_listInsert);
			}
		}
		/// <summary>
		/// Inserts a List of SqliteInserts into a table.
		/// </summary>
		/// <param name="_listInsert">A List of SqliteInserts</param>
		/// <returns>Returns 1 on success, 0 on fail.</returns>
		private static int Sqlite_InsertListOfData(SqliteConnection p_sqliteConnection, List<SqliteInsert> _listInsert)
		{
			// All rows share one transaction: a SqliteException on any row rolls back the rows
			// already executed, and the method returns 0. An empty list commits nothing and
			// returns 1.
			using (SqliteTransaction transaction = p_sqliteConnection.BeginTransaction())
			{
				using (SqliteCommand _command = p_sqliteConnection.CreateCommand())
				{
					_command.Connection = p_sqliteConnection;
					_command.Transaction = transaction;
					try
					{
						// The same command is reused, and its CommandText is replaced for each
						// row. BuildInsertQuery receives the command on every pass.
						for (int i = 0; i < _listInsert.Count; i++)
						{
							_command.CommandText = SqliteQueryConstructor.BuildInsertQuery(_listInsert[i], _command);
							_command.ExecuteNonQuery();
						}

						transaction.Commit();
						return 1;
					}
					catch (SqliteException e)
					{
						transaction.Rollback();
						Debug.LogError(e);
						return 0;
					}
				}
			}
		}
		#endregion
		#region UPDATE QUERY
		private static int Sqlite_UpdateData(SqliteUpdate p_update)
		{
			using (SqliteConnection _connection = Sqlite_OpenDatabaseConnection())
			{
				return Sqlite_UpdateData(_connection, p_update);
			}
		}
		/// <summary>
		/// Updates a single SqliteUpdate into a table.
		/// </summary>
		/// <param name="p_update">A SqliteUpdate item</param>
		/// <returns>Returns 1 on success, 0 on fail.</returns>
		private static int Sqlite_UpdateData(SqliteConnection p_sqliteConnection, SqliteUpdate p_update)
		{
			// One transaction per update; a SqliteException rolls it back and returns 0.
			using (SqliteTransaction transaction = p_sqliteConnection.BeginTransaction())
			{
				using (SqliteCommand _command = p_sqliteConnection.CreateCommand())
				{

					_command.Connection = p_sqliteConnection;
					_command.Transaction = transaction;
					try
					{
						_command.CommandText = SqliteQueryConstructor.BuildUpdateQuery(p_update, _command);
						_command.ExecuteNonQuery();
						transaction.Commit();
						return 1;
					}
					catch (SqliteException e)
					{
						transaction.Rollback();
						Debug.LogError(e);
						return 0;
					}
				}
			}
		}
		/// <summary>
		/// Update a List of SqliteUpdates into a table. 
		/// </summary>
		/// <returns>Returns 1 on success, 0 on fail.</returns>
		private static int Sqlite_UpdateListOfData(List<SqliteUpdate> p_listSqliteUpdate)
		{
			// Opens its own connection and runs every update in one transaction, so the list is
			// applied completely or, on a SqliteException, not at all.
			using (SqliteConnection connection = Sqlite_OpenDatabaseConnection())
			{
				using (SqliteTransaction transaction = connection.BeginTransaction())
				{
					using (SqliteCommand _command = connection.CreateCommand())
					{

						_command.Connection = connection;
						_command.Transaction = transaction;
						try
						{
							for (int i = 0; i < p_listSqliteUpdate.Count; i++)
							{
								_command.CommandText = SqliteQueryConstructor.BuildUpdateQuery(p_listSqliteUpdate[i], _command);
								_command.ExecuteNonQuery();
							}

							transaction.Commit();
							return 1;
						}
						catch (SqliteException e)
						{
							transaction.Rollback();
							Debug.LogError(e);
							return 0;
						}
					}
				}
			}
		}
		#endregion
		#region DELETE queries
		/// <summary>
		/// Deletes a list of sqlDeletes from a single connection.
		/// </summary>
		/// <returns>Returns 1 on success, 0 on fail.</returns>
		private static int Sqlite_DeleteListData(List<SqliteDelete> p_listDelete)
		{
			using (SqliteConnection _connection = Sqlite_OpenDatabaseConnection())
			{
				return Sqlite_DeleteListData(_connection, p_listDelete);
			}
		}
		/// <summary>
		/// Deletes a list of sqlDeletes from a single connection.
		/// </summary>
		/// <returns>Returns 1 on success, 0 on fail.</returns>
		private static int Sqlite_DeleteListData(SqliteConnection p_sqliteConnection, List<SqliteDelete> p_listDelete)
		{
			// Every delete in the list shares one transaction: all commit together, or on
			// SqliteException all roll back and the method returns 0.
			using (SqliteTransaction transaction = p_sqliteConnection.BeginTransaction())
			{
				using (SqliteCommand _command = p_sqliteConnection.CreateCommand())
				{
					_command.Connection = p_sqliteConnection;
					_command.Transaction = transaction;
					try
					{
						for (int i = 0; i < p_listDelete.Count; i++)
						{
							_command.CommandText = SqliteQueryConstructor.BuildDeleteQuery(p_listDelete[i], _command);
							_command.ExecuteNonQuery();
						}

						transaction.Commit();
						return 1;
					}
					catch (SqliteException e)
					{
						transaction.Rollback();
						Debug.LogError(e);
						return 0;
					}
				}
			}
		}
		private static int Sqlite_DeleteData(SqliteDelete p_sqliteDelete)
		{
			// Opens, uses and disposes its own connection for this single delete.
			using (SqliteConnection _connection = Sqlite_OpenDatabaseConnection())
			{
				using (SqliteTransaction transaction = _connection.BeginTransaction())
				{
					using (SqliteCommand _command = _connection.CreateCommand())
					{
						_command.Connection = _connection;
						_command.Transaction = transaction;
						try
						{
							_command.CommandText = SqliteQueryConstructor.BuildDeleteQuery(p_sqliteDelete, _command);
							_command.ExecuteNonQuery();
							transaction.Commit();
							return 1;
						}
						catch (SqliteException e)
						{
							transaction.Rollback();
							Debug.LogError(e);
							return 0;
						}
					}
				}
			}
		}
		#endregion
		#region SELECT QUERies
		private static List<Dictionary<string, string>> Sqlite_SelectData(SqliteSelect p_sqliteSelect)
		{
			using (SqliteConnection _connection = Sqlite_OpenDatabaseConnection())
			{
				// Rows are fully copied into dictionaries before the connection is disposed, so
				// the returned list does not depend on it.
				return Sqlite_SelectData(_connection, p_sqliteSelect);
			}
		}
		/// <summary>
		/// Makes a SQL SELECT statement and executes it in the Database.
		/// </summary>
		private static List<Dictionary<string, string>> Sqlite_SelectData(SqliteConnection p_connection, SqliteSelect p_sqliteSelect)
		{
			List<Dictionary<string, string>> response = new List<Dictionary<string, string>>();
			try
			{
				using (SqliteCommand _command = p_connection.CreateCommand())
				{
					_command.Connection = p_connection;
					// A custom query bypasses SqliteQueryConstructor. The columns it returns must
					// still line up with listSelectKeys when that list is filled.
					_command.CommandText = p_sqliteSelect.IsCustom ? p_sqliteSelect.CustomQuery : SqliteQueryConstructor.BuildSelectQuery(p_sqliteSelect, _command);

					using (var reader = _command.ExecuteReader())
					{
						while (reader.Read())
						{
							Dictionary<string, string> _valueDict = new Dictionary<string, string>();

							// With select keys present, column names come from those keys in
							// order, not from the result set. readerIndex runs across all key
							// groups: groups ["id","name"] and ["score"] map reader columns 0, 1
							// and 2 to id, name and score.
							if (p_sqliteSelect.listSelectKeys != null && p_sqliteSelect.listSelectKeys.Count > 0)
							{
								var readerIndex = 0;
								for (int i = 0; i < p_sqliteSelect.listSelectKeys.Count; i++)
								{
									// A group whose keys are null adds no entries and does not
									// advance readerIndex.
									if (p_sqliteSelect.listSelectKeys[i].keys != null)
									{
										for (int j = 0; j < p_sqliteSelect.listSelectKeys[i].keys.Length; j++)
										{
											string valueStr = string.Empty;
											if (reader.GetFieldType(readerIndex) == typeof(bool))
											{
												valueStr = reader.GetValue(readerIndex).ToString();
												// Any boolean text other than the three spellings of
												// false becomes "1"; "True" gives "1" and "False"
												// gives "0".
												if (valueStr == "FALSE" || valueStr == "False" || valueStr == "false")
												{
													valueStr = "0";
												}
												else
												{
													valueStr = "1";
												}
											}
											else if (reader.GetFieldType(readerIndex) == typeof(DateTime))
											{
												DateTime parsedDate;
												// The column is read as text and parsed. A value
												// that fails to parse becomes DateTime.MinValue, and
												// the result is formatted with DateTime.ToString
												// under the current culture.
												if (!DateTime.TryParse(reader.GetString(readerIndex), out parsedDate))
												{
													parsedDate = DateTime.MinValue;
												}

												valueStr = parsedDate.ToString();
											}
											else
											{
												// A NULL column yields DBNull, whose ToString is the
												// empty string, so NULL and empty text look the same
												// to callers.
												valueStr = reader.GetValue(readerIndex).ToString();
											}

											// If two groups list the same key name, Add throws
											// ArgumentException. The outer catch logs it and
											// returns the rows completed before that row.
											_valueDict.Add(p_sqliteSelect.listSelectKeys[i].keys[j], valueStr);
											readerIndex++;
										}
									}
								}
							}
							else // If listSelect is null, we should just get values way
							{
								// Without select keys, names come from the result set itself
								// through GetName, and each row takes every column.
								for (int j = 0; j < reader.FieldCount; j++)
								{
									string valueStr = string.Empty;
									if (reader.GetFieldType(j) == typeof(bool))
									{
										valueStr = reader.GetValue(j).ToString();
										if (valueStr == "FALSE" || valueStr == "False" || valueStr == "false")
										{
											valueStr = "0";
										}
										else
										{
											valueStr = "1";
										}
									}
									else if (reader.GetFieldType(j) == typeof(DateTime))
									{
										DateTime parsedDate;
										if (!DateTime.TryParse(reader.GetString(j), out parsedDate))
										{
											parsedDate = DateTime.MinValue;
										}

										valueStr = parsedDate.ToString();
									}
									else
									{
										valueStr = reader.GetValue(j).ToString();
									}

									_valueDict.Add(reader.GetName(j), valueStr);
								}
							}

							response.Add(_valueDict);
						}
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
			return response;
		}

		private static List<Dictionary<string, string>> Sqlite_SelectData(SqliteMultipleSelect p_sqliteSelects)
		{
			List<Dictionary<string, string>> response = new List<Dictionary<string, string>>();
			try
			{
				using (SqliteConnection _connection = Sqlite_OpenDatabaseConnection())
				{
					using (SqliteCommand _command = _connection.CreateCommand())
					{
						_command.Connection = _connection;
						// A single command holds the combined query for every select in
						// p_sqliteSelects.
						_command.CommandText = SqliteQueryConstructor.BuildMultipleSelectQuery(p_sqliteSelects, _command);

						try
						{
							using (var reader = _command.ExecuteReader())
							{
								while (reader.Read())
								{
									Dictionary<string, string> _valueDict = new Dictionary<string, string>();
									var readerIndex = 0;
									// Columns are assigned in order across every select and every
									// key group, with readerIndex continuing from one select to
									// the next. Here listSelectKeys and each group's keys must be
									// non-null, or the loop throws and the outer catch returns
									// what was read.
									for (int i = 0; i < p_sqliteSelects.listSqliteSelects.Count; i++)
									{

										SqliteSelect _sqliteSelect = p_sqliteSelects.listSqliteSelects[i];
										for (int j = 0; j < _sqliteSelect.listSelectKeys.Count; j++)
										{
											for (int k = 0; k < _sqliteSelect.listSelectKeys[j].keys.Length; k++)
											{
												// Every value is read with GetString, without the
												// boolean and date conversion done for a single
												// select.
												string _value = reader.GetString(readerIndex);

												_valueDict.Add(_sqliteSelect.listSelectKeys[j].keys[k], _value);
												readerIndex++;
											}
										}
									}
									response.Add(_valueDict);
								}
							}
						}
						catch (SqliteException e)
						{
							// A SqliteException while reading is logged here. The rows already
							// added stay in the response.
							Debug.LogError(e.ToString());
						}
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
			return response;
		}
		#endregion

		#endregion		
	}
}
