/*
 * Maps an expression-tree comparison kind to the builder's MatchType; only the five listed
 * inequality and ordering kinds map directly, and Equal and every other node type, such as
 * AndAlso, fall back to MatchType.Equal.
 */
using System.Linq.Expressions;

namespace VelveTia.Data.Linq
{
    /// <summary>
    /// ExpressionType转换为MatchType
    /// </summary>
    internal static class MatchTypeParser
    {
        internal static MatchType ParseExpressionType(ExpressionType expressionType)
        {
            switch (expressionType)
            {
                case ExpressionType.NotEqual:
                    return MatchType.NotEqual;
                case ExpressionType.GreaterThan:
                    return MatchType.GreaterThan;
                case ExpressionType.GreaterThanOrEqual:
                    return MatchType.GreaterThanOrEqual;
                case ExpressionType.LessThan:
                    return MatchType.LessThan;
                case ExpressionType.LessThanOrEqual:
                    return MatchType.LessThanOrEqual;
                default:
                    return MatchType.Equal;
            }
        }
    }
}
