using System.Data;

namespace HostServices
{
    /// <summary>
    /// Options for a save call; the defaults give a plain transactional save of the whole dataset.
    /// </summary>
    public class SaveDataParams
    {
        // if not null, save changes only for this dataset
        public DataSet sourceDs { get; set; }

        // param for each data table saving method
        public object[] methodsParams { get; set; }

        // delelegate executed before save data
        public BeforeSave onBeforeSave { get; set; }

        // delegate executed after save data
        public AfterSave onAfterSave { get; set; }

        // save only changes made on a private set of tables
        public bool keepTables { get; set; }

        // allow saving using script if applicable
        public bool scriptSave { get; set; }

        /// <summary>
        /// Null and false defaults mean no callbacks, no private copy of tables and no script save.
        /// </summary>
        public SaveDataParams()
        {
            sourceDs      = null;
            methodsParams = null;
            onBeforeSave  = null;
            onAfterSave   = null;
            keepTables    = false;
            scriptSave    = false;
        }
    }

}
