using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq.Expressions;

namespace VelveTia.Data
{
    /// <summary>
    /// 对象查询接口
    /// </summary>
    public interface IObjectQuery<T>
        where T : class, new()
    {
        /// <summary>
        /// 增加where条件
        /// </summary>
        /// <param name="express">关系表达式，如 u.Name=="Test"</param>
        /// <returns>创建SQL器</returns>
        IObjectQuery<T> Where(Expression<Func<T, bool>> express);
        /// <summary>
        /// and关系查询
        /// </summary>
        /// <param name="express">关系表达式，如 u.Name=="Test"</param>
        /// <returns>创建SQL器</returns>
        IObjectQuery<T> And(Expression<Func<T, bool>> express);
        /// <summary>
        /// or关系查询
        /// </summary>
        /// <param name="express">关系表达式，如 u.Name=="Test"</param>
        /// <returns>创建SQL器</returns>
        IObjectQuery<T> Or(Expression<Func<T, bool>> express);
        /// <summary>
        /// 排序（OrderBy）
        /// </summary>
        /// <param name="express">对象属性表达式,如 u=>u.Vist</param>
        /// <returns>创建SQL器</returns>
        IObjectQuery<T> OrderBy(Expression<Func<T, object>> express);
        /// <summary>
        /// 降序排序（OrderByDescending）
        /// </summary>
        /// <param name="express">对象属性表达式,如 u=>u.Vist</param>
        /// <returns>创建SQL器</returns>
        IObjectQuery<T> OrderByDescending(Expression<Func<T, object>> express);
        /// <summary>
        /// 设置获取条数
        /// </summary>
        /// <param name="takeNum">获取条数</param>
        /// <returns>创建SQL器</returns>
        IObjectQuery<T> Take(int takeNum);
        /// <summary>
        /// 设置跳过的条数
        /// </summary>
        /// <param name="skipNum">跳过的条数</param>
        /// <returns>创建SQL器</returns>
        IObjectQuery<T> Skip(int skipNum);
        /// <summary>
        /// 默认无参的Set(return this.Set()),由Update函数调用
        /// </summary>
        /// <param name="expressions">用于设置的对象属性表达式,如 u=>u.Name</param>
        /// <returns>创建SQL器</returns>
        IObjectQuery<T> Set(params Expression<Func<T, object>>[] expressions);
        /// <summary>
        /// 默认无参的Insert(return this.Insert()),由Insert函数调用
        /// </summary>
        /// <param name="expressions">用于设置的对象属性表达式,如 u=>u.Name</param>
        /// <returns>创建SQL器</returns>
        IObjectQuery<T> AddInsert(params Expression<Func<T, object>>[] expressions);
        /// <summary>
        /// 插入数据中带有自增列()，由Insert函数调用
        /// </summary>
        /// <returns>创建SQL器</returns>
        IObjectQuery<T> WithIdentity();
        /// <summary>
        /// 查询获取
        /// </summary>
        /// <param name="expressions">指定查询的字段表达式</param>
        /// <returns>对象实例</returns>
        T Select(params Expression<Func<T, object>>[] expressions);
        /// <summary>
        /// 查询获取
        /// </summary>
        /// <param name="expressions">指定查询的字段表达式</param>
        /// <returns>对象实例</returns>
        List<T> SelectList(params Expression<Func<T, object>>[] expressions);
        /// <summary>
        /// 查询获取
        /// </summary>
        /// <param name="expressions">指定查询的字段表达式</param>
        /// <returns>对象实例</returns>
        DataTable SelectDataTable(params Expression<Func<T, object>>[] expressions);
        /// <summary>
        /// 查询获取一个DataSet数据集
        /// </summary>
        /// <param name="expressions">指定查询的字段表达式</param>
        /// <returns>DataSet数据集</returns>
        DataSet SelectDataSet(params Expression<Func<T, object>>[] expressions);
        /// <summary>
        /// 查询获取数据量
        /// </summary>
        /// <returns>数据量</returns>
        int Count();
        /// <summary>
        /// 删除数据
        /// </summary>
        /// <returns>影响的行数</returns>
        int Delete();
        /// <summary>
        /// 更新数据
        /// </summary>
        /// <returns>影响的行数</returns>
        int Update();
        /// <summary>
        /// 插入数据
        /// </summary>
        /// <returns>影响的行数</returns>
        int Insert();
        /// <summary>
        /// 插入数据(带主键(自增)返回)
        /// </summary>
        /// <returns>主键（自增列）的新增值</returns>
        object InsertWithIdentity();
        /// <summary>
        /// 获取合计值
        /// </summary>
        /// <param name="expression">查询合计字段</param>
        /// <returns>合计值</returns>
        object SelectSum(Expression<Func<T, object>> expression);
        /// <summary>
        /// 获取最大值
        /// </summary>
        /// <param name="expression">查询最大值的字段</param>
        /// <returns>最大值</returns>
        object SelectMax(Expression<Func<T, object>> expression);
        /// <summary>
        /// 获取最小值
        /// </summary>
        /// <param name="expression">查询最小值的字段</param>
        /// <returns>最小值</returns>
        object SelectMin(Expression<Func<T, object>> expression);
        /// <summary>
        /// 获取当前生成的SQL
        /// </summary>
        /// <returns>生成的SQL</returns>
        string GetSql();
        /// <summary>
        /// 获取当前的SqlCommand
        /// </summary>
        /// <returns>SqlCommand</returns>
        DbCommand GetCommand();
    }
}
