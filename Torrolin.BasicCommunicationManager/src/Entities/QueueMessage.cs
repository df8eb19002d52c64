/*
 * Stores one message handled by the communication manager as a database row through Castle
 * ActiveRecord, whose inherited Save writes the current field values. The gateway fills it in
 * stages: the root element name and time stamp on receipt, then the message id and reply endpoint
 * when XPath finds them, then the response and send time, or the error text if an asynchronous
 * send fails.
 */
using System;
using Castle.ActiveRecord;

namespace Torrolin.BasicCommunicationManager.Entities
{
	[ActiveRecord]
	public class QueueMessage : ActiveRecordBase<QueueMessage>
	{
		private int _id;
		private string _messageId;
		private string _serviceName;
		private string _messageType;
		private string _serviceUri;
		private string _destination;
		private string _error;
		private string _messageContent;
		private DateTime? _timeStamp;
		private DateTime? _received;
		private DateTime? _analyzed;
		private DateTime? _processed;
		private DateTime? _sent;
		private string _responseContent;
		
		/// <summary>
		/// Identity key assigned by the database on insert, so a new instance holds 0 until its
		/// first Save.
		/// </summary>
		[PrimaryKey(PrimaryKeyType.Identity)]
		public int Id
		{
			get { return _id; }
			set { _id = value; }
		}

		[Property]
		public string MessageId
		{
			get { return _messageId; }
			set { _messageId = value; }
		}
		
		[Property]
		public string ServiceName
		{
			get { return _serviceName; }
			set { _serviceName = value; }
		}

		[Property]
		public string MessageType
		{
			get { return _messageType; }
			set { _messageType = value; }
		}

		/// <summary>
		/// Reply endpoint read from the message; when a later LMS message references this one's id
		/// through the queue, the gateway sends that message to this address.
		/// </summary>
		[Property]
		public string ServiceUri
		{
			get { return _serviceUri; }
			set { _serviceUri = value; }
		}

		[Property]
		public string Destination
		{
			get { return _destination; }
			set { _destination = value; }
		}

		[Property]
		public string Error
		{
			get { return _error; }
			set { _error = value; }
		}
		
		[Property]
		public string MessageContent
		{
			get { return _messageContent; }
			set { _messageContent = value; }
		}

		[Property]
		public DateTime? TimeStamp
		{
			get { return _timeStamp; }
			set { _timeStamp = value; }
		}

		[Property]
		public DateTime? Received
		{
			get { return _received; }
			set { _received = value; }
		}

		[Property]
		public DateTime? Analyzed
		{
			get { return _analyzed; }
			set { _analyzed = value; }
		}

		[Property]
		public DateTime? Processed
		{
			get { return _processed; }
			set { _processed = value; }
		}

		[Property]
		public DateTime? Sent
		{
			get { return _sent; }
			set { _sent = value; }
		}

		[Property]
		public string ResponseContent
		{
			get { return _responseContent; }
			set { _responseContent = value; }
		}
	}
}
