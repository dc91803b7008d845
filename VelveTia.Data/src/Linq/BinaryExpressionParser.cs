/*
 * Turns one comparison lambda into the left field name, its type, the comparison kind, and either
 * a right-hand field name or a computed value.
 */
using System;
using System.Linq.Expressions;

namespace VelveTia.Data.Linq
{
    /// <summary>
    /// 解析比较表达式 u => u.Prop OP value 或 u => u.Prop OP u.Other
    /// </summary>
    internal class BinaryExpressionParser<T>
    {
        /// <summary>
        /// 解析比较表达式
        /// </summary>
        public BinaryExpressionParser(Expression<Func<T, bool>> express)
        {
            // The body must be a binary expression whose left side is a member access, possibly
            // wrapped in one Convert such as the compiler adds when comparing an enum property;
            // any other shape makes these casts throw InvalidCastException.
            BinaryExpression body = (BinaryExpression)express.Body;
            MemberExpression left = (MemberExpression)StripConvert(body.Left);
            FieldLeft = left.Member.Name;
            Type = left.Type;
            MatchType = body.NodeType;
            FieldRight = "";

            MemberExpression right = StripConvert(body.Right) as MemberExpression;
            // A right side that reads a member directly off the lambda parameter, as in u => u.A >
            // u.B, is a field-to-field comparison; anything else, such as a captured local or a
            // constant, is compiled and invoked once here to capture its current value.
            if (right != null && right.Expression is ParameterExpression)
            {
                FieldRight = right.Member.Name;
            }
            else
            {
                Value = Expression.Lambda(body.Right).Compile().DynamicInvoke();
            }
        }

        private static Expression StripConvert(Expression expression)
        {
            return expression.NodeType == ExpressionType.Convert ? ((UnaryExpression)expression).Operand : expression;
        }

        /// <summary>
        /// 左侧字段名
        /// </summary>
        public string FieldLeft { get; private set; }

        /// <summary>
        /// 右侧字段名（两个属性比较时），否则为空
        /// </summary>
        public string FieldRight { get; private set; }

        /// <summary>
        /// 左侧属性类型
        /// </summary>
        public Type Type { get; private set; }

        /// <summary>
        /// 比较的值
        /// </summary>
        public object Value { get; private set; }

        /// <summary>
        /// 比较类型
        /// </summary>
        public ExpressionType MatchType { get; private set; }
    }
}
