/*
 * Declares a WCF contract with two kinds of operations: four parameterless void calls that take no
 * payload and return nothing, and POST endpoints that accept and return raw streams. Each POST
 * path is fixed by its UriTemplate. The bare body style passes the request body through without a
 * wrapper element, so implementers read and write the payload bytes themselves.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Xml.Serialization;

namespace Torrolin.FakeComponents
{
	[ServiceContract]
	public interface ILpmService
	{
		/// <summary>
		/// This operation is not marked one-way, so a caller still waits for the empty reply.
		/// </summary>
		[OperationContract]
		void SendPushWithLearnerPolling();

		[OperationContract]
		void SendTugLoreRequest();
		
		[OperationContract]
		void SendLmsProfileRequest();

		[OperationContract]
		void SendLoMappingRequest();
		
		[OperationContract]
		[WebInvoke(Method = "POST",
					UriTemplate = "LmsProfile",
					BodyStyle = WebMessageBodyStyle.Bare)]
		Stream LmsProfile(Stream request);
		
		[OperationContract]
		[WebInvoke(Method = "POST",
					UriTemplate = "LoMapping",
					BodyStyle = WebMessageBodyStyle.Bare)]
		Stream LoMapping(Stream request);
		
		[OperationContract]
		[WebInvoke(Method = "POST",
					UriTemplate = "LearnerUpdate",
					BodyStyle = WebMessageBodyStyle.Bare)]
		Stream LearnerUpdate(Stream request);
		
		/// <summary>
		/// This is a separate path from LearnerUpdate, with the same stream-in, stream-out shape.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST",
					UriTemplate = "PushLearnerUpdate",
					BodyStyle = WebMessageBodyStyle.Bare)]
		Stream PushLearnerUpdate(Stream request);
		
		[OperationContract]
		[WebInvoke(Method = "POST",
					UriTemplate = "Use",
					BodyStyle = WebMessageBodyStyle.Bare)]
		Stream Use(Stream request);
		
		[OperationContract]
		[WebInvoke(Method = "POST",
					UriTemplate = "Recommendation",
					BodyStyle = WebMessageBodyStyle.Bare)]
		Stream Recommendation(Stream request);
		
		
		[OperationContract]
		[WebInvoke(Method = "POST",
					UriTemplate = "Lore",
					BodyStyle = WebMessageBodyStyle.Bare)]
		Stream Lore(Stream request);

		
		[OperationContract]
		[WebInvoke(Method = "POST",
					UriTemplate = "Tug",
					BodyStyle = WebMessageBodyStyle.Bare)]
		Stream Tug(Stream request);
		
		[OperationContract]
		[WebInvoke(Method = "POST",
					UriTemplate = "Authentication",
					BodyStyle = WebMessageBodyStyle.Bare)]
		Stream Authentication(Stream request);
	}
}
