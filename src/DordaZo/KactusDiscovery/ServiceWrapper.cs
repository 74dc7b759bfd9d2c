using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string direccion, string servicio)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), "net.tcp://" + direccion + "/" + servicio);
            // Must come before CreateChannel so the channel picks up the known types.
            KnownTypesBehavior.Apply(factory.Endpoint.Contract);
            Channel = factory.CreateChannel();
        }
    }
}
