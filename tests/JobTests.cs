/*
 * Exercises the quadaDex providers one job at a time, mostly on a fresh file in a new GUID-named
 * temp folder. Two surfaces are covered: IDbInterface through SQLiteDataProvider, and
 * SqliteDatabase directly. SqliteDatabase takes the password as a separate argument, runs schema
 * scripts and returns first rows as string arrays. Open and OpenPeople hand each test a connected
 * database that already has its schema.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using quadaDex;
using Xunit;

namespace quadaDex.Tests
{
    // One test a job of ../shared/JOBS.md, each on a database file of its own.
    public class JobTests
    {
        static string NewPath(string name)
        {
            // The folder is not created here. The tests expect ConnDb to succeed on such a path
            // anyway.
            return Path.Combine(Path.GetTempPath(), "quadaDexTests", Guid.NewGuid().ToString("N"), name);
        }

        static SqliteDatabase Open(string script)
        {
            SqliteDatabase db = new SqliteDatabase();
            Assert.Equal(1, db.ConnDb(NewPath("t.db"), ""));
            db.CreateDb(script);
            return db;
        }

        static IDbInterface OpenPeople()
        {
            IDbInterface p = new SQLiteDataProvider();
            Assert.Equal(1, p.ConnDb(NewPath("p.db")));
            // The autoincrement id gives the first inserted row id 1, which the id-based reads and
            // deletes rely on.
            p.ExecuteNonQuery("create table people(id integer primary key autoincrement, name text, age int)", null);
            return p;
        }

        static SQLiteParameter[] Param(string name, object value)
        {
            return new[] { new SQLiteParameter(name, value) };
        }

        [Fact]
        public void Job01_OpenDatabaseFile()
        {
            IDbInterface provider = new SQLiteDataProvider();
            string name = Guid.NewGuid().ToString("N") + ".db";
            // The braced token places the file in Application.StartupPath. The next lines check
            // for it there and delete it.
            Assert.Equal(1, provider.ConnDb("{3D93094F-4F56-4220-B382-E6D0325A23ED}/" + name));
            provider.Free();
            Assert.True(File.Exists(Path.Combine(Application.StartupPath, name)));
            File.Delete(Path.Combine(Application.StartupPath, name));
            // A bare file name with no folder is expected to fail with -1.
            Assert.Equal(-1, provider.ConnDb("nofolder.db"));

            SqliteDatabase db = new SqliteDatabase();
            string path = NewPath("a.db");
            Assert.Equal(1, db.ConnDb(path, ""));
            db.CloseDb();
            // CloseDb keeps the SQLite_cn connection object but leaves it closed.
            Assert.Equal(ConnectionState.Closed, db.SQLite_cn.State);
            // SetPathPwd stores the path and password for the parameterless ConnDb. Storing the
            // folderless name makes that call fail.
            db.SetPathPwd(path, "");
            Assert.Equal(1, db.ConnDb());
            db.SetPathPwd("nofolder.db", "");
            Assert.Equal(-1, db.ConnDb());
        }

        [Fact]
        public void Job02_CreateOrOpenWithExampleTables()
        {
            string path = NewPath("b.db");
            string count = "select count(*) from sqlite_master where type='table' and name like 'attri%'";
            SqliteDatabase db = new SqliteDatabase(path);
            // On a new file, ConnOrCreateDb builds 15 tables whose names start with attri.
            // Reopening through the other overload finds the same 15.
            Assert.Equal(1, db.ConnOrCreateDb());
            Assert.Equal(new[] { "15" }, db.ExecuteSQL(count));
            db.CloseDb();
            SqliteDatabase again = new SqliteDatabase();
            Assert.Equal(1, again.ConnOrCreateDb(path, ""));
            Assert.Equal(new[] { "15" }, again.ExecuteSQL(count));
        }

        [Fact]
        public void Job03_RunSchemaScript()
        {
            SqliteDatabase db = new SqliteDatabase(NewPath("c.db"));
            // One script may hold several semicolon-separated statements.
            db.CreateDb("create table a(x text); create table b(y int);");
            Assert.Equal(new[] { "2" }, db.ExecuteSQL("select count(*) from sqlite_master where name in ('a','b')"));
            // A failing script surfaces as SQLiteException, not as a return code.
            Assert.Throws<SQLiteException>(() => db.CreateDb("create table a(x text)"));
        }

        static string Columns(IDbInterface p, string table)
        {
            return string.Join(",", p.ReadData("pragma table_info(" + table + ")").Tables[0].Rows
                .Cast<DataRow>().Select(r => r["name"] + " " + r["type"]));
        }

        [Fact]
        public void Job04_CreateTableFromFieldList()
        {
            IDbInterface p = new SQLiteDataProvider();
            Assert.Equal(1, p.ConnDb(NewPath("d.db")));
            ryQuickSQL people = new ryQuickSQL();
            people.TableName = "people";
            people.List.Add(new SQLIitem("name", ""));
            // The sample types map to declared types: long becomes integer, float becomes real,
            // DateTime becomes datetime. The assertion also expects a leading id integer column
            // that is not in the list.
            people.List.Add(new SQLIitem("age", 0L));
            people.List.Add(new SQLIitem("height", 1.5f));
            people.List.Add(new SQLIitem("born", DateTime.Now));
            p.CreateDb(people);
            Assert.Equal("id integer,name text,age integer,height real,born datetime", Columns(p, "people"), ignoreCase: true);
            // Inserting only the id shows the other columns still read back filled: name as an
            // empty string, born as a DateTime.
            p.ExecuteNonQuery("insert into people (id) values (1)", null);
            DataRow row = p.ReadData("people", "1").Tables[0].Rows[0];
            Assert.Equal("", row["name"]);
            Assert.IsType<DateTime>(row["born"]);

            people.List.Add(new SQLIitem("note", ""));
            // Calling CreateDb again with one extra field returns 1 and appends only the missing
            // note column.
            Assert.Equal(1, p.CreateDb(people));
            Assert.Equal("id integer,name text,age integer,height real,born datetime,note text", Columns(p, "people"), ignoreCase: true);
        }

        [Fact]
        public void Job05_WriteAndReadWithBoundParameters()
        {
            IDbInterface p = OpenPeople();
            ryQuickSQL row = new ryQuickSQL();
            row.List.Add(new SQLIitem("name", "Ann"));
            // Field names bind whether or not they carry the leading @.
            row.List.Add(new SQLIitem("@age", 30));
            Assert.Equal(1, p.ExecuteNonQuery("insert into people (name,age) values(@name,@age)", p.GetParameter(row)));
            ryQuickSQL update = new ryQuickSQL();
            update.List.Add(new SQLIitem("age", 31));
            // List_param carries the WHERE value. GetParameter(update) binds both lists, so @age
            // and @name are both set.
            update.List_param.Add(new SQLIitem("name", "Ann"));
            Assert.Equal(1, p.ExecuteNonQuery("update people set age=@age where name=@name", p.GetParameter(update)));

            p.AddParameter("@name", "Ann");
            string sql = "select age from people where name=@name";
            // GetParameter does not empty the stored list, so the same binding serves ContainsData
            // and then ReadData.
            Assert.True(p.ContainsData(sql, p.GetParameter()));
            Assert.Equal(31, Convert.ToInt32(p.ReadData(sql, p.GetParameter()).Tables[0].Rows[0][0]));
            p.ClearParameter(null, null);
            Assert.Empty(p.GetParameter());
            Assert.False(p.ContainsData("select * from people where age>40", null));
            Assert.Single(p.ReadData("select * from people").Tables[0].Rows);
        }

        [Fact]
        public void Job06_CountAndPage()
        {
            IDbInterface p = OpenPeople();
            for (int age = 1; age <= 5; age++)
            {
                p.ExecuteNonQuery("insert into people (age) values(@age)", new object[] { new SQLiteParameter("@age", age) });
            }
            p.AddParameter("age", 3);
            // Ages are 1 to 5, and age>=3 matches 3, 4 and 5.
            Assert.Equal(3, p.GetCount("people", "age>=@age"));
            p.ClearParameter(null, null);
            // An empty where clause counts the whole table.
            Assert.Equal(5, p.GetCount("people", ""));

            p.AddParameter("Pabc", 2);
            p.AddParameter("Nabc", 2);
            // Ordered by age descending the rows run 5, 4, 3, 2, 1, so the second page of two is 3
            // and 2.
            DataTable page = p.ReadData(p.GetPageSQL("people", "", "age desc"), p.GetParameter()).Tables[0];
            Assert.Equal(new[] { 3L, 2L }, page.Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r["age"])));
            // This overload selects only age. With age>1 ascending the rows are 2, 3, 4, 5, and
            // the second pair is 4 and 5. The Pabc and Nabc values are still on the provider.
            page = p.ReadData(p.GetPageSQL("age", "people", "age>1", "age"), p.GetParameter()).Tables[0];
            Assert.Single(page.Columns);
            Assert.Equal(new[] { 4L, 5L }, page.Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r["age"])));
        }

        [Fact]
        public void Job07_ReadAndDeleteById()
        {
            IDbInterface p = OpenPeople();
            p.ExecuteNonQuery("insert into people (name) values('Ann')", null);
            Assert.Equal("Ann", p.ReadData("people", "1").Tables[0].Rows[0]["name"]);
            // DelById returns the number of rows removed.
            Assert.Equal(1, p.DelById("people", "1"));
            Assert.Empty(p.ReadData("people", "1").Tables[0].Rows);
        }

        [Fact]
        public void Job08_EncryptedDatabase()
        {
            string path = NewPath("e.db");
            SqliteDatabase db = new SqliteDatabase();
            Assert.Equal(1, db.ConnOrCreateDb(path, "secret"));
            // With a password, ConnOrCreateDb still creates the example tables, so attri1 exists
            // to take a row.
            Assert.Equal(1, db.ExecuteNonQuery("insert into attri1(item) values('kept')"));
            db.CloseDb();
            byte[] head = new byte[16];
            using (FileStream file = File.OpenRead(path))
            {
                file.Read(head, 0, 16);
            }
            // A plain SQLite file starts with the 16 bytes "SQLite format 3" plus a zero byte. A
            // different header shows the file is encrypted.
            Assert.NotEqual("SQLite format 3\0", Encoding.ASCII.GetString(head));

            IDbInterface p = new SQLiteDataProvider();
            // SQLiteDataProvider takes the password after '|' in the path.
            Assert.Equal(1, p.ConnDb(path + "|secret"));
            Assert.Equal("kept", p.ReadData("select item from attri1").Tables[0].Rows[0][0]);
            Assert.Equal(-1, db.ConnDb(path, "wrong"));
            // ChangePwd rekeys the open file. After Free, the old password fails in ConnDb and in
            // both ConnOrCreateDb overloads, and only the new one opens the file.
            Assert.Equal(1, p.ChangePwd("other"));
            p.Free();
            Assert.Equal(-1, db.ConnDb(path, "secret"));
            Assert.Equal(-1, db.ConnOrCreateDb(path, "secret"));
            Assert.Equal(-1, db.ConnOrCreateDb());
            Assert.Equal(1, db.ConnDb(path, "other"));
            Assert.Equal(new[] { "kept" }, db.ExecuteSQL("select item from attri1"));
        }

        [Fact]
        public void Job09_SettingsInNameValueTable()
        {
            SqliteDatabase db = Open("create table sysvalue(id integer primary key autoincrement, name text, value text, savetime datetime, createtime datetime)");
            // The first set of a name inserts its row and returns 1.
            Assert.Equal(1, db.SetSysNameValue("theme", "dark", "sysvalue"));
            Assert.Equal("dark", db.GetValueByName("theme", "sysvalue"));
            // A second set for the same name updates the row rather than adding one, as the count
            // of 1 below confirms.
            Assert.Equal(1, db.SetSysNameValue("theme", "light", "sysvalue"));
            Assert.Equal("light", db.GetValueByName("theme", "sysvalue", "def"));
            Assert.Equal(new[] { "1" }, db.ExecuteSQL("select count(*) from sysvalue where name='theme'"));
            // A missing name yields the given default.
            Assert.Equal("def", db.GetValueByName("size", "sysvalue", "def"));
            // An unknown table yields 0 rather than an exception.
            Assert.Equal(0, db.SetSysNameValue("theme", "dark", "nothing"));
        }

        [Fact]
        public void Job10_FirstRowHasRowsAndNonQuery()
        {
            SqliteDatabase db = Open("create table t(id integer primary key, v text)");
            Assert.Equal(1, db.ExecuteNonQuery("insert into t(v) values(@v)", Param("@v", "a")));
            Assert.Equal(1, db.ExecuteNonQuery("insert into t(v) values('b')"));
            Assert.Equal(-1, db.ExecuteNonQuery("insert into t(v) values('c')", null));
            // A statement on a missing table returns -1 instead of throwing.
            Assert.Equal(-1, db.ExecuteNonQuery("insert into nothing values(1)"));

            // ExecuteSQL returns the first row's columns as strings in column order.
            Assert.Equal(new[] { "1", "a" }, db.ExecuteSQL("select * from t where v=@v", Param("@v", "a")));
            // No row, or a failed query, gives null.
            Assert.Null(db.ExecuteSQL("select * from t where v=@v", Param("@v", "z")));
            Assert.Equal(new[] { "2", "b" }, db.ExecuteSQL("select * from t where v='b'"));
            Assert.Null(db.ExecuteSQL("select * from nothing"));
            // A trailing default argument replaces the null with a one-element array holding that
            // default.
            Assert.Equal(new[] { "d" }, db.ExecuteSQL("select v from t where v=@v", Param("@v", "z"), "d"));
            Assert.Equal(new[] { "d" }, db.ExecuteSQL("select v from nothing", "d"));

            // ExecuteReadResult gives 1 when rows exist, 0 when none do and -1 on error.
            Assert.Equal(1, db.ExecuteReadResult("select * from t where v=@v", Param("@v", "a")));
            Assert.Equal(0, db.ExecuteReadResult("select * from t where v='z'"));
            Assert.Equal(-1, db.ExecuteReadResult("select * from nothing"));
        }

        [Fact]
        public void Job11_ValueNotTaken()
        {
            SqliteDatabase db = Open("create table t(id integer primary key, code text); insert into t(code) values('x')");
            // isExistValue looks for the value in rows other than the given id. With -1 nothing is
            // excluded. With 1 the only row holding x is excluded, so false. With 2 row 1 still
            // counts, so true.
            Assert.True(db.isExistValue("t", "code", "x", -1));
            Assert.False(db.isExistValue("t", "code", "x", 1));
            Assert.True(db.isExistValue("t", "code", "x", 2));
            Assert.False(db.isExistValue("t", "code", "y", -1));
            Assert.False(db.isExistValue("nothing", "code", "x", -1));
        }

        [Fact]
        public void Job12_EmptyTable()
        {
            SqliteDatabase db = Open("create table t(v); insert into t values(1); insert into t values(2)");
            // ClearTableData returns the 2 removed rows and keeps the table, so the select finds 0
            // rows rather than failing.
            Assert.Equal(2, db.ClearTableData("t"));
            Assert.Equal(0, db.ExecuteReadResult("select * from t"));
#pragma warning disable 618
            // Warning 618 is the obsolete-member warning for DeleteTable. On a missing table it
            // returns -1.
            Assert.Equal(-1, db.DeleteTable("nothing"));
#pragma warning restore 618
        }
    }
}
