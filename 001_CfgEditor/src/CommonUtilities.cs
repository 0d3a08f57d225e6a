using System;

namespace CommonUtilities
{
    /// <summary>
    /// Namespace of shared utilities; the editor only imports it
    /// </summary>
    internal static class CommonUtilitiesNamespace
    {
    }
}
