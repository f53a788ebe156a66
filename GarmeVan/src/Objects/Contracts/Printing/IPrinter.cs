using Dralevio.JsonRPC;

namespace GarmeVan.Objects.Contracts.Printing
{
    [RPCInterface("system.printing.printer")]
    public interface IPrinter
    {
    }
}
