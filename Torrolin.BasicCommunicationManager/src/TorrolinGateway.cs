/*
 * Routes a message to a configured component method through a dynamic web service proxy and
 * records the outcome on the stored queue message. Each call finds the destination component and
 * method in configuration by case-insensitive name, runs the component's init methods the first
 * time that component is used, reads ids and reply endpoints from the message by XPath, builds
 * named parameter values, and sends through the proxy chosen by connection type. The message queue
 * and the set of initialized components are static, so all gateway instances and threads share
 * them. Asynchronous routes answer at once and do the send on a new thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using Torrolin.BasicCommunicationManager.Entities;
using Torrolin.BasicCommunicationManager.Services;
using Torrolin.BasicCommunicationManager.Util;
using Torrolin.DynamicWebServiceProxy;
using Torrolin.DynamicWebServiceProxy.Core;
using Torrolin.DynamicWebServiceProxy.Core.Entities;
using log4net;

namespace Torrolin.BasicCommunicationManager
{
	public class TorrolinGateway
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Shared queue, created and initialized once under SyncObject by either Initialize or the
		/// MessageQueue getter.
		/// </summary>
		private static IMessageQueue _messageQueue;

		/// <summary>
		/// Names of components whose init methods have been dispatched; it is locked while read and
		/// updated, and nothing here removes names, so init runs at most once per component name
		/// per process.
		/// </summary>
		private static readonly IList<string> InitializedComponents = new List<string>();

		private static readonly object SyncObject = new object();

		/// <summary>
		/// Double-checked: the unlocked test skips the lock once the queue exists, and the second
		/// test under the lock keeps two threads that both saw null from creating and initializing
		/// it twice.
		/// </summary>
		public static IMessageQueue MessageQueue
		{
			get
			{
				if (_messageQueue != null) 
					return _messageQueue;

				lock (SyncObject) 
				{
					if (_messageQueue != null) 
						return _messageQueue;

					_messageQueue = ActiveRecordMessageQueue.GetInstance();
					_messageQueue.Initialize();

					return _messageQueue;
				}
			}
		}
		
		public static void Initialize()
		{
			if (_messageQueue != null) return;

			lock (SyncObject)
			{
				if (_messageQueue != null) return;
	
				_messageQueue = ActiveRecordMessageQueue.GetInstance();
				_messageQueue.Initialize();
			}
		}

		public string DoProcessSendMessage(TorrolinMessageType messageType, TorrolinRoute route, string message, Dictionary<string, string> dictionaryValues, QueueMessage persistedMessage)
		{
			Initialize();

			return ProcessSendMessage(messageType, route, message, dictionaryValues, persistedMessage);
		}

		private string ProcessSendMessage(TorrolinMessageType messageType, TorrolinRoute route, string message, Dictionary<string, string> dictionaryValues, QueueMessage persistedMessage)
		{
			TorrolinConfiguration configuration = TorrolinConfiguration.GetConfiguration();

			// Component names are matched ignoring case; no match is logged and thrown as a
			// general exception.
			TorrolinComponent service = configuration.Components.Find(x => x.Name.Equals(route.DestinationComponentName, StringComparison.InvariantCultureIgnoreCase));

			if (service == null)
			{
				Log.InfoFormat("CommunicationManagerService.TorrolinGateway: Component {0} doesn't exist ", route.DestinationComponentName);
				throw new Exception("Component doesn't exist");
			}

			bool initialize;
			// Testing and adding under one lock means only the first caller for a component sees
			// initialize true; the name is added before the init calls run, so the recursive init
			// sends below do not start initialization again.
			lock (InitializedComponents)
			{
				initialize = !InitializedComponents.Contains(service.Name);
				if (initialize)
					InitializedComponents.Add(service.Name);
			}

			if (initialize)
			{
				if (!string.IsNullOrEmpty(service.InitMethodCall))
				{
					// InitMethodCall is a comma-separated list of method names, each sent in order
					// as its own route with an empty message; for example "Login,Load" gives a
					// call to Login and then one to Load. Spaces are not trimmed, so names must
					// match exactly apart from case.
					string[] initMethods = service.InitMethodCall.Split(',');

					foreach (string initMethod in initMethods)
					{
						TorrolinRoute initRoute = new TorrolinRoute {DestinationComponentName = service.Name, MethodNameToBeCall = initMethod};

						// A null stored message marks this as an init call: later steps skip
						// parsing and saving for it.
						DoProcessSendMessage(messageType, initRoute, string.Empty, dictionaryValues, null);
					}
				}
			}

			TorrolinComponentService method = service.MethodList.Find(x => x.Name.Equals(route.MethodNameToBeCall, StringComparison.InvariantCultureIgnoreCase));

			if (method == null)
			{
				Log.InfoFormat("CommunicationManagerService.TorrolinGateway: Method {0} doesn't exist ", route.MethodNameToBeCall);
				throw new Exception("Method doesn't exist");
			}

			// An init call carries no message and is not a received one: nothing is parsed or stored
			var xmlContent = persistedMessage == null ? new XmlDocument() : XmlUtils.Load(message);

			if (persistedMessage != null)
			{
				// The stored message is named after the XML root element, or gets an empty string
				// when the document has no root.
				persistedMessage.ServiceName = xmlContent.DocumentElement != null ? xmlContent.DocumentElement.Name : string.Empty;
				persistedMessage.TimeStamp = DateTime.Now;
				persistedMessage.Save();
			}

			// Both XPath expressions must be configured, and both must find non-empty values,
			// before the message id and reply endpoint are recorded.
			if (!string.IsNullOrEmpty(messageType.XPathResponsesEndpointValue) &&
			    !string.IsNullOrEmpty(messageType.XPathMessageIdValue))
			{
				string responseMessageId = XmlDocumentAnalyzer.GetXPathNodeValue(messageType.XPathMessageIdValue, xmlContent);
				string serviceUri = XmlDocumentAnalyzer.GetXPathNodeValue(messageType.XPathResponsesEndpointValue, xmlContent);

				if(!string.IsNullOrEmpty(serviceUri) && !string.IsNullOrEmpty(responseMessageId))
				{
					persistedMessage.MessageId = responseMessageId;
					persistedMessage.ServiceUri = serviceUri;
					persistedMessage.Save();
				}
			}
				
			// A reply refers to an earlier message by id; for LMS components, that message's
			// stored ServiceUri becomes the endpoint for this send. When no message matches, the
			// configured endpoint stays and only a log line is written.
			if (!string.IsNullOrEmpty(messageType.XPathResponsesMessageIdValue))
			{
				string responseMessageId = XmlDocumentAnalyzer.GetXPathNodeValue(messageType.XPathResponsesMessageIdValue, xmlContent);

				if (!string.IsNullOrEmpty(responseMessageId) && service.ConnectionType == TorrolinComponentConnectionType.LMS)
				{
					QueueMessage queueMessage = MessageQueue.GetMessage(responseMessageId);

					if (queueMessage != null )
					{
						service.EndPoint = queueMessage.ServiceUri;
						service.ConnectionType = TorrolinComponentConnectionType.LMS;
					}
					else
					{
						Log.InfoFormat("Message Id {0} referenced doesn't exist", responseMessageId);
					}
				}
			}
						
			Dictionary<string, object> wsParams = GetWcfServiceMethodParams(route, method, message, dictionaryValues);

			Dictionary<string, string> paramTypeList = new Dictionary<string, string>();

			// The filter runs lazily while the loop adds entries, so a later parameter whose name
			// was already added is skipped instead of making Add throw; the first type for a name
			// wins.
			foreach (TorrolinServiceMethodParameter param in method.ParamList.Where(x => !paramTypeList.ContainsKey(x.Name)))
			{
				paramTypeList.Add(param.Name, param.Type);
			}

			// The proxy implementation depends on the connection type; a null proxy falls through
			// to the connection-type error at the end.
			IDynamicWebServiceProxy wsProxy = WebServiceProxyFactory.GetWebServiceProxy(service.ConnectionType);

			if (wsProxy != null)
			{
				ThreadStart methodCaller = null;

				string methodSubtype = string.Empty;

				// A method whose single declared parameter is the raw message is flagged with
				// subtype PayloadXml for the proxy.
				if (wsParams.Count == 1 && method.ParamList.Count == 1 && method.ParamList[0].Value.Equals("[Message]", StringComparison.InvariantCultureIgnoreCase))
					methodSubtype = "PayloadXml";

				Log.InfoFormat("TorrolinGateway.ProcessSendMessage: Sending Message by {0} {1}.{2} ", service.ConnectionType, service.ServiceName, method.Name);
				Console.WriteLine("TorrolinGateway.ProcessSendMessage: Sending Message by {0} {1}.{2} ", service.ConnectionType, service.ServiceName, method.Name);

				// The caller gets an immediate answer, either "OK" or the route's FixedResponse,
				// which is saved as the response before a new thread performs the real send.
				if (route.AsynchronousCall)
				{
					try
					{
						methodCaller = delegate()
						{
							try
							{
								// On success the component's answer replaces the immediate one; on
								// failure only Error is set, so ResponseContent keeps the
								// immediate answer.
								string dataResponse = wsProxy.ProcessSendMessage(service.EndPoint, service.ServiceName, method.Name, methodSubtype, method.ContentType, wsParams, paramTypeList);
								
								persistedMessage.ResponseContent = dataResponse;
								persistedMessage.Sent = DateTime.Now;
								persistedMessage.TimeStamp = DateTime.Now;
								persistedMessage.Save();
							}
							catch (Exception e)
							{
								Log.ErrorFormat("Error TorrolinGateway.ProcessSendMessage: Sending Message by {0} {1}.{2}: {3}", service.ConnectionType, service.ServiceName, method.Name, e.Message);
								Console.WriteLine("Error TorrolinGateway.ProcessSendMessage: Sending Message by {0} {1}.{2}: {3} ", service.ConnectionType, service.ServiceName, method.Name, e.Message);
								persistedMessage.Error = e.Message;
								persistedMessage.Save();
							}
						};

						//return job received answer

						string result = "OK";

						if(!string.IsNullOrEmpty(route.FixedResponse))
							result = route.FixedResponse;

						persistedMessage.ResponseContent = result;
						persistedMessage.Sent = DateTime.Now;
						persistedMessage.TimeStamp = DateTime.Now;
						persistedMessage.Save();

						// Started once the job received answer is stored, so the component's answer is not overwritten
						Thread th = new Thread(methodCaller);
						th.Start();  

						return result;
					}
					catch (Exception ex)
					{
						Log.Error("Error creating the thread for sending message", ex);
						throw;
					}
				}

				
				// The synchronous send blocks until the proxy returns.
				string response = wsProxy.ProcessSendMessage(service.EndPoint, service.ServiceName, method.Name, methodSubtype, method.ContentType, wsParams, paramTypeList);

				// Init calls and other sends without a stored message return the raw proxy
				// response, and FixedResponse is not applied to them.
				if (persistedMessage == null)
					return response;
				
				// FixedResponse replaces the component's reply both as the return value and as the
				// saved ResponseContent.
				if(!string.IsNullOrEmpty(route.FixedResponse))
					response = route.FixedResponse; 
				
				persistedMessage.ResponseContent = response;
				persistedMessage.Sent = DateTime.Now;
				persistedMessage.TimeStamp = DateTime.Now;
				persistedMessage.Save();

				return response;
			}

			Log.ErrorFormat("TorrolinGateway.ProcessSendMessage: Connection Type {0} not valid ", service.ConnectionType);
			throw new Exception("Connection Type not valid");
		}

		/// <summary>
		/// Builds one value per declared method parameter, keyed by name; a route parameter with
		/// the same name (ignoring case) overrides the method's own definition. With no route, no
		/// method or no declared parameters, the result is empty.
		/// </summary>
		private static Dictionary<string, object> GetWcfServiceMethodParams(TorrolinRoute route, TorrolinComponentService method, string message, IDictionary<string, string> dictionaryValues)
		{
			Dictionary<string, object> retParamList = new Dictionary<string, object>();

			if (route == null || method == null || method.ParamList.Count == 0)
				return retParamList;
			
			foreach (TorrolinServiceMethodParameter param in method.ParamList)
			{
				TorrolinServiceMethodParameter routeParam = route.ParamList.Find(x => x.Name.Equals(param.Name, StringComparison.InvariantCultureIgnoreCase));

				if (routeParam != null)
				{
					retParamList.Add(routeParam.Name, GetWcfParamValue(routeParam, message, dictionaryValues));
				}
				else
				{
					retParamList.Add(param.Name, GetWcfParamValue(param, message, dictionaryValues));
				}
			}

			return retParamList;
		}

		private static object GetWcfParamValue(TorrolinServiceMethodParameter param, string message, IDictionary<string, string> dictionaryValues)
		{
			object retObject = GetWcfParamValueObject(param, message, dictionaryValues);

			// Xml-typed values are passed as a UTF-8 byte stream of their text; a null value
			// becomes an empty stream, because Convert.ToString of null gives an empty string.
			if (param.Type.Equals("Xml", StringComparison.InvariantCultureIgnoreCase))
			{
				return new MemoryStream(Encoding.UTF8.GetBytes(Convert.ToString(retObject)));
			}

			return retObject;
		}

		private static object GetWcfParamValueObject(TorrolinServiceMethodParameter param, string message, IDictionary<string, string> dictionaryValues)
		{
			// Resolution order: a constant value as written, then the [Message] and [DateTime]
			// markers, then a bracketed dictionary key; anything else yields null.
			if (param.ValueIsConstant)
				return param.Value;

			if (param.Value.Equals("[Message]", StringComparison.InvariantCultureIgnoreCase))
				return message;

			if (param.Value.Equals("[DateTime]", StringComparison.InvariantCultureIgnoreCase))
				return DateTime.Now;


			// PROV: Los valores de los diccionarios vienen con el nombre nombre entre [ y ]. 
			// Ejemplo: Si un parametro Uri tiene Value = [Uri], tendrá que existir un elemento
			// en dictionaryValues que indique como valor Uri y como texto "http//.../services/lms.svc"
			if (dictionaryValues != null && param.Value.StartsWith("[") && param.Value.EndsWith("]"))
			{
				// Length - 2 drops both brackets: "[CourseId]" has 10 characters, so Substring(1,
				// 8) yields "CourseId".
				string valueOfDictionaryKey = param.Value.Substring(1, param.Value.Length - 2);
				if (dictionaryValues.ContainsKey(valueOfDictionaryKey))
				{
					return dictionaryValues[valueOfDictionaryKey];
				}
			}
			
			// Null is also the result for a missing key or when no dictionary was passed.
			return null;
		}

	}
}
