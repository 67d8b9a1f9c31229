/*
 * Chains the service calls on one login token: the orders from PegarPedidos are written through a
 * single command on a connection that is open only while storing, and the rows later returned by
 * ListarFiltro supply the ids passed to AceitarPedido. A login status other than OK ends the run
 * with exit code 1. Every later failure is only printed, and the run still returns 0.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using SELREVIK;

/// <summary>
/// The README's example: fetches the orders of the web service, stores them with their items,
/// lists the stored orders waiting for approval and accepts each at the service.
///   Example.exe USER PASSWORD
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        var integra = new IntegraTornetor();
        // With fewer than two arguments, args[0] or args[1] throws IndexOutOfRangeException before
        // any service call is made.
        IntegraQuamerenLogin login = integra.Login(args[0], args[1]);
        Console.WriteLine("Login: " + login.status + (login.status == "OK" ? ", valid until " + login.Validade : ": " + login.message));
        if (login.status != "OK")
            return 1;

        IntegraTornetorPegarPedidos pedidos = integra.PegarPedidos(login.Token);
        Console.WriteLine("PegarPedidos: " + pedidos.status + ", " + pedidos.ListPedidos.Count + " orders");

        using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["DataBaseAccess"].ConnectionString))
        using (SqlCommand command = connection.CreateCommand())
        {
            connection.Open();
            foreach (PedidoData pedido in pedidos.ListPedidos)
            {
                pedido.Incluir(command);
                foreach (PedidoItemData item in pedido.Itens)
                {
                    // This is set only after pedido.Incluir has run on the shared command, so
                    // every item gets the pedidoId the order holds at that point, which is the
                    // same value printed below.
                    item.pedidoId = pedido.pedidoId;
                    item.IncluirTornetor(command);
                }
                Console.WriteLine("Stored order " + pedido.Cod_pedido + " (partial " + pedido.Pedido_parcial + ", " + pedido.Cliente.Nome
                    + ") as pedidoId " + pedido.pedidoId + " with " + pedido.Itens.Length + " items");
            }
        }

        var filtro = new PedidoData { Cliente = new ClienteData(), Endereco = new EnderecosData { Faturamento = new EnderecoData() } };
        DataTable aguardando = filtro.ListarFiltro();
        Console.WriteLine("ListarFiltro: " + aguardando.Rows.Count + " orders waiting for approval");
        foreach (DataRow row in aguardando.Rows)
        {
            // The unboxing casts need both columns to hold Int32 values; a DBNull or a wider
            // integer type makes them throw InvalidCastException.
            IntegraTornetorAceitarPedido aceite = integra.AceitarPedido(login.Token, (int)row["pedido_parcial"], "S", (int)row["pedidoId"], "");
            Console.WriteLine("AceitarPedido " + row["pedido_parcial"] + " (" + row["clienteNome"] + ", " + row["EndFatCidade"] + "/" + row["EndFatEstado"]
                + "): " + aceite.status + (aceite.message == "" ? "" : ": " + aceite.message));
        }
        return 0;
    }
}
