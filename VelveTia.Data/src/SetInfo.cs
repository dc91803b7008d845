namespace VelveTia.Data
{
    /// <summary>
    /// Update的赋值信息：field = value 或 field = field2 expression value
    /// </summary>
    internal class SetInfo
    {
        public string _FieldName;
        public string _FieldName2;
        public string _Expression;
        public string _FieldValue;
        public string _FieldType;
        /// <summary>
        /// 初始化赋值信息
        /// </summary>
        /// <param name="fieldName">字段名</param>
        /// <param name="fieldValue">字段值（SQL文本）</param>
        /// <param name="fieldType">字段类型</param>
        public SetInfo(string fieldName, string fieldValue, string fieldType)
            : this(fieldName, "", "", fieldValue, fieldType)
        {
        }
        /// <summary>
        /// 初始化赋值信息
        /// </summary>
        /// <param name="fieldName">字段名</param>
        /// <param name="fieldName2">运算的字段名</param>
        /// <param name="expression">运算符（+ - * /）</param>
        /// <param name="fieldValue">字段值（SQL文本）</param>
        /// <param name="fieldType">字段类型</param>
        public SetInfo(string fieldName, string fieldName2, string expression, string fieldValue, string fieldType)
        {
            _FieldName = fieldName;
            _FieldName2 = fieldName2;
            _Expression = expression;
            _FieldValue = fieldValue;
            _FieldType = fieldType;
        }
    }
}
