/*
 * Holds static indices 0 to 3 for an RPC's view id, level prefix, method name and parameters.
 */
namespace PelnoTia.Definitions
{
    public static class QuanovelRPCCode
    {
        public static int ViewID = 0;
        public static int LevelPrefix = 1;
        public static int MethodName = 2;
        public static int MethodParameters = 3;
    }
}
