/*
 * Declares delegate shapes for preparing and saving database commands per table row, and the
 * insert, update and delete command kinds.
 */
using System.Data;

namespace HostServices
{
    public delegate object PrepareCommand(DBTable tbl, DataRow dr, int id, object cmnd);
    public delegate void SaveData(System.Guid operationId, DataTable dt, object methodParams, object txn);
    /// <summary>
    /// Explicit values 0 to 2 let an integer map straight to a command kind.
    /// </summary>
    public enum dbCommand
    {
        cmndInsert = 0,
        cmndUpdate = 1,
        cmndDelete = 2
    }
}
