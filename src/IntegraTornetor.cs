/*
 * Calls a SOAP order service for an integration client. Each public call reads the endpoint
 * address from the configured service client, builds an envelope by string concatenation, posts it
 * with HttpWebRequest and maps the reply onto a result object. Most calls read status and message
 * from the fourth table a DataSet infers from the reply. PegarPedidos instead strips namespaces
 * and prefixes and passes the text through XmlSerializer. The token returned by Login must be
 * passed to every later call, and GravaAquivo appends text to a daily trace file whose paths come
 * from the static fields.
 */
namespace SELREVIK
{
    /// <summary>
    /// Classe Principal da Integração
    /// </summary>
    using System;
    using System.IO;
    using System.Reflection;
    using System.Configuration;
    using System.Net;
    using System.Data;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Xml.Linq;
    using System.Text;
    using System.Security;
    using System.Linq;
    using System.Text.RegularExpressions;
    /// <summary>
    /// Binary serialization of an instance also serializes every field, so the result objects held
    /// below must themselves be serializable for that to succeed.
    /// </summary>
    [Serializable]
    public class IntegraTornetor
    {
        #region << Atributos >>

        /// <summary>
        /// Format pattern for the trace file path, with {0} standing for the day in both the folder
        /// and the file name. When AppSettings TRACK is set and non-empty, "\{0}\Track_{0}.txt" is
        /// appended to it; otherwise the path is built under a Track folder beside the executing
        /// assembly. Path.GetDirectoryName on the CodeBase URI leaves a leading "file:\" that the
        /// Replace strips, so "file:\C:\app" plus "\Track\{0}\Track_{0}.txt" becomes
        /// "C:\app\Track\{0}\Track_{0}.txt". Static initialisers run once, when the type is first
        /// used.
        /// </summary>
        public static string TRACK = ConfigurationManager.AppSettings["TRACK"] != null ? (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["TRACK"].ToString()) ? String.Concat(ConfigurationManager.AppSettings["TRACK"].ToString(), "\\{0}\\Track_{0}.txt") : (Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase) + "\\Track\\{0}\\Track_{0}.txt").Replace("file:\\", String.Empty)) : (Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase) + "\\Track\\{0}\\Track_{0}.txt").Replace("file:\\", String.Empty); 
        /// <summary>
        /// Root trace folder. It comes from AppSettings TRACKDIRECTORY when that is set and
        /// non-empty, else it is the same assembly-relative Track folder that TRACK falls back to.
        /// </summary>
        public static string TRACKDIRECTORY = ConfigurationManager.AppSettings["TRACKDIRECTORY"] != null ? (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["TRACKDIRECTORY"].ToString())  ? ConfigurationManager.AppSettings["TRACKDIRECTORY"].ToString() : (Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase) + "\\Track").Replace("file:\\", String.Empty)) : (Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase) + "\\Track").Replace("file:\\", String.Empty);
        /// <summary>
        /// Pattern for the per-day folder. A configured value gets the platform separator and {0}
        /// appended, and the fallback is Track\{0} beside the assembly. GravaAquivo creates this
        /// folder before writing the TRACK file, so the file write only finds its folder when both
        /// settings point at the same base. That holds for the defaults but not automatically when
        /// the settings are configured separately.
        /// </summary>
        public static string TRACKDIRECTORYDATE = ConfigurationManager.AppSettings["TRACKDIRECTORYDATE"] != null ? (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["TRACKDIRECTORYDATE"].ToString()) ? String.Concat(ConfigurationManager.AppSettings["TRACKDIRECTORYDATE"].ToString(), Path.DirectorySeparatorChar + "{0}") : (Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase) + "\\Track\\{0}").Replace("file:\\", String.Empty)) : (Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase) + "\\Track\\{0}").Replace("file:\\", String.Empty);

        /// <summary>
        /// Login replaces this object on every call, so a failed login never hands back an earlier
        /// token.
        /// </summary>
        private IntegraQuamerenLogin ologin;
        /// <summary>
        /// Created once in SetInstance and reused by their methods. Any field that a reply does not
        /// overwrite keeps its value from an earlier call on the same instance.
        /// </summary>
        private IntegraTornetorPegarPedidos oPegarPedidos;
        private IntegraTornetorAceitarPedido oAceitarPedido;
        private IntegraTornetorInformarEstoque oInformarEstoque;
        private IntegraTornetorFaturarPedido oFaturarPedido;
        private IntegraTornetorEntegrarPedido oEntegrarPedido;
        private IntegraTornetorRecusarItens oRecusarItens;
        private IntegraTornetorEnviarRemessaReserva oRemessaReserva;
        #endregion

        #region << Metodos Publicos >>
        /// <summary>
        /// Appends one timestamped entry with the given text to today's trace file, creating the
        /// root and day folders first. The day is formatted dd-MM-yyyy and substituted for every
        /// {0} in the patterns, so each day gets its own folder and file.
        /// </summary>
        public void GravaAquivo(String Arquivo)
        {
            try
            {
                // The root check comes before the day check. Directory.CreateDirectory also
                // creates missing parents and does nothing when the folder already exists.
                if (!Directory.Exists(TRACKDIRECTORY))
                    Directory.CreateDirectory(TRACKDIRECTORY);

                // DateTime.Now is read separately here, in the next line and for the file name. A
                // call that straddles midnight can therefore create one day's folder and then
                // write the next day's file.
                if (!Directory.Exists(String.Format(TRACKDIRECTORYDATE, System.DateTime.Now.ToString("dd-MM-yyyy"))))
                    Directory.CreateDirectory(String.Format(TRACKDIRECTORYDATE, System.DateTime.Now.ToString("dd-MM-yyyy")));

                // The argument true opens the file for appending and creates it when absent.
                // Encoding.Default writes with the machine's default code page, so characters
                // outside that page may not survive.
                using (StreamWriter arquivoSQL = new StreamWriter(String.Format(TRACK, System.DateTime.Now.ToString("dd-MM-yyyy")), true, Encoding.Default))
                {
                    // Each entry starts with a row of asterisks and a blank line, then the time as
                    // 24-hour HH:mm:ss; the date is carried by the file name.
                    arquivoSQL.WriteLine(String.Format("********************\r\n\r\nHora: [{0:HH:mm:ss}]", System.DateTime.Now));
                    // The text is placed inside "Json: [...]" as is, with no escaping, so brackets
                    // or line breaks in it show up verbatim in the trace.
                    arquivoSQL.WriteLine(String.Format("\r\nJson: [{0}]\r\n", Arquivo));
                    arquivoSQL.Flush();
                    arquivoSQL.Close();
                }
            }
            catch (Exception ex)
            {
                // IO and permission errors reach the caller, so a failed trace write interrupts
                // whatever operation asked for it.
                throw ex;
            }
        }

        /// <summary>
        /// Building the wrapper only allocates the result objects; no network traffic happens until
        /// a public method runs.
        /// </summary>
        public IntegraTornetor()
        {
            SetInstance();
        }

        /// <summary>
        /// The non-login methods write into their field without a null check, so they depend on
        /// this having run from the constructor.
        /// </summary>
        private void SetInstance()
        {
            ologin           = new IntegraQuamerenLogin();
            oPegarPedidos    = new IntegraTornetorPegarPedidos();
            oAceitarPedido   = new IntegraTornetorAceitarPedido();
            oInformarEstoque = new IntegraTornetorInformarEstoque();
            oFaturarPedido   = new IntegraTornetorFaturarPedido();
            oEntegrarPedido  = new IntegraTornetorEntegrarPedido();
            oRecusarItens    = new IntegraTornetorRecusarItens();
            oRemessaReserva  = new IntegraTornetorEnviarRemessaReserva();
        }


        /// <summary>
        /// Efetua o Login e retorna o Token de Comunicação
        /// </summary>
        /// <param name="Login"></param>
        /// <param name="Senha"></param>
        /// <returns></returns>
        public IntegraQuamerenLogin Login(String Login, String Senha)
        {
            try
            {
                
                // A new result object per call, so status, message, token and validade always come
                // from this reply.
                ologin = new IntegraQuamerenLogin();

                // The service client is created only to read the endpoint address from the
                // configuration entry named "TornetorWebservicePort". The SOAP call itself goes
                // through HttpWebRequest, not through this client.
                TornetorWebService.TornetorWebservicePortClient Servico = new TornetorWebService.TornetorWebservicePortClient("TornetorWebservicePort");
                // The endpoint URI serves three roles below: the request target, the namespace
                // bound to the ser prefix, and the base of the SOAPAction header.
                string uri = Servico.Endpoint.Address.Uri.OriginalString;

                //
                // Cria a Solicitação formatada com os envelopes da comunicação SOAP
                //
                HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(uri);
                // The envelope uses RPC/encoded style with xsi:type hints. SecurityElement.Escape
                // turns &, <, >, " and ' into entities, so a password such as a<b is sent as
                // a&lt;b and cannot break out of its element.
                string envelope =
                            @"

                            <soapenv:Envelope xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' xmlns:ser='" + uri + @"'>
                               <soapenv:Header/>
                               <soapenv:Body>
                                  <ser:login soapenv:encodingStyle='http://schemas.xmlsoap.org/soap/encoding/'>
                                     <usuario xsi:type='xsd:string'>" + SecurityElement.Escape(Login) + @"</usuario>
                                     <senha xsi:type='xsd:string'>" + SecurityElement.Escape(Senha) + @"</senha>
                                  </ser:login>
                               </soapenv:Body>
                            </soapenv:Envelope>
                            ";

                // A default UTF8Encoding's GetBytes produces no byte order mark, matching the
                // charset declared in ContentType.
                UTF8Encoding encoding = new UTF8Encoding();
                byte[] bytes = encoding.GetBytes(envelope);

                webrequest.Method = "POST";
                // ContentLength must be the byte count, not the string length. A character such as
                // ç takes two bytes in UTF-8, so envelope.Length would understate the body.
                webrequest.ContentLength = bytes.Length;
                // The header is the endpoint URI followed by "#login"; the fragment names the same
                // operation as the element inside Body.
                webrequest.Headers.Add("SOAPAction", uri + "#login");
                webrequest.ContentType = "text/xml; charset=utf-8";

                //
                // Faz a requisição utilizado o Stream
                //
                var newStream = webrequest.GetRequestStream();
                // The whole body must be written and the request stream closed before GetResponse
                // is called.
                newStream.Write(bytes, 0, bytes.Length);
                newStream.Close();

                // GetResponse throws WebException for a non-success HTTP status, such as a SOAP
                // fault sent with status 500. The parsing below therefore only sees successful
                // replies, and the exception goes to the caller.
                HttpWebResponse webresponse = (HttpWebResponse)webrequest.GetResponse();

                Stream stream = webresponse.GetResponseStream();
                StreamReader sr = new StreamReader(stream);
                string sReturnString = sr.ReadToEnd();
                // Closing the response also closes the stream the reader used; ReadToEnd has
                // already consumed it.
                webresponse.Close();

                DataSet ds = new DataSet();
                // DataSet.ReadXml infers a table for each nested or repeated element of the reply,
                // and the login fields are expected in the fourth inferred table, index 3. A reply
                // yielding fewer tables makes the indexer throw. A row lacking a status, message,
                // token or validade column makes the column lookup throw.
                ds.ReadXml(new XmlTextReader(new StringReader(sReturnString)));
                DataTable dt = ds.Tables[3];

                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        ologin.status = dt.Rows[0]["status"].ToString();
                        ologin.message = dt.Rows[0]["message"].ToString();
                        // Token and validade are copied only for an exact, case-sensitive status
                        // "OK" together with an empty message. A status of "ok", or any message
                        // text, leaves them at their defaults, and the caller must then read
                        // status and message.
                        if (String.IsNullOrEmpty(ologin.message) && ologin.status.Equals("OK"))
                        {
                            ologin.Token = dt.Rows[0]["token"].ToString();
                            ologin.Validade = dt.Rows[0]["validade"].ToString();
                        }
                    }
                }

                return ologin;
            }
            catch (Exception ex)
            {
                throw ex; 
            }
        }

        /// <summary>
        /// Pegar os Pedidos
        /// </summary>
        /// <param name="Token"></param>
        /// <returns></returns>
        public IntegraTornetorPegarPedidos PegarPedidos(String Token)
        {
            try
            {
                // As in Login, only the configured endpoint address is taken from the client; the
                // envelope carries just the token.
                TornetorWebService.TornetorWebservicePortClient Servico = new TornetorWebService.TornetorWebservicePortClient("TornetorWebservicePort");
                string uri = Servico.Endpoint.Address.Uri.OriginalString;


                //Formata Envelope do XML
                string envelope =
                                @"<soapenv:Envelope xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' xmlns:ser='" + uri + @"'>
                       <soapenv:Header/>
                       <soapenv:Body>
                          <ser:pegarPedidos soapenv:encodingStyle='http://schemas.xmlsoap.org/soap/encoding/'>
                             <token xsi:type='xsd:string'>" + SecurityElement.Escape(Token) + @"</token>
                          </ser:pegarPedidos>
                       </soapenv:Body>
                    </soapenv:Envelope>";

                //Configura Post Request
                HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(uri);
                UTF8Encoding encoding = new UTF8Encoding();
                byte[] bytes = encoding.GetBytes(envelope);

                webrequest.Method = "POST";
                webrequest.ContentLength = bytes.Length;
                // The SOAPAction fragment "#pegarPedidos" must match the operation element in the
                // body.
                webrequest.Headers.Add("SOAPAction", uri + "#pegarPedidos");
                webrequest.ContentType = "text/xml; charset=utf-8";

                //Faz a requisição utilizado o Stream
                var newStream = webrequest.GetRequestStream();
                // The request body is complete and the stream closed before the response is
                // requested.
                newStream.Write(bytes, 0, bytes.Length);
                newStream.Close();

                //
                // indica que a resposta será utilizado no após a chamada do WebService
                //
                HttpWebResponse webresponse = (HttpWebResponse)webrequest.GetResponse();

                Stream stream = webresponse.GetResponseStream();
                StreamReader sr = new StreamReader(stream);
                // The raw reply text is kept whole because it is parsed twice below, once as an
                // XDocument and once as a string.
                string sReturnString = sr.ReadToEnd();
                webresponse.Close();
                
                //
                // Desserializa a mensagem e remove todas as referências de tags e prefixos inválidos
                //
                XDocument xdoc = XDocument.Parse(sReturnString, LoadOptions.PreserveWhitespace);
 
                // Remove xmlns attributes
                xdoc.Descendants()
                    .Attributes()
                    .Where(a => a.IsNamespaceDeclaration)
                    .Remove();

                // Remove namespace prefixes
                RemoveNamespacePrefix(xdoc.Root);
                
                // By this point the namespace declarations are gone and RemoveNamespacePrefix has
                // reduced every element and attribute name to its local name. The Replace chain
                // then drops leftover annotations: <nome xsi:type="xsd:string">x</nome> has
                // already become <nome type="xsd:string">x</nome> and ends as <nome >x</nome>.
                // Only these four literal forms are removed, so a type such as xsd:boolean would
                // remain as an attribute.
                envelope = RemoveAllXmlNamespace(xdoc.ToString());
                // Remove os namespaces declarados na tag
                envelope = envelope.Replace("nil=\"true\"", "")
                                    .Replace("type=\"xsd:string\"", "")
                                    .Replace("type=\"xsd:int\"", "")
                                    .Replace("type=\"xsd:float\"", "");
                
                // XmlSerializer reads the cleaned text into Entity.Envelope. A reply whose shape
                // does not fit that type throws InvalidOperationException, which the catch below
                // turns into a plain Exception.
                Entity.Envelope OEnvelope = (Entity.Envelope)Deserializar(envelope, typeof(Entity.Envelope));


                //
                //Atributos do Envelope
                //
                oPegarPedidos.message = OEnvelope.Body.PegarPedidosResponse.Return.Message;
                oPegarPedidos.status = OEnvelope.Body.PegarPedidosResponse.Return.Status;
                // The list is replaced on each call, so orders from an earlier fetch on the same
                // instance are discarded rather than added to.
                oPegarPedidos.ListPedidos = new List<PedidoData>();

                //
                //Extração dos Pedidos e seus Detalhe
                //
                PedidoData oPedido = new PedidoData();
                // Each pass builds a new PedidoData, so entries in the list never share an object.
                for (int i = 0; i < OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item.Count; i++)
                {
                    oPedido = new PedidoData();
                    // int.Parse throws FormatException on an empty or non-numeric code, which
                    // aborts the whole fetch. The partial-order id and the discount below fall
                    // back to 0 when empty instead.
                    oPedido.Cod_pedido = int.Parse(OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Cod_pedido);
                    oPedido.Condicao_pagamento = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Condicao_pagamento;
                    // For example, "" gives 0 and "57" gives 57, while a value such as "5.7" still
                    // throws.
                    oPedido.Pedido_parcial = (!String.IsNullOrEmpty(OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Pedido_parcial) ? int.Parse(OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Pedido_parcial) : 0);
                    oPedido.Pedido_compra_numero = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Pedido_compra_numero;

                    // The finalization timestamp and payment fields are kept as the text the
                    // service sent, with no date or number parsing.
                    oPedido.Data_hora_finalizacao = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Data_hora_finalizacao;
                    oPedido.Forma_pagamento = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Forma_pagamento;

                    // decimal.Parse uses the current thread culture. "10.50" reads as 10.50 under
                    // en-US, but under pt-BR the dot is the group separator and the same text
                    // reads as 1050.
                    oPedido.Valor_Desconto = (!String.IsNullOrEmpty(OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Valor_desconto) ? decimal.Parse(OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Valor_desconto) : 0);
                    
                    //Dados do cliente
                    oPedido.Cliente = new ClienteData();
                    // Like the order code, the client id must be numeric or the whole fetch fails;
                    // the other client fields are copied as text.
                    oPedido.Cliente.Id = int.Parse(OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Cliente.Id);
                    oPedido.Cliente.Nome = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Cliente.Nome;
                    oPedido.Cliente.Email = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Cliente.Email;
                    oPedido.Cliente.Cpf_cnpj = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Cliente.Cpf_cnpj;
                    oPedido.Cliente.Rg_ie = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Cliente.Rg_ie;
                    
                    //Dados do Endereco Entrega
                    oPedido.Endereco = new EnderecosData();
                    // Delivery address fields are copied one by one as strings, with no parsing or
                    // validation.
                    oPedido.Endereco.Entrega = new EnderecoData();
                    oPedido.Endereco.Entrega.Bairro = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Endereco.Entrega.Bairro;
                    oPedido.Endereco.Entrega.Cep = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Endereco.Entrega.Cep;
                    oPedido.Endereco.Entrega.Cidade = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Endereco.Entrega.Cidade;
                    oPedido.Endereco.Entrega.Complemento = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Endereco.Entrega.Complemento;
                    oPedido.Endereco.Entrega.Estado = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Endereco.Entrega.Estado;
                    oPedido.Endereco.Entrega.Logradouro = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Endereco.Entrega.Logradouro;
                    oPedido.Endereco.Entrega.Numero = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Endereco.Entrega.Numero;
                    oPedido.Endereco.Entrega.Responsavel = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Endereco.Entrega.Responsavel;
                    oPedido.Endereco.Entrega.Telefone1 = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Endereco.Entrega.Telefone1;
                    oPedido.Endereco.Entrega.Telefone2 = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Endereco.Entrega.Telefone2;

                    //Dados do Endereco Faturamento
                    oPedido.Endereco.Faturamento = new EnderecoData();
                    // This is the same field list as delivery, read from the billing address of
                    // the same order.
                    oPedido.Endereco.Faturamento.Bairro = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Endereco.Faturamento.Bairro;
                    oPedido.Endereco.Faturamento.Cep = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Endereco.Faturamento.Cep;
                    oPedido.Endereco.Faturamento.Cidade = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Endereco.Faturamento.Cidade;
                    oPedido.Endereco.Faturamento.Complemento = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Endereco.Faturamento.Complemento;
                    oPedido.Endereco.Faturamento.Estado = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Endereco.Faturamento.Estado;
                    oPedido.Endereco.Faturamento.Logradouro = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Endereco.Faturamento.Logradouro;
                    oPedido.Endereco.Faturamento.Numero = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Endereco.Faturamento.Numero;
                    oPedido.Endereco.Faturamento.Responsavel = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Endereco.Faturamento.Responsavel;
                    oPedido.Endereco.Faturamento.Telefone1 = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Endereco.Faturamento.Telefone1;
                    oPedido.Endereco.Faturamento.Telefone2 = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Endereco.Faturamento.Telefone2;
                    
                    //Itens do Pedido
                    PedidoItemData oPedidoItem = new PedidoItemData();

                    // The array is sized to the item count and then filled by index j, so its
                    // length always equals the number of items in the reply.
                    oPedido.Itens = new PedidoItemData[OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Itens.Item.Count];
    
                    for (int j = 0; j < OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Itens.Item.Count; j++)
                    {
                        // Quantity and prices are assigned as they came from Entity.Envelope, with
                        // no conversion here, and Lote is always an empty string.
                        oPedidoItem = new PedidoItemData()
                        {
                            pedidoId = oPedido.pedidoId,
                            Ean = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Itens.Item[j].Ean,
                            Sku = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Itens.Item[j].Sku,
                            Nome= OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Itens.Item[j].Nome,
                            Lote = "",
                            Quantidade = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Itens.Item[j].Quantidade,
                            Valor_unitario = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Itens.Item[j].Valor_unitario,
                            Valor_total = OEnvelope.Body.PegarPedidosResponse.Return.Pedidos.Item[i].Itens.Item[j].Valor_total
                        };

                        oPedido.Itens[j] = oPedidoItem;
                    }

                    // An order is added only after all its items are built. Any exception ends the
                    // whole call, so a partly built order is never returned.
                    oPegarPedidos.ListPedidos.Add(oPedido);
                }

                // This returns the shared oPegarPedidos. A caller still holding an earlier result
                // sees its status, message and list replaced.
                return oPegarPedidos;
            }
            catch (Exception ex)
            {
                // Every failure, whether network, parse or a missing element, reaches the caller
                // as a plain Exception carrying only the original message, without the original
                // type or inner exception.
                throw new Exception(ex.Message);
            }
        }



        /// <summary>
        /// Confirma o Aceite do Pedido
        /// </summary>
        /// <param name="Token"></param>
        /// <param name="id_pedido_parcial"></param>
        /// <returns></returns>
        public IntegraTornetorAceitarPedido AceitarPedido(String Token, int id_pedido_parcial, String Aceite, int numPedidoDistribuidor, String Motivo)
        {
            // There is no try block here, so request and parsing exceptions reach the caller with
            // their original type.
            TornetorWebService.TornetorWebservicePortClient Servico = new TornetorWebService.TornetorWebservicePortClient("TornetorWebservicePort");
            string uri = Servico.Endpoint.Address.Uri.OriginalString;

            //
            // Cria a Solicitação formatada com os envelopes da comunicação SOAP
            //
            HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(uri);

            // Numbers go through int.ToString with no group separators, so 1234 is sent as 1234.
            // Aceite and Motivo are escaped before they are placed in the XML.
            string envelope =
                                @"
                                <soapenv:Envelope xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' 
                                xmlns:xsd='http://www.w3.org/2001/XMLSchema' 
                                xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' 
                                xmlns:ser='" + uri + @"'>
                                <soapenv:Header/>
                                <soapenv:Body>
                                    <ser:aceitarPedido soapenv:encodingStyle='http://schemas.xmlsoap.org/soap/encoding/'>
                                        <token xsi:type='xsd:string'>" + SecurityElement.Escape(Token) + @"</token>
                                        <id_pedido_parcial xsi:type='xsd:int'>" + id_pedido_parcial.ToString() + @"</id_pedido_parcial>
                                        <aceite xsi:type='xsd:string'>" + SecurityElement.Escape(Aceite) + @"</aceite>
                                        <num_pedido_distribuidora xsi:type='xsd:int'>" + numPedidoDistribuidor.ToString() + @"</num_pedido_distribuidora>
                                        <motivo xsi:type='xsd:string'>" + SecurityElement.Escape(Motivo) + @"</motivo>
                                    </ser:aceitarPedido>
                                </soapenv:Body>
                                </soapenv:Envelope>";

            // Post 
            UTF8Encoding encoding = new UTF8Encoding();
            byte[] bytes = encoding.GetBytes(envelope);

            webrequest.Method = "POST";
            webrequest.ContentLength = bytes.Length;
            // The SOAPAction fragment "#aceitarPedido" names the same operation as the body
            // element.
            webrequest.Headers.Add("SOAPAction", uri + "#aceitarPedido");
            webrequest.ContentType = "text/xml; charset=utf-8";

            //
            // Faz a requisição utilizado o Stream
            //
            var newStream = webrequest.GetRequestStream();
            newStream.Write(bytes, 0, bytes.Length);
            newStream.Close();

            //
            // indica que a resposta será utilizado no após a chamada do WebService
            //
            HttpWebResponse webresponse = (HttpWebResponse)webrequest.GetResponse();

            Stream stream = webresponse.GetResponseStream();
            StreamReader sr = new StreamReader(stream);
            string sReturnString = sr.ReadToEnd();
            webresponse.Close();

            //
            // Desserializa a mensagem e remove todas as referências de tags e prefixos inválidos
            //
            DataSet ds = new DataSet();
            ds.ReadXml(new XmlTextReader(new StringReader(sReturnString)));
            // This relies on the same rule as Login: the fourth inferred table must exist and
            // carry status and message columns.
            DataTable dt = ds.Tables[3];

            if (dt != null)
            {
                // When that table has no rows, the shared oAceitarPedido keeps the status and
                // message of the previous call.
                if (dt.Rows.Count > 0)
                {
                    oAceitarPedido.status   = dt.Rows[0]["status"].ToString();
                    oAceitarPedido.message  = dt.Rows[0]["message"].ToString();
                }
            }

            // The same object is returned on every call to this method on this instance.
            return oAceitarPedido;
        }


        /// <summary>
        /// Recusa itens do Pedido
        /// </summary>
        /// <param name="Token"></param>
        /// <param name="id_pedido_parcial"></param>
        /// <returns></returns>
        public IntegraTornetorRecusarItens RecusarItens(String Token, int id_pedido_parcial, String EAN, String Motivo)
        {
            // This method has no try block either, so exceptions propagate unchanged.
            TornetorWebService.TornetorWebservicePortClient Servico = new TornetorWebService.TornetorWebservicePortClient("TornetorWebservicePort");
            string uri = Servico.Endpoint.Address.Uri.OriginalString;

            //
            // Cria a Solicitação formatada com os envelopes da comunicação SOAP
            //
            HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(uri);

            // Unlike Login and PegarPedidos, this envelope binds the ser prefix to a fixed
            // namespace literal rather than the configured endpoint URI. The request itself still
            // goes to that URI.
            string envelope =
                                @"
                                
                                <soapenv:Envelope xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' xmlns:ser='http://orders-ws.example:1380/service'>
                                   <soapenv:Header/>
                                   <soapenv:Body>
                                      <ser:recusarItens soapenv:encodingStyle='http://schemas.xmlsoap.org/soap/encoding/'>
                                         <token xsi:type='xsd:string'>" + SecurityElement.Escape(Token) + @"</token>
                                         <id_pedido_parcial xsi:type='xsd:int'>" + id_pedido_parcial.ToString() + @"</id_pedido_parcial>
                                         <codigo_ean xsi:type='xsd:string'>" + SecurityElement.Escape(EAN) + @"</codigo_ean>
                                         <motivo xsi:type='xsd:string'>" + SecurityElement.Escape(Motivo) + @"</motivo>
                                      </ser:recusarItens>
                                   </soapenv:Body>
                                </soapenv:Envelope>
                                ";

            // Post 
            UTF8Encoding encoding = new UTF8Encoding();
            byte[] bytes = encoding.GetBytes(envelope);

            webrequest.Method = "POST";
            webrequest.ContentLength = bytes.Length;
            // The SOAPAction header still uses the configured URI even though the body namespace
            // is fixed.
            webrequest.Headers.Add("SOAPAction", uri + "#recusarItens");
            webrequest.ContentType = "text/xml; charset=utf-8";

            //
            // Faz a requisição utilizado o Stream
            //
            var newStream = webrequest.GetRequestStream();
            newStream.Write(bytes, 0, bytes.Length);
            newStream.Close();

            //
            // indica que a resposta será utilizado no após a chamada do WebService
            //
            HttpWebResponse webresponse = (HttpWebResponse)webrequest.GetResponse();

            Stream stream = webresponse.GetResponseStream();
            StreamReader sr = new StreamReader(stream);
            string sReturnString = sr.ReadToEnd();
            webresponse.Close();

            //
            // Desserializa a mensagem e remove todas as referências de tags e prefixos inválidos
            //
            DataSet ds = new DataSet();
            ds.ReadXml(new XmlTextReader(new StringReader(sReturnString)));
            // The reply is read the same way, from the fourth inferred table.
            DataTable dt = ds.Tables[3];

            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    oRecusarItens.status = dt.Rows[0]["status"].ToString();
                    oRecusarItens.message = dt.Rows[0]["message"].ToString();
                }
            }

            // The shared oRecusarItens is returned, carrying over earlier values when no row was
            // found.
            return oRecusarItens;
        }


        /// <summary>
        /// Informa o estoque da JalleNix para Tornetor
        /// </summary>
        /// <param name="Token"></param>
        /// <param name="CNPJ"></param>
        /// <param name="Itens"></param>
        /// <returns></returns>
        public IntegraTornetorInformarEstoque InformaEstoque(String Token, String CNPJ, String Itens)
        {
            // Errors are caught only to be thrown again, so the caller sees them unchanged.
            try
            {
                TornetorWebService.TornetorWebservicePortClient Servico = new TornetorWebService.TornetorWebservicePortClient("TornetorWebservicePort");
                string uri = Servico.Endpoint.Address.Uri.OriginalString;

                //
                // Cria a Solicitação formatada com os envelopes da comunicação SOAP
                //
                HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(uri);

                // Itens goes in as one escaped string, so any markup inside it arrives as
                // entities, not as child elements. CNPJ is escaped text as well.
                string envelope =
                                    @" <soapenv:Envelope xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' 
                            xmlns:xsd='http://www.w3.org/2001/XMLSchema' 
                            xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' xmlns:ser='" + uri + @"'>
                       <soapenv:Header/>
                       <soapenv:Body>
                          <ser:informarEstoque soapenv:encodingStyle='http://schemas.xmlsoap.org/soap/encoding/'>
                             <token xsi:type='xsd:string'>" + SecurityElement.Escape(Token) + @"</token>
                             <cnpj xsi:type='xsd:string'>" + SecurityElement.Escape(CNPJ) + @"</cnpj>
                             <itens xsi:type='xsd:string'>" + SecurityElement.Escape(Itens) + @"</itens>
                          </ser:informarEstoque>
                       </soapenv:Body>
                    </soapenv:Envelope>
";

                // Post 
                UTF8Encoding encoding = new UTF8Encoding();
                byte[] bytes = encoding.GetBytes(envelope);

                webrequest.Method = "POST";
                webrequest.ContentLength = bytes.Length;
                // The SOAPAction fragment "#informarEstoque" matches the body element.
                webrequest.Headers.Add("SOAPAction", uri + "#informarEstoque");
                webrequest.ContentType = "text/xml; charset=utf-8";

                //
                // Faz a requisição utilizado o Stream
                //
                var newStream = webrequest.GetRequestStream();
                newStream.Write(bytes, 0, bytes.Length);
                newStream.Close();

                //
                // indica que a resposta será utilizado no após a chamada do WebService
                //
                HttpWebResponse webresponse = (HttpWebResponse)webrequest.GetResponse();

                Stream stream = webresponse.GetResponseStream();
                StreamReader sr = new StreamReader(stream);
                string sReturnString = sr.ReadToEnd();
                webresponse.Close();

                //
                // Desserializa a mensagem e remove todas as referências de tags e prefixos inválidos
                //
                DataSet ds = new DataSet();
                ds.ReadXml(new XmlTextReader(new StringReader(sReturnString)));
                // This uses the same fourth-table rule as the other status-only calls.
                DataTable dt = ds.Tables[3];

                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        oInformarEstoque.status = dt.Rows[0]["status"].ToString();
                        oInformarEstoque.message = dt.Rows[0]["message"].ToString();
                    }
                }

                // The shared oInformarEstoque is returned.
                return oInformarEstoque;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }




        /// <summary>
        /// Efetua o Faturamento de pedido
        /// </summary>
        /// <param name="Token"></param>
        /// <param name="id_pedido_parcial"></param>
        /// <param name="XmlNF"></param>
        /// <returns></returns>
        public IntegraTornetorFaturarPedido FaturarPedido( String Token,
                                              int id_pedido_parcial,
                                              String XmlNF)
        {
            // Unlike the other catches, the one below looks into HTTP error replies before
            // rethrowing.
            try
            {
                TornetorWebService.TornetorWebservicePortClient Servico = new TornetorWebService.TornetorWebservicePortClient("TornetorWebservicePort");
                string uri = Servico.Endpoint.Address.Uri.OriginalString;

                //
                // Cria a Solicitação formatada com os envelopes da comunicação SOAP
                //
                HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(uri);

                // As in RecusarItens, the ser prefix is bound to a fixed namespace literal. The NF
                // XML is wrapped in CDATA instead of being escaped, and each "]]>" inside it is
                // split as "]]]]><![CDATA[>". That ends one section after "]]" and opens another
                // before ">", so "a]]>b" still reads back as "a]]>b". A null XmlNF gives an empty
                // section through ?.
                string envelope =
                                    @" 
                        <soapenv:Envelope xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' xmlns:ser='http://orders-ws.example:1380/service'>
                           <soapenv:Header/>
                           <soapenv:Body>
                              <ser:faturarPedido soapenv:encodingStyle='http://schemas.xmlsoap.org/soap/encoding/'>
                                 <token xsi:type='xsd:string'>" + SecurityElement.Escape(Token) + @"</token>
                                 <id_pedido_parcial xsi:type='xsd:int'>" + id_pedido_parcial.ToString() + @"</id_pedido_parcial>
                                 <nf_xml xsi:type='xsd:string'><![CDATA[" + XmlNF?.Replace("]]>", "]]]]><![CDATA[>") + @"]]></nf_xml>
                              </ser:faturarPedido>
                           </soapenv:Body>
                        </soapenv:Envelope>
                        ";

                // Post 
                UTF8Encoding encoding = new UTF8Encoding();
                // Even for a large NF XML, ContentLength is the exact UTF-8 byte count of the
                // whole envelope.
                byte[] bytes = encoding.GetBytes(envelope);

                webrequest.Method = "POST";
                webrequest.ContentLength = bytes.Length;
                // The SOAPAction fragment "#faturarPedido" matches the body element.
                webrequest.Headers.Add("SOAPAction", uri + "#faturarPedido");
                webrequest.ContentType = "text/xml; charset=utf-8";

                //
                // Faz a requisição utilizado o Stream
                //
                var newStream = webrequest.GetRequestStream();
                newStream.Write(bytes, 0, bytes.Length);
                newStream.Close();

                //
                // indica que a resposta será utilizado no após a chamada do WebService
                //
                HttpWebResponse webresponse = (HttpWebResponse)webrequest.GetResponse();

                Stream stream = webresponse.GetResponseStream();
                StreamReader sr = new StreamReader(stream);
                string sReturnString = sr.ReadToEnd();
                webresponse.Close();

                //
                // Desserializa a mensagem e remove todas as referências de tags e prefixos inválidos
                //
                DataSet ds = new DataSet();
                ds.ReadXml(new XmlTextReader(new StringReader(sReturnString)));
                // Only status and message are taken from the fourth inferred table.
                DataTable dt = ds.Tables[3];

                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        oFaturarPedido.status = dt.Rows[0]["status"].ToString();
                        oFaturarPedido.message = dt.Rows[0]["message"].ToString();

                    }
                }
                // The same oFaturarPedido instance is also filled by FaturarPedidoReserva.
                return oFaturarPedido;
            }
            catch (Exception ex)
            {
                // Only a ProtocolError, where the server answered with a non-success status,
                // carries a reply body. Timeouts and connection failures go straight to the
                // rethrow.
                if (ex is System.Net.WebException && ((System.Net.WebException)ex).Status == System.Net.WebExceptionStatus.ProtocolError)
                {
                    // Response is the server's error reply attached to the WebException.
                    var response = ((System.Net.WebException)ex).Response;
                   
                    using (Stream responseData = response.GetResponseStream())
                    {
                        // The whole error body is read as text before any parsing.
                        var reader = new StreamReader(responseData);
                        var body = reader.ReadToEnd();
                        try
                        {
                            XmlDocument doc = new XmlDocument();
                            // LoadXml throws XmlException for a body that is not XML, and the
                            // inner catch absorbs it.
                            doc.LoadXml(body);

                            //
                            // Desserializa a mensagem e remove todas as referências de tags e prefixos inválidos
                            //
                            XDocument xdoc = XDocument.Parse(body, LoadOptions.PreserveWhitespace);

                            // Remove xmlns attributes
                            xdoc.Descendants()
                                .Attributes()
                                .Where(a => a.IsNamespaceDeclaration)
                                .Remove();
                        }
                        catch (XmlException)
                        {
                            // A body that is not XML leaves the web error to be thrown as it is
                        }
                    }
                }

                // Whatever the body held, the caught exception is thrown again to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Efetua o Faturamento de pedido
        /// </summary>
        /// <param name="Token"></param>
        /// <param name="XmlNF"></param>
        /// <returns></returns>
        public IntegraTornetorFaturarPedido FaturarPedidoReserva(String Token,
                                              String XmlNF)
        {
            // This is the same flow as FaturarPedido, but it sends no order id and its catch only
            // rethrows.
            try
            {
                TornetorWebService.TornetorWebservicePortClient Servico = new TornetorWebService.TornetorWebservicePortClient("TornetorWebservicePort");
                string uri = Servico.Endpoint.Address.Uri.OriginalString;

                //
                // Cria a Solicitação formatada com os envelopes da comunicação SOAP
                //
                HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(uri);

                // The ser prefix here follows the configured endpoint URI. The NF XML gets the
                // same CDATA splitting as in FaturarPedido.
                string envelope =
                                    @" 
                       <soapenv:Envelope xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' xmlns:ser='" + uri + @"'>
                           <soapenv:Header/>
                           <soapenv:Body>
                              <ser:faturarReserva soapenv:encodingStyle='http://schemas.xmlsoap.org/soap/encoding/'>
                                 <token xsi:type='xsd:string'>" + SecurityElement.Escape(Token) + @"</token>
                                 <nf_xml xsi:type='xsd:string'><![CDATA[" + XmlNF?.Replace("]]>", "]]]]><![CDATA[>") + @"]]></nf_xml>
                              </ser:faturarReserva>
                           </soapenv:Body>
                        </soapenv:Envelope>
                        ";

                // Post 
                UTF8Encoding encoding = new UTF8Encoding();
                byte[] bytes = encoding.GetBytes(envelope);

                webrequest.Method = "POST";
                webrequest.ContentLength = bytes.Length;
                // The SOAPAction fragment "#faturarReserva" matches the body element.
                webrequest.Headers.Add("SOAPAction", uri + "#faturarReserva");
                webrequest.ContentType = "text/xml; charset=utf-8";

                //
                // Faz a requisição utilizado o Stream
                //
                var newStream = webrequest.GetRequestStream();
                newStream.Write(bytes, 0, bytes.Length);
                newStream.Close();

                //
                // indica que a resposta será utilizado no após a chamada do WebService
                //
                HttpWebResponse webresponse = (HttpWebResponse)webrequest.GetResponse();

                Stream stream = webresponse.GetResponseStream();
                StreamReader sr = new StreamReader(stream);
                string sReturnString = sr.ReadToEnd();
                webresponse.Close();

                //
                // Desserializa a mensagem e remove todas as referências de tags e prefixos inválidos
                //
                DataSet ds = new DataSet();
                ds.ReadXml(new XmlTextReader(new StringReader(sReturnString)));
                DataTable dt = ds.Tables[3];

                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        // This writes into oFaturarPedido, the object FaturarPedido also returns,
                        // so the two calls overwrite each other's status and message on one
                        // instance.
                        oFaturarPedido.status = dt.Rows[0]["status"].ToString();
                        oFaturarPedido.message = dt.Rows[0]["message"].ToString();
                    }
                }
                // The shared oFaturarPedido is returned.
                return oFaturarPedido;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Informa que o pedido foi entregue (recebimento do pedido)
        /// </summary>
        /// <param name="Token"></param>
        /// <param name="id_pedido_parcial"></param>
        /// <param name="data_recebimento"></param>
        /// <param name="recebido_por"></param>
        /// <returns></returns>
        public IntegraTornetorEntegrarPedido EntegrarPedido( String Token,
                                              int id_pedido_parcial,
                                              String data_recebimento,
                                              String recebido_por)
        {
            // Errors are rethrown to the caller.
            try
            {
                TornetorWebService.TornetorWebservicePortClient Servico = new TornetorWebService.TornetorWebservicePortClient("TornetorWebservicePort");
                string uri = Servico.Endpoint.Address.Uri.OriginalString;

                //
                // Cria a Solicitação formatada com os envelopes da comunicação SOAP
                //
                HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(uri);

                // The ser prefix is a fixed namespace literal here. data_recebimento and
                // recebido_por are sent as escaped text in whatever format the caller gives, with
                // no checks in this method.
                string envelope =
                                    @" 
                                            <soapenv:Envelope xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' xmlns:ser='http://orders-ws.example:1380/service'>
                                               <soapenv:Header/>
                                               <soapenv:Body>
                                                  <ser:entregarPedido soapenv:encodingStyle='http://schemas.xmlsoap.org/soap/encoding/'>
                                                     <token xsi:type='xsd:string'>" + SecurityElement.Escape(Token) + @"</token>
                                                     <id_pedido_parcial xsi:type='xsd:int'>" + id_pedido_parcial.ToString() + @"</id_pedido_parcial>
                                                     <data_recebimento xsi:type='xsd:string'>" + SecurityElement.Escape(data_recebimento) + @"</data_recebimento>
                                                     <recebido_por xsi:type='xsd:string'>" + SecurityElement.Escape(recebido_por) + @"</recebido_por>
                                                  </ser:entregarPedido>
                                               </soapenv:Body>
                                            </soapenv:Envelope> ";

                // Post 
                UTF8Encoding encoding = new UTF8Encoding();
                byte[] bytes = encoding.GetBytes(envelope);

                webrequest.Method = "POST";
                webrequest.ContentLength = bytes.Length;
                // The SOAPAction fragment "#entregarPedido" matches the body element.
                webrequest.Headers.Add("SOAPAction", uri + "#entregarPedido");
                webrequest.ContentType = "text/xml; charset=utf-8";

                //
                // Faz a requisição utilizado o Stream
                //
                var newStream = webrequest.GetRequestStream();
                newStream.Write(bytes, 0, bytes.Length);
                newStream.Close();

                //
                // indica que a resposta será utilizado no após a chamada do WebService
                //
                HttpWebResponse webresponse = (HttpWebResponse)webrequest.GetResponse();

                Stream stream = webresponse.GetResponseStream();
                StreamReader sr = new StreamReader(stream);
                string sReturnString = sr.ReadToEnd();
                webresponse.Close();

                //
                // Desserializa a mensagem e remove todas as referências de tags e prefixos inválidos
                //
                DataSet ds = new DataSet();
                ds.ReadXml(new XmlTextReader(new StringReader(sReturnString)));
                DataTable dt = ds.Tables[3];

                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        // Status and message come from the fourth inferred table, as in the other
                        // calls.
                        oEntegrarPedido.status = dt.Rows[0]["status"].ToString();
                        oEntegrarPedido.message = dt.Rows[0]["message"].ToString();
                    }
                }

                // The shared oEntegrarPedido is returned.
                return oEntegrarPedido;
            }
            catch (Exception ex)
            {
                throw ex; 
            }
        }


        /// <summary>
        /// Envia faturamento ou recusa do pedido
        /// </summary>
        /// <param name="flag_aceitar_reserva"></param>
        /// <param name="Id_pedido_reserva"></param>
        /// <param name="nf_xml"></param>
        /// <param name="motivo_recusa"></param>
        /// <returns></returns>
        public IntegraTornetorEnviarRemessaReserva EnviarRemessaReserva( String Token,
                                                                        bool flag_aceitar_reserva,
                                                                        int Id_pedido_reserva,
                                                                        String nf_xml,
                                                                        String motivo_recusa)
        {
            // Errors are rethrown to the caller.
            try
            {
                TornetorWebService.TornetorWebservicePortClient Servico = new TornetorWebService.TornetorWebservicePortClient("TornetorWebservicePort");
                string uri = Servico.Endpoint.Address.Uri.OriginalString;

                //
                // Cria a Solicitação formatada com os envelopes da comunicação SOAP
                //
                HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(uri);

                // bool.ToString gives "True" or "False" with a capital letter, sent as an
                // xsd:string. The NF XML gets the same CDATA splitting as FaturarPedido, and the
                // refusal reason is escaped text. Both nf_xml and motivo_recusa are always sent,
                // whichever way the flag is set.
                string envelope =
                                    @" 
                    <soapenv:Envelope xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:soapenv='http://schemas.xmlsoap.org/soap/envelope/' xmlns:ser='" + uri + @"'>
                       <soapenv:Header/>
                       <soapenv:Body>
                          <ser:enviarRemessaReserva soapenv:encodingStyle='http://schemas.xmlsoap.org/soap/encoding/'>
                             <token xsi:type='xsd:string'>" + SecurityElement.Escape(Token) + @"</token>
                             <flag_aceita_reserva xsi:type='xsd:string'>" + flag_aceitar_reserva.ToString() + @"</flag_aceita_reserva>
                             <id_pedido_reserva xsi:type='xsd:int'>" + Id_pedido_reserva.ToString() + @"</id_pedido_reserva>
                             <nf_xml xsi:type='xsd:string'><![CDATA[" + nf_xml?.Replace("]]>", "]]]]><![CDATA[>") + @"]]></nf_xml>
                             <motivo_recusa xsi:type='xsd:string'>" + SecurityElement.Escape(motivo_recusa) + @"</motivo_recusa>
                          </ser:enviarRemessaReserva>
                       </soapenv:Body>
                    </soapenv:Envelope>
                        ";

                // Post 
                UTF8Encoding encoding = new UTF8Encoding();
                byte[] bytes = encoding.GetBytes(envelope);

                webrequest.Method = "POST";
                webrequest.ContentLength = bytes.Length;
                // The SOAPAction fragment "#enviarRemessaReserva" matches the body element.
                webrequest.Headers.Add("SOAPAction", uri + "#enviarRemessaReserva");
                webrequest.ContentType = "text/xml; charset=utf-8";

                //
                // Faz a requisição utilizado o Stream
                //
                var newStream = webrequest.GetRequestStream();
                newStream.Write(bytes, 0, bytes.Length);
                newStream.Close();

                //
                // indica que a resposta será utilizado no após a chamada do WebService
                //
                HttpWebResponse webresponse = (HttpWebResponse)webrequest.GetResponse();

                Stream stream = webresponse.GetResponseStream();
                StreamReader sr = new StreamReader(stream);
                string sReturnString = sr.ReadToEnd();
                webresponse.Close();

                //
                // Desserializa a mensagem e remove todas as referências de tags e prefixos inválidos
                //
                DataSet ds = new DataSet();
                ds.ReadXml(new XmlTextReader(new StringReader(sReturnString)));
                // Status and message are read from the fourth inferred table.
                DataTable dt = ds.Tables[3];

                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        oRemessaReserva.status = dt.Rows[0]["status"].ToString();
                        oRemessaReserva.message = dt.Rows[0]["message"].ToString();
                    }
                }

                // The shared oRemessaReserva is returned.
                return oRemessaReserva;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
