/*
 * Wraps a single SQLite connection, held in SQLite_cn, together with the file path and password in
 * DbPath and DbPassWord. The constructors and SetPathPwd only store the path and password. ConnDb
 * or ConnOrCreateDb must open SQLite_cn before any query helper runs, because every helper builds
 * its command from that connection. Most methods catch exceptions and report failure as a return
 * value: -1, 0, null or a caller-given default. ChangePwd, CreateDb and CreateDbByExample let
 * exceptions reach the caller. Higher-level helpers cover a name/value settings table, fifteen
 * attri tables, clearing a table and checking whether a value is already in use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Data.SQLite;
using System.IO;
namespace quadaDex
{
    /// <summary>
    /// Sqlite数据库相关
    /// </summary>
    public class SqliteDatabase
    {
        /// <summary>
        /// Stays null until a ConnDb overload runs. Each connect closes the previous connection and
        /// puts a new object here, so callers should not keep their own reference to it.
        /// </summary>
        public SQLiteConnection SQLite_cn;//SQLit连接
        public string DbPath;//数据库存储路径
        public string DbPassWord;//数据库密码

        public SqliteDatabase()
        {
            this.DbPath = "";
            this.DbPassWord = "";
        }
        /// <summary>
        /// The finalizer closes any open connection through CloseDb, so a dropped instance does not
        /// leave the file open once it is collected.
        /// </summary>
        ~SqliteDatabase()
        {
            this.CloseDb();
        }
        /// <summary>
        /// 使用 SQLite 文件初始化一个新的 SQLite 数据连接。
        /// </summary>
        /// <param name="DbFilePath"></param>
        /// <param name="PassWord">数据库的密码</param>
        public SqliteDatabase(string DbFilePath,string PassWord)
        {
            this.DbPath = DbFilePath;  
            this.DbPassWord = PassWord;
        }
        /// <summary>
        /// 使用 SQLite 文件初始化一个新指定无密码的 SQLite 数据连接。
        /// </summary>
        /// <param name="DbFilePath"></param>
        public SqliteDatabase(string DbFilePath)
        {
            this.DbPassWord = "";
            this.DbPath = DbFilePath;          
        }
        /// <summary>
        /// 连接数据库
        /// </summary>
        /// <returns>1:成功 -1:失败</returns>
        public int ConnDb()
        {

            // Any exception is turned into -1: directory creation, opening, or the schema read.
            // SQLite_cn may then hold a connection object that is not open.
            try
            {
                string dir= Path.GetDirectoryName(this.DbPath);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }              
                string connStr = string.Format("Data Source={0}", this.DbPath);
                // The old connection is closed before SQLite_cn is replaced, so reconnecting to
                // another path does not leave the previous file open.
                this.CloseDb();
                this.SQLite_cn = new SQLiteConnection(connStr);
                // The password is set while the connection is still closed, before Open, so it is
                // applied when the file is opened.
                this.SQLite_cn.SetPassword( this.DbPassWord);
                this.SQLite_cn.Open();
                // Reading the "Tables" collection makes a wrong password fail here with -1.
                SQLite_cn.GetSchema("Tables");
                // Reaching this line means Open and the schema read did not throw, so 1 is
                // returned without checking State, unlike the two-argument overload.
                return 1;
            }
            catch
            {
                return -1;
            }
           
        }
        /// <summary>
        /// 设置或修改数据库连接信息
        /// </summary>
        /// <param name="Path"></param>
        /// <param name="PassWord"></param>
        /// <returns>1:成功</returns>
        public int SetPathPwd(string Path,string PassWord)
        {
            // Only stores the values. Nothing is reopened, and the new path and password take
            // effect on the next ConnDb or ConnOrCreateDb call.
            this.DbPath = Path;
            this.DbPassWord = PassWord;
            return 1;
        }
        /// <summary>
        /// 连接指定文件目录的数据库
        /// </summary>
        /// <param name="Path"></param>
        /// <param name="PassWord"></param>
        /// <returns>1:成功 0:未打开 -1:失败</returns>
        public int ConnDb(string Path,string PassWord)
        {

            try
            {
                // DbPath is assigned before anything can fail. It therefore keeps the new path
                // even when this call later returns -1.
                this.DbPath = Path;
                string dir = System.IO.Path.GetDirectoryName(this.DbPath);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }                                
                this.DbPassWord = PassWord;
                string connStr = string.Format("Data Source={0}", this.DbPath);
                this.CloseDb();
                this.SQLite_cn = new SQLiteConnection(connStr);
                this.SQLite_cn.SetPassword(this.DbPassWord);
                this.SQLite_cn.Open();
                // The "Tables" collection is read from the file. A file that cannot be read with
                // the given password therefore fails here and returns -1, rather than failing on
                // a later query.
                SQLite_cn.GetSchema("Tables");
                // Gives 1 when the connection reports Open after the schema read, and 0 otherwise.
                return SQLite_cn.State==ConnectionState.Open?1:0;
            }
            catch
            {
                
                return -1;
            }

        }
        /// <summary>
        /// 修改数据库链接密码
        /// </summary>
        /// <param name="newPwd"></param>
        public void ChangePwd(string newPwd)
        {
            // Needs SQLite_cn to be open. Exceptions are not caught here. DbPassWord is not
            // updated, so a later ConnDb that uses the stored password needs SetPathPwd with the
            // new one first.
            SQLite_cn.ChangePassword(newPwd); 
        }
        /// <summary>
        /// 连接指定文件目录的数据库或者如果不存在则创建
        /// </summary>
        /// <returns>1:成功 -1:目录创建失败或连接失败 -2:异常</returns>
        public int ConnOrCreateDb()
        {
            // Uses the DbPath and DbPassWord already stored, through the constructors or
            // SetPathPwd.
            try
            {
                string dir = Path.GetDirectoryName(this.DbPath);
                // A new file is created by CreateDbByExample, which opens the connection and
                // builds the attri tables, and 1 is returned. An existing file is only opened,
                // and the value ConnDb returns is passed on.
                if (!File.Exists(this.DbPath))
                {
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }                  
                    // Checked again after CreateDirectory, so a directory that still does not
                    // exist is reported as -1 before any attempt to open the file.
                    if (!Directory.Exists(dir))
                    {    
                        return -1;
                    }
                    // SQLite_cn is still null or not open here, so CreateDbByExample calls ConnDb,
                    // and opening the connection creates the missing file. An exception from it is
                    // caught below as -2.
                    CreateDbByExample();
                    return 1;
                }
                return this.ConnDb();

            }
            catch
            {
                return -2;
            }
        }
        /// <summary>
        /// 连接指定文件目录的数据库或者如果不存在则创建
        /// </summary>
        /// <param name="PassWord"></param>
        /// <returns>1:成功 -1:目录创建失败或连接失败 -2:异常</returns>
        public int ConnOrCreateDb(string Path,string PassWord)
        {
            try
            {
                
                // Stores the path and password first, then follows the same steps as the
                // parameterless overload, so both fields keep the new values whatever the result.
                this.DbPath = Path;
                this.DbPassWord = PassWord;
                string dir = System.IO.Path.GetDirectoryName(this.DbPath);
                if (!File.Exists(this.DbPath))
                {
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    if (!Directory.Exists(dir))
                    {             
                        return -1;
                    }
                    CreateDbByExample();
                    return 1;
                }
                return this.ConnDb();

            }
            catch
            {
                return -2;
            }
        }
        /// <summary>
        /// 关闭数据库连接
        /// </summary>
        public void CloseDb()
        {
            // The null check allows CloseDb to run before any connection has been made, for
            // example from the finalizer.
            if (SQLite_cn == null)
            {
                return;
            }

            // Errors from Close are swallowed. SQLite_cn is kept rather than set to null, so later
            // code sees a closed connection instead of null.
            try
            {
                if (SQLite_cn.State != ConnectionState.Closed)
                {
                    SQLite_cn.Close();
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// 执行SQl操作
        /// </summary>
        /// <param name="SQLText"></param>
        /// <param name="commandParameters"></param>
        /// <returns>失败：-1 其他：影响的行数</returns>
        public int ExecuteNonQuery(string SQLText, SQLiteParameter[] commandParameters)
        {
            try
            {
                SQLiteCommand command = SQLite_cn.CreateCommand();
                command.Parameters.Clear();
                command.CommandText = SQLText;
                // Each parameter is added in array order. A null array throws inside the try, so
                // the method returns -1 instead of running the SQL.
                if (commandParameters.Length > 0)
                {
                    for (int i = 0; i < commandParameters.Length; i++)
                    {
                        command.Parameters.Add(commandParameters[i]);
                    }
                }
                command.Connection = SQLite_cn;
                // Returns the count of rows the statement changed. Any exception, including a
                // closed or null connection, gives -1 from the catch.
                int  count=command.ExecuteNonQuery();
                command.Dispose();
                return count;
            }
            catch
            {
                return -1;
            }

        }
        /// <summary>
        /// 执行SQL，异常时返回-1，其他返回影影响行数
        /// </summary>
        /// <param name="SQLText">如果为完整语句，请不要在后边加上";",如果有参数，参数用:参数名的形式，例如：update usertable set a=:a,b=:b where id=5，其中a,b为参数名</param>
        /// <returns>失败：-1 其他：影响的行数</returns>
        public int ExecuteNonQuery(string SQLText)
        {
            // Runs the text without parameters, so any placeholders in SQLText are left unbound.
            try
            {
                SQLiteCommand command = SQLite_cn.CreateCommand();
                command.Parameters.Clear();
                command.CommandText = SQLText;
                command.Connection = SQLite_cn;
                int  count=command.ExecuteNonQuery();
                command.Dispose();
                return count;
            }
            catch
            {
                return -1;
            }

          
        }
        /// <summary>
        /// 执行SQL,异常时或非查询类SQL则返回null
        /// </summary>
        /// <param name="SQLText"></param>
        /// <param name="commandParameters"></param>
        /// <returns></returns>
        public String[] ExecuteSQL(string SQLText, SQLiteParameter[] commandParameters)
        {
            try
            {
                SQLiteCommand command = SQLite_cn.CreateCommand();
                command.Parameters.Clear();
                command.CommandText = SQLText;
                if (commandParameters.Length > 0)
                {
                    command.Parameters.AddRange(commandParameters);
                }
                // All ExecuteSQL overloads read at most one row, because the loop breaks after the
                // first row. Each column value is turned into text with ToString. For example,
                // rows (1, "a") and (2, "b") give ["1", "a"].
                SQLiteDataReader reader = command.ExecuteReader();
                string[] line = null;
                while (reader.Read())
                {
                    line = new string[reader.FieldCount];
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        line[i] = reader[i].ToString();
                    }
                    break;
                }
                reader.Close();
                command.Dispose();
                // Null means either that the query returned no row or that an exception was
                // caught. Callers cannot tell the two apart from the return value.
                return line;
            }
            catch
            {
                return null;
            }
            
        }

        /// <summary>
        /// Same as the parameterized ExecuteSQL, except that an empty result or an exception gives
        /// a one-element array holding DefFristValue instead of null.
        /// </summary>
        public String[] ExecuteSQL(string SQLText, SQLiteParameter[] commandParameters,string DefFristValue)
        {
             try
            {
                SQLiteCommand command = SQLite_cn.CreateCommand();
                command.Parameters.Clear();
                command.CommandText = SQLText;
                if (commandParameters.Length > 0)
                {
                    command.Parameters.AddRange(commandParameters);
                }
                SQLiteDataReader reader = command.ExecuteReader();
                string[] line = null;
                while (reader.Read())
                {
                    line = new string[reader.FieldCount];
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        line[i] = reader[i].ToString();
                    }
                    break;
                }
                // With no row read, line is still null and becomes [DefFristValue]. A query that
                // returns a row always gives one element per column.
                if (line == null)
                {
                    line = new string[1];
                    line[0] = DefFristValue;
                }
                reader.Close();
                command.Dispose();
                return line;
            }
            catch
            {
                return new string[]{DefFristValue};
            }
        
        }
        /// <summary>
        /// 执行SQL抽取第一行返回，异常或无结果返回null
        /// </summary>
        /// <param name="SQLText"></param>
        /// <returns></returns>
        public String[] ExecuteSQL(string SQLText)
        {
            try
            {
                SQLiteCommand command = SQLite_cn.CreateCommand();
                command.Parameters.Clear();
                command.CommandText = SQLText;
                // Same reading as the other overloads, but with no parameters. The first row's
                // columns are returned, or null on no row or on error.
                SQLiteDataReader reader = command.ExecuteReader();
                string[] line =null;
                while (reader.Read())
                {
                    line = new string[reader.FieldCount];
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        line[i] = reader[i].ToString();
                    }
                    break;
                }
                reader.Close();
                command.Dispose();
                return line;
            }
            catch
            {
                return null;
            }

          
        }
        /// <summary>
        /// Parameterless form of the default-value overload. No row or an exception gives
        /// [DefFristValue], so the result is never null.
        /// </summary>
        public String[] ExecuteSQL(string SQLText, string DefFristValue)
        {
            try
            {
                SQLiteCommand command = SQLite_cn.CreateCommand();
                command.Parameters.Clear();
                command.CommandText = SQLText;
                SQLiteDataReader reader = command.ExecuteReader();
                string[] line = null;
                while (reader.Read())
                {
                    line = new string[reader.FieldCount];
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        line[i] = reader[i].ToString();
                    }
                    break;
                }
                reader.Close();
                command.Dispose();
                if (line == null)
                {
                    line = new string[1];
                    line[0] = DefFristValue;
                }
                return line;
            }
            catch
            {
                return new string[]{DefFristValue};
            }
          
        }
        /// <summary>
        /// 执行sql返回结果是否有行
        /// </summary>
        /// <param name="SQLText"></param>
        /// <param name="commandParameters"></param>
        /// <returns>失败：-1 有结果：1 无结果：0</returns>
        public int ExecuteReadResult(string SQLText, SQLiteParameter[] commandParameters)
        {
            try
            {
                SQLiteCommand command = SQLite_cn.CreateCommand();
                command.Parameters.Clear();
                command.CommandText = SQLText;
                if (commandParameters.Length > 0)
                {
                    command.Parameters.AddRange(commandParameters);
                }
                // Only checks whether a first row exists, and never reads its values. Returns 1
                // for at least one row, 0 for none, and -1 if the command throws.
                SQLiteDataReader reader = command.ExecuteReader();
                int flag = 0;
                while (reader.Read())
                {
                    flag = 1;
                    break;
                }
                reader.Close();
                command.Dispose();
                return flag;
            }
            catch
            {
                return -1;
            }
        }
        /// <summary>
        /// 执行SQL语句检查是否有结果出现抛出异常返回-1有结果返回1无结果返回0
        /// </summary>
        /// <param name="SQLText"></param>
        /// <returns></returns>
        public int ExecuteReadResult(string SQLText)
        {
            // Same check as the parameterized overload, with no parameters bound.
            try
            {
                SQLiteCommand command = SQLite_cn.CreateCommand();
                command.Parameters.Clear();
                command.CommandText = SQLText;
                SQLiteDataReader reader = command.ExecuteReader();
                int flag = 0;
                while (reader.Read())
                {
                    flag = 1;
                    break;
                }
                reader.Close();
                command.Dispose();
                return flag;
            }
            catch
            {
                return -1;
            }
        }
        /// <summary>
        /// 创建数据库，指定SQL脚本
        /// </summary>
        /// <param name="SQLText"></param>
        public void CreateDb(string SQLText)
        {
            // Opens the connection through ConnDb when none exists or it is not open. The script
            // runs with no try/catch, so SQL errors reach the caller.
            if (this.SQLite_cn == null)
            {
                this.ConnDb();
            }            
            if (this.SQLite_cn.State != ConnectionState.Open)
            {
                this.ConnDb();
            }                   
            SQLiteCommand command = SQLite_cn.CreateCommand();
            command.CommandText = SQLText;
            command.ExecuteNonQuery();
            command.Dispose();

        }
        /// <summary>
        /// 创建示例数据表（attri1至attri15），表已存在则跳过
        /// </summary>
        public void CreateDbByExample()
        {
            // The connection is opened in the same way as in CreateDb. ConnOrCreateDb relies on
            // this to open a file that does not exist yet.
            if (this.SQLite_cn == null)
            {
                this.ConnDb();
            }
            if (this.SQLite_cn.State != ConnectionState.Open)
            {
                this.ConnDb();
            }
            SQLiteCommand command = SQLite_cn.CreateCommand();

            //数据表生成
            string SQLText = " (\"id\" integer PRIMARY KEY autoincrement, \"item\" ,\"other\", uidcard VARCHAR(32) DEFAULT (null))";
            // i runs from 1 to 15. Each table gets an autoincrement id, untyped item and other
            // columns, and a uidcard VARCHAR(32) column. CREATE TABLE IF NOT EXISTS makes repeated
            // calls leave existing tables and data as they are.
            for (int i = 1; i < 16; i++)
            {

                command.CommandText = "CREATE TABLE IF NOT EXISTS \"attri" + i.ToString() + "\"" + SQLText;
                command.ExecuteNonQuery();

            }
            command.Dispose();
        }
        /// <summary>
        /// 把key,value数据插入sysvalue表里，如果key存在则修改value，这样就可以实现系统性期自定义配置
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Value"></param>
        /// <param name="TableName"></param>
        /// <returns></returns>
        public int SetSysNameValue(string Name, string Value, string TableName)
        {
            // Upsert in two steps. An UPDATE on name runs first, and an INSERT follows only when
            // it changed no row. The table must have name, value, savetime and createtime columns.
            // TableName is put into the SQL text directly, and only the values are bound.
            try
            {
                int result = 0;
                SQLiteCommand command = SQLite_cn.CreateCommand();
                command.Parameters.Clear();
                command.CommandText = "update " + TableName + " set value=@value,savetime=@savetime where name=@name";
                command.Parameters.Add("@name", System.Data.DbType.String);
                command.Parameters["@name"].Value = Name;
                command.Parameters.Add("@value", System.Data.DbType.String);
                command.Parameters["@value"].Value = Value;
                command.Parameters.Add("@savetime", System.Data.DbType.DateTime);
                command.Parameters["@savetime"].Value = DateTime.Now;
                command.Connection= SQLite_cn;
                // If several rows share the name, all of them are updated. Result is then above
                // zero and no insert happens.
                result = command.ExecuteNonQuery();
                // The parameters are cleared so the same three names can be added again for the
                // INSERT.
                command.Parameters.Clear();
                if (result == 0)
                {
                    // A new row records the current time in createtime, while updates record it in
                    // savetime. A first call for a name inserts one row, and later calls update
                    // it.
                    command.CommandText = "insert into " + TableName + " (name,value,createtime) values(@name,@value,@savetime)";
                    command.Parameters.Add("@name", System.Data.DbType.String);
                    command.Parameters["@name"].Value = Name;
                    command.Parameters.Add("@value", System.Data.DbType.String);
                    command.Parameters["@value"].Value = Value;
                    command.Parameters.Add("@savetime", System.Data.DbType.DateTime);
                    command.Parameters["@savetime"].Value = DateTime.Now;
                    command.Connection = this.SQLite_cn;
                    command.ExecuteNonQuery();
                }
                command.Dispose();
                // Returns 1 whether the row was updated or inserted, and 0 on any exception.
                return 1;
            }
            catch
            {
                return 0;
            }
           
        }
        /// <summary>
        /// 获取系统变量
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="TableName"></param>
        /// <returns></returns>
        public string GetValueByName(string Name, string TableName,string defValue)
        {
            // Returns the value column of the first row whose name matches. If no row matches or
            // anything throws, defValue is returned.
            try
            {
                string result = defValue;
                SQLiteCommand command = SQLite_cn.CreateCommand();
                command.Parameters.Clear();
                command.CommandText = "select * from " + TableName + " Where name=@name";
                command.Parameters.Add("@name", System.Data.DbType.String);
                command.Parameters["@name"].Value = Name;
                command.Connection = SQLite_cn;
                SQLiteDataReader dr = command.ExecuteReader();
                while (dr.Read())
                {
                    result = dr["value"].ToString();
                    break;
                }
                dr.Close();
                command.Dispose();
                return result;
            }
            catch
            {
                return defValue;
            }
           
        }
        /// <summary>
        /// Passes an empty default to the three-argument overload.
        /// </summary>
        public string GetValueByName(string Name, string TableName)
        {
            return this.GetValueByName(Name, TableName, "");
        }
        /// <summary>
        /// （已丢弃）指定表名清空表
        /// </summary>
        /// <param name="TableName"></param>
        /// <returns></returns>
        [Obsolete("不建议使用，请使用ClearTableData属性")]
        public int DeleteTable(string TableName)
        {
            // Forwards to ClearTableData and returns the same row count or -1.
            return this.ClearTableData(TableName);
        }
        /// <summary>
        /// 清空表中数据
        /// </summary>
        /// <param name="TableName"></param>
        /// <returns></returns>
        public int ClearTableData(string TableName)
        {
            // Deletes every row but keeps the table. Returns the number of rows deleted, or -1 on
            // error.
            try
            {
                SQLiteCommand command = SQLite_cn.CreateCommand();
                command.Parameters.Clear();
                command.CommandText = "delete from " + TableName;
                command.Connection = SQLite_cn;
                int result = command.ExecuteNonQuery();
                command.Dispose();
                return result;
            }
            catch
            {
                return -1;
            }
            
        }

        /// <summary>
        /// 判断是否存在值，curid是当前编辑的字段的id，id为负数代表是添加
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="valueField"></param>
        /// <param name="value"></param>
        /// <param name="curId"></param>
        /// <returns></returns>
        public bool isExistValue(string TableName,string valueField,string value,int curId)
        {
            // The value is compared with LIKE, so % and _ in it act as wildcards, and ASCII
            // letters match regardless of case under SQLite's default LIKE. Any exception gives
            // false.
            try
            {
                SQLiteCommand command = SQLite_cn.CreateCommand();
                command.Parameters.Clear();
                command.CommandText = "select * from "+TableName+" where "+valueField+" like @value";
                command.Parameters.Add("@value", System.Data.DbType.String);
                command.Parameters["@value"].Value = value;
                SQLiteDataReader reader = command.ExecuteReader();
                bool Result = false;
                // With curId below zero, any match means the value exists. Otherwise the row with
                // that id is passed over, and the value counts as taken when another row matches.
                while (reader.Read())
                {
                    if (curId < 0)
                    {
                        Result = true;
                        break;
                    }
                    // Example with curId 5: if matching rows have ids 5 and 7, the result is true.
                    // If only id 5 matches, it stays false.
                    if (reader["id"].ToString() == curId.ToString())
                    {
                        Result = false;
                    }
                    else
                    {
                        Result = true;
                        break;
                    }
                }
                reader.Close();
                command.Dispose();
                return Result;
                
            }
            catch
            {
                return false;
            }
          

        }
    }
  

}
