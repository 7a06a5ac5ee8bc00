/*
 * Holds the result codes of a self-update; only AlreadyUpToDate is defined.
 */
namespace Intel.DSA.CommonCore.Controllers.SelfUpdate
{
    public class DSAUpdateCommunicationServiceProxy
    {
        public enum SelfUpdateResult
        {
            AlreadyUpToDate
        }
    }
}