#endregion


        #region << Metodos Privados >>
        /// <summary>
        /// Deserializa uma mensagem
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="tipo"></param>
        /// <returns></returns>
        public static object Deserializar(string xml, Type tipo)
        {
            //Implementa um provedor de Serialização
            var reader = new StringReader(xml);
            // Each call builds a serializer for the given type. The XmlSerializer(Type)
            // constructor caches its generated code per type, so repeated calls reuse it.
            var serializer = new XmlSerializer(tipo);

            // Deserialize throws InvalidOperationException, with the parsing error as its inner
            // exception, when the text is not well formed or does not fit the type.
            return serializer.Deserialize(reader);
        }

        /// <summary>
        /// Remove todos os Namespaces de uma mensagem
        /// </summary>
        /// <param name="xmlData"></param>
        /// <returns></returns>
        public static string RemoveAllXmlNamespace(String xmlData)
        {
            // The pattern matches whitespace, then xmlns, an optional colon with one word
            // character, then ="..." with the value captured as url. So ' xmlns="urn:x"' and '
            // xmlns:a="urn:x"' match, but ' xmlns:ns="urn:x"' and single-quoted values do not.
            string pattern = "\\s+xmlns\\s*(:\\w)?\\s*=\\s*\\\"(?<url>[^\\\"]*)\\\"";
            MatchCollection m = Regex.Matches(xmlData, pattern);

            // string.Replace removes every identical occurrence at once, so a declaration repeated
            // in several elements is gone after its first match.
            foreach (Match ma in m)
            {
                xmlData = xmlData.Replace(ma.ToString(), "");
            }
            return xmlData;
        }

        /// <summary>
        /// Rewrites the element, its attributes and all its descendants to use local names only.
        /// XName.Namespace is never null, since no namespace is XNamespace.None, so every name is
        /// reassigned. Attributes are removed and added back because an XAttribute's name cannot be
        /// changed in place. If two attributes share a local name after stripping, such as a:id and
        /// b:id, Add throws InvalidOperationException for the duplicate.
        /// </summary>
        public static void RemoveNamespacePrefix(XElement element)
        {
            if (element.Name.Namespace != null)
                element.Name = element.Name.LocalName;

            // The attributes are copied to an array first, because the live sequence cannot be
            // enumerated while RemoveAttributes and Add change it.
            var attributes = element.Attributes().ToArray();
            element.RemoveAttributes();

            foreach (var attr in attributes)
            {
                var attribute = attr;

                if (attr.Name.Namespace != null)
                    attribute = new XAttribute(attr.Name.LocalName, attr.Value);

                element.Add(attribute);
            }

            // Descendants yields all nested elements, not just the children, and each recursive
            // call walks its own descendants again. An element at depth d is therefore processed d
            // times, with the same result each time, since renaming to the local name can be
            // repeated.
            foreach (var node in element.Descendants())
                RemoveNamespacePrefix(node);
        }
        #endregion
    }
}
