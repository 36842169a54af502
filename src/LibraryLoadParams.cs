using System;
using System.Collections.Generic;

namespace HostServices
{
    /// <summary>
    /// Filter for loading shape-to-structural-element links; a non-empty SEId wins over ShapeIds.
    /// </summary>
    public class ShapesInStrctrlElmntsLoadParams
    {
        /// <summary>
        /// Structural Element Id Guid
        /// </summary>
        public Guid SEId { get; set; }
        /// <summary>
        /// Shape Ids list to load Shapes In Structural Elements for
        /// </summary>
        public List<Guid> ShapeIds { get; set; }
    }

    /// <summary>
    /// Filter for document specs; checked in order LoadEmpty, Id, Code.
    /// </summary>
    public class DocSpecsParams
    {
        public bool LoadEmpty { get; set; }
        /// <summary>
        /// Spec Id
        /// </summary>
        public Guid Id { get; set; }
        /// <summary>
        /// Spec Code
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// Comma-delimited fields names, if empty all fields are loaded
        /// </summary>
        public string FieldsToLoad { get; set; }
    }

    /// <summary>
    /// A null or empty list loads all shapes.
    /// </summary>
    public class ShapesParams
    {
        /// <summary>
        /// Shape Id list
        /// </summary>
        public List<Guid> ShapeIds { get; set; }
    }
}
