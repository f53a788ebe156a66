using Dralevio.JsonRPC;

namespace GarmeVan.Objects.Contracts.Printing
{
    [RPCInterface("system.printing.printing")]
    public interface IPrinting
    {
    }
}
