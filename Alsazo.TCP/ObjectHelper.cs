/*
 * Prints any value to the Crestron console as indented JSON under an OBJECT_DUMP heading.
 */
using Crestron.SimplSharp;
using Newtonsoft.Json;

namespace Alsazo.TCP
{
    internal static class ObjectHelper
    {
        public static void Dump<T>(this T x)
        {
            CrestronConsole.PrintLine("OBJECT_DUMP");
            CrestronConsole.PrintLine(JsonConvert.SerializeObject(x, Formatting.Indented));
        }
    }
}
