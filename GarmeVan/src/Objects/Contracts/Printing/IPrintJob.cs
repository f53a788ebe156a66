using Dralevio.JsonRPC;

namespace GarmeVan.Objects.Contracts.Printing
{
    [RPCInterface("system.printing.printJob")]
    public interface IPrintJob
    {
    }
}
