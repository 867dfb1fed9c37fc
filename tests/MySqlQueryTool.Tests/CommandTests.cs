using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace MySqlQueryTool.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartProbesTheServerAndHelpListsTheCommands()
        {
            // The unknown word gets the same "is not a supported command." reply that Tool watches
            // for to detect the end of the input.
            string output = Tool.Run(Tool.NewHome(), "help", "frobnicate");

            Assert.Contains("detected on localhost on port 3306", output);
            Assert.Contains("entity [Entity Name] [Table Name] [Programming language]", output);
            Assert.Contains("frobnicate is not a supported command.", output);
        }
    }

    public class ConnectTests
    {
        [Fact]
        public void ConnectWithDatabaseShowsItInThePrompt()
        {
            // Conn ends with ';', so adding "Database=shop" gives a complete connection string.
            string output = Tool.Run(Tool.NewHome(), "connect " + Tool.Conn + "Database=shop");

            Assert.Contains("[shop]> ", output);
        }

        [Fact]
        public void ConnectWithoutDatabaseAsksUntilTheServerAcceptsOne()
        {
            // With no Database in the string the tool asks for one, so "nosuch" and "shop" answer
            // successive prompts. The expected text shows the server's refusal, then a new prompt,
            // then the switch to shop.
            string output = Tool.Run(Tool.NewHome(), "connect " + Tool.Conn, "nosuch", "shop");

            Assert.Contains("> Select database: ", output);
            Assert.Contains("to database 'nosuch'\n> Select database: Database changed to shop\n[shop]> ", output);
        }

        [Fact]
        public void ConnectReportsABadPasswordAndAMissingArgument()
        {
            // A successful connect, then a failed one, then "show tables". The expected text shows
            // that after the failure no connection is open, even though the earlier one had
            // succeeded.
            string output = Tool.Run(Tool.NewHome(), "connect " + Tool.Conn + "Database=shop",
                "connect Server=127.0.0.1;Uid=qt;Pwd=wrong;", "show tables", "connect");

            Assert.Contains("Access denied for user 'qt'", output);
            // After the failed connect the prompt is a bare "> " with no database name.
            Assert.Contains("(using password: YES)\n> MySql connection is not open. Type help for usage.\n", output);
            Assert.Contains("Connect command requires a connection string argument", output);
            Assert.DoesNotContain("Select database", output);
        }

        [Fact]
        public void ANewStartReconnectsWithTheRememberedConnection()
        {
            string home = Tool.NewHome();
            // "clean" runs before connect, so the only remembered connection is the one made in
            // this run.
            Tool.Run(home, true, "clean", "connect " + Tool.Conn + "Database=shop");

            string output = Tool.Run(home, "show tables");

            // The second run types only "show tables", yet its prompt already shows [shop], so it
            // reconnected on start.
            Assert.Contains("[shop]> \ncustomers\n", output);
        }

        [Fact]
        public void DbSwitchesAndKeepsTheDatabaseWhenTheServerRefuses()
        {
            string output = Tool.Run(Tool.NewHome(), "connect " + Tool.Conn + "Database=db", "db shop", "db nosuch", "show tables");

            Assert.Contains("[db]> Database changed to shop\n", output);
            // The refused switch leaves the prompt at [shop], and the next query still runs there.
            Assert.Contains("to database 'nosuch'\n[shop]> \ncustomers\n", output);
        }

        [Fact]
        public void AnArgumentSpelledLikeItsCommandIsKept()
        {
            // Each argument spells its own command word. The errors name shop.create and
            // shop.table, and the file is entity.cs, so the word reached the server or the file
            // name as an argument.
            string output = Tool.Run(Tool.NewHome(), "connect " + Tool.Conn + "Database=shop", "db db", "db shop",
                "show create table create", "describe table table", "generate entity entity orders cs");

            Assert.Contains("Database changed to db\n[db]> ", output);
            Assert.Contains("Table 'shop.create' doesn't exist", output);
            Assert.Contains("Table 'shop.table' doesn't exist", output);
            Assert.Contains("Entity entity generated: entity.cs", output);
        }

        [Fact]
        public void DisconnectClosesTheConnection()
        {
            string output = Tool.Run(Tool.NewHome(), "connect " + Tool.Conn + "Database=shop", "disconnect", "show tables");

            // The "[shop]> " belongs to the disconnect line, and the bare "> " that follows
            // belongs to show tables.
            Assert.Contains("[shop]> > MySql connection is not open. Type help for usage.", output);
        }
    }

    public class SettingsTests
    {
        [Fact]
        public void SetStoresAValueAndGetPrintsItOrAnEmptyLine()
        {
            string output = Tool.Run(Tool.NewHome(), "set colour blue", "get colour", "clean", "set colour red",
                "get colour", "get missing");

            // Prompts carry no newline, so they join the next output line. The set lines print
            // nothing, giving "> > blue". "get missing" prints an empty line, and the final "> "
            // belongs to the end word.
            Assert.Contains("> > blue\n> > > red\n> \n> zzend", output);
        }

        [Fact]
        public void CleanForgetsTheRememberedConnection()
        {
            string home = Tool.NewHome();
            // connect and clean run in the same kept-alive run, so clean acts on a connection that
            // has just been stored.
            Tool.Run(home, true, "connect " + Tool.Conn + "Database=shop", "clean");

            string output = Tool.Run(home, "get connection_string");

            Assert.DoesNotContain("[shop]", output);
            // The start banner is followed directly by a bare prompt, and the stored
            // connection_string reads back as an empty line.
            Assert.Contains("port 3306\n> \n> zzend", output);
        }
    }

    public class ShowTests
    {
        [Fact]
        public void ShowListsTablesProcessesAndTheCreateStatement()
        {
            string output = Tool.Run(Tool.NewHome(), "connect " + Tool.Conn + "Database=shop",
                "show tables", "show processlist", "show create table customers");

            Assert.Contains("[shop]> \ncustomers\norders\n", output);
            // A tab-separated process row: a numeric id, user qt, any host, database shop, command
            // Query, and an empty last field.
            Assert.Matches(new Regex(@"\n\d+\tqt\t[^\t]+\tshop\tQuery\t\n"), output);
            Assert.Contains("CREATE TABLE `customers` (", output);

            // "." answers the database prompt, and show tables then gets the server's "No database
            // selected".
            output = Tool.Run(Tool.NewHome(), "connect " + Tool.Conn, ".", "show tables");
            Assert.Contains("> No database selected\n", output);
        }

        [Fact]
        public void ShowCreateTablePrintsTheServersStatementUnchanged()
        {
            string home = Tool.NewHome();
            string output = Tool.Run(home, "connect " + Tool.Conn + "Database=shop", "export customers dump.sql",
                "show create table customers");

            string dump = File.ReadAllText(Path.Combine(home, "dump.sql"));
            // A non-greedy, single-line match takes the first CREATE TABLE up to ";\n" and strips
            // the trailing ';' and newline, so the comparison covers the statement's inner
            // newlines exactly.
            string statement = Regex.Match(dump, @"CREATE TABLE .*?;\n", RegexOptions.Singleline).Value.TrimEnd(';', '\n');
            Assert.Contains("NOT NULL AUTO_INCREMENT,\n", statement);
            Assert.Contains("[shop]> \n" + statement + "\n\n", output);
        }

        [Fact]
        public void DescribeTablePrintsNameTypeNullFlagAndKey()
        {
            string output = Tool.Run(Tool.NewHome(), "connect " + Tool.Conn + "Database=shop", "describe table customers");

            // Names are padded to seven characters (id plus five spaces, notes plus two), then a
            // tab. An empty key still leaves the trailing comma in "YES,".
            Assert.Contains("\nid     \t[int(10) unsigned, NO,PRI]\n", output);
            Assert.Contains("\nnotes  \t[text, YES,]\n", output);
        }
    }

    public class ExportTests
    {
        [Fact]
        public void ExportWritesTheStructureAndDataOfTheTables()
        {
            string home = Tool.NewHome();
            string folder = Directory.CreateDirectory(Path.Combine(home, "out")).FullName;

            // A locale with a decimal comma and a Hijri calendar, neither of which may reach the dump.
            Tool.Run("ps_AF.UTF-8", home, false, "connect " + Tool.Conn + "Database=shop", "export * all.sql",
                "export customers,orders,uploads list.sql", "set out " + folder, "export customers $out.one.sql");

            string dump = File.ReadAllText(Path.Combine(home, "all.sql"));
            Assert.StartsWith("CREATE DATABASE  IF NOT EXISTS `shop`;\nUSE `shop`;\n", dump);
            Assert.Contains("DROP TABLE IF EXISTS `customers`;\n\nCREATE TABLE `customers` (", dump);
            // The quote in O'Brien becomes \' and the backslash is doubled.
            Assert.Contains("\nINSERT INTO `customers` VALUES (1,'-5','O\\'Brien \\\\ Co',NULL,12.50,'2024-01-02 03:04:05',Null)," +
                "(2,'40','Ann','vip',0.99,'2023-12-31 23:59:59','2024-02-03 04:05:06');\n", dump);
            Assert.Contains("DROP TABLE IF EXISTS `orders`;", dump);
            // orders gets its DROP and CREATE statements but no INSERT line.
            Assert.DoesNotContain("INSERT INTO `orders`", dump);
            // Binary values are written as hex X'...' literals and booleans as True and False.
            Assert.Contains("\nINSERT INTO `uploads` VALUES (1,X'00FF27',True,'1.5'),(2,NULL,False,'-0.25');\n", dump);
            // "*" gives the same bytes as listing customers, orders and uploads in that order.
            Assert.Equal(dump, File.ReadAllText(Path.Combine(home, "list.sql")));
            // "$out.one.sql" puts one.sql into the folder stored under the out setting.
            Assert.DoesNotContain("`orders`", File.ReadAllText(Path.Combine(folder, "one.sql")));
        }

        [Fact]
        public void ExportWritesNothingWhenThePathsRegistryKeyIsMissing()
        {
            string home = Tool.NewHome();
            string output = Tool.Run(home, "connect " + Tool.Conn + "Database=shop", "export * $nokey.x.sql");

            Assert.Contains("Registry key not found: nokey", output);
            Assert.DoesNotContain("Exported", output);
            // The unknown key stops the export before any file is created in the home folder.
            Assert.Empty(Directory.GetFiles(home));
        }
    }

    public class GenerateTests
    {
        [Fact]
        public void GenerateEntityWritesCsAndPhpClassesIntoThePathSetting()
        {
            string home = Tool.NewHome();
            string folder = Directory.CreateDirectory(Path.Combine(home, "entities")).FullName;

            string output = Tool.Run(home, "connect " + Tool.Conn + "Database=shop", "set path " + folder,
                "generate entity Customer customers cs", "generate entity Customer customers php",
                "generate entity Customer customers java");

            string cs = File.ReadAllText(Path.Combine(folder, "Customer.cs"));
            // Properties are tab-indented, with set before get. The column types map to int,
            // string, double and DateTime.
            Assert.Contains("class Customer\n{\n\n\tpublic int id\n\t{\n\t\tset;\n\t\tget;\n\t}\n", cs);
            Assert.Contains("\tpublic string notes\n", cs);
            Assert.Contains("\tpublic double balance\n", cs);
            Assert.Contains("\tpublic DateTime updated\n", cs);
            string php = File.ReadAllText(Path.Combine(folder, "Customer.php"));
            Assert.Contains("class Customer{\n\tprotected $id;\n", php);
            Assert.Contains("\tpublic function setBalance($balance){\n\t\t$this->balance = $balance;\n\t}\n", php);
            Assert.Contains("\tpublic function getBalance(){\n\t\treturn $this->balance;\n\t}\n", php);
            // After the cs and php files are written, java is rejected with a message.
            Assert.Contains("Entity type java is not supported", output);
        }

        [Fact]
        public void PhpEntityDropsEmptyWordsBetweenUnderscores()
        {
            string home = Tool.NewHome();
            Tool.Run(home, "connect " + Tool.Conn + "Database=shop", "generate entity Order orders php");

            string php = File.ReadAllText(Path.Combine(home, "Order.php"));
            // The fields keep the raw column names _id and user__name. The setter and getter names
            // drop the empty words, giving Id and UserName, and parameters take the camel-case
            // form.
            Assert.Contains("\tprotected $_id;\n\tprotected $user__name;\n", php);
            Assert.Contains("\tpublic function setId($id){\n\t\t$this->_id = $id;\n", php);
            Assert.Contains("\tpublic function setUserName($userName){\n\t\t$this->user__name = $userName;\n", php);
            Assert.Contains("\tpublic function getUserName(){\n", php);
        }
    }
}
