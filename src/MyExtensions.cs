/*
 * Adds a Left string extension returning at most count leading characters.
 */
using System;

namespace zalreTec
{
    public static class MyExtensions
    {
        public static string Left(this string input, int count)
        {
            return input.Substring(0, Math.Min(input.Length, count));
        }
    }
}
