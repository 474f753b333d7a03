// Stand-in for the application server, not that server: it hosts IKEd3pacoWCF on Mono's WCF so
// that KEd3paco has a session to talk to.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using KEd3pacoBD.ServiceReference;

namespace AppServer
{
    /// <summary>
    /// Abre el servicio en net.tcp://localhost:PUERTO/IKEd3pacoWCF y lo deja abierto hasta que se
    /// termina el proceso.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            ServiceHost host = new ServiceHost(typeof(KEd3pacoServicio));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKEd3pacoWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + args[0] + "/IKEd3pacoWCF");

            foreach (OperationDescription operacion in endpoint.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorConArreglos(operacion));
            }

            host.Open();
            foreach (ChannelDispatcher despachador in host.ChannelDispatchers)
                despachador.ErrorHandlers.Add(new FallaRelacionada());
            Console.WriteLine("AppServer escuchando en " + endpoint.Address.Uri);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>
    /// Mono's WCF ignores [ServiceKnownType] on synchronous operations, so every serializer is
    /// told about object[] here.
    /// </summary>
    class SerializadorConArreglos : DataContractSerializerOperationBehavior
    {
        public SerializadorConArreglos(OperationDescription operacion) : base(operacion)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }));
        }
    }

    /// <summary>
    /// Mono's WCF sends a fault without RelatesTo, which a .NET client cannot match to its request,
    /// and it cannot write a fault code without a name: each fault is built here instead.
    /// </summary>
    class FallaRelacionada : IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), error.Message),
                "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }
}
