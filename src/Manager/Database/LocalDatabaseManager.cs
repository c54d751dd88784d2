/*
 * Keeps login history, saved login servers and two on/off settings in a SQLite file named
 * local.mailbiz under the common document folder, and returns them as lists and flags. A single
 * instance is created lazily. Construction either finds the file or creates it with its tables,
 * and records the path only on success. Each read or write method then builds a fresh connection
 * through Connection, which first makes sure all four tables exist; the method opens and closes
 * that connection itself. Settings are stored by appending rows, and readers take the row with the
 * highest primary_key, so the newest write wins.
 */
using MailBiz.Manager.Util;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

namespace MailBiz.Manager.Database
{
    /*
     * 사용자의 PC에 필요한 데이터를 SQLite 기반으로 사용할 수 있게 구성
     * 관리대상
     * - 최근 로그인 정보
     * - 자동로그인 여부
     */

    class LocalDatabaseManager
    {
        /// <summary>
        /// Shared instance. It stays null until a construction succeeds, so a failed attempt is
        /// retried on the next GetInstance call.
        /// </summary>
        static private LocalDatabaseManager __manager = null;

        /// <summary>
        /// Full path of the database file, or null when the constructor could not prepare it;
        /// GetInstance uses null here as the failure signal.
        /// </summary>
        private string _databaseFilePath = null;

        public static LocalDatabaseManager GetInstance()
        {
            if (__manager == null)
            {
                __manager = new LocalDatabaseManager();

                // A failed constructor leaves _databaseFilePath null. The instance is then
                // dropped, so callers get null and can tell the local database is unavailable.
                if (__manager._databaseFilePath == null)
                {
                    __manager = null;
                }
            }

            return __manager;
        }

        private LocalDatabaseManager()
        {
            string commonPath = UtilManager.GetCommonDocumentPath();

            try
            {
                // The folder is created first because File.AppendText cannot create missing
                // directories.
                if (!Directory.Exists(commonPath))
                {
                    Directory.CreateDirectory(commonPath);
                }

                string databasePath = commonPath + "\\local.mailbiz";

                // For an existing file, opening it for append and closing it again writes nothing.
                // It does throw if the file cannot be opened for writing, which sends construction
                // to the catch and marks the database unavailable.
                if (File.Exists(databasePath))
                {
                    StreamWriter writer = File.AppendText(databasePath);
                    writer.Close();
                }
                else
                {
                    // A missing file is created inside Connection along with its tables; the open
                    // and close here only confirm that the new file can be opened.
                    SQLiteConnection connection = Connection(databasePath);
                    connection.Open();
                    connection.Close();
                }

                // Reached only when every step above finished without throwing.
                _databaseFilePath = databasePath;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                _databaseFilePath = null;
            }
        }

        /// <summary>
        /// Returns a new, closed connection to dataFilePath after making sure the file and all four
        /// tables exist, or null if any of that throws. Because every data method calls it, a
        /// missing table is recreated on the next call, at the cost of four open/close rounds per
        /// call.
        /// </summary>
        private SQLiteConnection Connection(string dataFilePath)
        {
            SQLiteConnection connection = null;
            try
            {
                connection = new SQLiteConnection("Data Source=" + dataFilePath + ";Version=3;");

                // 파일이 신규로 생성되는 경우에만 Autoexecute 사용하도록 한다.
                if (!File.Exists(dataFilePath))
                {
                    // The file must exist before LocalManager.GetInstance is called. While
                    // LocalManager is itself being constructed, that call builds a second
                    // LocalManager, which asks for LocalDatabaseManager again. Because the file
                    // now exists, that nested constructor takes the existing-file branch instead
                    // of coming back here.
                    SQLiteConnection.CreateFile(dataFilePath);
                    LocalManager manager = LocalManager.GetInstance();
                    // This runs only when the file is new, so auto-start at logon is switched on
                    // once on first run and a later choice is not overwritten.
                    manager.SetAutoExecute(true);
                }

                // Runs on every connection, not only for new files. Each Create helper opens and
                // closes the connection itself, so the caller receives it closed.
                CreateLocalDataTable(connection);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                connection = null;
            }

            return connection;
        }

