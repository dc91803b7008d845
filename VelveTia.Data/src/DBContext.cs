/*
 * Runs the SQL produced by ISqlBuilder objects on one DbConnection and returns results as
 * DataTables, scalars, row counts or mapped objects. Every public method funnels into Execute,
 * which copies the builder's command text and parameters onto a command created from this
 * connection. Execute opens the connection only when it was closed and closes it again afterwards,
 * so a connection the caller opened stays open. SelectList first loads the rows into a DataTable
 * through SelectDataTable and then fills a new T for each row by reflection; Select and the count,
 * sum, max, min and identity helpers build on these paths.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Reflection;

namespace VelveTia.Data
{
    /// <summary>
    /// 数据库操作上下文：在自身的连接上执行SqlBuilder生成的语句和参数
    /// </summary>
    public class DBContext
    {
        private DbConnection _Connection;

        /// <summary>
        /// 构造（SQL Server时为SqlConnection）
        /// </summary>
        /// <param name="connection">数据库连接</param>
        public DBContext(DbConnection connection)
        {
            _Connection = connection;
        }

        /// <summary>
        /// 查询第一行，没有时返回null
        /// </summary>
        public T Select<T>(ISqlBuilder<T> sqlBuilder) where T : class, new()
        {
            // The whole result is read before the first row is taken; any row limit has to come
            // from the builder's SQL.
            List<T> list = SelectList(sqlBuilder);
            return list.Count > 0 ? list[0] : null;
        }

        /// <summary>
        /// 查询列表，列按名称填充T的公共属性（DBNull保留默认值）
        /// </summary>
        public List<T> SelectList<T>(ISqlBuilder<T> sqlBuilder) where T : class, new()
        {
            List<T> list = new List<T>();
            foreach (DataRow row in SelectDataTable(sqlBuilder).Rows)
            {
                T item = new T();
                foreach (PropertyInfo property in typeof(T).GetProperties())
                {
                    // A property is filled only when a column of the same name exists, its value
                    // is not DBNull and the property has a setter; otherwise it keeps the value
                    // new T() gave it.
                    if (row.Table.Columns.Contains(property.Name) && row[property.Name] != DBNull.Value && property.CanWrite)
                    {
                        // Nullable properties are unwrapped so Convert.ChangeType targets the
                        // underlying type, e.g. a long column value 5 for an int? property becomes
                        // the int 5.
                        Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                        property.SetValue(item, Convert.ChangeType(row[property.Name], type), null);
                    }
                }
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// 查询DataTable
        /// </summary>
        public DataTable SelectDataTable<T>(ISqlBuilder<T> sqlBuilder)
        {
            return Execute(sqlBuilder.GetSqlCommand(), command =>
            {
                DataTable table = new DataTable(TableModelMapper.GetTableName(typeof(T)));
                using (DbDataReader reader = command.ExecuteReader())
                {
                    // Load consumes the whole reader inside Execute, so the rows are in memory
                    // before Execute may close the connection.
                    table.Load(reader);
                }
                return table;
            });
        }

        /// <summary>
        /// 查询DataSet
        /// </summary>
        public DataSet SelectDataSet<T>(ISqlBuilder<T> sqlBuilder)
        {
            DataSet dataSet = new DataSet();
            dataSet.Tables.Add(SelectDataTable(sqlBuilder));
            return dataSet;
        }

        /// <summary>
        /// 查询行数
        /// </summary>
        public int Count<T>(ISqlBuilder<T> sqlBuilder)
        {
            // Convert.ToInt32 turns a null scalar into 0.
            return Convert.ToInt32(Scalar(sqlBuilder));
        }

        /// <summary>
        /// 删除，返回影响行数
        /// </summary>
        public int Delete<T>(ISqlBuilder<T> sqlBuilder)
        {
            return NonQuery(sqlBuilder);
        }

        /// <summary>
        /// 更新，返回影响行数
        /// </summary>
        public int Update<T>(ISqlBuilder<T> sqlBuilder)
        {
            return NonQuery(sqlBuilder);
        }

        /// <summary>
        /// 插入，返回影响行数
        /// </summary>
        public int Insert<T>(ISqlBuilder<T> sqlBuilder)
        {
            return NonQuery(sqlBuilder);
        }

        /// <summary>
        /// 插入，返回新的标识值
        /// </summary>
        public object InsertWithIdentity<T>(ISqlBuilder<T> sqlBuilder)
        {
            return Scalar(sqlBuilder);
        }

        /// <summary>
        /// 求和
        /// </summary>
        public object SelectSum<T>(ISqlBuilder<T> sqlBuilder)
        {
            return Scalar(sqlBuilder);
        }

        /// <summary>
        /// 最大值
        /// </summary>
        public object SelectMax<T>(ISqlBuilder<T> sqlBuilder)
        {
            return Scalar(sqlBuilder);
        }

        /// <summary>
        /// 最小值
        /// </summary>
        public object SelectMin<T>(ISqlBuilder<T> sqlBuilder)
        {
            return Scalar(sqlBuilder);
        }

        private object Scalar<T>(ISqlBuilder<T> sqlBuilder)
        {
            return Execute(sqlBuilder.GetSqlCommand(), command => command.ExecuteScalar());
        }

        private int NonQuery<T>(ISqlBuilder<T> sqlBuilder)
        {
            return Execute(sqlBuilder.GetSqlCommand(), command => command.ExecuteNonQuery());
        }

        /// <summary>
        /// 在自身连接上执行构造器生成的语句和参数
        /// </summary>
        private R Execute<R>(DbCommand sqlCommand, Func<DbCommand, R> run)
        {
            // The open state is captured before the call so that the finally block closes only a
            // connection this call opened.
            bool isOpen = _Connection.State == ConnectionState.Open;
            if (!isOpen)
            {
                _Connection.Open();
            }
            try
            {
                using (DbCommand command = _Connection.CreateCommand())
                {
                    command.CommandText = sqlCommand.CommandText;
                    // Only each parameter's name and value are copied, so a SqlDbType or Size set
                    // on the builder's parameter does not reach the executed command and the
                    // provider infers the type from the value.
                    foreach (DbParameter sqlParameter in sqlCommand.Parameters)
                    {
                        DbParameter parameter = command.CreateParameter();
                        parameter.ParameterName = sqlParameter.ParameterName;
                        parameter.Value = sqlParameter.Value;
                        command.Parameters.Add(parameter);
                    }
                    // run executes inside the using block, so the command is disposed only after
                    // the reader or scalar result has been consumed.
                    return run(command);
                }
            }
            finally
            {
                if (!isOpen)
                {
                    _Connection.Close();
                }
            }
        }
    }
}
