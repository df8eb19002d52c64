// Stand-in for the Castle.ActiveRecord package, which no registry serves here: only the members
// that the Communication Manager and the fake components call, doing the work through NHibernate.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Criterion;
using NHibernate.Tool.hbm2ddl;
using Castle.ActiveRecord.Framework.Config;

namespace Castle.ActiveRecord
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActiveRecordAttribute : Attribute
    {
    }

    public enum PrimaryKeyType
    {
        Identity
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
        public PrimaryKeyAttribute(PrimaryKeyType type)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyAttribute : Attribute
    {
    }

    public enum TransactionMode
    {
        New
    }

    public enum OnDispose
    {
        Commit
    }

    /// <summary>
    /// Builds one NHibernate session factory per Initialize call, for the types given to it.
    /// </summary>
    public static class ActiveRecordStarter
    {
        internal static readonly Dictionary<Type, ISessionFactory> Factories = new Dictionary<Type, ISessionFactory>();
        private static Configuration _lastConfiguration;

        public static void Initialize(InPlaceConfigurationSource source, params Type[] types)
        {
            var configuration = new Configuration();
            configuration.SetProperties(source.Properties[typeof(ActiveRecordBase)]);
            foreach (Type type in types)
                configuration.AddXmlString(Mapping(type));
            ISessionFactory factory = configuration.BuildSessionFactory();
            lock (Factories)
            {
                foreach (Type type in types)
                    Factories[type] = factory;
                _lastConfiguration = configuration;
            }
        }

        /// <summary>
        /// Creates the tables of the last Initialize call through its own connection provider.
        /// </summary>
        public static void CreateSchema()
        {
            lock (TransactionScope.DatabaseLock)
                new SchemaExport(_lastConfiguration).Create(false, true);
        }

        private static string Mapping(Type type)
        {
            var xml = new StringBuilder();
            xml.AppendFormat("<hibernate-mapping xmlns=\"urn:nhibernate-mapping-2.2\"><class name=\"{0}\" table=\"{1}\" lazy=\"false\">",
                type.AssemblyQualifiedName, type.Name);
            foreach (PropertyInfo property in type.GetProperties().Where(p => p.IsDefined(typeof(PrimaryKeyAttribute), true)))
                xml.AppendFormat("<id name=\"{0}\"><generator class=\"identity\"/></id>", property.Name);
            foreach (PropertyInfo property in type.GetProperties().Where(p => p.IsDefined(typeof(PropertyAttribute), true)))
                xml.AppendFormat("<property name=\"{0}\"/>", property.Name);
            return xml.Append("</class></hibernate-mapping>").ToString();
        }
    }

    /// <summary>
    /// One session and transaction per session factory for the calls made inside it on this
    /// thread; holds the database lock from creation to disposal. As no two transactions overlap,
    /// any isolation level reads the same, and the one asked for is not handed on: the SQLite
    /// provider refuses all but ReadCommitted and Serializable.
    /// </summary>
    public class TransactionScope : IDisposable
    {
        /// <summary>
        /// The sessions share one SQLite connection, so no two transactions may overlap.
        /// </summary>
        internal static readonly object DatabaseLock = new object();

        [ThreadStatic]
        private static TransactionScope _current;

        private readonly TransactionScope _parent;
        private readonly Dictionary<ISessionFactory, ISession> _sessions = new Dictionary<ISessionFactory, ISession>();

        public TransactionScope(TransactionMode mode, IsolationLevel isolationLevel, OnDispose onDispose)
        {
            Monitor.Enter(DatabaseLock);
            _parent = _current;
            _current = this;
        }

        internal static T Run<T>(Type entityType, Func<ISession, T> work)
        {
            ISessionFactory factory;
            lock (ActiveRecordStarter.Factories)
                factory = ActiveRecordStarter.Factories[entityType];
            if (_current != null)
                return work(_current.Session(factory));
            using (var scope = new TransactionScope(TransactionMode.New, IsolationLevel.Unspecified, OnDispose.Commit))
                return work(scope.Session(factory));
        }

        private ISession Session(ISessionFactory factory)
        {
            ISession session;
            if (!_sessions.TryGetValue(factory, out session))
            {
                session = factory.OpenSession();
                session.BeginTransaction();
                _sessions.Add(factory, session);
            }
            return session;
        }

        public void Dispose()
        {
            try
            {
                foreach (ISession session in _sessions.Values)
                    using (session)
                        session.Transaction.Commit();
            }
            finally
            {
                _current = _parent;
                Monitor.Exit(DatabaseLock);
            }
        }
    }

    public abstract class ActiveRecordBase
    {
        public virtual void Save()
        {
            TransactionScope.Run(GetType(), session => { session.SaveOrUpdate(this); session.Flush(); return 0; });
        }

        public virtual void Delete()
        {
            TransactionScope.Run(GetType(), session => { session.Delete(this); session.Flush(); return 0; });
        }
    }

    public abstract class ActiveRecordBase<T> : ActiveRecordBase where T : class
    {
        public static T FindFirst(params ICriterion[] criteria)
        {
            return TransactionScope.Run(typeof(T), session =>
            {
                ICriteria query = session.CreateCriteria(typeof(T)).SetMaxResults(1);
                foreach (ICriterion criterion in criteria)
                    query.Add(criterion);
                return query.List<T>().FirstOrDefault();
            });
        }
    }
}

namespace Castle.ActiveRecord.Framework.Config
{
    public class InPlaceConfigurationSource
    {
        internal readonly Dictionary<Type, IDictionary<string, string>> Properties = new Dictionary<Type, IDictionary<string, string>>();

        public void Add(Type type, IDictionary<string, string> properties)
        {
            Properties[type] = properties;
        }
    }
}
