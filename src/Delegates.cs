/*
 * Delegate types for per-item data loaders and for the hooks run before and after saving.
 */
using System;
using System.Data;
using System.Collections.Generic;

namespace HostServices
{
    /// <summary>
    /// LoadData calls these loaders with a null transaction.
    /// </summary>
    public delegate DataTable GetData(Guid operationId, object methodParams, object txn);

    public delegate void BeforeSave(Dictionary<int, object> activeTransactions, object txn, int dummy);

    public delegate void AfterSave(Dictionary<int, object> activeTransactions, object txn);
}
