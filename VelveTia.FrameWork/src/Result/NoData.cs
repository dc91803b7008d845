/*
 * Empty type with only a parameterless constructor; it carries no data.
 */
namespace VelveTia.FrameWork.Result
{
    public class NoData
    {
        public NoData()
        {

        }
    }
}
