/*
 * Declares what a database provider offers. That covers connecting and rekeying, a parameter list
 * kept on the provider, generated count and paging SQL, reads returned as DataSet, and writes
 * returning a row count.
 */
using System;
using System.Data;
namespace quadaDex
{
    /// <summary>
    /// The provider-neutral surface that SQLiteDataProvider implements. Parameter arrays are
    /// object[] so that each provider can hand over its own parameter type.
    /// </summary>
    public interface IDbInterface
    {
        /// <summary>
        /// The tests pass a path, optionally followed by '|' and a password. They expect 1 on
        /// success and -1 for a folderless name.
        /// </summary>
        int ConnDb(string pathPwd);
        int CloseDb();
        int GetCount(string tableName, string wheresql);
        int ChangePwd(string newPwd);
        void AddParameter(string name, object value);
        void ClearParameter(Object name, Object value);
        object[] GetParameter();
        object[] GetParameter(ryQuickSQL mySQL);
        /// <summary>
        /// The returned SQL relies on the Pabc and Nabc parameters being on the provider when it
        /// runs.
        /// </summary>
        string GetPageSQL(string tableName, string wheresql, string orderSQL);
        string GetPageSQL2(string tableName, string wheresql, string orderSQL);
        string GetPageSQL(string field, string tableName, string wheresql, string orderSQL);
        string GetPageSQL2(string field, string tableName, string wheresql, string orderSQL);
        bool ContainsData(string sql, object[] Parameter);
        DataSet ReadData(string sql, object[] Parameter);
        DataSet ReadData(string sql);
        DataSet ReadData(string tableName, string id);
        int ExecuteNonQuery(string sql, object[] Parameter);
        int CreateDb(ryQuickSQL mySQL);
        int DelById(string tableName, string id);
        void Free();
    }
}