        /// <summary>
        /// Runs a statement that returns no rows on an already open connection and returns the
        /// affected-row count from ExecuteNonQuery. The parameters may be empty for fixed
        /// statements such as CREATE TABLE.
        /// </summary>
        private int ExecuteQuery(SQLiteConnection connection, string sql, params SQLiteParameter[] parameters)
        {
            SQLiteCommand cmd = new SQLiteCommand(sql, connection);
            cmd.Parameters.AddRange(parameters);
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// sqlite_master lists every schema object, so this is true for any table, index, view or
        /// trigger with that name; a null name is searched as an empty string.
        /// </summary>
        private bool ExistTable(SQLiteConnection connection, string tableName)
        {
            int count = 0;

            string sql = "SELECT count(*) FROM sqlite_master WHERE Name=@name";
            SQLiteCommand cmd = new SQLiteCommand(sql, connection);
            cmd.Parameters.AddWithValue("@name", tableName ?? "");
            SQLiteDataReader reader = cmd.ExecuteReader();

            // A count query returns exactly one row, so this loop reads it once.
            while (reader.Read())
            {
                count = reader.GetInt32(0);
            }

            reader.Close();

            return count > 0;
        }

        private void CreateLoginInforamtionTable(SQLiteConnection connection)
        {
            connection.Open();

            if (!ExistTable(connection, "LoginInformation"))
            {
                // primary_key is AUTOINCREMENT, so a newer row gets a larger key than any earlier
                // row, even after deletes. The readers below rely on this to find the latest
                // entry.
                string sql = "CREATE TABLE LoginInformation (primary_key INTEGER PRIMARY KEY AUTOINCREMENT , " +
                    "time_date DATETIME DEFAULT CURRENT_TIMESTAMP , userId TEXT, password TEXT, serverUrl TEXT , port TEXT)";

                ExecuteQuery(connection, sql);
            }

            connection.Close();
        }

        private void CreateLoginServerInforamtionTable(SQLiteConnection connection)
        {
            connection.Open();

            if (!ExistTable(connection, "LoginServerInformation"))
            {
                string sql = "CREATE TABLE LoginServerInformation (primary_key INTEGER PRIMARY KEY AUTOINCREMENT , " +
                    "time_date DATETIME DEFAULT CURRENT_TIMESTAMP , name TEXT, address TEXT)";

                ExecuteQuery(connection, sql);
            }

            connection.Close();
        }

        private void CreateAutoLoginInformationTable(SQLiteConnection connection)
        {
            connection.Open();

            if (!ExistTable(connection, "AutoLoginInformation"))
            {
                // No row is inserted here, so until SetAutoLogin is first called, GetAutoLogin
                // falls back to the default true in GetBooleanTableField.
                string sql = "CREATE TABLE AutoLoginInformation (primary_key INTEGER PRIMARY KEY AUTOINCREMENT , " +
                    " time_date DATETIME DEFAULT CURRENT_TIMESTAMP , is_auto_login BOOLEAN )";

                ExecuteQuery(connection, sql);
            }

            connection.Close();
        }

        private void CreateUseTunneringInformationTable(SQLiteConnection connection)
        {
            connection.Open();

            if (!ExistTable(connection, "UseTunneringInformation"))
            {
                string sql = "CREATE TABLE UseTunneringInformation (primary_key INTEGER PRIMARY KEY AUTOINCREMENT , " +
                    " time_date DATETIME DEFAULT CURRENT_TIMESTAMP , is_use_tunnering BOOLEAN )";

                ExecuteQuery(connection, sql);

                // Seeds the table so GetUseTunnering returns true until a false row is added. This
                // insert runs only when the table is created, not on later checks.
                sql = "INSERT INTO UseTunneringInformation(is_use_tunnering) VALUES (true)";

                ExecuteQuery(connection, sql);
            }

            connection.Close();
        }

        /// <summary>
        /// The order does not matter; each helper is independent and skips a table that already
        /// exists.
        /// </summary>
        private void CreateLocalDataTable(SQLiteConnection connection)
        {
            CreateLoginInforamtionTable(connection);
            CreateLoginServerInforamtionTable(connection);
            CreateAutoLoginInformationTable(connection);
            CreateUseTunneringInformationTable(connection);
        }

        public void InsertLoginServerInformation(LoginServerInforamtion server)
        {
            SQLiteConnection connection = Connection(_databaseFilePath);

            // A null server or a null connection makes this method do nothing.
            if (connection != null && server != null)
            {
                connection.Open();

                string address = server.address;
                // Removing earlier rows with the same address keeps one row per address. Because
                // the new insert gets the highest key, that server moves to the front of
                // GetLoginServerList. Empty addresses are not deduplicated, so several such rows
                // can build up.
                if (address != null && address.Length > 0)
                {
                    string deleteSql = "DELETE FROM LoginServerInformation WHERE address=@address";
                    ExecuteQuery(connection, deleteSql, new SQLiteParameter("@address", address));
                }

                string sql = "INSERT INTO LoginServerInformation(name , address ) VALUES(@name, @address)";

                // Nulls are stored as empty strings, so GetString in GetLoginServerList never
                // meets a NULL for rows written here.
                ExecuteQuery(connection, sql,
                    new SQLiteParameter("@name", server.name ?? ""),
                    new SQLiteParameter("@address", server.address ?? ""));

                connection.Close();
            }
        }

        public void DeleteLoginServerInformation(LoginServerInforamtion server)
        {
            SQLiteConnection connection = Connection(_databaseFilePath);

            if (connection != null && server != null)
            {
                connection.Open();

                // Both columns must match. Null fields are compared as empty strings, mirroring
                // how the insert stored them.
                string deleteSql = "DELETE FROM LoginServerInformation WHERE name=@name AND address=@address";
                ExecuteQuery(connection, deleteSql,
                    new SQLiteParameter("@name", server.name ?? ""),
                    new SQLiteParameter("@address", server.address ?? ""));

                connection.Close();
            }
        }

        public List<LoginServerInforamtion> GetLoginServerList()
        {
            SQLiteConnection connection = Connection(_databaseFilePath);
            List<LoginServerInforamtion> list = new List<LoginServerInforamtion>();

            if (connection != null)
            {
                connection.Open();

                // Newest first, so index 0 is the most recently inserted server, as
                // GetLastLoginServerInformation expects.
                string sql = "SELECT name , address  FROM LoginServerInformation ORDER BY primary_key DESC";

                SQLiteCommand cmd = new SQLiteCommand(sql, connection);
                SQLiteDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    string name = reader.GetString(0);
                    string address = reader.GetString(1);

                    LoginServerInforamtion server = new LoginServerInforamtion(name, address);

                    list.Add(server);
                }

                reader.Close();

                connection.Close();
            }

            return list;
        }

