/*
 * Exposes one POST path, LsoNotification, that takes and returns a raw stream; with no BodyStyle
 * set, WCF's default bare style applies.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Xml.Serialization;

namespace Torrolin.FakeComponents
{
	[ServiceContract]
	public interface IQueryBuilderService
	{
        [OperationContract]
		[WebInvoke(Method="POST",
		           UriTemplate="LsoNotification")]
		Stream LsoNotification(Stream request);	
	}
}
