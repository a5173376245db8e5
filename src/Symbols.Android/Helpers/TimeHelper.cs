/*
 * Returns the current UTC time as whole milliseconds since the Unix epoch, dropping any fraction.
 */
using System;

namespace Symbols.Helpers
{
    public class TimeHelper
    {
        public static long CurrentTimeMillis()
        {
            TimeSpan t = DateTime.UtcNow - new DateTime(1970, 1, 1);
            return (long) t.TotalMilliseconds;
        }
    }
}
