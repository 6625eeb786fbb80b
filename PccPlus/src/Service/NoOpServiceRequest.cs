/*
 * Accepts a request and does nothing with it, always returning 0 for success without touching the
 * connection.
 */
namespace PccPlus.Service
{
    public class NoOpServiceRequest : PccPlus.Service.ServiceRequest
    {
        public NoOpServiceRequest(PccPlus.Core.PccPlusInstallation anInstallation)
            : base(anInstallation)
        { }

        public override int Process(PccPlusConnection aConnection)
        {
            return 0;
        }
    }
}
