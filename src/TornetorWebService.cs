using System;
using System.ServiceModel;

namespace SELREVIK.TornetorWebService
{
    /// <summary>
    /// Contract of the order web service. The calls are posted by hand as SOAP envelopes, so the
    /// client is used only for the address of its configured endpoint.
    /// </summary>
    [ServiceContract(Namespace = "urn:TornetorWebservice")]
    public interface TornetorWebservicePort
    {
    }

    /// <summary>
    /// Client of the endpoint named in the configuration file.
    /// </summary>
    public class TornetorWebservicePortClient : ClientBase<TornetorWebservicePort>
    {
        public TornetorWebservicePortClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }
    }

    /// <summary>
    /// The orders of a pegarPedidos answer; IntegraTornetor reads them into ListPedidos instead.
    /// </summary>
    [Serializable]
    public class Pedidos
    {
    }
}
