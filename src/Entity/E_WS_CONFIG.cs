/*
 * Holds one enabled station config row that PublicData reads for this computer and product.
 */
namespace PUB_TEST_FUNC_DLL.Entity
{
    public class E_WS_CONFIG
    {
        public string ComputerName;
        public int ProductID;
        public string WS;
        public string IPSegment;
        public int ImplementID;
        public string TestScheme;
        public int Enable;
    }
}
