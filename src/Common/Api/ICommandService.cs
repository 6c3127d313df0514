/*
 * Declares a WCF service contract with one operation that takes a string flag from a client.
 */
using System.ServiceModel;

namespace DalveVan.UI.Common.Api
{
    [ServiceContract(Namespace = "http://Symeren.CommandService")]
    public interface ICommandService
    {
        [OperationContract]
        void ShowMainWindowCommand(string flag);
    }
}
