using System.Collections.Generic;
namespace quadaDex
{
    /// <summary>
    /// A table name with its fields (List) and its extra parameters (List_param).
    /// </summary>
    public class ryQuickSQL
    {
        public string TableName = "";
        public List<SQLIitem> List = new List<SQLIitem>();
        public List<SQLIitem> List_param = new List<SQLIitem>();
    }
}
