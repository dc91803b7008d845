/*
 * An ApplicationException raised by the builder that also carries a text naming the method that
 * raised it.
 */
using System;

namespace VelveTia.Data
{
    [Serializable]
    public class SqlBuilderException : ApplicationException
    {
        public string MethodInfo { get; private set; }

        public SqlBuilderException(string msg, string methodInfo)
            : base(msg)
        {
            MethodInfo = methodInfo;
        }
    }
}
