/*
 * Checks the SQL text and parameters produced by the MySql and MSSql SqlBuilder classes, without
 * running anything. It covers the typed lambda forms and the string-column forms, joins, grouping,
 * paging, and the cases where a builder throws. MySql output is a PREPARE/EXECUTE USING/DEALLOCATE
 * script with each value inlined in a SET statement. MSSql output is T-SQL on a DbCommand whose
 * values travel as @pN parameters, numbered in the order the builder met them.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using VelveTia.Data;
using Xunit;
using MySqlBuilder = VelveTia.Data.MySql.SqlBuilder;
using MsSqlBuilder = VelveTia.Data.MSSql.SqlBuilder;

namespace VelveTia.Tests.Data
{
    /// <summary>
    /// Entity used by both test classes. Its property names match the columns of the Person table
    /// that ObjectQueryTests creates.
    /// </summary>
    public class Person
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Age { get; set; }
        public bool Active { get; set; }
        public int Friends { get; set; }
    }

    public class SqlBuilderTests
    {
        /// <summary>
        /// The MySql builder separates its clauses with Environment.NewLine, so expected strings
        /// are assembled with it.
        /// </summary>
        private static readonly string NL = Environment.NewLine;

        /// <summary>
        /// Formats every parameter as name=value:TypeName joined by spaces, so a check covers both
        /// the value and the CLR type it was stored as.
        /// </summary>
        private static string Parameters(DbCommand command)
        {
            return string.Join(" ", command.Parameters.Cast<DbParameter>().Select(p => p.ParameterName + "=" + p.Value + ":" + p.Value.GetType().Name));
        }

        [Fact]
        public void MySqlSelectMakesPrepareExecuteText()
        {
            int min = 18;
            // In the MySql form, Where/And parameters are ?p0, ?p1 and join parameters are
            // ?p_t1_N. In On, the left column belongs to t0 and the right one to the join table
            // t1. The column-to-column Or adds no parameter.
            string sql = VelveTia.Data.MySql.SqlBuilder<Person>.From("Person")
                .Where(p => p.Age >= min).And(p => p.Name == "O'Neil").Or(p => p.Id == p.Friends)
                .LeftJoin(new JoinTable("Role").On("RoleId", MatchType.Equal, "Id").And<string>("Kind", MatchType.Equal, "admin"))
                .OrderBy(p => p.Name).Take(5).Select(p => p.Id, p => p.Name).GetSql();

            // The join's SET comes first and USING lists the names in the same order as the SETs.
            // The string value is quoted with its apostrophe doubled ('O''Neil'), and Take(5)
            // becomes LIMIT 5.
            Assert.Equal("PREPARE prod FROM \"" + NL
                + "SELECT t0.[Id], t0.[Name] FROM Person AS t0 " + NL
                + "LEFT JOIN Role AS t1 ON t0.[RoleId] = t1.Id AND t1.[Kind] = ?p_t1_0 " + NL
                + "WHERE t0.[Age] >= ?p0 AND t0.[Name] = ?p1 OR t0.[Id] = t0.[Friends] " + NL
                + "ORDER BY Name ASC   LIMIT 5 \";" + NL
                + "SET ?p_t1_0 = 'admin'; SET ?p0 = 18; SET ?p1 = 'O''Neil'; " + NL
                + "EXECUTE prod USING ?p_t1_0, ?p0, ?p1" + NL
                + "DEALLOCATE PREPARE prod;", sql);
        }

        [Fact]
        public void MySqlUpdateDeleteInsertAndAggregates()
        {
            // Set with a column, an operator and a value builds Age = Age + ?p_set0. In gives each
            // value its own ?p_IN_0_N parameter, here two for 3 and 4.
            Assert.Contains("UPDATE Person " + NL + "SET Age = Age + ?p_set0, Active = ?p_set1" + NL + "WHERE Id IN (?p_IN_0_0, ?p_IN_0_1) \";" + NL
                + "SET ?p_set0 = 1; SET ?p_set1 = 1; SET ?p_IN_0_0 = 3; SET ?p_IN_0_1 = 4; ",
                MySqlBuilder.From("Person").Update().Set<int>("Age", "Age", "+", 1).Set<bool>("Active", true).Where<int>("Id", MatchType.In, 3, 4).GetSql());
            // This overload also takes a SqlDbType and size. In MySql output the Delete WHERE
            // column is bracketed while the Update's SET columns above are not.
            Assert.Contains("DELETE FROM Person " + NL + "WHERE [Name] LIKE ?p0 ",
                MySqlBuilder.From("Person").Delete().Where<string>("Name", SqlDbType.NVarChar, 20, MatchType.Like, "a%").GetSql());
            // Insert values get ?p_insert_N names, and WithIdentity appends a SELECT @@IDENTITY
            // after the prepared statement.
            Assert.Contains("INSERT Person (Name, Age)" + NL + " VALUES(?p_insert_0, ?p_insert_1)\";" + NL + " SELECT @@IDENTITY AS [IDENTITY]; " + NL
                + "SET ?p_insert_0 = 'Ann';SET ?p_insert_1 = 30;",
                MySqlBuilder.From("Person").Insert().AddInsert<string>("Name", "Ann").AddInsert<int>("Age", 30).WithIdentity().GetSql());
            // HAVING values get their own ?p_havingN names. Skip(10).Take(5) becomes LIMIT 10, 5,
            // which is offset then count.
            Assert.Contains("SELECT COUNT(1) FROM Person AS t0 " + NL + "GROUP BY Age " + NL + "HAVING COUNT(1) > ?p_having0 AND [Age] < ?p_having1 " + NL
                + "ORDER BY Age ASC   LIMIT 10, 5 \";" + NL + "SET ?p_having0 = 1; SET ?p_having1 = 60; " + NL + "EXECUTE prod USING ?p_having0, ?p_having1",
                MySqlBuilder.From("Person").SelectCount().GroupBy("Age").Having<int>("COUNT(1)", MatchType.GreaterThan, 1).And<int>("Age", MatchType.LessThan, 60)
                    .OrderBy("Age").Skip(10).Take(5).GetSql());
            // An In with no values becomes WHERE 1 = 0, which matches no row, rather than an empty
            // IN list.
            Assert.Contains("DELETE FROM Person " + NL + "WHERE 1 = 0 \";", MySqlBuilder.From("Person").Delete().Where<int>("Id", MatchType.In, new int[0]).GetSql());
            Assert.Contains("SELECT SUM(Age) FROM", MySqlBuilder.From("Person").SelectSum("Age").GetSql());
            Assert.Contains("SELECT MAX(Age) FROM", VelveTia.Data.MySql.SqlBuilder<Person>.From("Person").SelectMax(p => p.Age).GetSql());
            Assert.Contains("SELECT MIN(Age) FROM", MySqlBuilder.From("Person").SelectMin("Age").GetSql());
            // The lambda-column overload of Where with In writes the column as t0.Age without
            // brackets.
            Assert.Contains("WHERE t0.Age IN (?p_IN_0_0, ?p_IN_0_1) \";" + NL + "SET ?p_IN_0_0 = 3; SET ?p_IN_0_1 = 4; ",
                VelveTia.Data.MySql.SqlBuilder<Person>.From("Person").Where(p => p.Age, MatchType.In, 3, 4).GetSql());
        }

        [Fact]
        public void BuilderRulesThrow()
        {
            // A builder takes one Where. A second Where throws SqlBuilderException.
            Assert.Throws<SqlBuilderException>(() => MySqlBuilder.From("Person").Where<int>("Id", MatchType.Equal, 1).Where<int>("Id", MatchType.Equal, 2));
            // And, and in the next line Or, need a Where before them and throw SqlBuilderException
            // without one.
            Assert.Throws<SqlBuilderException>(() => MsSqlBuilder.From("Person").And<int>("Id", MatchType.Equal, 1));
            Assert.Throws<SqlBuilderException>(() => MsSqlBuilder.From("Person").Or("Id", "Age", MatchType.Equal));
            // A value of plain object type is rejected in Where with ApplicationException and in
            // Set with SqlBuilderException.
            Assert.Throws<ApplicationException>(() => MySqlBuilder.From("Person").Where<object>("Id", MatchType.Equal, new object()));
            Assert.Throws<SqlBuilderException>(() => MsSqlBuilder.From("Person").Update().Set<object>("Id", new object()));
            // Equal given two values throws ApplicationException.
            Assert.Throws<ApplicationException>(() => MsSqlBuilder.From("Person").Where<int>("Id", SqlDbType.Int, 0, MatchType.Equal, 1, 2));
        }

        [Fact]
        public void MsSqlSelectMakesTSqlWithParameters()
        {
            int min = 18;
            DbCommand command = VelveTia.Data.MSSql.SqlBuilder<Person>.From("Person")
                .Where(p => p.Age >= min).And(p => p.Name == "O'Neil").Or(p => p.Id == p.Friends)
                .OrderBy(p => p.Name).Skip(10).Take(5).Select(p => p.Id, p => p.Name).GetSqlCommand();

            // The MSSql form pages with OFFSET 10 ROWS FETCH NEXT 5 ROWS ONLY. Values go unquoted
            // into parameters, so O'Neil keeps its single apostrophe and 18 stays an Int32.
            Assert.Equal("SELECT t0.[Id], t0.[Name] FROM Person AS t0 WITH(NOLOCK) WHERE t0.[Age] >= @p0 AND t0.[Name] = @p1 OR t0.[Id] = t0.[Friends]"
                + " ORDER BY Name ASC OFFSET 10 ROWS FETCH NEXT 5 ROWS ONLY", command.CommandText);
            Assert.Equal("@p0=18:Int32 @p1=O'Neil:String", Parameters(command));
            // Take without Skip becomes TOP 3, and RemoveWithNoLock drops the WITH(NOLOCK) hint.
            Assert.Equal("SELECT TOP 3 * FROM Person AS t0", MsSqlBuilder.From("Person").Take(3).RemoveWithNoLock().GetSql());
            // T-SQL allows OFFSET only after ORDER BY, so Skip with no OrderBy adds ORDER BY
            // (SELECT NULL).
            Assert.Equal("SELECT * FROM Person AS t0 WITH(NOLOCK) ORDER BY (SELECT NULL) OFFSET 4 ROWS", MsSqlBuilder.From("Person").Skip(4).GetSql());
            // Unlike the MySql form, HAVING values here share the @pN numbering with all other
            // parameters.
            Assert.Equal("SELECT COUNT(1) FROM Person AS t0 WITH(NOLOCK) GROUP BY Age HAVING [Age] > @p0 AND [Age] < @p1",
                MsSqlBuilder.From("Person").SelectCount().GroupBy("Age").Having<int>("Age", MatchType.GreaterThan, 3).And<int>("Age", MatchType.LessThan, 9).GetSql());
        }

        [Fact]
        public void MsSqlUpdateDeleteInsertTakeParameters()
        {
            // One command numbers across clauses: the two Set values take @p0 and @p1, and the two
            // In values take @p2 and @p3.
            DbCommand update = MsSqlBuilder.From("Person").Update().Set<int>("Age", "Age", "+", 1).Set<bool>("Active", true).Where<int>("Id", MatchType.In, 3, 4).GetSqlCommand();
            DbCommand delete = MsSqlBuilder.From("Person").Delete().Where<string>("Name", SqlDbType.NVarChar, 20, MatchType.NotEqual, "x").GetSqlCommand();
            DbCommand insert = MsSqlBuilder.From("Person").Insert().AddInsert<string>("Name", "王").AddInsert<DateTime>("Born", new DateTime(2000, 1, 2)).WithIdentity().GetSqlCommand();

            Assert.Equal("UPDATE Person SET [Age] = [Age] + @p0, [Active] = @p1 WHERE [Id] IN (@p2, @p3)", update.CommandText);
            Assert.Equal("@p0=1:Int32 @p1=True:Boolean @p2=3:Int32 @p3=4:Int32", Parameters(update));
            Assert.Equal("DELETE FROM Person WHERE [Name] <> @p0", delete.CommandText);
            // The MSSql builder creates SqlParameter objects, and the SqlDbType/size overload sets
            // NVarChar and Size 20 on them.
            Assert.Equal(SqlDbType.NVarChar, ((System.Data.SqlClient.SqlParameter)delete.Parameters[0]).SqlDbType);
            Assert.Equal(20, delete.Parameters[0].Size);
            // MSSql INSERT brackets its columns and adds SELECT @@IDENTITY as a second statement
            // after a semicolon.
            Assert.Equal("INSERT Person ([Name], [Born]) VALUES (@p0, @p1); SELECT @@IDENTITY AS [IDENTITY]", insert.CommandText);
            // Non-ASCII text and a DateTime pass into the parameters unchanged.
            Assert.Equal("王", insert.Parameters[0].Value);
            Assert.Equal(new DateTime(2000, 1, 2), insert.Parameters[1].Value);
        }

        [Fact]
        public void JoinTablesBringTheirOnPairsAndFilters()
        {
            // Joins get aliases t1, t2 in the order they are added. A second On is joined with
            // AND. Or and And with one column refer to the join table's own columns, as t1.[Level]
            // and t2.[Name] <> t2.[Title] show.
            DbCommand command = MsSqlBuilder.From("Person")
                .InnerJoin(new JoinTable("Role").On("RoleId", MatchType.Equal, "Id").On("Age", MatchType.GreaterThan, "MinAge").Or<int>("Level", MatchType.In, 1, 2))
                .RightJoin(new JoinTable("Team").On("TeamId", MatchType.Equal, "Id").And("Name", "Title", MatchType.NotEqual))
                .Where<bool>("Active", MatchType.Equal, true).Select("t0.Id").GetSqlCommand();

            Assert.Equal("SELECT t0.Id FROM Person AS t0 WITH(NOLOCK)"
                + " INNER JOIN Role AS t1 WITH(NOLOCK) ON t0.[RoleId] = t1.[Id] AND t0.[Age] > t1.[MinAge] OR t1.[Level] IN (@p0, @p1)"
                + " RIGHT JOIN Team AS t2 WITH(NOLOCK) ON t0.[TeamId] = t2.[Id] AND t2.[Name] <> t2.[Title]"
                + " WHERE t0.[Active] = @p2", command.CommandText);
            // Join parameters are numbered before the Where's, so Active = true becomes @p2.
            Assert.Equal("@p0=1:Int32 @p1=2:Int32 @p2=True:Boolean", Parameters(command));
        }
    }
}
