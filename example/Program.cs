/*
 * Opens an SQLite database through the provider-neutral IDbInterface and builds a people table
 * from a field list. It empties that table, inserts five rows with bound parameters, then prints a
 * filtered count and one page of rows. The provider holds parameters added with AddParameter until
 * ClearParameter, so the count's binding is cleared before the paging parameters are added.
 */
using System;
using System.Data;
using quadaDex;
namespace Example
{
    class Program
    {
        static void Main()
        {
            IDbInterface db = new SQLiteDataProvider();
            // The token stands for the startup folder, where the database file is made.
            if (db.ConnDb("{3D93094F-4F56-4220-B382-E6D0325A23ED}/example.db") != 1)
            {
                // ConnDb reports success as 1. Any other result ends the run with exit code 1
                // before any table is touched.
                Console.WriteLine("cannot open example.db");
                Environment.ExitCode = 1;
                return;
            }
            // These values only describe the columns for CreateDb. No row is written from them.
            ryQuickSQL people = new ryQuickSQL();
            people.TableName = "people";
            people.List.Add(new SQLIitem("name", ""));
            people.List.Add(new SQLIitem("age", 0));
            db.CreateDb(people);
            // Removes rows left by earlier runs, so the count and page below see only the five
            // rows inserted here.
            db.ExecuteNonQuery("delete from people", null);

            string[] names = { "Ann", "Bob", "Cid", "Dee", "Eve" };
            for (int i = 0; i < names.Length; i++)
            {
                ryQuickSQL row = new ryQuickSQL();
                row.List.Add(new SQLIitem("name", names[i]));
                row.List.Add(new SQLIitem("age", 20 + i));
                // GetParameter(row) turns each field of the row into a parameter for the @name and
                // @age placeholders.
                db.ExecuteNonQuery("insert into people (name,age) values(@name,@age)", db.GetParameter(row));
            }

            db.AddParameter("age", 21);
            // The ages are 20 to 24 and @age is 21, so four rows match and this prints 4.
            Console.WriteLine("people aged 21 or more: " + db.GetCount("people", "age>=@age"));
            db.ClearParameter(null, null);

            // Page 2, with 2 rows a page: skip 2, take 2.
            db.AddParameter("Pabc", 2);
            db.AddParameter("Nabc", 2);
            // Ordered by id, the second pair of rows is the third and fourth inserted: Cid and
            // Dee.
            DataSet page = db.ReadData(db.GetPageSQL("people", "", "id"), db.GetParameter());
            foreach (DataRow r in page.Tables[0].Rows)
            {
                Console.WriteLine(r["id"] + " " + r["name"] + " " + r["age"]);
            }
            db.Free();
        }
    }
}
