using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        // valueA: host:port of the Gapso server; valueB: the service's name.
        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), "net.tcp://" + valueA + "/" + valueB);
            KnownTypesBehavior.Apply(factory.Endpoint.Contract);
            Channel = factory.CreateChannel();
        }
    }
}
