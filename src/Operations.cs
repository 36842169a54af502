/*
 * Keeps a process-wide registry of operations in one static dictionary keyed by Guid. Each
 * OperationSpec holds an id, a description, flags and arbitrary data, so services can look up the
 * current operation by its id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace HostServices
{
    /// <summary>
    /// Used to store unique id, description and data to identify the current operation by relevant server services
    /// </summary>
    public static class Operations
    {
        /// <summary>
        /// Returns null for an unknown id.
        /// </summary>
        public static OperationSpec GetOperationData(Guid id)
        {
            OperationSpec ret = null;
            if (m_Operations.TryGetValue(id, out ret))
                return ret;
            return null;
        }

        /// <summary>
        /// Ignores null specs, Guid.Empty ids and ids already present, so the first spec registered
        /// for an id stays in place.
        /// </summary>
        public static void AddOperation(OperationSpec data)
        {
            if (data == null || data.Id == Guid.Empty || m_Operations.ContainsKey(data.Id))
                return;

            m_Operations.Add(data.Id, data);
        }

        public static void RemoveOperation(Guid id)
        {
            if (m_Operations.ContainsKey(id))
                m_Operations.Remove(id);
        }

        /// <summary>
        /// Returns a new list of the registered specs, so changing that list leaves the registry
        /// untouched.
        /// </summary>
        public static List<OperationSpec> OperationsData
        {
            get
            {
                return m_Operations.Values.ToList();
            }
        }


        private static Dictionary<Guid, OperationSpec> m_Operations = new Dictionary<Guid, OperationSpec>();
    }

    public class OperationSpec
    {
        public OperationSpec(Guid id, string description, object data)
        {
            Id = id;
            Description = description;
            Flags = new OperationFlags();
            Data = data;
        }

        public Guid Id { get; set; }
        public OperationFlags Flags { get; set; }
        public string Description { get; set; }
        public object Data { get; set; }
    }

    public class OperationFlags
    {
        public OperationFlags()
        {
            HideWPsMeasurementFuncs = false;
        }
        public bool HideWPsMeasurementFuncs { get; set; }
    }
}
