/*
 * Shared constants; kIndexNone holds -1, which is outside any zero-based index.
 */
using System;

namespace iBM_XNA
{
    public static class Constants
    {
        public const Int32 kIndexNone = -1;
    }
}
