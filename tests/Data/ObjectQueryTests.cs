/*
 * Runs ObjectQuery<Person> against a live database and checks what comes back. Each test inserts
 * rows, then checks inserts, filtered and ordered selects, paging, aggregates, updates and deletes
 * by the rows, counts and values they return. Lambdas over Person properties become SQL through
 * the DBContext, and the statements use T-SQL forms such as WITH(NOLOCK) and @p parameters. The
 * table itself is rebuilt with a MySqlCommand before every test, so Ids restart at 1 and tests can
 * name rows by Id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySqlConnector;
using SqlServerStandIn;
using VelveTia.Data;
using VelveTia.Data.MSSql;
using Xunit;

namespace VelveTia.Tests.Data
{
    /// <summary>
    /// xUnit makes a new instance for every test, so the constructor below resets the Person table
    /// before each one and no test sees another's rows.
    /// </summary>
    public class ObjectQueryTests
    {
        /// <summary>
        /// The MySqlConnection used for setup and the DBContext both use this string, so the table
        /// the constructor rebuilds is the one the queries read and write.
        /// </summary>
        private const string ConnectionString = "Server=127.0.0.1;Port=3306;User ID=velvetia;Password=velvetia;Database=velvetia";
        private readonly DBContext db = new DBContext(new SqlServerStandInConnection(ConnectionString));

        public ObjectQueryTests()
        {
            using (MySqlConnection connection = new MySqlConnection(ConnectionString))
            {
                connection.Open();
                // Dropping and recreating the table restarts AUTO_INCREMENT, which is why the
                // first insert in a test gets Id 1 and the second gets Id 2.
                new MySqlCommand("DROP TABLE IF EXISTS Person; CREATE TABLE Person (Id INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(50), Age INT, Active TINYINT(1), Friends INT)", connection).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts all four data columns through ObjectQuery and turns the identity value it
        /// returns into an int. Rows default to active with zero friends.
        /// </summary>
        private int Add(string name, int age, bool active = true, int friends = 0)
        {
            return Convert.ToInt32(new ObjectQuery<Person>(db, new Person { Name = name, Age = age, Active = active, Friends = friends })
                .AddInsert(p => p.Name, p => p.Age, p => p.Active, p => p.Friends).InsertWithIdentity());
        }

        [Fact]
        public void InsertStoresRowsAndInsertWithIdentityGivesTheNewId()
        {
            // Insert() gives 1 for this single row. The apostrophe in the name must come back
            // unchanged when the row is read at the end of the test.
            Assert.Equal(1, new ObjectQuery<Person>(db, new Person { Name = "O'Neil", Age = 41 }).AddInsert(p => p.Name, p => p.Age).Insert());
            // Add uses InsertWithIdentity, so it returns the new row's Id, 2, rather than a row
            // count.
            Assert.Equal(2, Add("Bo", 7));

            // Select() without a list returns one Person, here the row found by its Id of 1.
            Person stored = new ObjectQuery<Person>(db).Where(p => p.Id == 1).Select();
            Assert.Equal("O'Neil", stored.Name);
            Assert.Equal(41, stored.Age);
        }

        [Fact]
        public void WhereOrderAndPagingSelectTheMatchingRowsInOrder()
        {
            // Rows used below: Ann 30, Bo 20 inactive, Cy 40, Di 50 with 50 friends, Ed 60. All
            // except Bo are active.
            Add("Ann", 30); Add("Bo", 20, false); Add("Cy", 40); Add("Di", 50, true, 50); Add("Ed", 60);
            // A captured local, so the Where lambda must read its value (25) at run time rather
            // than a constant.
            int min = 25;

            // Age >= 25 and active keeps Ann, Cy, Di and Ed. Descending age orders them Ed 60, Di
            // 50, Cy 40, Ann 30.
            List<Person> adults = new ObjectQuery<Person>(db).Where(p => p.Age >= min).And(p => p.Active == true).OrderByDescending(p => p.Age).SelectList();
            Assert.Equal(new[] { "Ed", "Di", "Cy", "Ann" }, adults.Select(p => p.Name));
            // Bo matches because he is inactive, and Di matches because her Age equals her Friends
            // (50 = 50), a column-to-column test. Ordering by name gives Bo, Di.
            Assert.Equal(new[] { "Bo", "Di" }, new ObjectQuery<Person>(db).Where(p => p.Active == false).Or(p => p.Age == p.Friends).OrderBy(p => p.Name).SelectList().Select(p => p.Name));
            // Ages ascending are Bo, Ann, Cy, Di, Ed. Skip(2).Take(2) keeps the third and fourth,
            // Cy and Di.
            Assert.Equal(new[] { "Cy", "Di" }, new ObjectQuery<Person>(db).OrderBy(p => p.Age).Skip(2).Take(2).SelectList().Select(p => p.Name));
            Assert.Equal("Ann", new ObjectQuery<Person>(db).OrderBy(p => p.Name).Take(1).Select().Name);
            // With no matching row, Select() returns null instead of throwing.
            Assert.Null(new ObjectQuery<Person>(db).Where(p => p.Name == "nobody").Select());

            // Age < 35 matches Bo 20 and Ann 30. The table carries only the Name column asked for.
            DataTable table = new ObjectQuery<Person>(db).Where(p => p.Age < 35).OrderBy(p => p.Age).SelectDataTable(p => p.Name);
            Assert.Equal(new object[] { "Bo", "Ann" }, table.Rows.Cast<DataRow>().Select(r => r["Name"]));
            // With no filter, the DataSet's first table holds all five rows.
            Assert.Equal(5, new ObjectQuery<Person>(db).SelectDataSet().Tables[0].Rows.Count);
        }

        [Fact]
        public void CountSumMaxAndMin()
        {
            // Ages 30, 20 and 40 give a sum of 90, a max of 40 and a min of 20. Only Ann and Cy
            // are over 25.
            Add("Ann", 30); Add("Bo", 20, false); Add("Cy", 40);

            Assert.Equal(2, new ObjectQuery<Person>(db).Where(p => p.Age > 25).Count());
            // Convert.ToInt32 makes these checks independent of the numeric type each aggregate is
            // returned as.
            Assert.Equal(90, Convert.ToInt32(new ObjectQuery<Person>(db).SelectSum(p => p.Age)));
            Assert.Equal(40, Convert.ToInt32(new ObjectQuery<Person>(db).SelectMax(p => p.Age)));
            Assert.Equal(20, Convert.ToInt32(new ObjectQuery<Person>(db).SelectMin(p => p.Age)));

            // Built directly with the MSSql builder and run through db.SelectDataTable. The HAVING
            // value is passed as the parameter @p0, not written into the text.
            ISqlBuilder<Person> grouped = VelveTia.Data.MSSql.SqlBuilder<Person>.From("Person")
                .Select("Active, SUM(Age) AS Total").GroupBy("Active").Having<int>("SUM(Age)", MatchType.GreaterThan, 25);
            Assert.EndsWith("GROUP BY Active HAVING SUM(Age) > @p0", grouped.GetSql());
            // Active rows sum to 30 + 40 = 70 and pass HAVING > 25. Bo's inactive group sums to 20
            // and is dropped, leaving one row.
            Assert.Equal(new[] { "True:70" }, db.SelectDataTable(grouped).Rows.Cast<DataRow>().Select(r => r["Active"] + ":" + r["Total"]));
        }

        [Fact]
        public void UpdateAndDeleteTouchOnlyTheMatchingRows()
        {
            Add("Ann", 30); Add("Bo", 20); Add("Cy", 40);

            // Set names the only columns written, Age and Name, taken from the given Person.
            // Active and Friends on that object are not applied. One row matches Name = "Ann".
            Assert.Equal(1, new ObjectQuery<Person>(db, new Person { Age = 31, Name = "Anne" }).Set(p => p.Age, p => p.Name).Where(p => p.Name == "Ann").Update());
            // Only Bo is under 25, so exactly one row is deleted.
            Assert.Equal(1, new ObjectQuery<Person>(db).Where(p => p.Age < 25).Delete());

            // Ordered by Id, Ann (Id 1) now reads Anne:31, Bo (Id 2) is gone, and Cy (Id 3) is
            // untouched.
            Assert.Equal(new[] { "Anne:31", "Cy:40" }, new ObjectQuery<Person>(db).OrderBy(p => p.Id).SelectList().Select(p => p.Name + ":" + p.Age));
        }

        [Fact]
        public void GetSqlAndGetCommandShowTheStatementWithoutRunningIt()
        {
            Add("Ann", 30);
            ObjectQuery<Person> pending = new ObjectQuery<Person>(db);
            // Where's return value is dropped here. The filter still appears below, so Where
            // changes the query it is called on.
            pending.Where(p => p.Name == "Ann");

            // GetSql gives the text with the value as @p0 and does not run it.
            Assert.Equal("SELECT * FROM Person AS t0 WITH(NOLOCK) WHERE t0.[Name] = @p0", pending.GetSql());
            Assert.Equal("Ann", pending.GetCommand().Parameters[0].Value);
            // A fresh query with no filter still finds the single row inserted at the start.
            Assert.Equal(30, new ObjectQuery<Person>(db).Select().Age);
        }
    }
}
