using System.ServiceModel;
using System.Xml;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel of contract T to the application server at host valueA, port
    /// valueB, on net.tcp://{valueA}:{valueB}/{name of T}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            // Data packets (byte[]) of a client dataset exceed the default message size and reader quotas.
            var binding = new NetTcpBinding(SecurityMode.None);
            binding.MaxReceivedMessageSize = binding.MaxBufferSize = int.MaxValue;
            binding.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
            var address = new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", valueA, valueB, typeof(T).Name));
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
