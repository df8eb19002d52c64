/*
 * Provides one shared message queue backed by an in-memory SQLite database through Castle
 * ActiveRecord and NHibernate. GetInstance creates the instance under a static lock and calls
 * Initialize before handing it out. Initialize configures ActiveRecord for QueueMessage and
 * RegisteredLmsService and builds their tables. RegisterLms, UnRegisterLms and EnqueueMessage
 * refuse to run until Initialize has set its flag. Each data method then opens its own new
 * transaction scope, which commits when disposed. Registration looks a Uri up before inserting it,
 * and GetMessage finds a stored message by its MessageId.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Castle.ActiveRecord;
using Castle.ActiveRecord.Framework.Config;
using Torrolin.BasicCommunicationManager.Entities;
using NHibernate.Criterion;

namespace Torrolin.BasicCommunicationManager.Services
{
	/// <summary>
	/// MessageQueue Implementation using Castle.ActiveRecord
	/// </summary>
	public class ActiveRecordMessageQueue : IMessageQueue
	{
        private const string QueueStringConnection = "QUEUE_STRING_CONNECTION";
		/// <summary>
		/// Set only after CreateSchema returns; if configuration throws, it stays false and a later
		/// Initialize call tries again.
		/// </summary>
		private bool _initialized = false;
        /// <summary>
        /// Assigned only after Initialize has returned, so GetInstance hands out an instance whose
        /// schema has already been created.
        /// </summary>
        private static IMessageQueue _currentInstance;

		/// <summary>
		/// Static and shared by Initialize and GetInstance, so instance creation and schema setup
		/// are serialized across threads.
		/// </summary>
		private static readonly object SyncObject = new object();

		/// <summary>
		/// Prevent external instance creation.
		/// </summary>
		private ActiveRecordMessageQueue()
		{
		}

		#region IMessageQueue implementation

		/// <summary>
		/// Initializes an instance of ActiveRecordMessageQueue.
		/// </summary>
		public void Initialize()
		{
			// Fast path without the lock; the check is repeated inside the lock because another
			// thread may finish initializing while this one waits.
			if(_initialized)
				return;
			lock (SyncObject)
			{
				if(_initialized)
					return;

				InPlaceConfigurationSource source = new InPlaceConfigurationSource();

				Dictionary<string, string> properties = new Dictionary<string, string>();

                properties["connection.driver_class"] = "NHibernate.Driver.SQLite20Driver";
                properties["dialect"] = "NHibernate.Dialect.SQLiteDialect";
                // An in-memory SQLite database lives only as long as the connection that opened
                // it, so whether the schema and saved rows persist depends on how this provider
                // hands out connections.
                properties["connection.provider"] = "Torrolin.BasicCommunicationManager.Services.SqLiteInMemoryConnectionProvider, Torrolin.BasicCommunicationManager";
                properties["connection.connection_string"] = "Data Source=:memory:;Version=3;New=True;";
                properties["connection.release_mode"] = "on_close";
                properties["proxyfactory.factory_class"] = "NHibernate.ByteCode.Castle.ProxyFactoryFactory, NHibernate.ByteCode.Castle";

				// Keying the properties on ActiveRecordBase makes them the default configuration
				// for every ActiveRecord type initialized below.
				source.Add(typeof(ActiveRecordBase), properties);
				
				ActiveRecordStarter.Initialize(source, typeof(QueueMessage), typeof(RegisteredLmsService));
				ActiveRecordStarter.CreateSchema();

				_initialized = true;
			}
		}

		/// <summary>
		/// Registers LMS uri in the service component
		/// </summary>
		/// <param name="lmsUri">LMS Uri</param>
		public void RegisterLms(string lmsUri)
		{
			if (!_initialized)
				throw new NotSupportedException("ActiveRecordMessageQueue has to be initializated");


			// The scope commits on dispose, and that includes the early return when the Uri is
			// already registered.
			using (new TransactionScope(TransactionMode.New, IsolationLevel.ReadUncommitted, OnDispose.Commit))
			{
				RegisteredLmsService lmsService =
					RegisteredLmsService.FindFirst(Restrictions.Eq("Uri", lmsUri));

				// An existing row for this Uri ends the call, so registering the same Uri twice
				// does not add a second row.
				if (lmsService != null)
					return;

                lmsService = new RegisteredLmsService() {Uri = lmsUri};
				lmsService.Save();
			}

			
		}

		/// <summary>
		/// UnRegisters LMS uri from the service component
		/// </summary>
		/// <param name="lmsUri">LMS Uri</param>
		public void UnRegisterLms(string lmsUri)
		{
			if (!_initialized)
				throw new NotSupportedException("ActiveRecordMessageQueue has to be initializated");

			
			using (new TransactionScope(TransactionMode.New, IsolationLevel.ReadUncommitted, OnDispose.Commit))
			{
				RegisteredLmsService lmsService =
					RegisteredLmsService.FindFirst(Restrictions.Eq("Uri", lmsUri));

				// A Uri that was never registered is ignored rather than reported.
				if (lmsService == null)
					return;

				lmsService.Delete();
			}	
		}

		/// <summary>
		///  Enqueues a message
		/// </summary>
		/// <param name="message"></param>
		public void EnqueueMessage(QueueMessage message)
		{
			if (!_initialized)
				throw new NotSupportedException("ActiveRecordMessageQueue has to be initializated");

			using (new TransactionScope(TransactionMode.New, IsolationLevel.ReadUncommitted, OnDispose.Commit))
			{
				// The save is committed when the scope is disposed at the end of this block.
				message.Save();
			}
		}

        /// <summary>
        ///  Gets a message
        /// </summary>
        /// <param name="messageId"></param>
		public QueueMessage GetMessage(string messageId)
        {
            // Returns the first message whose MessageId equals the argument, or null when none
            // matches; unlike the other methods, it does not check the initialized flag.
            using (new TransactionScope(TransactionMode.New, IsolationLevel.ReadUncommitted, OnDispose.Commit))
            {
                return QueueMessage.FindFirst(Restrictions.Eq("MessageId", messageId));
            }
        }

		#endregion


        /// <summary>
        ///  Gets the singleton instance of the ActiveRecordMessageQueue
        /// </summary>
        public static IMessageQueue GetInstance()
        {
            if (_currentInstance != null)
                return _currentInstance;

            lock (SyncObject)
            {
                if (_currentInstance != null)
                    return _currentInstance;

                var instance = new ActiveRecordMessageQueue();
                // Initialize runs before the instance is published, so if it throws,
                // _currentInstance stays null and the next caller starts over.
                instance.Initialize();
                _currentInstance = instance;

                return _currentInstance;
            }
        }
    }
}
