// Stand-in for the maker's utility library, which can't be had: the string extension the export uses.
namespace Calranex.UnityConnection.Utilities
{
    public static class StringExtensions
    {
        /// <summary>The string as a whole number, or 0 when it is not one.</summary>
        public static int ToInt(this string pValue)
        {
            int pResult;
            return int.TryParse(pValue, out pResult) ? pResult : 0;
        }
    }
}
