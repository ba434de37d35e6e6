/*
 * Adds a string extension that parses JSON into a given type and reports success as a bool instead
 * of throwing.
 */
using System;
using System.Text.Json;

namespace SquirrelReleaseHelperStandard.Helper
{
    public static class Extensions
    {
        public static bool TryDeserializeJson<T>(this string strInput, out T obj)
        {
            obj = default(T);
            strInput = strInput.Trim();
            // Only text wrapped in braces or brackets goes to the parser, so plain log lines are
            // rejected without an exception.
            if ((strInput.StartsWith("{") && strInput.EndsWith("}")) || (strInput.StartsWith("[") && strInput.EndsWith("]")))
            {
                try
                {
                    obj = JsonSerializer.Deserialize<T>(strInput);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }
    }
}
