/*
 * Gives the shared Blackboard and the server/port RegistrationData.
 */
namespace GarmeVan.Core.Contracts
{
    public interface ISiteRemote
    {
        IBlackboard Blackboard { get; }

        RegistrationData GetRegistrationData();
    }
}
