/*
 * Gives the program a SQLite implementation of IDbInterface by building SQL text and
 * SQLiteParameter arrays and running them on the connection held by an SqliteDatabase instance.
 * ConnDb must run before any query, since every read and write goes through myDb.SQLite_cn. Named
 * parameters can be gathered in a list shared across calls with AddParameter, turned into an array
 * by GetParameter, and emptied by ClearParameter or Free. CreateDb makes a table from a ryQuickSQL
 * field list, or adds any of its fields that the existing table lacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using quadaDex;
using System.Data;
using System.Windows.Forms;
using System.Data.SQLite;
using System.Runtime.CompilerServices;
namespace quadaDex
{
    /// <summary>
    /// Holds one database wrapper and one pending-parameter list per instance, so parameters added
    /// for one query stay in place until they are cleared.
    /// </summary>
    public class SQLiteDataProvider : IDbInterface
    {
        /// <summary>
        /// Owns the connection; it is created in the constructor, and its SQLite_cn is used
        /// directly by ReadData, ExecuteNonQuery and CreateDb.
        /// </summary>
        private SqliteDatabase myDb;
        /// <summary>
        /// Pending name/value pairs that are kept until ClearParameter or Free runs; GetCount reads
        /// them through GetParameter.
        /// </summary>
        private List<SQLIitem> list_param;

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public int ConnDb(string pathPwd)
        {
            // The argument is "path" or "path|password"; for example "x.db|pw" gives path "x.db"
            // and password "pw", and any text after a second '|' is ignored.
            string[] a = pathPwd.Split('|');
            if (a.Length == 1)
            {
                // With no '|' the whole string is the path and the password is empty; in either
                // branch the fixed marker string in the path is replaced by the application
                // startup folder.
                return myDb.ConnDb(pathPwd.Replace("{3D93094F-4F56-4220-B382-E6D0325A23ED}", Application.StartupPath), "");
            }
            return myDb.ConnDb(a[0].Replace("{3D93094F-4F56-4220-B382-E6D0325A23ED}", Application.StartupPath), a[1]);
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public int CloseDb()
        {
            myDb.CloseDb();
            return 1;
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public int GetCount(string tableName, string wheresql)
        {
            string swhere = "";
            if (wheresql != "")
            {
                swhere = " where " + wheresql;
            }
            string sql = "select count(*) from " + tableName + swhere;

            // Uses the shared list_param parameters, so any @names in wheresql must be added with
            // AddParameter first; element 0 of the ExecuteSQL result is converted to the count.
            return Convert.ToInt32((myDb.ExecuteSQL(sql, (SQLiteParameter[])this.GetParameter(),"SQLite"))[0]);
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public int ChangePwd(string newPwd)
        {
            myDb.ChangePwd(newPwd);
            return 1;
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void AddParameter(string name, object value)
        {
            this.list_param.Add(new SQLIitem(name, value));
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void ClearParameter(Object name, Object value)
        {
            // Both arguments are ignored, and every pending parameter is removed.
            this.list_param.Clear();
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public object[] GetParameter()
        {
            SQLiteParameter[] obj = new SQLiteParameter[this.list_param.Count];
            for (int i = 0; i < this.list_param.Count; i++)
            {
                SQLIitem a = this.list_param[i];
                // The name is made to start with exactly one '@' by stripping leading '@'
                // characters first, so "id", "@id" and "@@id" all become "@id".
                obj[i] = new SQLiteParameter("@" + a.Field.TrimStart('@'), a.value);
            }
            return obj;
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public object[] GetParameter(ryQuickSQL mySQL)
        {
            // The result lists the field values first and then the extra parameters; with 3 fields
            // and 2 extras the array has length 5, and slot 3 takes List_param[0].
            SQLiteParameter[] obj = new SQLiteParameter[mySQL.List.Count + mySQL.List_param.Count];
            for (int i = 0; i < mySQL.List.Count; i++)
            {
                SQLIitem a = mySQL.List[i];
                obj[i] = new SQLiteParameter("@" + a.Field.TrimStart('@'), a.value);
            }
            for (int i = mySQL.List.Count; i < mySQL.List.Count + mySQL.List_param.Count; i++)
            {
                SQLIitem a = mySQL.List_param[i - mySQL.List.Count];
                obj[i] = new SQLiteParameter("@" + a.Field.TrimStart('@'), a.value);
            }
            return obj;
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public string GetPageSQL(string tableName, string wheresql, string orderSQL)
        {
            return GetPageSQL("*", tableName, wheresql, orderSQL);
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public string GetPageSQL2(string tableName, string wheresql, string orderSQL)
        {
            return "";
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public string GetPageSQL(string field,string tableName, string wheresql, string orderSQL)
        {
            string swhere = "";
            if (wheresql != "")
            {
                swhere = " where " + wheresql;
            }
            string sorder = "";
            if (orderSQL != "")
            {
                sorder = " order by " + orderSQL;
            }
            // The caller must supply @Pabc and @Nabc, which SQLite's "limit a,b" reads as offset
            // then row count; for example ("*","t","a>@a","id") gives "select * from t where a>@a
            // order by id limit @Pabc,@Nabc".
            return "select " + field + " from " + tableName + swhere + sorder + " limit @Pabc,@Nabc";
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public string GetPageSQL2(string field,string tableName, string wheresql, string orderSQL)
        {
            return "";
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public bool ContainsData(string sql,object[] Parameter)
        {
            DataSet ds = ReadData(sql, Parameter);
            // Returns true only when the first result table has at least one row.
            if (ds != null && ds.Tables.Count > 0)
            {
                if (ds.Tables[0].Rows.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public DataSet ReadData(string sql, object[] Parameter)
        {
            SQLiteCommand cmd = myDb.SQLite_cn.CreateCommand();
            cmd.Parameters.Clear();
            if (Parameter != null)
            {
                cmd.Parameters.AddRange(Parameter);
            }
            cmd.CommandText = sql;
            SQLiteDataAdapter da = new SQLiteDataAdapter(cmd);
            DataSet ds = new DataSet();
            // Fill opens and fills from the shared connection; the adapter and command are
            // disposed afterwards, but the DataSet stays usable because it holds its own copy of
            // the rows.
            da.Fill(ds);
            da.Dispose();
            cmd.Dispose();
            return ds;
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public DataSet ReadData(string sql)
        {
            // The null is typed as object[] so the call binds to the (string, object[]) overload;
            // a bare null would also fit ReadData(string, string) and would not compile as
            // ambiguous.
            object[] noParameters = null;
            return ReadData(sql, noParameters);
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public DataSet ReadData(string tableName,string id)
        {
            return ReadData("select *  from " + tableName + " where id=@id", new object[] { new SQLiteParameter("@id", id) });
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public int ExecuteNonQuery(string sql, object[] Parameter)
        {
            SQLiteCommand cmd = myDb.SQLite_cn.CreateCommand();
            cmd.Parameters.Clear();
            if (Parameter != null)
            {
                cmd.Parameters.AddRange(Parameter);
            }
            cmd.CommandText = sql;
            try
            {
                // Returns the count that ExecuteNonQuery reports, and the finally block disposes
                // the command even when the statement throws.
                return cmd.ExecuteNonQuery();
            }
            finally
            {
                cmd.Dispose();
            }
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public int CreateDb(ryQuickSQL mySQL)
        {
            bool _exists = true;
            SQLiteCommand cmd = myDb.SQLite_cn.CreateCommand();
            cmd.Parameters.Clear();
            // Looks the table name up in sqlite_master, binding the name as a parameter.
            cmd.CommandText = @" select count(*) from sqlite_master where type='table' and name=@name";
            cmd.Parameters.Add(new SQLiteParameter("@name", mySQL.TableName));
            if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
            {
                _exists = false;
            }
            else
            {
                _exists = true;
            }
            cmd.Dispose();

            
            if (_exists)
            {
                //判断添加了哪些字段，然后进行添加
                DataSet ds = ReadData("select * from " + mySQL.TableName + " limit 0,2");

                for (int i = 0; i < mySQL.List.Count; i++)
                {
                    SQLIitem a = mySQL.List[i];
                    if (!ds.Tables[0].Columns.Contains(a.Field))
                    {
                        string zd = "";
                        // The runtime type of each sample value picks the column type: string
                        // gives text, Int32 or Int64 gives integer, Double or Single gives real,
                        // and DateTime gives datetime.
                        if (a.value is string)
                        {
                            zd = " " + a.Field + " text";
                        }
                        else if (a.value is System.Int32 || a.value is System.Int64)
                        {
                            zd = " " + a.Field + " integer";
                        }
                        else if (a.value is System.Double || a.value is System.Single)
                        {
                            zd = " " + a.Field + " real";
                        }
                        else if (a.value is System.DateTime)
                        {
                            zd = " " + a.Field + " datetime";
                        }

                        try
                        {
                            // Any exception from the alter statement is discarded so the loop goes
                            // on to the next field, and the method returns 1 whatever happens
                            // here.
                            ExecuteNonQuery("alter table " + mySQL.TableName + " add column" + zd, null);
                        }
                        catch (System.Exception)
                        {

                        }
                    }
                }

                
                return 1;
            }
            else
            {
                // A new table always gets an autoincrement id column; for example the fields
                // name="x" and age=5 produce "create table T(id integer Primary KEY AUTOINCREMENT
                // NOT NULL,name text default '',age integer default 0)".
                string str = "create table " + mySQL.TableName + "(id integer Primary KEY AUTOINCREMENT NOT NULL";
                for (int i = 0; i < mySQL.List.Count; i++)
                {
                    SQLIitem a = mySQL.List[i];
                    if (a.value is string)
                    {
                        str = str + "," + a.Field + " text default ''";
                    }
                    else if (a.value is System.Int32 || a.value is System.Int64)
                    {
                        str = str + "," + a.Field + " integer default 0";
                    }
                    else if (a.value is System.Double || a.value is System.Single)
                    {
                        str = str + "," + a.Field + " real default 0";
                    }
                    else if (a.value is System.DateTime)
                    {
                        // DateTime columns default to the local time at insert; fields whose
                        // values match none of these types get no column.
                        str = str + "," + a.Field + " datetime default (datetime('now','localtime'))";
                    }
                }

                return this.ExecuteNonQuery(str + ")", null);
            }

        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public int DelById(string tableName, string id)
        {
            return ExecuteNonQuery("delete  from " + tableName + " where id=@id", new object[] { new SQLiteParameter("@id", id) });
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void Free()
        {
            // Clears the pending parameters and closes the connection, so ConnDb must run again
            // before the instance can query.
            this.list_param.Clear();
            myDb.CloseDb();
        }
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public SQLiteDataProvider()
        {
            myDb = new SqliteDatabase();
            list_param = new List<SQLIitem>();
        }
    }
}
