/*
 * Declares a WCF web contract: POST stores a raw request stream, and GET fetches by item id, both
 * answering with streams.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Xml.Serialization;

namespace Torrolin.FakeComponents
{
	[ServiceContract]
	public interface ILsoRepositoryService
	{
		/// <summary>
		/// Taking a single Stream parameter gives the operation the raw request body.
		/// </summary>
		[WebInvoke(Method="POST", UriTemplate="StoreLso")]
		[OperationContract]
		Stream StoreLso(Stream request);
		
		/// <summary>
		/// itemId is bound from the query string.
		/// </summary>
		[WebInvoke(Method="GET", UriTemplate="GetLso?itemId={itemId}")]
		[OperationContract]
		Stream GetLso(string itemId);
	}
}
