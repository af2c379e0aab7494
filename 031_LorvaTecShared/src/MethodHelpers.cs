/*
 * Returns the caller's member name, which CallerMemberName supplies when the argument is omitted.
 */
using System.Runtime.CompilerServices;

namespace LorvaTec.Shared
{
    public class MethodHelpers
    {
        public static string GetCurrentMethod([CallerMemberName] string propertyName = "")
        {
            return propertyName;
        }
    }
}
