using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the session channel to a service of the application server, at
    /// net.tcp://host:port/ followed by the contract's name.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Channel made by the factory; its session opens with the first call.
        /// </summary>
        public T Channel { get; private set; }

        /// <summary>
        /// Crea el canal hacia el servidor de aplicaciones.
        /// </summary>
        /// <param name="valueA">Nombre del servidor</param>
        /// <param name="valueB">Puerto del servidor</param>
        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name));

            Channel = factory.CreateChannel();
        }
    }
}
