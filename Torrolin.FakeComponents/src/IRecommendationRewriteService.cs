/*
 * Declares three POST endpoints, each taking and returning a raw stream with WCF's default bare
 * body style.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Xml.Serialization;

namespace Torrolin.FakeComponents
{
	[ServiceContract]
	public interface IRecommendationRewriteService
	{
		/// <summary>
		/// Attribute order has no effect, so WebInvoke and OperationContract apply the same either
		/// way.
		/// </summary>
		[WebInvoke(Method="POST", UriTemplate="ReasoningResults")]
		[OperationContract]
		Stream ReasoningResults(Stream request);
		
		[OperationContract]
		[WebInvoke(Method = "POST",
					UriTemplate = "Lore")]
		Stream Lore(Stream request);
		
		[OperationContract]
		[WebInvoke(Method = "POST",
					UriTemplate = "Tug")]
		Stream Tug(Stream request);

	}
}
