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
        /// <param name="pStServidor">Nombre del servidor</param>
        /// <param name="pStPuerto">Puerto del servidor</param>
        public ServiceWrapper(string pStServidor, string pStPuerto)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + pStServidor + ":" + pStPuerto + "/" + typeof(T).Name));

            Channel = factory.CreateChannel();
        }
    }
}
