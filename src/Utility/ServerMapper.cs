/*
 * Both mappings return their argument unchanged, so callers get back exactly what they pass.
 */
namespace itoken.Utility
{
    public static class ServerMapper
    {
        public static string MapUATServer(string originDomain)
        {
            return originDomain;
        }

        public static string MapOldServer(string oldDomain)
        {
            return oldDomain;
        }
    }
}
