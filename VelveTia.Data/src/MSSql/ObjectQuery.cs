/*
 * Gives a typed, chainable query over the table mapped to T. It holds one ISqlBuilder<T>, and
 * every call replaces it with the builder returned by the matching builder method. Condition,
 * ordering, paging and value-setting calls return this query so they can be chained. Terminal
 * calls such as SelectList, Count, Update or Insert first set the statement kind on the builder,
 * then hand the whole builder to the DBContext, which runs it and returns the result. GetSql and
 * GetCommand only read the current builder, so they reflect whatever has been built so far.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;

namespace VelveTia.Data.MSSql
{
    /// <typeparam name="T">对象类型</typeparam>
    public class ObjectQuery<T> : IObjectQuery<T>
        where T : class, new()
    {
        /// <summary>
        /// SQL构造接口
        /// </summary>
        protected ISqlBuilder<T> _SqlBuilder;

        /// <summary>
        /// The context that executes the built statements; it is not replaced after construction.
        /// </summary>
        private DBContext _PrivateDBContext;
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="db">数据库操作上下文</param>
        public ObjectQuery(DBContext db)
        {
            // The table name comes from TableModelMapper for typeof(T), so every query made by
            // this constructor targets the same mapped table.
            _SqlBuilder = SqlBuilder<T>.From(TableModelMapper.GetTableName(typeof(T)));
            _PrivateDBContext = db;
        }
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="db">数据库操作上下文</param>
        /// <param name="item">实例对象</param>
        public ObjectQuery(DBContext db,T item)
        {
            // Also passes item to SqlBuilder<T>.From along with the table name. Set and AddInsert
            // accept only property lambdas and no values of their own.
            _SqlBuilder = SqlBuilder<T>.From(item, TableModelMapper.GetTableName(typeof(T)));
            _PrivateDBContext = db;
        }
        /// <summary>
        /// 增加where条件
        /// </summary>
        /// <param name="express">关系表达式，如 u.Name=="Test"</param>
        /// <returns>创建SQL器</returns>
        public IObjectQuery<T> Where(Expression<Func<T, bool>> express)
        {
            // Each call stores the builder that comes back instead of assuming it is the same
            // object, so a builder that returns a new instance still works.
            _SqlBuilder = _SqlBuilder.Where(express);
            return this;
        }
        /// <summary>
        /// and关系查询
        /// </summary>
        /// <param name="express">关系表达式，如 u.Name=="Test"</param>
        /// <returns>创建SQL器</returns>
        public IObjectQuery<T> And(Expression<Func<T, bool>> express)
        {
            _SqlBuilder = _SqlBuilder.And(express);
            return this;
        }
        /// <summary>
        /// or关系查询
        /// </summary>
        /// <param name="express">关系表达式，如 u.Name=="Test"</param>
        /// <returns>创建SQL器</returns>
        public IObjectQuery<T> Or(Expression<Func<T, bool>> express)
        {
            _SqlBuilder = _SqlBuilder.Or(express);
            return this;
        }
        /// <summary>
        /// 排序（OrderBy）
        /// </summary>
        /// <param name="express">对象属性表达式,如 u=>u.Vist</param>
        /// <returns>创建SQL器</returns>
        public IObjectQuery<T> OrderBy(Expression<Func<T, object>> express)
        {
            // Sort direction is fixed here as Asc; OrderByDescending is the same call with Desc.
            // Calls are forwarded in the order made, so OrderBy on Name and then on Id passes Name
            // first.
            _SqlBuilder = _SqlBuilder.OrderBy(express, SortType.Asc);
            return this;
        }
        /// <summary>
        /// 降序排序（OrderByDescending）
        /// </summary>
        /// <param name="express">对象属性表达式,如 u=>u.Vist</param>
        /// <returns>创建SQL器</returns>
        public IObjectQuery<T> OrderByDescending(Expression<Func<T, object>> express)
        {
            _SqlBuilder = _SqlBuilder.OrderBy(express, SortType.Desc);
            return this;
        }
        /// <summary>
        /// 设置获取条数
        /// </summary>
        /// <param name="takeNum">获取条数</param>
        /// <returns>创建SQL器</returns>
        public IObjectQuery<T> Take(int takeNum)
        {
            // The count goes to the builder unchanged; there is no check here on zero or negative
            // values.
            _SqlBuilder = _SqlBuilder.Take(takeNum);
            return this;
        }
        /// <summary>
        /// 设置跳过的条数
        /// </summary>
        /// <param name="skipNum">跳过的条数</param>
        /// <returns>创建SQL器</returns>
        public IObjectQuery<T> Skip(int skipNum)
        {
            _SqlBuilder = _SqlBuilder.Skip(skipNum);
            return this;
        }
        /// <summary>
        /// 默认无参的Set(return this.Set()),由Update函数调用
        /// </summary>
        /// <param name="expressions">用于设置的对象属性表达式,如 u=>u.Name</param>
        /// <returns>创建SQL器</returns>
        public IObjectQuery<T> Set(params Expression<Func<T, object>>[] expressions)
        {
            // The expressions are forwarded as given, even an empty array. Nothing is written
            // until Update is called.
            _SqlBuilder = _SqlBuilder.Set(expressions);
            return this;
        }
        /// <summary>
        /// 默认无参的Insert(return this.Insert()),由Insert函数调用
        /// </summary>
        /// <param name="expressions">用于设置的对象属性表达式,如 u=>u.Name</param>
        /// <returns>创建SQL器</returns>
        public IObjectQuery<T> AddInsert(params Expression<Func<T, object>>[] expressions)
        {
            // Works like Set but for Insert: the expressions are forwarded as given, and nothing
            // runs until Insert or InsertWithIdentity.
            _SqlBuilder = _SqlBuilder.AddInsert(expressions);
            return this;
        }
        /// <summary>
        /// 插入数据中带有自增列()，由Insert函数调用
        /// </summary>
        /// <returns>创建SQL器</returns>
        public IObjectQuery<T> WithIdentity()
        {
            _SqlBuilder = _SqlBuilder.WithIdentity();
            return this;
        }
        /// <summary>
        /// 查询获取
        /// </summary>
        /// <param name="expressions">指定查询的字段表达式</param>
        /// <returns>对象实体</returns>
        public T Select(params Expression<Func<T, object>>[] expressions)
        {
            // Select puts the column list on the builder, passing an empty array through
            // unchanged, and then the context returns a single T. The four Select methods differ
            // only in which DBContext call runs.
            _SqlBuilder = _SqlBuilder.Select(expressions);
            return _PrivateDBContext.Select(_SqlBuilder);
        }
        /// <summary>
        /// 查询获取
        /// </summary>
        /// <param name="expressions">指定查询的字段表达式</param>
        /// <returns>对象实体</returns>
        public List<T> SelectList(params Expression<Func<T, object>>[] expressions)
        {
            _SqlBuilder = _SqlBuilder.Select(expressions);
            return _PrivateDBContext.SelectList(_SqlBuilder);
        }
        /// <summary>
        /// 查询获取
        /// </summary>
        /// <param name="expressions">指定查询的字段表达式</param>
        /// <returns>对象实体</returns>
        public DataTable SelectDataTable(params Expression<Func<T, object>>[] expressions)
        {
            _SqlBuilder = _SqlBuilder.Select(expressions);
            return _PrivateDBContext.SelectDataTable(_SqlBuilder);
        }
        /// <summary>
        /// 查询获取一个DataSet数据集
        /// </summary>
        /// <returns>DataSet数据集</returns>
        public DataSet SelectDataSet(params Expression<Func<T, object>>[] expressions)
        {
            _SqlBuilder = _SqlBuilder.Select(expressions);
            return _PrivateDBContext.SelectDataSet(_SqlBuilder);
        }
        /// <summary>
        /// 查询获取数据量
        /// </summary>
        /// <returns>数据量</returns>
        public int Count()
        {
            // SelectCount takes no field, and the context returns the number as an int. Any
            // conditions already added stay on the builder.
            _SqlBuilder = _SqlBuilder.SelectCount();
            return _PrivateDBContext.Count(_SqlBuilder);
        }
        /// <summary>
        /// 删除数据
        /// </summary>
        /// <returns>影响的行数</returns>
        public int Delete()
        {
            // Delete uses only the conditions already on the builder; this method adds none of its
            // own.
            _SqlBuilder = _SqlBuilder.Delete();
            return _PrivateDBContext.Delete(_SqlBuilder);
        }
        /// <summary>
        /// 更新数据
        /// </summary>
        /// <returns>影响的行数</returns>
        public int Update()
        {
            // Update runs with the values collected through Set and the current conditions.
            _SqlBuilder = _SqlBuilder.Update();
            return _PrivateDBContext.Update(_SqlBuilder);
        }
        /// <summary>
        /// 插入数据
        /// </summary>
        /// <returns>影响的行数</returns>
        public int Insert()
        {
            _SqlBuilder = _SqlBuilder.Insert();
            return _PrivateDBContext.Insert(_SqlBuilder);
        }
        /// <summary>
        /// 插入数据(带主键(自增)返回)
        /// </summary>
        /// <returns>主键（自增列）的新增值</returns>
        public object InsertWithIdentity()
        {
            // WithIdentity is applied before Insert, in that order. The context's
            // InsertWithIdentity returns the new identity value as a plain object that callers
            // must convert.
            _SqlBuilder = _SqlBuilder.WithIdentity().Insert();
            return _PrivateDBContext.InsertWithIdentity(_SqlBuilder);
        }
        /// <summary>
        /// 获取合计值
        /// </summary>
        /// <param name="expression">查询合计字段</param>
        /// <returns>合计值</returns>
        public object SelectSum(Expression<Func<T, object>> expression)
        {
            // Sum, Max and Min all follow this pattern: the builder takes the field lambda, then
            // the context returns the aggregate as object.
            _SqlBuilder = _SqlBuilder.SelectSum(expression);
            return _PrivateDBContext.SelectSum(_SqlBuilder);
        }
        /// <summary>
        /// 获取最大值
        /// </summary>
        /// <param name="expression">查询最大值的字段</param>
        /// <returns>最大值</returns>
        public object SelectMax(Expression<Func<T, object>> expression)
        {
            _SqlBuilder = _SqlBuilder.SelectMax(expression);
            return _PrivateDBContext.SelectMax(_SqlBuilder);
        }
        /// <summary>
        /// 获取最小值
        /// </summary>
        /// <param name="expression">查询最小值的字段</param>
        /// <returns>最小值</returns>
        public object SelectMin(Expression<Func<T, object>> expression)
        {
            _SqlBuilder = _SqlBuilder.SelectMin(expression);
            return _PrivateDBContext.SelectMin(_SqlBuilder);
        }
        /// <summary>
        /// 获取当前生成的SQL
        /// </summary>
        /// <returns>生成的SQL</returns>
        public string GetSql()
        {
            // Returns an empty string instead of throwing when there is no builder; nothing is
            // executed.
            if (_SqlBuilder != null)
            {
                return _SqlBuilder.GetSql();
            }
            return "";
        }
        /// <summary>
        /// 获取当前的SqlCommand
        /// </summary>
        /// <returns>SqlCommand</returns>
        public DbCommand GetCommand()
        {
            // Returns null when there is no builder. Otherwise it returns the builder's command
            // without running it.
            if (_SqlBuilder != null)
            {
                return _SqlBuilder.GetSqlCommand();
            }
            return null;
        }
    }
}
