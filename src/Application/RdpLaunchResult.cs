/*
 * Outcomes of starting an RDP session; authentication errors are kept apart from other failures.
 */
namespace EVDEFEN.Mac.Connector.Application
{
    public enum RdpLaunchResult { Success, Failed, AuthenticationError }
}
