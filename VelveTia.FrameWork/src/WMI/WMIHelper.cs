/*
 * Declares an internal class WMIHelper that has no members.
 */
namespace VelveTia.FrameWork.WMI
{
    class WMIHelper
    {
    }
}