        public void InsertLoginUserInformation(UserInformation user)
        {
            SQLiteConnection connection = Connection(_databaseFilePath);

            if (connection != null)
            {
                connection.Open();

                string password = user.GetPassword();
                string id = user.GetUserId();

                // The user id is the second argument to AESEncrypt256. GetLastLoginUser and
                // GetLoginUserList pass the stored userId to AESDecrypt256, so the id must be
                // stored unchanged for the password to decrypt.
                password = UtilManager.AESEncrypt256(password, id);

                string userId = user.GetUserId();
                // Same pattern as the server table: one row per non-empty user id, and logging in
                // again moves that user to the newest position.
                if (userId != null && userId.Length > 0)
                {
                    string deleteSql = "DELETE FROM LoginInformation WHERE userId=@userId";
                    ExecuteQuery(connection, deleteSql, new SQLiteParameter("@userId", userId));
                }

                string sql = "INSERT INTO LoginInformation(userId , password , serverUrl , port) VALUES(@userId, @password, @serverUrl, @port)";

                ExecuteQuery(connection, sql,
                    new SQLiteParameter("@userId", userId ?? ""),
                    new SQLiteParameter("@password", password ?? ""),
                    new SQLiteParameter("@serverUrl", user.GetServerUrl() ?? ""),
                    new SQLiteParameter("@port", user.GetPort() ?? ""));

                connection.Close();
            }
        }

