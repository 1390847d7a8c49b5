namespace quadaDex
{
    /// <summary>
    /// A field name with its value: a column with its sample value, or a parameter to bind.
    /// </summary>
    public class SQLIitem
    {
        public string Field;
        public object value;

        public SQLIitem(string Field, object value)
        {
            this.Field = Field;
            this.value = value;
        }
    }
}
