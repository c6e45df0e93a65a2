/*
 * Holds one public two-string delegate field, null until assigned.
 */
using System;

public class CloudProviderCallbacks {
    /// <summary>
    /// Invoking it while unassigned throws, so check for null first.
    /// </summary>
    public Action<string,string> onValueChanged;
}
