// Stand-in for the order web service, which can't be had here: a console program that answers
// the SOAP calls of IntegraTornetor on the address it is given, until it is stopped.
//
//   TornetorService <http prefix> <user> <password> <orders.xml>
//
// It accepts one account, serves the orders of the file (a <pedidos> element with one <item> per
// order, in the element names of the pegarPedidos answer) and keeps the answers it is given in
// memory, writing each to its standard output.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace TornetorService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var service = new OrderService(args[1], args[2], XDocument.Load(args[3]).Root);
            var listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("listening on " + args[0]);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string request = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                int code;
                string answer = service.Answer(request, out code);
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = code;
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
