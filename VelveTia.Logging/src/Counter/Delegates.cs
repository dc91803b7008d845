/*
 * Declares the callback signature for saving a count under a key.
 */
namespace VelveTia.Logging.Counter
{
    using System;
    using VelveTia.Logging;
    using VelveTia.Logging.Config;

    public delegate Boolean Delegate_SaveCountInfo(String key, Int32 count);

}
