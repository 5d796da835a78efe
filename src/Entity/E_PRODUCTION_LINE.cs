/*
 * Holds one enabled production line found by IP segment, filled by PublicData from the line,
 * product and vendor tables.
 */
namespace PUB_TEST_FUNC_DLL.Entity
{
     public class E_PRODUCTION_LINE
    {
        public string IPSegment;
        public string PdLine;
        public int VenderID;
        public int ProductID;
        public int ProcessID;
        public int MO;
        /// <summary>
        /// 1廠內流程,99委外流程
        /// </summary>
        public int WorkflowID;
        public int Enable;
        public string ProductName;
        public string DatabaseName;

        /// <summary>
        /// These two come from a left join, so they can be empty when no vendor row matches.
        /// </summary>
        public string VenderLogID;
        public string VenderName;
    }
}
