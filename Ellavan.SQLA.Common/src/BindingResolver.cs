/*
 * Maps each WCF binding configuration type to a factory that builds a fresh, default binding of
 * the matching kind. Callers can identify a binding either by its collection element or by its
 * configuration element. Both lookups read one shared table that is built once and only read
 * afterwards. An exact type match picks the entry, and its factory makes a new binding on every
 * call. A type with no entry yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.MsmqIntegration;

internal static class BindingResolver
{
    /// <summary>
    /// Created during type initialization. Lookups scan its entries instead of hashing, because
    /// BindingKey keeps default reference equality.
    /// </summary>
    private static readonly IDictionary<BindingKey, BindingFactory> bindingProducers = CreateBindingProducers();

    /// <summary>
    /// Compares with ==, so a subclass of a mapped collection type finds nothing and the result is
    /// null. Each collection type appears once, so at most one entry can match.
    /// </summary>
    public static Binding ResolveCollectionBinding(BindingCollectionElement collection)
    {
        return bindingProducers.Where(_ => _.Key.GetCollectionType() == collection.GetType()).
            Select(_ => _.Value.CreateBinding()).
            FirstOrDefault();
    }

    /// <summary>
    /// Works like ResolveCollectionBinding but matches the configuration element type. For example,
    /// a NetTcpBindingElement gives a new NetTcpBinding with default settings.
    /// </summary>
    public static Binding ResolveElementBinding(IBindingConfigurationElement binding)
    {
        return bindingProducers.Where(_ => _.Key.GetElementType() == binding.GetType()).
            Select(_ => _.Value.CreateBinding()).
            FirstOrDefault();
    }

    /// <summary>
    /// The four Mex entries call MetadataExchangeBindings factory methods instead of parameterless
    /// constructors.
    /// </summary>
    static IDictionary<BindingKey, BindingFactory> CreateBindingProducers()
    {
        return new Dictionary<BindingKey, BindingFactory>
        {
            {new BindingKey(typeof(CustomBindingCollectionElement), typeof(CustomBindingElement)), new TypedBindingFactory<CustomBinding>()},
            {new BindingKey(typeof(BasicHttpBindingCollectionElement), typeof(BasicHttpBindingElement)), new TypedBindingFactory<BasicHttpBinding>()},
            {new BindingKey(typeof(NetMsmqBindingCollectionElement), typeof(NetMsmqBindingElement)), new TypedBindingFactory<NetMsmqBinding>()},
            {new BindingKey(typeof(MsmqIntegrationBindingCollectionElement), typeof(System.ServiceModel.Configuration.MsmqIntegrationBindingElement)), new TypedBindingFactory<MsmqIntegrationBinding>()},
            {new BindingKey(typeof(NetNamedPipeBindingCollectionElement), typeof(NetNamedPipeBindingElement)), new TypedBindingFactory<NetNamedPipeBinding>()},
            {new BindingKey(typeof(NetPeerTcpBindingCollectionElement), typeof(NetPeerTcpBindingElement)), new TypedBindingFactory<NetPeerTcpBinding>()},
            {new BindingKey(typeof(NetTcpBindingCollectionElement), typeof(NetTcpBindingElement)), new TypedBindingFactory<NetTcpBinding>()},
            {new BindingKey(typeof(WSDualHttpBindingCollectionElement), typeof(WSDualHttpBindingElement)), new TypedBindingFactory<WSDualHttpBinding>()},
            {new BindingKey(typeof(WSHttpBindingCollectionElement), typeof(WSHttpBindingElement)), new TypedBindingFactory<WSHttpBinding>()},
            {new BindingKey(typeof(WS2007HttpBindingCollectionElement), typeof(WS2007HttpBindingElement)), new TypedBindingFactory<WS2007HttpBinding>()},
            {new BindingKey(typeof(WSFederationHttpBindingCollectionElement), typeof(WSFederationHttpBindingElement)), new TypedBindingFactory<WSFederationHttpBinding>()},
            {new BindingKey(typeof(WS2007FederationHttpBindingCollectionElement), typeof(WS2007FederationHttpBindingElement)), new TypedBindingFactory<WS2007FederationHttpBinding>()},
            {new BindingKey(typeof(MexHttpBindingCollectionElement), typeof(MexHttpBindingElement)), new DelegateBindingFactory<WSHttpBinding>(MetadataExchangeBindings.CreateMexHttpBinding)},
            {new BindingKey(typeof(MexHttpsBindingCollectionElement), typeof(MexHttpsBindingElement)), new DelegateBindingFactory<WSHttpBinding>(MetadataExchangeBindings.CreateMexHttpsBinding)},
            {new BindingKey(typeof(MexNamedPipeBindingCollectionElement), typeof(MexNamedPipeBindingElement)), new DelegateBindingFactory<CustomBinding>(MetadataExchangeBindings.CreateMexNamedPipeBinding)},
            {new BindingKey(typeof(MexTcpBindingCollectionElement), typeof(MexTcpBindingElement)), new DelegateBindingFactory<CustomBinding>(MetadataExchangeBindings.CreateMexTcpBinding)}
        };
    }

    /// <summary>
    /// Holds both configuration types for an entry, so either lookup can match the same factory.
    /// </summary>
    sealed class BindingKey
    {
        Type bindingElementType, collectionType;

        public BindingKey(Type collectionType, Type bindingElementType)
        {
            SetCollectionType(collectionType);
            SetElementType(bindingElementType);
        }

        public Type GetCollectionType()
        {
            return collectionType;
        }

        void SetCollectionType(Type value)
        {
            collectionType = value;
        }

        public Type GetElementType()
        {
            return bindingElementType;
        }

        void SetElementType(Type value)
        {
            bindingElementType = value;
        }
    }

    abstract class BindingFactory
    {
        public abstract Binding CreateBinding();
    }

    /// <summary>
    /// Returns whatever the delegate builds. TBinding only has to meet the constraint inherited
    /// from TypedBindingFactory.
    /// </summary>
    sealed class DelegateBindingFactory<TBinding> : TypedBindingFactory<TBinding>
        where TBinding : Binding, new()
    {
        readonly Func<Binding> binding;

        public DelegateBindingFactory(Func<Binding> binding){this.binding = binding;}

        public override Binding CreateBinding() { return binding(); }
    }

    /// <summary>
    /// Calls the parameterless constructor, so the binding carries default settings and is never
    /// shared between callers.
    /// </summary>
    class TypedBindingFactory<TBinding> : BindingFactory
        where TBinding : Binding, new()
    {
        public override Binding CreateBinding()
        {
            return new TBinding();
        }
    }
}
