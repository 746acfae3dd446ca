/*
 * Exposes static Report overloads with empty bodies and a Severity enum holding a single Error
 * value.
 */
using System;

namespace Ixdavo.App
{
    public class Insights
    {
        internal static void Report(Exception ex)
        {
        }

        public static void Report(Exception exception, Severity error)
        {
        }

        public enum Severity
        {
            Error
        }
    }
}
