/*
 * Reads the property picked by a lambda such as u => u.Name, and keeps its name, its type and,
 * when an instance is given, its value on that instance.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace VelveTia.Data
{
    /// <summary>
    /// 解析属性表达式 u => u.Prop
    /// </summary>
    internal class PropertyExpressionParser<T>
    {
        /// <summary>
        /// 解析属性表达式
        /// </summary>
        public PropertyExpressionParser(Expression<Func<T, object>> express)
            : this(default(T), express)
        {
        }

        /// <summary>
        /// 解析属性表达式，并取得实例对象上该属性的值
        /// </summary>
        public PropertyExpressionParser(T item, Expression<Func<T, object>> express)
        {
            Expression body = express.Body;
            // A value-type property such as u => u.Age is boxed to object, so the body arrives as
            // a Convert node whose operand holds the member access.
            if (body is UnaryExpression)
            {
                body = ((UnaryExpression)body).Operand;
            }
            // These casts throw when the body is not a property access, for example a field or a
            // method call.
            PropertyInfo property = (PropertyInfo)((MemberExpression)body).Member;
            Name = property.Name;
            Type = property.PropertyType;
            Value = item == null ? null : property.GetValue(item, null);
        }

        /// <summary>
        /// 属性名
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// 属性类型
        /// </summary>
        public Type Type { get; private set; }

        /// <summary>
        /// 实例对象上的属性值（无实例时为null）
        /// </summary>
        public object Value { get; private set; }
    }
}
