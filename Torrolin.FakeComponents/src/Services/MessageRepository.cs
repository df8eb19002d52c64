/*
 * Stores notification texts as ServiceMessage records through ActiveRecord, backed by an in-memory
 * SQLite database. Initialize configures ActiveRecord once under a lock and creates the schema.
 * SaveMessage only writes after that has finished.
 */
using System;
using System.Collections.Generic;
using Castle.ActiveRecord;
using Castle.ActiveRecord.Framework.Config;
using Torrolin.FakeComponents.Entities;

namespace Torrolin.FakeComponents.Services
{
    /// <summary>
    /// Static holder that stores each notification as a ServiceMessage once Initialize has set up
    /// the in-memory store; before that, SaveMessage keeps nothing.
    /// </summary>
    public class MessageRepository 
    {
        /// <summary>
        /// Set only after CreateSchema, so SaveMessage never writes before the table exists;
        /// SaveMessage reads it without taking the lock.
        /// </summary>
        static bool _initialized = false;
        private static readonly object SyncObject = new object();

        public static void Initialize()
        {
            // Callers in parallel threads initialize at most once; a second caller waits, then
            // returns early.
            lock (SyncObject)
            {
                if (_initialized)
                    return;

                InPlaceConfigurationSource source = new InPlaceConfigurationSource();

                Dictionary<string, string> properties = new Dictionary<string, string>();

                properties["connection.driver_class"] = "NHibernate.Driver.SQLite20Driver";
                properties["dialect"] = "NHibernate.Dialect.SQLiteDialect";
                properties["connection.provider"] = "Torrolin.FakeComponents.Services.SqLiteInMemoryConnectionProvider, Torrolin.FakeComponents";
                // An in-memory SQLite database lives only as long as its connection, so the
                // connection handling above decides how long the stored messages remain.
                properties["connection.connection_string"] = "Data Source=:memory:;Version=3;New=True;";
                properties["connection.release_mode"] = "on_close";
                properties["proxyfactory.factory_class"] = "NHibernate.ByteCode.Castle.ProxyFactoryFactory, NHibernate.ByteCode.Castle";

                source.Add(typeof(ActiveRecordBase), properties);

                ActiveRecordStarter.Initialize(source, typeof(ServiceMessage));
                ActiveRecordStarter.CreateSchema();

                _initialized = true;
            }
        }

        /// <summary>
        /// All members are static; the private constructor prevents instances.
        /// </summary>
        private MessageRepository()
        {
        }

        public static void SaveMessage(string message, string serviceName)
        {
            if (!_initialized)
                return;

            // Received is local time when the message is saved.
            new ServiceMessage { MessageContent = message, ServiceName = serviceName, Received = DateTime.Now }.Save();
        }       
    }
}
