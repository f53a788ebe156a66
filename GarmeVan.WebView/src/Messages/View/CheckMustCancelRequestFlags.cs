/*
 * Bit flags for request checks. CheckAll combines all three checks: 1 | 2 | 4 = 7.
 */
using System;

namespace GarmeVan.WebView.Messages.View
{
    [Flags]
    internal enum CheckMustCancelRequestFlags
    {
        None = 0,
        CheckUrl = 1,
        CheckScheme = 2,
        CheckContent = 4,
        CheckSchemeAndUrl = CheckUrl | CheckScheme,
        CheckAll = CheckUrl | CheckScheme | CheckContent,
    }
}
