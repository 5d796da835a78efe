/*
 * Pairs a station code with its allowed test retry count.
 */
namespace PUB_TEST_FUNC_DLL.Entity
{
    public class E_WS_Test_RetryCfg
    {
        public string WS { set; get; }
        public int TestRetryCount { set; get; }
    }
}
