/*
 * Swaps each operation's default data-contract serializer behavior for one that adds the types
 * named by [ServiceKnownType] on the operation's synchronous method to every serializer it builds.
 * Callers run Apply on a contract right after building its endpoint, before creating a channel or
 * opening a host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    // Serializes each operation with the known types its [ServiceKnownType] attributes declare,
    // which Mono does not read from synchronous operations.
    public class KnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        readonly Type[] tipos;

        KnownTypesBehavior(OperationDescription operation, Type[] tipos) : base(operation)
        {
            this.tipos = tipos;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            // The operation's own known types stay first and the attribute types are appended
            // after them.
            return base.CreateSerializer(type, name, ns, knownTypes.Concat(tipos).ToList());
        }

        public static void Apply(ContractDescription contract)
        {
            foreach (OperationDescription operation in contract.Operations)
            {
                // Inherited attributes are not read, and a method without any yields an empty
                // array.
                Type[] tipos = operation.SyncMethod.GetCustomAttributes(typeof(ServiceKnownTypeAttribute), false)
                    .Cast<ServiceKnownTypeAttribute>().Select(a => a.Type).ToArray();
                // The default behavior comes out first so that this one builds the operation's
                // serializers.
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesBehavior(operation, tipos));
            }
        }
    }
}