        public UserInformation GetLastLoginUser()
        {
            SQLiteConnection connection = Connection(_databaseFilePath);
            UserInformation user = null;

            if (connection != null)
            {
                connection.Open();

                // LIMIT 1 with descending keys picks the most recent login. With no rows the loop
                // never runs and null is returned.
                string sql = "SELECT userId , password , serverUrl , port FROM LoginInformation ORDER BY primary_key DESC LIMIT 1";

                SQLiteCommand cmd = new SQLiteCommand(sql, connection);
                SQLiteDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    string userId = reader.GetString(0);
                    string password = reader.GetString(1);
                    string serverUrl = reader.GetString(2);
                    string port = reader.GetString(3);

                    // Decrypted with the id read from the same row, matching the encryption in
                    // InsertLoginUserInformation.
                    password = UtilManager.AESDecrypt256(password, userId);

                    user = new UserInformation(userId, password, serverUrl, port);
                }

                reader.Close();

                connection.Close();
            }

            return user;
        }

        public List<UserInformation> GetLoginUserList()
        {
            SQLiteConnection connection = Connection(_databaseFilePath);
            List<UserInformation> list = new List<UserInformation>();

            if (connection != null)
            {
                connection.Open();

                // Returns at most 20 users, newest first; older rows stay in the table but are not
                // returned.
                string sql = "SELECT userId , password , serverUrl , port FROM LoginInformation ORDER BY primary_key DESC LIMIT 20";

                SQLiteCommand cmd = new SQLiteCommand(sql, connection);
                SQLiteDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    string userId = reader.GetString(0);
                    string password = reader.GetString(1);
                    string serverUrl = reader.GetString(2);
                    string port = reader.GetString(3);

                    password = UtilManager.AESDecrypt256(password, userId);

                    UserInformation user = new UserInformation(userId, password, serverUrl, port);

                    list.Add(user);

                }

                reader.Close();

                connection.Close();
            }

            return list;
        }

        public void SetAutoLogin(bool isAutoLogin)
        {
            SetBooleanTableField("AutoLoginInformation", "is_auto_login", isAutoLogin);
        }

        public bool GetAutoLogin()
        {
            return GetBooleanTableField("AutoLoginInformation", "is_auto_login");
        }

        public void SetUseTunnering(bool isUseTunnering)
        {
            SetBooleanTableField("UseTunneringInformation", "is_use_tunnering", isUseTunnering);
        }

        public bool GetUseTunnering()
        {
            return GetBooleanTableField("UseTunneringInformation", "is_use_tunnering");
        }

        /// <summary>
        /// Stores a setting by appending a row rather than updating one, and the read side takes
        /// the newest row. Each call therefore adds a row, and nothing here deletes the older ones.
        /// </summary>
        public void SetBooleanTableField(string table, string field, bool value)
        {
            SQLiteConnection connection = Connection(_databaseFilePath);

            if (connection != null)
            {
                connection.Open();

                // Table and column names go into the statement text because SQL parameters can
                // bind only values. ToString turns the bool into the text True or False.
                string insertSql = "INSERT INTO " + table + "(" + field + ") VALUES (" + value.ToString() + ")";

                ExecuteQuery(connection, insertSql);

                connection.Close();
            }
        }

        /// <summary>
        /// Reads the column from the newest row. If the table has no rows, or no connection can be
        /// made, the result is true. Example: AutoLoginInformation has no rows right after
        /// creation, so GetAutoLogin returns true.
        /// </summary>
        public bool GetBooleanTableField(string table, string field)
        {
            SQLiteConnection connection = Connection(_databaseFilePath);
            bool value = true;

            if (connection != null)
            {
                connection.Open();

                string sql = "SELECT " + field + " FROM " + table + " ORDER BY primary_key DESC LIMIT 1";

                SQLiteCommand cmd = new SQLiteCommand(sql, connection);
                SQLiteDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    value = reader.GetBoolean(0);
                }

                reader.Close();

                connection.Close();
            }

            return value;
        }
    }
}
