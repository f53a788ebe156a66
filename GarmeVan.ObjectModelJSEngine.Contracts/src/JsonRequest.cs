/*
 * Carries a request id, method name and argument array as public fields.
 */
namespace GarmeVan.ObjectModelJSEngine.Contracts
{
    public class JsonRequest
    {
        public string id;
        public string method;
        public object[] @params;
    }
}
