/*
 * Runs an interactive console shell for a MySQL server: it reads a line, splits it on spaces, and
 * passes the first word to a static command method. All commands share one static MySqlConnection
 * and the current database name. Connect, db, disconnect and clean change these, and every query
 * command checks the connection before it runs. Settings live under HKCU\Software\MySqlQueryTool:
 * connect stores the last working connection string there so the next start reconnects, and set,
 * get, export and generate entity read or write other values in the same key. Query commands print
 * coloured console output, export writes a SQL dump file, and generate entity writes a PHP or C#
 * class file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MySql.Data.MySqlClient;
using Microsoft.Win32;
using System.Net.Sockets;
using System.IO;
using System.Globalization;

namespace MySqlQueryTool
{
    /// <summary>
    /// Holds every command as a static method; the fields below are the only state shared between
    /// commands, and they live for the whole run.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Handle to HKCU\Software\MySqlQueryTool. Each registry helper reopens or recreates the
        /// key and reassigns this field rather than reusing the handle it holds, since clean can
        /// delete the key at any time.
        /// </summary>
        private static RegistryKey appKey;
        /// <summary>
        /// The single open connection, or null when none is open. Each query command tests for null
        /// and prints the same "not open" error instead of running.
        /// </summary>
        private static MySqlConnection _conn = null;
        /// <summary>
        /// Last string given to connect; it is set before the open is tried, so it can hold a
        /// string that failed.
        /// </summary>
        private static string _connectionString;
        /// <summary>
        /// Name of the current database; null or empty means none, which switches the prompt in
        /// Main to a plain "&gt; ". _Export also writes it into the CREATE DATABASE and USE lines
        /// of a dump.
        /// </summary>
        private static string _database;
        /// <summary>
        /// Loaded from the registry value path at startup, and only when a stored connection string
        /// exists.
        /// </summary>
        private static string _path = "";

        /// <summary>
        /// Probes the local server, loads or creates the registry settings, auto-connects with a
        /// stored connection string, then loops forever reading and dispatching commands. The probe
        /// and the registry step run once, in that order, before the first prompt. A stored
        /// connection string without a database can make Connect ask for a database before the
        /// prompt appears.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            PrintSplash();

            // The probe only prints a message: a refused connection throws from the TcpClient
            // constructor and lands in the catch, and start-up goes on either way.
            try
            {
                using (var tcpClient = new TcpClient("localhost", 3306))
                {
                    if (tcpClient.Connected)
                    {
                        // The 40-byte buffer is filled by one Read, which can return fewer bytes;
                        // any unfilled bytes stay zero.
                        byte[] networkMsg = new byte[40];
                        var networkStream = tcpClient.GetStream();
                        networkStream.Read(networkMsg, 0, networkMsg.Length);

                        byte[] subMsg = new byte[7];

                        // Seven bytes starting at offset 5 of what the server sent first are shown
                        // as ASCII text in the message below.
                        Array.Copy(networkMsg, 5, subMsg, 0, subMsg.Length);

                        WriteMessage("> MySql Server: " + Encoding.ASCII.GetString(subMsg) + "detected on localhost on port 3306");
                    }
                }
            }
            catch (Exception)
            {
                WriteError("> MySql server was not found on localhost on port 3306");
            }
            

            // Opened writable because the first run creates the subkey and its two values below.
            RegistryKey key = Registry.CurrentUser.OpenSubKey("Software", true);
            appKey = key.OpenSubKey("MySqlQueryTool", true);
            // On the first run the subkey is created with an empty connection_string and path, so
            // nothing is auto-connected. Later runs reconnect only when connection_string is
            // non-empty.
            if (appKey == null)
            {
                appKey = key.CreateSubKey("MySqlQueryTool", RegistryKeyPermissionCheck.ReadWriteSubTree);
                appKey.SetValue("connection_string", "");
                appKey.SetValue("path", "");
            }
            else 
            {
                string connectionString = appKey.GetValue("connection_string", "").ToString();
                if(connectionString != "")
                {
                    _path = appKey.GetValue("path", "").ToString();
                    // Goes through the same Connect as the connect command, so a stored string
                    // that no longer opens prints the error and leaves no connection.
                    Connect(new string[] { connectionString });
                }
            }

            // Each pass prints the prompt, reads one line and runs one command; empty lines are
            // skipped, and each command method returns here when done.
            while (true)
            {
                // The prompt shows the current database as [name]> in colour, or a plain > when
                // none is selected; the colour is reset to Gray before the user types.
                if (String.IsNullOrEmpty(_database))
                {
                    Console.Write("> ");
                }
                else
                {
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.Write("[");
                    Console.ForegroundColor = ConsoleColor.Cyan;
                    Console.Write(_database);
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.Write("]");
                    Console.ForegroundColor = ConsoleColor.Gray;
                    Console.Write("> ");
                }
                

                string line = Console.ReadLine();
                if (!string.IsNullOrEmpty(line))
                {
                    // Example: "show create table users" gives currentCmd "show" and the segments
                    // create, table, users. Because the split is on single spaces, no argument can
                    // contain a space. For example, "connect Server=a; Uid=b" arrives as two
                    // segments, and Connect rejects it.
                    string[] cmdSegments = ParseCommand(line);
                    string currentCmd = cmdSegments[0];
                    // This drops the command word, plus the empty strings that repeated spaces
                    // produce.
                    cmdSegments = cmdSegments.Skip(1).Where(x => x != "").ToArray();
                    // Command words are matched case-sensitively, so "Connect" falls to the
                    // default branch.
                    switch (currentCmd)
                    {
                        case "connect":
                            Connect(cmdSegments);
                            break;
                        case "disconnect":
                            Disconnect();
                            break;
                        case "db":
                            Database(cmdSegments);
                            break;
                        case "set":
                            Set(cmdSegments);
                            break;
                        case "get":
                            Get(cmdSegments);
                            break;
                        case "show":
                            Show(cmdSegments);
                            break;
                        case "describe":
                            Describe(cmdSegments);
                            break;
                        case "export":
                            Export(cmdSegments);
                            break;
                        case "generate":
                            Generate(cmdSegments);
                            break;
                        case "clear":
                            Clear();
                            break;
                        case "clean":
                            Clean();
                            break;
                        case "help":
                            Help();
                            break;
                        default:
                            WriteError(currentCmd + " is not a supported command.");
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Stores a value under a key in the app's registry key, creating the key when clean has
        /// removed it. Exactly two arguments are needed, and any other count returns without a
        /// message. Values hold no spaces, since the line was split on spaces. Keys are free-form:
        /// path is read by generate entity, and any key can be used by export as $key.file.
        /// </summary>
        public static void Set(string[] cmdSegments)
        {
            if (cmdSegments.Length == 2)
            {
                string key = cmdSegments[0];
                string value = cmdSegments[1];

                RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software", true);
                appKey = rk.OpenSubKey("MySqlQueryTool", true);
                if (appKey == null)
                {
                    appKey = rk.CreateSubKey("MySqlQueryTool", RegistryKeyPermissionCheck.ReadWriteSubTree);
                }
                appKey.SetValue(key, value);
            }
        }

        /// <summary>
        /// Prints one registry value, or an empty line when the value is absent. Like Set, it
        /// recreates the app key if it is missing, and it ignores any argument count other than
        /// one.
        /// </summary>
        public static void Get(string[] cmdSegments)
        {
            if (cmdSegments.Length == 1)
            {
                string key = cmdSegments[0];
                RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software", true);
                appKey = rk.OpenSubKey("MySqlQueryTool", true);
                if (appKey == null)
                {
                    appKey = rk.CreateSubKey("MySqlQueryTool", RegistryKeyPermissionCheck.ReadWriteSubTree);
                }
                WriteMessage(appKey.GetValue(key, "").ToString());
            }
        }

        /// <summary>
        /// Handles generate entity &lt;name&gt; &lt;table&gt; &lt;lang&gt;. It reads the table's
        /// columns with DESCRIBE, builds the source of a class in memory, and writes it to
        /// &lt;name&gt;.php or &lt;name&gt;.cs, in the registry path folder when one is set. The
        /// table is described before the language is checked. So an unknown language is reported
        /// only after the connection is checked and the DESCRIBE has run without error.
        /// </summary>
        public static void Entity(string[] cmdSegments)
        {
            if(cmdSegments.Length == 3)
            {
                string name = cmdSegments[0];
                string table = cmdSegments[1];
                string lang = cmdSegments[2];

                if(_conn != null)
                {
                    // QuoteIdentifier wraps each dot-separated part of the table name in
                    // backticks, so reserved words and a schema prefix work in the DESCRIBE
                    // statement.
                    using (MySqlCommand cmd = new MySqlCommand("DESCRIBE " + QuoteIdentifier(table), _conn))
                    {
                        try
                        {
                            MySqlDataReader myReader = cmd.ExecuteReader();

                            List<string> columns = new List<string>();
                            List<string> dataTypes = new List<string>();
                            // DESCRIBE returns one row per column: column 0 is the name and column
                            // 1 the declared type. Both lists are filled in step, so index i of
                            // dataTypes belongs to index i of columns.
                            while (myReader.Read())
                            {
                                columns.Add(myReader[0].ToString());

                                string type = myReader[1].ToString();

                                // Only the base type is kept: "varchar(255)" becomes "varchar" and
                                // "int(11) unsigned" becomes "int". A type with no parenthesis is
                                // kept whole, so "int unsigned" stays as it is and later maps to
                                // object in the C# switch.
                                int p1 = type.IndexOf('(');
                                if(p1 > -1)
                                {
                                    type = type.Substring(0, p1);
                                }

                                dataTypes.Add(type);
                            }
                            myReader.Close();

                            StringBuilder sb = new StringBuilder();

                            string classType = "";

                            switch (lang)
                            {
                                // The PHP class gets one protected property per column, named
                                // exactly as the column, plus a setter and a getter for each.
                                // Example for column user_id: setUserId($userId) assigns
                                // $this->user_id, and getUserId() returns it.
                                case "php":
                                    {
                                        // php
                                        sb.AppendLine("<?php");
                                        sb.AppendLine();
                                        sb.AppendLine("class " + name + "{");
                                        foreach (string columnName in columns)
                                        {
                                            sb.AppendLine(string.Format("\tprotected ${0};", columnName));
                                        }
                                        foreach (string columnName in columns)
                                        {
                                            sb.AppendLine();
                                            sb.AppendLine("\tpublic function set" + CamelCaseString(columnName, true) + "($" + CamelCaseString(columnName, false) + "){");
                                            sb.AppendLine(string.Format("\t\t$this->{0} = ${1};", columnName, CamelCaseString(columnName, false)));
                                            sb.AppendLine("\t}");

                                            sb.AppendLine();
                                            sb.AppendLine("\tpublic function get" + CamelCaseString(columnName, true) + "(){");
                                            sb.AppendLine(string.Format("\t\treturn $this->{0};", columnName));
                                            sb.AppendLine("\t}");
                                        }
                                        sb.AppendLine("}");
                                        sb.AppendLine();
                                        sb.AppendLine("?>");

                                        classType = "php";
                                        break;
                                    }
                                // The C# class gets one auto-property per column, named exactly as
                                // the column, with a type picked from the base MySQL type.
                                case "cs":
                                    {
                                        //c#
                                        sb.AppendLine("using System;");

                                        sb.AppendLine();

                                        sb.AppendLine("class " + name);
                                        sb.AppendLine("{");

                                        // l walks dataTypes in step with the foreach over columns.
                                        int l = 0;
                                        foreach (string columnName in columns)
                                        {
                                            string dataType = "";
                                            // Only these base types get a specific C# type; any
                                            // other, such as bigint, float, date or blob, becomes
                                            // object.
                                            switch (dataTypes[l])
                                            {
                                                case "int":
                                                case "smallint":
                                                case "tinyint":
                                                    dataType = "int";
                                                    break;
                                                case "decimal":
                                                    dataType = "double";
                                                    break;
                                                case "varchar":
                                                case "text":
                                                    dataType = "string";
                                                    break;
                                                case "datetime":
                                                    dataType = "DateTime";
                                                    break;
                                                default:
                                                    dataType = "object";
                                                    break;
                                            }

                                            sb.AppendLine();
                                            sb.AppendLine("\tpublic " + dataType + " " + columnName);
                                            sb.AppendLine("\t{");
                                            sb.AppendLine("\t\tset;");
                                            sb.AppendLine("\t\tget;");
                                            sb.AppendLine("\t}");

                                            l++;
                                        }

                                        sb.AppendLine("}");

                                        classType = "cs";
                                        break;
                                    }
                            }

                            // classType stays empty only when neither case matched, which is how
                            // an unsupported language is detected.
                            if(classType != "")
                            {
                                try
                                {
                                    // With path set to C:\out and name User, the php file goes to
                                    // C:\out\User.php; with no path, the file name is relative to
                                    // the current working directory.
                                    string pathSetting = GetRegValue("path");
                                    string outPath = "";
                                    if (pathSetting != "")
                                    {
                                        outPath = pathSetting + @"\" + name + "." + classType;
                                    }
                                    else
                                    {
                                        outPath = name + "." + classType;
                                    }

                                    // FileMode.Create replaces any existing file of the same name.
                                    using (var fs = new FileStream(outPath, FileMode.Create, FileAccess.Write))
                                    {
                                        var sw = new StreamWriter(fs);
                                        sw.Write(sb);
                                        sw.Flush();
                                        sw.Close();

                                        WriteMessage("Entity " + name + " generated: " + outPath);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    WriteError(ex.Message);
                                }
                            }
                            else
                            {
                                WriteError("Entity type " + lang + " is not supported");
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteError(ex.Message);
                        }
                    }
                }
                else
                {
                    WriteError("MySql connection is not open. Type help for usage.");
                }
            }
            else
            {
                WriteError("Incorrect number of arguments. Type help for usage");
            }
        }

        /// <summary>
        /// Splits on underscores and joins the words, upper-casing the first letter of each; with
        /// firstCharUpper false, the first letter of the result is then lowered. Example: "user_id"
        /// gives "UserId", or "userId" with false, and "__order_no" gives "OrderNo" because empty
        /// words are dropped. Letters after the first of each word are left as they are, so
        /// "USER_ID" gives "USERID".
        /// </summary>
        private static string CamelCaseString(string input, bool firstCharUpper = true)
        {
            string[] words = input.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);

            string camelCaseString = "";
            foreach (string word in words)
            {
                // Each underscore-separated word gets an upper-case first letter, so user_id
                // becomes UserId. Empty words, from leading or doubled underscores, are dropped.
                camelCaseString += word[0].ToString().ToUpper() + word.Substring(1);
            }

            if (!firstCharUpper)
            {
                camelCaseString = camelCaseString[0].ToString().ToLower() + camelCaseString.Substring(1);
            }

            return camelCaseString;
        }

        /// <summary>
        /// Returns a value from the app key, or an empty string when the key or the value is
        /// missing. Unlike Get, it never creates the key, but it still reassigns the shared appKey
        /// field.
        /// </summary>
        private static string GetRegValue(string key)
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software", true);
            appKey = rk.OpenSubKey("MySqlQueryTool", true);
            if (appKey != null)
            {
                return appKey.GetValue(key, "").ToString();
            }

            return "";
        }

        /// <summary>
        /// Quotes a possibly schema-qualified name for MySQL: each dot-separated part is wrapped in
        /// backticks, and any backtick inside a part is doubled. Example: "shop.order`s" becomes
        /// `shop`.`order``s`. A dot is always read as a separator, so a name that itself contains a
        /// dot cannot be given.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return string.Join(".", name.Split('.').Select(part => "`" + part.Replace("`", "``") + "`"));
        }

        /// <summary>
        /// Dispatches the generate subcommands; only entity exists, and the remaining segments go
        /// to Entity with empty strings dropped.
        /// </summary>
        public static void Generate(string[] cmdSegments)
        {
            if (cmdSegments.Length == 0)
            {
                WriteError("Too few arguments for command. Type help for usage.");
                return;
            }

            string currentCmd = cmdSegments[0];
            cmdSegments = cmdSegments.Skip(1).Where(x => x != "").ToArray();
            switch (currentCmd)
            {
                case "entity":
                    Entity(cmdSegments);
                    break;
                default:
                    WriteError(currentCmd + " is not a supported command.");
                    break;
            }
        }

        /// <summary>
        /// Handles export &lt;tables&gt; &lt;path&gt;. The path is resolved first. Then either
        /// every table from SHOW TABLES or the comma-separated names are passed to _Export, which
        /// writes the dump. Both arguments are single words, because Main splits on spaces.
        /// </summary>
        public static void Export(string[] cmdSegments)
        {
            if (cmdSegments.Length == 2)
            {
                if (_conn != null)
                {
                    string tables = cmdSegments[0].Trim();
                    string exportPath = cmdSegments[1].Trim();
                    bool pathResolved = false;

                    // A path of the form $key.file is taken from the registry: after "set dumps
                    // C:\out", "$dumps.all.sql" becomes C:\out\all.sql. The key ends at the first
                    // dot, so the key cannot contain a dot while the file name can.
                    if(exportPath.Substring(0, 1) == "$")
                    {
                        int p1 = exportPath.IndexOf('.');
                        // With no dot after the $, pathResolved stays false and the command ends
                        // without a message.
                        if(p1 > -1)
                        {
                            string key = exportPath.Substring(1, p1-1);
                            string file = exportPath.Substring(p1 + 1);
                            RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software", true);
                            appKey = rk.OpenSubKey("MySqlQueryTool", true);
                            // If clean has removed the app key, appKey is null and pathResolved
                            // stays false, so nothing is exported.
                            if (appKey != null)
                            {
                                try
                                {
                                    // GetValue returns null for a missing value, and the ToString
                                    // call then throws; the catch turns that into the "not found"
                                    // message.
                                    exportPath = appKey.GetValue(key).ToString();
                                    exportPath = exportPath + "\\" + file;
                                    pathResolved = true;
                                }
                                catch (Exception)
                                {

                                    WriteError("Registry key not found: " + key);
                                }
                            }
                        }

                      
                    }
                    else
                    {
                        pathResolved = true;
                    }

                    // Only the exact word * means all tables; "*,users" is taken as a list of
                    // names.
                    if(tables == "*" && pathResolved)
                    {
                        try
                        {
                            // The table list comes from the database currently selected on the
                            // connection.
                            using (MySqlCommand cmd = new MySqlCommand("SHOW TABLES", _conn))
                            {
                                MySqlDataReader myReader = cmd.ExecuteReader();

                                List<string> tableList = new List<string>();

                                while (myReader.Read())
                                {
                                    tableList.Add(myReader.GetString(0));
                                }
                                myReader.Close();

                                _Export(tableList, exportPath);
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteError(ex.Message);
                        }
                    }
                    else
                    {
                        if(pathResolved)
                        {
                            // Example: "users,orders," gives users and orders, since empty entries
                            // are removed.
                            List<string> tableList = tables.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                            _Export(tableList, exportPath);
                        }
                    }
                }
                else
                {
                    WriteError("MySql connection is not open. Type help for usage.");
                }
            }
            else
            {
                WriteError("Incorrect number of arguments. Type help for usage");
            }
        }

        /// <summary>
        /// Writes a dump to exportPath. It starts with a CREATE DATABASE and USE header for the
        /// current database. Then, for each table in the given order, it writes a DROP TABLE IF
        /// EXISTS, the server's own CREATE TABLE text, and, when the table has rows, a single
        /// INSERT holding all of them. Any failure, such as a missing table, stops the export at
        /// that point and prints the message.
        /// </summary>
        private static void _Export(List<string> tables, string exportPath)
        {
            try
            {
                using (var fs = new FileStream(exportPath, FileMode.Create, FileAccess.Write))
                {
                    var sw = new StreamWriter(fs);
                    // The header uses _database as it stands, the name selected with connect or
                    // db.
                    sw.WriteLine("CREATE DATABASE  IF NOT EXISTS `" + _database + "`;");
                    sw.WriteLine("USE `" + _database + "`;");
                    sw.WriteLine();

                    foreach (var tableName in tables)
                    {
                        // SHOW CREATE TABLE returns the table name in column 0 and the full CREATE
                        // statement in column 1; Read is called once because the query yields one
                        // row.
                        using (MySqlCommand cmd = new MySqlCommand("SHOW CREATE TABLE " + QuoteIdentifier(tableName), _conn))
                        {
                            MySqlDataReader myReader = cmd.ExecuteReader();
                            myReader.Read();
                            string sql = myReader.GetString(1);
                            sw.WriteLine("--");
                            sw.WriteLine("-- Table structure for table `" + tableName + "`");
                            sw.WriteLine("--");
                            sw.WriteLine();
                            // Putting DROP before CREATE lets the dump be replayed over an
                            // existing copy of the table.
                            sw.WriteLine("DROP TABLE IF EXISTS `" + tableName + "`;");
                            sw.WriteLine();
                            sw.Write(sql + ";");
                            sw.WriteLine();
                            sw.WriteLine();
                            myReader.Close();
                        }

                        // Every row of the table is appended to one string, so the whole table's
                        // INSERT is held in memory before it is written.
                        using (MySqlCommand cmd = new MySqlCommand("SELECT * FROM " + QuoteIdentifier(tableName), _conn))
                        {
                            MySqlDataReader myReader = cmd.ExecuteReader();
                            sw.WriteLine();
                            sw.WriteLine("--");
                            sw.WriteLine("-- Table data for table `" + tableName + "`");
                            sw.WriteLine("--");
                            sw.WriteLine();
                            string sql = "INSERT INTO `" + tableName + "` VALUES ";
                            int rows = 0;

                            while (myReader.Read())
                            {
                                sql += "(";
                                int fieldCount = myReader.FieldCount;

                                // Each value is built with a trailing comma, and the comma of the
                                // last field is trimmed below, so a row reads (1,'a') rather than
                                // (1,'a',).
                                for (int i = 0; i < fieldCount; i++)
                                {
                                    string value = "";
                                    // Values of these numeric types, and booleans as True or False,
                                    // are written without quotes. All other non-date types are
                                    // quoted as strings. Numbers are written in the invariant
                                    // culture, so a decimal comma never reaches the dump.
                                    if (myReader.GetFieldType(i) == typeof(ushort)  ||
                                        myReader.GetFieldType(i) == typeof(uint)    ||
                                        myReader.GetFieldType(i) == typeof(ulong)   ||
                                        myReader.GetFieldType(i) == typeof(decimal) ||
                                        myReader.GetFieldType(i) == typeof(float)   ||
                                        myReader.GetFieldType(i) == typeof(bool))
                                    {
                                        if (DBNull.Value == myReader[i])
                                        {
                                            value = "NULL,";
                                        }
                                        else
                                        {
                                            value = string.Format(CultureInfo.InvariantCulture, "{0},", myReader[i]);
                                        }
                                    }
                                    else if(myReader.GetFieldType(i) == typeof(DateTime))
                                    {
                                        try
                                        {
                                            DateTime date = (DateTime)myReader[i];
                                            // The invariant culture keeps the Gregorian year and
                                            // ':' whatever the current culture's calendar and
                                            // time separator are.
                                            value = "'" + date.ToString("yyyy-MM-dd HH':'mm':'ss", CultureInfo.InvariantCulture) + "',";
                                        }
                                        catch (Exception)
                                        {
                                            // The cast throws for DBNull, so a NULL date is
                                            // written through this branch.
                                            value = "Null,";
                                        }
                                    }
                                    else
                                    {
                                        if (DBNull.Value == myReader[i])
                                        {
                                            value = "NULL,";
                                        }
                                        else if (myReader[i] is byte[])
                                        {
                                            // Binary values are written as hex literals, so every
                                            // byte is kept.
                                            value = "X'" + BitConverter.ToString((byte[])myReader[i]).Replace("-", "") + "',";
                                        }
                                        else
                                        {
                                            // Backslashes are escaped first; if this were done
                                            // later, the backslashes added before quotes would be
                                            // doubled as well. Example: O'Brien becomes 'O\'Brien'
                                            // and C:\tmp becomes 'C:\\tmp'.
                                            value = string.Format("'{0}',", Convert.ToString(myReader[i], CultureInfo.InvariantCulture).Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\""));
                                        }
                                    }

                                    if (i == fieldCount - 1)
                                    {
                                        value = value.Trim(',');
                                    }

                                    sql += value;
                                }

                                // Rows are joined by the comma added here; the comma after the
                                // last row is trimmed before the semicolon.
                                sql += "),";
                                rows++;

                            }

                            // An empty table gets no INSERT line. Example with two rows: INSERT
                            // INTO `t` VALUES (1,'a'),(2,'b');
                            if (rows > 0)
                            {
                                sql = sql.Trim(',') + ";";
                                sw.WriteLine(sql);
                                sw.WriteLine();
                            }

                            myReader.Close();
                        }
                    }

                    sw.Flush();
                    sw.Close();
                    WriteMessage("Exported to " + exportPath);
                }
            }
            catch (Exception ex)
            {
                WriteError(ex.Message);
            }
        }

        /// <summary>
        /// Handles describe table &lt;name&gt;: prints each column's name, type, null flag and key
        /// from DESCRIBE, one line per column in colour. All rows are read first, because the width
        /// of the longest name is needed before any line is printed.
        /// </summary>
        public static void Table(string[] cmdSegments)
        {
            if (cmdSegments.Length == 1)
            {
                string tableName = cmdSegments[0];
                if (_conn != null)
                {
                    try
                    {
                        using (MySqlCommand cmd = new MySqlCommand("DESCRIBE " + QuoteIdentifier(tableName), _conn))
                        {
                            MySqlDataReader myReader = cmd.ExecuteReader();
                            List<string[]> fields = new List<string[]>();

                            int maxFieldLength = 0;

                            while (myReader.Read())
                            {
                                string fieldName = myReader.GetString(0);
                                string[] fieldData = new[] { fieldName, myReader.GetString(1), myReader.GetString(2), myReader.GetString(3) };

                                // Example: with the names id and created_at, the width is 10, so
                                // id is followed by 8 spaces and the bracketed parts start in the
                                // same column.
                                maxFieldLength = fieldName.Length > maxFieldLength ? fieldName.Length : maxFieldLength;

                                fields.Add(fieldData);
                            }

                            

                            Console.WriteLine();
                            foreach (string[] row in fields)
                            {
                                int len = row[0].Length;
                                Console.ForegroundColor = ConsoleColor.Yellow;
                                Console.Write(row[0]);
                                Console.Write(new string(' ', maxFieldLength - len));

                                Console.ForegroundColor = ConsoleColor.DarkGray;
                                Console.Write("\t[");
                                Console.ForegroundColor = ConsoleColor.Green;
                                Console.Write(row[1] + ", ");
                                Console.ForegroundColor = ConsoleColor.Magenta;
                                Console.Write(row[2] + ",");
                                Console.ForegroundColor = ConsoleColor.Cyan;
                                Console.Write(row[3]);
                                Console.ForegroundColor = ConsoleColor.DarkGray;
                                Console.Write("]");

                                Console.WriteLine();
                            }
                            Console.WriteLine();
                            Console.ForegroundColor = ConsoleColor.Gray;

                            myReader.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteError(ex.Message);
                    }
                }
                else
                {
                    WriteError("MySql connection is not open. Type help for usage.");
                }
            }
            else
            {
                WriteError("table command requires a table name argument");
            }
        }

        /// <summary>
        /// Handles show create table &lt;name&gt;. Show has already removed "create", so the
        /// segments here must be exactly table and the name. The server's CREATE TABLE text is
        /// printed through SyntaxColorize.
        /// </summary>
        public static void ShowCreateSchema(string[] cmdSegments)
        {
            if (cmdSegments.Length == 2 && cmdSegments[0] == "table")
            {
                string tableName = cmdSegments[1];

                if(tableName == "")
                {
                    WriteError("Table name not specified");
                }
                else
                {
                    if (_conn != null)
                    {
                        try
                        {
                            using (MySqlCommand cmd = new MySqlCommand("SHOW CREATE TABLE " + QuoteIdentifier(tableName), _conn))
                            {
                                MySqlDataReader myReader = cmd.ExecuteReader();
                                myReader.Read();
                                string sql = myReader.GetString(1);
                                SyntaxColorize(sql);

                                myReader.Close();
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteError(ex.Message);
                        }
                    }
                    else
                    {
                        WriteError("MySql connection is not open. Type help for usage.");
                    }
                }
            }
            else
            {
                WriteError("Incorrect show create table syntax.");
            }
        }

        /// <summary>
        /// Dispatches the describe subcommands; only table exists. Empty strings were already
        /// removed in Main, so the rest goes to Table as is.
        /// </summary>
        public static void Describe(string[] segments)
        {
            if (segments.Length == 0)
            {
                WriteError("Too few arguments for command. Type help for usage.");
                return;
            }

            string currentCmd = segments[0];
            segments = segments.Skip(1).ToArray();
            switch (currentCmd)
            {
                case "table":
                    Table(segments);
                    break;
                default:
                    WriteError(currentCmd + " is not a supported command.");
                    break;
            }
        }

        /// <summary>
        /// Lists the table names of the current database, one per line in yellow, then resets the
        /// colour.
        /// </summary>
        public static void Tables()
        {
            if (_conn != null)
            {
                try
                {
                    using (MySqlCommand cmd = new MySqlCommand("SHOW TABLES", _conn))
                    {
                        MySqlDataReader myReader = cmd.ExecuteReader();
                        Console.WriteLine();
                        while (myReader.Read())
                        {
                            Console.ForegroundColor = ConsoleColor.Yellow;
                            Console.WriteLine(myReader.GetString(0));
                        }
                        Console.WriteLine();
                        Console.ForegroundColor = ConsoleColor.Gray;
                        myReader.Close();
                    }
                }
                catch (Exception ex)
                {
                    WriteError(ex.Message);
                }
            }
            else
            {
                WriteError("MySql connection is not open. Type help for usage.");
            }
        }

        /// <summary>
        /// Dispatches show tables, show create and show processlist; the first segment picks the
        /// subcommand, and the rest is passed on only to ShowCreateSchema.
        /// </summary>
        public static void Show(string[] cmdSegments)
        {
            if (cmdSegments.Length > 0)
            {
                string currentCmd = cmdSegments[0];
                cmdSegments = cmdSegments.Skip(1).ToArray();
                switch (currentCmd)
                {
                    case "tables":
                        Tables();
                        break;
                    case "create":
                        ShowCreateSchema(cmdSegments);
                        break;
                    case "processlist":
                        ProcessList();
                        break;
                    default:
                        WriteError(currentCmd + " is not a supported command.");
                        break;
                }
            }
            else
            {
                WriteError("Too few arguments for command. Type help for usage.");
            }
        }

        /// <summary>
        /// Prints the first five columns of each SHOW PROCESSLIST row, tab-separated and each in
        /// its own colour. GetValue followed by ToString prints a NULL as an empty string, since
        /// DBNull.ToString returns an empty string.
        /// </summary>
        public static void ProcessList()
        {
            if (_conn != null)
            {
                try
                {
                    using (MySqlCommand cmd = new MySqlCommand("SHOW PROCESSLIST", _conn))
                    {
                        MySqlDataReader myReader = cmd.ExecuteReader();
                        Console.WriteLine();
                        while (myReader.Read())
                        {
                            Console.ForegroundColor = ConsoleColor.Yellow;
                            Console.Write(myReader.GetValue(0).ToString() + "\t");
                            Console.ForegroundColor = ConsoleColor.Cyan;
                            Console.Write(myReader.GetValue(1).ToString() + "\t");
                            Console.ForegroundColor = ConsoleColor.Green;
                            Console.Write(myReader.GetValue(2).ToString() + "\t");
                            Console.ForegroundColor = ConsoleColor.White;
                            Console.Write(myReader.GetValue(3).ToString() + "\t");
                            Console.ForegroundColor = ConsoleColor.Magenta;
                            Console.WriteLine(myReader.GetValue(4).ToString() + "\t");
                        }
                        Console.WriteLine();
                        Console.ForegroundColor = ConsoleColor.Gray;
                        myReader.Close();
                    }
                }
                catch (Exception ex)
                {
                    WriteError(ex.Message);
                }
            }
            else
            {
                WriteError("MySql connection is not open. Type help for usage.");
            }
        }

        /// <summary>
        /// Handles db &lt;name&gt;. _database changes only after ChangeDatabase succeeds, so a bad
        /// name leaves the prompt and the dump header as they were. Any argument count other than
        /// one is ignored without a message.
        /// </summary>
        public static void Database(string[] cmdSegments)
        {
            if (cmdSegments.Length == 1)
            {
                if (_conn != null)
                {
                    string database = cmdSegments[0];
                    try
                    {
                        _conn.ChangeDatabase(database);
                        _database = database;
                        WriteMessage("Database changed to " + database);
                    }
                    catch (Exception ex)
                    {
                        WriteError(ex.Message);
                    }
                }
                else
                {
                    WriteError("MySql connection is not open. Type help for usage.");
                }
            }
        }

        /// <summary>
        /// Closes and drops the connection and clears the database name, which returns the prompt
        /// to a plain "&gt; ". The stored connection string stays in the registry, so the next
        /// start reconnects; clean removes it.
        /// </summary>
        public static void Disconnect()
        {
            if (_conn != null)
            {
                _conn.Close();
                _conn.Dispose();
                _conn = null;
                _database = "";
            }
        }

        /// <summary>
        /// Handles connect &lt;string&gt; and is also called at startup with the stored string. Any
        /// open connection is closed first, then the new one is opened. When the string names no
        /// database, the user is asked for one until ChangeDatabase succeeds or "." is typed.
        /// </summary>
        public static void Connect(string[] cmdSegments)
        {
            if (cmdSegments.Length == 1)
            {
                _connectionString = cmdSegments[0];

                if (_conn != null)
                {
                    _conn.Close();
                    _conn.Dispose();
                }

                try
                {
                    // _database comes from the connection, so "Server=h;Database=shop;" selects
                    // shop without asking.
                    _conn = new MySqlConnection(_connectionString);
                    _conn.Open();
                    _database = _conn.Database;
                    // The connection string is saved only after Open succeeds, so a failed string
                    // is not reused on the next start. The key is opened again, as clean may
                    // have removed it.
                    RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software", true);
                    appKey = rk.CreateSubKey("MySqlQueryTool", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    appKey.SetValue("connection_string", _connectionString);

                    if (String.IsNullOrEmpty(_database))
                    {
                        while (true)
                        {
                            Console.Write("> Select database: ");
                            _database = Console.ReadLine();
                            // Typing "." leaves the connection open with no database selected.
                            if (_database == ".")
                            {
                                _database = "";
                                break;
                            }

                            // A failed ChangeDatabase prints the error and the question repeats.
                            try
                            {
                                _conn.ChangeDatabase(_database);
                                WriteMessage("Database changed to " + _database);
                                break;
                            }
                            catch (Exception ex)
                            {
                                WriteError(ex.Message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteError(ex.Message);
                    // A failed connect leaves no connection and no database behind.
                    Disconnect();
                }
            }
            else
            {
                WriteError("Connect command requires a connection string argument");
            }
        }

        /// <summary>
        /// Clears the console window; the connection and settings are untouched.
        /// </summary>
        public static void Clear()
        {
            Console.Clear();
        }

        /// <summary>
        /// Disconnects, then deletes the whole app key with its stored connection string, path and
        /// any set values. A failure, such as the key already being absent, is ignored, so clean
        /// can be run repeatedly. Later commands that touch the registry recreate the key or skip
        /// it, each as its own code shows.
        /// </summary>
        public static void Clean()
        {
            Disconnect();

            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey("Software", true);
                key.DeleteSubKeyTree("MySqlQueryTool");
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Prints fixed usage text. It is written by hand, so a command added to the switch in Main
        /// needs its own entry here.
        /// </summary>
        public static void Help()
        {
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("connect");
            Console.ForegroundColor = ConsoleColor.Cyan;
            Console.WriteLine("\t [Connection String]");
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("\t Connect to a MySql databse. e.g connect Server=127.0.0.1;");

            Console.WriteLine();
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("disconnect");
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("\t Closes an open MySql connection.");

            Console.WriteLine();
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("db");
            Console.ForegroundColor = ConsoleColor.Cyan;
            Console.WriteLine("\t [Database Name]");
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("\t Change database.");

            Console.WriteLine();
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("show");
            Console.ForegroundColor = ConsoleColor.Cyan;
            Console.WriteLine("\t tables");
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("\t Shows a list of database tables.");

            Console.WriteLine();
            Console.ForegroundColor = ConsoleColor.Cyan;
            Console.WriteLine("\t create table [Table Name]");
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("\t Shows the SQL statements used to create a specified table.");

            Console.WriteLine();
            Console.ForegroundColor = ConsoleColor.Cyan;
            Console.WriteLine("\t processlist");
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("\t Shows a list of processes.");

            Console.WriteLine();
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("describe");
            Console.ForegroundColor = ConsoleColor.Cyan;
            Console.WriteLine("\t table [Table Name]");
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("\t Shows the tables schema.");

            Console.WriteLine();
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("export");
            Console.ForegroundColor = ConsoleColor.Cyan;
            Console.WriteLine("\t [*] [Export file path]");
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("\t Exports all tables to the specified file. File name must not\n\t include any spaces.");

            Console.WriteLine();
            Console.ForegroundColor = ConsoleColor.Cyan;
            Console.WriteLine("\t [TableName,TableName,TableName...] [Export file path]");
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("\t Exports selected tables to the specified file. TableNames must be \n\t separated by a ',' and not include any spaces. File name must not\n\t include any spaces.");

            Console.WriteLine();
            Console.ForegroundColor = ConsoleColor.Cyan;
            Console.WriteLine("\t [TableName,TableName,TableName...] [Export file path]");
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("\t Exports selected tables to the specified file. TableNames must be \n\t separated by a ',' and not include any spaces. File name must not\n\t include any spaces.");

            Console.WriteLine();
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("generate");
            Console.ForegroundColor = ConsoleColor.Cyan;
            Console.WriteLine("\t entity [Entity Name] [Table Name] [Programming language]");
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("\t Generates a class file to be used as an entity in ORMs.");

            Console.WriteLine();
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("set");
            Console.ForegroundColor = ConsoleColor.Cyan;
            Console.WriteLine("\t [Key Name] [Key Value]");
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("\t Sets a value in the system registry which can be \n\t used in with some commands.");

            Console.WriteLine();
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("get");
            Console.ForegroundColor = ConsoleColor.Cyan;
            Console.WriteLine("\t [Key Name]");
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("\t Displays the registry value for the specified key. (Factory settings)");

            Console.WriteLine();
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("clear");
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("\t Clears the console.");

            Console.WriteLine();
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("clean");
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("\t Closes an open MySql connection and removes registry keys.");

            Console.WriteLine();
        }

        /// <summary>
        /// Splits on single spaces only, keeping the empty strings between repeated spaces; Main
        /// removes those after taking the first word. A leading space makes the first word empty,
        /// so " help" is rejected as an unsupported command. Tabs are not separators.
        /// </summary>
        private static string[] ParseCommand(string cmd)
        {
            return cmd.Split(' ');
        }

        /// <summary>
        /// Prints in red, then resets to Gray, the colour the rest of the output treats as the
        /// default.
        /// </summary>
        private static void WriteError(string message)
        {
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine(message);
            Console.ForegroundColor = ConsoleColor.Gray;
        }

        /// <summary>
        /// Same as WriteError, but in yellow.
        /// </summary>
        private static void WriteMessage(string message)
        {
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine(message);
            Console.ForegroundColor = ConsoleColor.Gray;
        }

        /// <summary>
        /// Sets the window title and prints the start-up banner; Main calls it once before anything
        /// else.
        /// </summary>
        private static void PrintSplash()
        {
            Console.Title = "MySql Tool";
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine("   MySQL");
            Console.ForegroundColor = ConsoleColor.Gray;
            Console.WriteLine();
            Console.WriteLine("   ######  ####   ####   #");
            Console.WriteLine("     ##   #    # #    #  #");
            Console.WriteLine("     ##   #    # #    #  #");
            Console.WriteLine("     ##   #    # #    #  #");
            Console.WriteLine("     ##    ####   ####   #####");
            Console.WriteLine();
        }

        /// <summary>
        /// Prints SQL text with listed keywords in cyan, the word that ends in a closing backtick
        /// in yellow, and everything else in Gray. Characters collect in buffer. The buffer is
        /// written out when a space outside backticks arrives, or earlier when its trimmed text
        /// equals a keyword. Backticks toggle inName, so spaces and keywords inside a quoted name
        /// are neither flushed nor coloured.
        /// </summary>
        private static void SyntaxColorize(string sql)
        {
            Console.WriteLine();

            int l = sql.Length;
            string buffer = "";

            bool inName = false;
            bool colDef = false;

            for (int i = 0; i < l; i++)
            {
                char c = sql[i];

                // Example for "`id` int": the closing backtick sets colDef, the next space writes
                // the buffer "`id`" in yellow, and " int" is written in Gray at the following
                // space or at the end.
                if (c == '`')
                {
                    inName = !inName;

                    if (!inName)
                    {
                        colDef = true;
                    }
                }

                if (!inName)
                {
                    // Matching is case-sensitive and on the whole trimmed buffer, so "NOT" matches
                    // but "not" does not, while "unsigned" is listed in lower case.
                    string[] keywords = { "CREATE", "TABLE", "PRIMARY", "KEY", "UNIQUE", "ENGINE", "AUTO_INCREMENT", "DEFAULT", "CHARSET", "COLLATE", "NOT", "NULL", "unsigned" };
                    // The keyword check runs before the space check. A matched keyword is written
                    // as it stands, and the current character is then handled as any other.
                    if (keywords.Contains(buffer.Trim()))
                    {
                        Console.ForegroundColor = ConsoleColor.Cyan;
                        Console.Write(buffer);
                        Console.ForegroundColor = ConsoleColor.Gray;
                        buffer = "";
                    }
                }

                // After a flush, c is appended to the emptied buffer, so each word is written with
                // the space that came before it; this is why the keyword check trims the buffer.
                if (c == ' ' && !inName)
                {
                    if (colDef)
                    {
                        Console.ForegroundColor = ConsoleColor.Yellow;
                        colDef = false;
                    }
                    Console.Write(buffer);
                    Console.ForegroundColor = ConsoleColor.Gray;
                    buffer = "";
                }


                buffer += c;

            }

            // The text after the last space is printed in Gray, followed by a newline.
            Console.WriteLine(buffer);

            Console.WriteLine();
        }

    }
}
