/*
 * Serializable data-layer exception that carries only a message.
 */
namespace VelveTia.Data
{
    using System;

    [Serializable]
    public class VelveTiaDataException : ApplicationException
    {
        public VelveTiaDataException(string msg) : base(msg)
        {
        }
    }
}
