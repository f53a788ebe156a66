/*
 * Carries a JSON-RPC id, serialized as the data-contract member "id".
 */
using Newtonsoft.Json.Linq;
using System.Runtime.Serialization;
using JsonRPCWinRT;
using Newtonsoft.Json;

namespace Dralevio.JsonRPC
{
	[DataContract]
	public class JsonRPCId
	{
		[DataMember(Name = "id", Order = 2)]
		public string Id { get; set; }
	}
}
