/*
 * Holds the keyword strings exchanged with clients. PRINT_FORM and START_MSG share the value
 * "START", so they compare equal. The fields are static but not readonly, so code can reassign
 * them.
 */
namespace PccPlus.Service
{
    public class PccPlusProtocol
    {
        public PccPlusProtocol()
        {
        }

        public static string PRINT_GRP_SYNC = "PRINT_GRP_SYNC";
        public static string TEMPLATE_SYNC = "TEMPLATE_SYNC";
        public static string FILE_SEND = "FILE_SEND";
        public static string PRINT_FORM = "START";
        public static string START_MSG = "START";
        public static string STOP_MSG = "STOP";
        public static string ABOUT = "ABOUT";
    }
}
