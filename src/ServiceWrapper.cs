namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Builds a WCF session channel of type T to the application server: the endpoint is the
    /// server's address with the project as the next path segment.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string address, string project)
        {
            var endpoint = new EndpointAddress(address.TrimEnd('/') + "/" + project);
            this.Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), endpoint).CreateChannel();
        }

        public T Channel { get; }
    }
}
