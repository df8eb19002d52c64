// Stand-in for the NHibernate.ByteCode.Castle package, which no registry serves here: the
// configuration names this class, and NHibernate's own proxy factory factory does the work.
namespace NHibernate.ByteCode.Castle
{
    public class ProxyFactoryFactory : global::NHibernate.Bytecode.DefaultProxyFactoryFactory
    {
    }
}
