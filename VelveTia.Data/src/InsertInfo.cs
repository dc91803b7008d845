namespace VelveTia.Data
{
    /// <summary>
    /// Insert的字段信息
    /// </summary>
    internal class InsertInfo
    {
        public string _FieldName;
        public string _FieldValue;
        public string _FieldType;
        /// <summary>
        /// 初始化Insert字段信息
        /// </summary>
        /// <param name="fieldName">字段名</param>
        /// <param name="fieldValue">字段值（SQL文本）</param>
        /// <param name="fieldType">字段类型</param>
        public InsertInfo(string fieldName, string fieldValue, string fieldType)
        {
            _FieldName = fieldName;
            _FieldValue = fieldValue;
            _FieldType = fieldType;
        }
    }
}
