/*
 * Declares the fixed text prefixes that label each kind of stored header, one read-only string per
 * record type; all share the same leading tag and differ in the short label after it.
 */
namespace TOF3DLibrary
{
    public class HeaderPrefixes
    {
        /**********************/
        /* STANDARD PREFIXES */
        /********************/
        public static readonly string HEADER_PREFIX_STANDARD_EXPORT = "SENSORCO:VP006: STDEXPORT";
        /// <summary>
        /// Because these are static readonly rather than const, their values are read at run time,
        /// so code in other assemblies picks up a changed value without recompiling.
        /// </summary>
        public static readonly string HEADER_PREFIX_STANDARD_IMPORT = "SENSORCO:VP006: STDIMPORT";

        public static readonly string HEADER_PREFIX_MEMORY_BLOCK_LARGE = "SENSORCO:VP006: MB.LARGE";
        public static readonly string HEADER_PREFIX_BLOCK_INDEXER = "SENSORCO:VP006: BLK.INDXR";
        public static readonly string HEADER_PREFIX_INSTANCE_MAP_GROUP = "SENSORCO:VP006: INS.MP.GR";
        public static readonly string HEADER_PREFIX_INSTANCE_MAP = "SENSORCO:VP006: INS.MAP";
        public static readonly string HEADER_PREFIX_CAPTURED_INSPECTION = "SENSORCO:VP006: CAPT.INSP";
        public static readonly string HEADER_PREFIX_INSPECTION_DEFINITION = "SENSORCO:VP006: INSP.DEFN";
        public static readonly string HEADER_PREFIX_SYSTEM_LOG_DEFINITION = "SENSORCO:VP006: SYS.LOG";
        public static readonly string HEADER_PREFIX_DEVICE_SETTINGS = "SENSORCO:VP006: DEV.SET";
        public static readonly string HEADER_PREFIX_TRANSFORM_SETTINGS = "SENSORCO:VP006: TRANSFORM HEADER";
    }
}
