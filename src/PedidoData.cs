/*
 * Stores one ksPedidoTornetor row and moves it through stages in SQL Server: Incluir inserts it
 * and reads back the identity, query methods return DataTables of rows at each stage, and update
 * methods stamp approval, finalization, invoicing, delivery or only the integration message. The
 * stages connect through column values, not through calls: AlterarPedidoAprovacao writes
 * pedidoAprovado and pedidoIdGerado, which the later queries filter or join on and which the later
 * updates must match. The queries insert optional AND fragments into a WHERE 1=1 template, while
 * the updates use @-named parameters whose names match this class's properties.
 */
using System; 

namespace SELREVIK
{
    /// <summary>
    /// One row of ksPedidoTornetor plus its filter and status fields. Each method opens and closes
    /// its own connection, except Incluir, which runs on the caller's command.
    /// </summary>
    [Serializable]
    public class PedidoData
    {


        /// <summary>
        /// Identity key of ksPedidoTornetor; Incluir sets it, and the update methods use it to find
        /// the row.
        /// </summary>
        public int pedidoId { get; set; }
        /// <summary>
        /// Nullable, unlike Pedido_parcial. When it is null, the lifted comparison null &gt; 0 is
        /// false, so ValidaPedidoCadastrado adds no cod_pedido filter, exactly as it does for zero
        /// or a negative value.
        /// </summary>
        public int? Cod_pedido { get; set; }          
        /// <summary>
        /// A value of zero or below adds no pedido_parcial filter in ValidaPedidoCadastrado or
        /// ListarFiltro. A positive value is concatenated into the SQL as plain digits.
        /// </summary>
        public int Pedido_parcial { get; set; }
        public String Pedido_compra_numero { get; set; }
        /// <summary>
        /// Kept as text and sent by Incluir as a String parameter, so it is never parsed as a date
        /// in this class.
        /// </summary>
        public String Data_hora_finalizacao { get; set; }
        public String Forma_pagamento { get; set; }
        public String Condicao_pagamento { get; set; }
        /// <summary>
        /// Sent by Incluir as the only parameter typed Decimal. Every other value is either an
        /// Int32 or a String.
        /// </summary>
        public decimal Valor_Desconto { get; set; }
        /// <summary>
        /// Must be non-null before calling Incluir or ListarFiltro, because both read its members
        /// directly. A null Cliente makes either method throw NullReferenceException before any SQL
        /// runs.
        /// </summary>
        public ClienteData Cliente { get; set; }
        /// <summary>
        /// Incluir reads both Faturamento and Entrega, and ListarFiltro reads Faturamento.Estado.
        /// Endereco and those sub-objects must therefore be set before these calls.
        /// </summary>
        public EnderecosData Endereco { get; set; }
        public PedidoItemData[] Itens { get; set; }
        /// <summary>
        /// Incluir does not send this value: the column is filled with the server's GETDATE() at
        /// insert time. ListarFiltro's period filter compares against that stored column.
        /// </summary>
        public DateTime pedidoData { get; set; }

        /// <summary>
        /// Only ListarFiltro reads the two filter dates. DateTime.MinValue, the default, turns the
        /// period filter off, and only FiltroPeriodoDe is checked for that value.
        /// </summary>
        public DateTime FiltroPeriodoDe { get; set; }
        public DateTime FiltroPeriodoAte { get; set; }
       
        /// <summary>
        /// Written by AlterarPedidoAprovacao. ListarFiltro treats a NULL pedidoAprovado as not yet
        /// decided, while the Retona queries require the value 1.
        /// </summary>
        public Boolean pedidoAprovado { get; set; }
        public String usuarioAprovacao { get; set; }
        public DateTime DataAprovacao { get; set; }
        /// <summary>
        /// Joined to ksPedido.pedidoId in the Retona queries that read ksPedido. It must also equal
        /// the stored column for FinalizarPedido, FaturarPedido, EntregarPedido and
        /// AtualizarMsgIntegracao to find the row; if the column is NULL in the table, their
        /// equality test never matches.
        /// </summary>
        public int pedidoIdGerado { get; set; }
        /// <summary>
        /// Set only by FinalizarPedido. Writing any non-NULL value removes the row from
        /// RetonaDadosPedidos, which requires pedidoFinalizado IS NULL, so even a stored 0 excludes
        /// it.
        /// </summary>
        public Boolean pedidoFinalizado { get; set; }
        public DateTime pedidoFinalizadoData { get; set; }
        /// <summary>
        /// Set only by FaturarPedido. RetonaPedidosFaturar keeps rows whose pedidoFaturado is NULL
        /// or 0, so writing false leaves the row listed there and only a stored 1 removes it.
        /// </summary>
        public Boolean pedidoFaturado { get; set; }
        public DateTime pedidoFaturadoData { get; set; }
        /// <summary>
        /// Set only by EntregarPedido. RetonaPedidosEntrega keeps only rows with pedidoEntregue IS
        /// NULL, so any non-NULL value written removes the row, whether it is true or false.
        /// </summary>
        public Boolean pedidoEntregue { get; set; }
        public DateTime dataEntrega { get; set; }
        public String recebidoPor { get; set; }
      

        /// <summary>
        /// Written by FinalizarPedido, FaturarPedido, EntregarPedido and AtualizarMsgIntegracao.
        /// Each call overwrites the previous text rather than appending to it.
        /// </summary>
        public String RetornoIntegracao { get; set; }

        /// <summary>
        /// Creates a new automator bound to this instance for ksPedidoTornetor keyed by pedidoId,
        /// replacing whatever sa held before. sa stays null until this runs.
        /// </summary>
        private void CreateSA()
        {
            sa = new DataBaseAccessLib.SQLAutomator(this, "ksPedidoTornetor", "pedidoId", null, null);
        }
 
        /// <summary>
        /// Maps this object to table ksPedidoTornetor with key column pedidoId.
        /// </summary>
        public DataBaseAccessLib.SQLAutomator sa = null;

        /// <summary>
        /// Runs on the caller's command, so the connection, its open state and any transaction
        /// belong to the caller. On success, pedidoId holds the identity of the inserted row; on
        /// any failure, the exception propagates.
        /// </summary>
        public void Incluir(System.Data.SqlClient.SqlCommand _comm )
        {
            try
            { 

                // SCOPE_IDENTITY returns the identity created by this INSERT in the same scope, so
                // identities generated by triggers on other tables are not returned. pedidoData
                // takes GETDATE() instead of a parameter.
                _comm.CommandText = @"                               
                        INSERT INTO [dbo].[ksPedidoTornetor]
                                   ([cod_pedido]
                                   ,[pedido_parcial]
                                   ,[pedido_compra_numero]
                                   ,[data_hora_finalizacao]
                                   ,[formaPagamento]
                                   ,[condicaoPagamento]
                                   ,[valor_desconto]
                                   ,[clienteId]
                                   ,[clienteNome]
                                   ,[clienteCpf_cnpj]
                                   ,[clienteRgIE]
                                   ,[clientEmail]
                                   ,[EndFatResponsavel]
                                   ,[EndFatTelefone1]
                                   ,[EndFatTelefone2]
                                   ,[EndFatCep]
                                   ,[EndFatLogradouro]
                                   ,[EndFatNumero]
                                   ,[EndFatComplemento]
                                   ,[EndFatBairro]
                                   ,[EndFatCidade]
                                   ,[EndFatEstado]
                                   ,[EndEndResponsavel]
                                   ,[EndEntTelefone1]
                                   ,[EndEntTelefone2]
                                   ,[EndEntCep]
                                   ,[EndEntLogradouro]
                                   ,[EndEntNumero]
                                   ,[EndEntComplemento]
                                   ,[EndEntBairro]
                                   ,[EndEntCidade]
                                   ,[EndEntEstado]
                                   ,[pedidoData])
                             VALUES
                                   (@cod_pedido
                                   ,@pedido_parcial
                                   ,@pedido_compra_numero
                                   ,@data_hora_finalizacao
                                   ,@formaPagamento
                                   ,@condicaoPagamento
                                   ,@valor_desconto
                                   ,@clienteId
                                   ,@clienteNome
                                   ,@clienteCpf_cnpj
                                   ,@clienteRgIE
                                   ,@clientEmail
                                   ,@EndFatResponsavel
                                   ,@EndFatTelefone1
                                   ,@EndFatTelefone2
                                   ,@EndFatCep
                                   ,@EndFatLogradouro
                                   ,@EndFatNumero
                                   ,@EndFatComplemento
                                   ,@EndFatBairro
                                   ,@EndFatCidade
                                   ,@EndFatEstado
                                   ,@EndEndResponsavel
                                   ,@EndEntTelefone1
                                   ,@EndEntTelefone2
                                   ,@EndEntCep
                                   ,@EndEntLogradouro
                                   ,@EndEntNumero
                                   ,@EndEntComplemento
                                   ,@EndEntBairro
                                   ,@EndEntCidade
                                   ,@EndEntEstado
                                   ,GETDATE())
                        SELECT CAST(SCOPE_IDENTITY() AS INT)	
                                    ";

               // Cleared first because the command belongs to the caller and may still hold
               // parameters from an earlier statement, including an earlier Incluir call on the
               // same command.
               _comm.Parameters.Clear();       
                // Each value passes through Util.GetDataValue and then gets an explicit DbType.
                // The SQL type therefore comes from the DbType set here, not from whatever
                // AddWithValue would infer from the value.
                _comm.Parameters.AddWithValue("@cod_pedido", Util.GetDataValue(Cod_pedido)).DbType = System.Data.DbType.Int32;
                _comm.Parameters.AddWithValue("@pedido_parcial",Util.GetDataValue( Pedido_parcial)).DbType = System.Data.DbType.Int32;              
                _comm.Parameters.AddWithValue("@pedido_compra_numero", Util.GetDataValue(Pedido_compra_numero)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@data_hora_finalizacao", Util.GetDataValue(Data_hora_finalizacao)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@formaPagamento", Util.GetDataValue(Forma_pagamento)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@condicaoPagamento", Util.GetDataValue(Condicao_pagamento)).DbType = System.Data.DbType.String;
                // From here on, Cliente is dereferenced, so a null Cliente throws
                // NullReferenceException before the command executes.
                _comm.Parameters.AddWithValue("@clienteId", Util.GetDataValue(Cliente.Id)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@clienteNome",Util.GetDataValue( Cliente.Nome)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@clienteCpf_cnpj", Util.GetDataValue(Cliente.Cpf_cnpj)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@clienteRgIE", Util.GetDataValue(Cliente.Rg_ie)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@clientEmail", Util.GetDataValue(Cliente.Email)).DbType = System.Data.DbType.String;
                
                // Billing fields map to the EndFat columns. Both Endereco and Endereco.Faturamento
                // must be non-null at this point.
                _comm.Parameters.AddWithValue("@EndFatResponsavel", Util.GetDataValue(Endereco.Faturamento.Responsavel)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@EndFatTelefone1", Util.GetDataValue(Endereco.Faturamento.Telefone1)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@EndFatTelefone2", Util.GetDataValue(Endereco.Faturamento.Telefone2)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@EndFatCep", Util.GetDataValue(Endereco.Faturamento.Cep)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@EndFatLogradouro", Util.GetDataValue(Endereco.Faturamento.Logradouro)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@EndFatNumero",Util.GetDataValue( Endereco.Faturamento.Numero)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@EndFatComplemento", Util.GetDataValue(Endereco.Faturamento.Complemento)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@EndFatBairro", Util.GetDataValue(Endereco.Faturamento.Bairro)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@EndFatCidade",Util.GetDataValue( Endereco.Faturamento.Cidade)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@EndFatEstado", Util.GetDataValue(Endereco.Faturamento.Estado)).DbType = System.Data.DbType.String;

                
                

                // Delivery fields map to the EndEnt columns, except the first parameter, which is
                // named @EndEndResponsavel to match the EndEndResponsavel column in the INSERT.
                _comm.Parameters.AddWithValue("@EndEndResponsavel", Util.GetDataValue(Endereco.Entrega.Responsavel)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@EndEntTelefone1", Util.GetDataValue(Endereco.Entrega.Telefone1)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@EndEntTelefone2",Util.GetDataValue( Endereco.Entrega.Telefone2)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@EndEntCep", Util.GetDataValue(Endereco.Entrega.Cep)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@EndEntLogradouro",Util.GetDataValue( Endereco.Entrega.Logradouro)).DbType = System.Data.DbType.String;
                // Complemento is added before Numero here. SqlClient binds parameters by name, so
                // the order of the Add calls does not change which column receives which value;
                // the same holds for @valor_desconto, which is added last.
                _comm.Parameters.AddWithValue("@EndEntComplemento", Util.GetDataValue(Endereco.Entrega.Complemento)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@EndEntNumero", Util.GetDataValue(Endereco.Entrega.Numero)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@EndEntBairro", Util.GetDataValue(Endereco.Entrega.Bairro)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@EndEntCidade", Util.GetDataValue(Endereco.Entrega.Cidade)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@EndEntEstado", Util.GetDataValue(Endereco.Entrega.Estado)).DbType = System.Data.DbType.String;                
                _comm.Parameters.AddWithValue("@valor_desconto",Util.GetDataValue( Valor_Desconto)).DbType = System.Data.DbType.Decimal;
               
               // ExecuteScalar returns the first column of the first row, here the new identity,
               // which is then parsed into pedidoId. If the INSERT throws, this assignment never
               // happens and pedidoId keeps its previous value.
               this.pedidoId = int.Parse(_comm.ExecuteScalar().ToString());


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }




        /// <summary>
        /// Returns every stored column of the ksPedidoTornetor rows that match whichever of
        /// Pedido_parcial and Cod_pedido is above zero. When neither is, no filter is added and the
        /// whole table comes back.
        /// </summary>
        public System.Data.DataTable ValidaPedidoCadastrado()
        {
            // Each query and update method creates its own DataBaseAccess, and its finally block
            // closes that instance on both return and exception.
            DataBaseAccessLib.DataBaseAccess dba = new DataBaseAccessLib.DataBaseAccess();
            // WITH(NOLOCK) reads without taking shared locks, so rows from uncommitted inserts can
            // appear and rows being changed may be seen mid-change. The same hint is used in the
            // other Retona queries.
            String sql = "SELECT PJ.pedidoId, " +
               "       PJ.cod_pedido, " +
               "       PJ.pedido_parcial, " +
               "       PJ.pedido_compra_numero, " +
               "       PJ.data_hora_finalizacao, " +
               "       PJ.formaPagamento, " +
               "       PJ.condicaoPagamento, " +
               "       PJ.valor_desconto, " +
               "       PJ.clienteId, " +
               "       PJ.clienteNome, " +
               "       PJ.clienteCpf_cnpj, " +
               "       PJ.clienteRgIE, " +
               "       PJ.clientEmail, " +
               "       PJ.EndFatResponsavel, " +
               "       PJ.EndFatTelefone1, " +
               "       PJ.EndFatTelefone2, " +
               "       PJ.EndFatCep, " +
               "       PJ.EndFatLogradouro, " +
               "       PJ.EndFatNumero, " +
               "       PJ.EndFatComplemento, " +
               "       PJ.EndFatBairro, " +
               "       PJ.EndFatCidade, " +
               "       PJ.EndFatEstado, " +
               "       PJ.EndEndResponsavel, " +
               "       PJ.EndEntTelefone1, " +
               "       PJ.EndEntTelefone2, " +
               "       PJ.EndEntCep, " +
               "       PJ.EndEntLogradouro, " +
               "       PJ.EndEntNumero, " +
               "       PJ.EndEntComplemento, " +
               "       PJ.EndEntBairro, " +
               "       PJ.EndEntCidade, " +
               "       PJ.EndEntEstado, " +
               "       PJ.pedidoData, " +
               "       PJ.pedidoAprovado, " +
               "       PJ.usuarioAprovacao, " +
               "       PJ.DataAprovacao, " +
               "       PJ.pedidoIdGerado, " +
               "       PJ.pedidoFinalizado, " +
               "       PJ.pedidoFinalizadoData, " +
               "       PJ.pedidoFaturado, " +
               "       PJ.pedidoFaturadoData, " +
               "       PJ.pedidoEntregue, " +
               "       PJ.dataEntrega, " +
               "       PJ.recebidoPor " +
               "FROM ksPedidoTornetor PJ WITH(NOLOCK) "; 

            // WHERE 1=1 lets each optional fragment begin with AND. An unused placeholder becomes
            // an empty string and the clause stays valid.
            sql += "WHERE 1=1 {0} {1} ";

            try
            {
                // open() signals failure by returning false, and its LastMessage becomes the text
                // of the exception thrown here.
                if (!dba.open())
                    throw new Exception(dba.LastMessage);

                // Example: Pedido_parcial = 57 and Cod_pedido = null produce WHERE 1=1 AND
                // PJ.pedido_parcial=57, and the second placeholder becomes empty. Both values are
                // positive ints when used, so only digits are concatenated.
                sql = String.Format(sql,
                Pedido_parcial > 0 ? "AND PJ.pedido_parcial=" + Pedido_parcial : String.Empty,
                   Cod_pedido>0 ? "AND PJ.cod_pedido =" + Cod_pedido: String.Empty);
                    

                System.Data.DataTable dt = dba.getDataTable(sql, this);
                return dt;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                dba.close();
            }
        }

        /// <summary>
        /// Lists rows that have no pedidoAprovado value yet, narrowed by whichever of pedidoId,
        /// Pedido_parcial, the period, the customer name and the billing state are set. Unlike
        /// ValidaPedidoCadastrado, it can filter on pedidoId and never filters on Cod_pedido.
        /// </summary>
        public System.Data.DataTable ListarFiltro()
        {
            DataBaseAccessLib.DataBaseAccess dba = new DataBaseAccessLib.DataBaseAccess();
            String sql = "SELECT PJ.pedidoId, " +
               "       PJ.cod_pedido, " +
               "       PJ.pedido_parcial, " +
               "       PJ.pedido_compra_numero, " +
               "       PJ.data_hora_finalizacao, " +
               "       PJ.formaPagamento, " +
               "       PJ.condicaoPagamento, " +
               "       PJ.valor_desconto, " +
               "       PJ.clienteId, " +
               "       PJ.clienteNome, " +
               "       PJ.clienteCpf_cnpj, " +
               "       PJ.clienteRgIE, " +
               "       PJ.clientEmail, " +
               "       PJ.EndFatResponsavel, " +
               "       PJ.EndFatTelefone1, " +
               "       PJ.EndFatTelefone2, " +
               "       PJ.EndFatCep, " +
               "       PJ.EndFatLogradouro, " +
               "       PJ.EndFatNumero, " +
               "       PJ.EndFatComplemento, " +
               "       PJ.EndFatBairro, " +
               "       PJ.EndFatCidade, " +
               "       PJ.EndFatEstado, " +
               "       PJ.EndEndResponsavel, " +
               "       PJ.EndEntTelefone1, " +
               "       PJ.EndEntTelefone2, " +
               "       PJ.EndEntCep, " +
               "       PJ.EndEntLogradouro, " +
               "       PJ.EndEntNumero, " +
               "       PJ.EndEntComplemento, " +
               "       PJ.EndEntBairro, " +
               "       PJ.EndEntCidade, " +
               "       PJ.EndEntEstado, " +
               "       PJ.pedidoData, " +
               "       PJ.pedidoAprovado, " +
               "       PJ.usuarioAprovacao, " +
               "       PJ.DataAprovacao, " +
               "       PJ.pedidoIdGerado, " +
               "       PJ.pedidoFinalizado, " +
               "       PJ.pedidoFinalizadoData, " +
               "       PJ.pedidoFaturado, " +
               "       PJ.pedidoFaturadoData, " +
               "       PJ.pedidoEntregue, " +
               "       PJ.dataEntrega, " +
               "       PJ.recebidoPor " +
               "FROM ksPedidoTornetor PJ WITH(NOLOCK) ";

            // The five placeholders are filled in this order: pedidoId, Pedido_parcial, period,
            // name, state. The fixed pedidoAprovado IS NULL condition means rows with any stored
            // approval value never appear, whatever the filters are.
            sql += "WHERE 1=1 AND PJ.pedidoAprovado IS NULL {0} {1} {2} {3} {4}";

            try
            {
                if (!dba.open())
                    throw new Exception(dba.LastMessage);

                // Read before the format call, so a null Endereco or Faturamento throws here. The
                // state is compared by exact equality, while the name is wrapped in % on both
                // sides and matches anywhere in clienteNome.
                String Estado = Endereco.Faturamento.Estado;
                // The date range covers whole days: the start date from 00:00:00 and the end date
                // up to the next day's 00:00:00, excluded. If FiltroPeriodoDe is set and
                // FiltroPeriodoAte is left at its default, the range is empty. Single quotes are
                // doubled so a name or state containing an apostrophe is matched literally. % and _
                // inside the name still act as LIKE wildcards.
                sql = String.Format(sql,

                pedidoId > 0 ? " AND pedidoId=" + pedidoId : String.Empty,
                Pedido_parcial>0 ? " AND pedido_parcial=" + Pedido_parcial : String.Empty,
                !FiltroPeriodoDe.Equals(DateTime.MinValue) ? " AND (PJ.pedidoData >= '" + FiltroPeriodoDe.ToString("yyyy-MM-dd 00:00:00") + "' AND PJ.pedidoData < '" + FiltroPeriodoAte.AddDays(1).ToString("yyyy-MM-dd 00:00:00") + "') " : String.Empty,
                !String.IsNullOrEmpty(Cliente.Nome) ? " AND PJ.clienteNome like '%" + Cliente.Nome.Replace("'", "''") + "%'" : String.Empty,
                 !String.IsNullOrEmpty(Estado) ? " AND PJ.EndFatEstado ='" + Estado.Replace("'", "''") + "'" : String.Empty
                    );

                System.Data.DataTable dt = dba.getDataTable(sql, this);
                return dt;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                dba.close();
            }
        }
         


        /// <summary>
        /// Returns the ksPedido situation and reason for a fixed set of cod_pedido values, and no
        /// field of this instance affects the result. Rows whose pedidoIdGerado has no matching
        /// ksPedido are dropped by the inner join.
        /// </summary>
        public System.Data.DataTable RetonaDadosPedidosAceitar()
        {
            DataBaseAccessLib.DataBaseAccess dba = new DataBaseAccessLib.DataBaseAccess();
            // No parameter or property feeds the IN list, so the only way to change which rows
            // come back is to edit this query text.
            String sql = "SELECT \r\n\t" +
                                "PED.pedidoSituacao,\r\n\t" +
                                "PED.pedidoMotivoDescricao,\r\n\t" +
                                "PEDJ.pedido_parcial,\r\n\t" +
                                "PEDJ.pedidoIdGerado,\r\n\t" +
                                "PEDJ.pedidoId,\r\n" +
                                    "PEDJ.pedidoIdGerado,\r\n" +
                                    "pedj.cod_pedido\r\n" +
                                "FROM ksPedidoTornetor PEDJ  WITH(NOLOCK)\r\n" +
                                "INNER JOIN ksPedido  PED ON (PED.pedidoId = PEDJ.pedidoIdGerado)\r\n" +
                               "where cod_pedido in ( 18643,\r\n" +
                                                    "18982,\r\n" +
                                                    "19082,\r\n" +
                                                    "19170,\r\n" +
                                                    "19223,\r\n" +
                                                    "19314,\r\n" +
                                                    "19423,\r\n" +
                                                    "19503,\r\n" +
                                                    "19614,\r\n" +
                                                    "19769)";

             
            try
            {
                if (!dba.open())
                    throw new Exception(dba.LastMessage);

                System.Data.DataTable dt = dba.getDataTable(sql, this);
                return dt;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                dba.close();
            }
        }


        /// <summary>
        /// Returns approved rows (pedidoAprovado = 1) that have no pedidoFinalizado value and whose
        /// linked ksPedido is not in situation INTEGRADO. A row with pedidoFinalizado = 0 is
        /// excluded, whereas RetonaPedidosFaturar accepts 0 for its own flag.
        /// </summary>
        public System.Data.DataTable RetonaDadosPedidos()
        {
            DataBaseAccessLib.DataBaseAccess dba = new DataBaseAccessLib.DataBaseAccess();
            // A ksPedido row whose pedidoSituacao is NULL is also excluded, because NULL NOT IN
            // ('INTEGRADO') evaluates to unknown, not true.
            String sql = "SELECT \r\n\t" +
                                "PED.pedidoSituacao,\r\n\t" +
                                "PED.pedidoMotivoDescricao,\r\n\t" +
                                "PEDJ.pedido_parcial,\r\n\t" +
                                "PEDJ.pedidoIdGerado,\r\n\t" +
                                "PEDJ.pedidoId,\r\n" +
                                    "PEDJ.pedidoIdGerado,\r\n" +
                                    "pedj.cod_pedido\r\n" +
                                "FROM ksPedidoTornetor PEDJ  WITH(NOLOCK)\r\n" +
                                "INNER JOIN ksPedido  PED ON (PED.pedidoId = PEDJ.pedidoIdGerado)\r\n" +
                                "WHERE pedidoAprovado =1 and " +
                                " PEDJ.pedidoFinalizado IS NULL " +
                                "  AND PED.pedidoSituacao NOT IN ('INTEGRADO')";

            try
            {
                if (!dba.open())
                    throw new Exception(dba.LastMessage);

                System.Data.DataTable dt = dba.getDataTable(sql, this);
                return dt;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                dba.close();
            }
        }

        /// <summary>
        /// Returns approved rows not yet marked invoiced (pedidoFaturado NULL or 0) whose ksPedido
        /// is in situation FATURADO. Each order comes with the cod_estabel, serie and nr_nota_fis
        /// of the ksNotaFiscal rows whose nr_pedcli equals its pedidoNumeroIntegracao.
        /// </summary>
        public System.Data.DataTable RetonaPedidosFaturar()
        {
            DataBaseAccessLib.DataBaseAccess dba = new DataBaseAccessLib.DataBaseAccess();
            // Each matching ksNotaFiscal row yields its own result row, so an order with two
            // invoices under the same pedidoNumeroIntegracao appears twice. The <> '' test stops
            // empty integration numbers from matching invoices that have an empty nr_pedcli.
            String sql = @"SELECT     PED.pedidoSituacao, 
                                               PED.pedidoMotivoDescricao, 
		                                       PEDJ.pedido_parcial, 
		                                       PEDJ.pedidoIdGerado, 
		                                       PEDJ.pedidoId, 
                                               PEDJ.cod_pedido,
		                                       PED.pedidoNumeroIntegracao, 
                                               NF.cod_estabel, 
                                               NF.serie, 
                                               NF.nr_nota_fis
                                    FROM         dbo.ksPedidoTornetor AS PEDJ WITH (NOLOCK) 
										INNER JOIN dbo.ksPedido AS PED ON PED.pedidoId    = PEDJ.pedidoIdGerado 											  
									    INNER JOIN dbo.ksNotaFiscal NF WITH(NOLOCK) ON nf.nr_pedcli = ped.pedidoNumeroIntegracao  and pedidoNumeroIntegracao <>''
									  WHERE  (PEDJ.pedidoAprovado = 1) AND (PEDJ.pedidoFaturado is null  or PEDJ.pedidoFaturado =0) aND PED.pedidoSituacao =	'FATURADO'  

									   ";
            
            try
            {
                if (!dba.open())
                    throw new Exception(dba.LastMessage);

                System.Data.DataTable dt = dba.getDataTable(sql, this);
                return dt;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                dba.close();
            }
        }


         

        /// <summary>
        /// Returns approved rows with no pedidoEntregue value whose ksPedido is in situation
        /// FATURADO, plus the establishment and the customer's clienteIdERP. It checks the ksPedido
        /// situation, not this table's pedidoFaturado, so a row can be listed here before
        /// FaturarPedido has marked it.
        /// </summary>
        public System.Data.DataTable RetonaPedidosEntrega()
        {
            DataBaseAccessLib.DataBaseAccess dba = new DataBaseAccessLib.DataBaseAccess();
            // The inner join to ksCliente drops any order whose clienteId has no ksCliente row.
            String sql = "SELECT  PED.pedidoSituacao, " +
                                "PED.pedidoMotivoDescricao, " +
		                        "PEDJ.pedido_parcial, " +
		                        "PEDJ.pedidoIdGerado, " +
		                        "PEDJ.pedidoId, " +
		                        "PED.pedidoNumeroIntegracao, " +
		                        "PED.estabelecimentoId,"+
		                        "PED.clienteId ,"+
		                        "CLI.clienteIdERP " +
                        "FROM         ksPedidoTornetor AS PEDJ WITH (NOLOCK) " +
                        "INNER  JOIN  ksPedido AS PED ON PED.pedidoId = PEDJ.pedidoIdGerado " +
                        "INNER JOIN   ksCliente as CLI  ON   (CLI.clienteId = PED.clienteId )" +
                     "WHERE     (PEDJ.pedidoAprovado = 1) AND (PEDJ.pedidoEntregue IS NULL) AND PED.pedidoSituacao ='FATURADO' "; 

            try
            {
                if (!dba.open())
                    throw new Exception(dba.LastMessage);

                System.Data.DataTable dt = dba.getDataTable(sql, this);
                return dt;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                dba.close();
            }
        }





        /// <summary>
        /// Writes the approval flag, user, date and pedidoIdGerado to the row whose pedidoId
        /// matches. The pedidoIdGerado stored here is the value the later update methods must
        /// repeat in their WHERE clause.
        /// </summary>
        public Boolean AlterarPedidoAprovacao()
        {
            DataBaseAccessLib.DataBaseAccess dba = new DataBaseAccessLib.DataBaseAccess();
           

            // DataAprovacao comes from the property rather than GETDATE(), unlike pedidoData in
            // Incluir, so the caller decides which timestamp is stored.
            String Query = @"UPDATE ksPedidoTornetor
                               SET 
                                    pedidoAprovado =@pedidoAprovado
                                  ,usuarioAprovacao =@usuarioAprovacao
                                  ,DataAprovacao =@DataAprovacao
                                  ,pedidoIdGerado=@pedidoIdGerado
                              WHERE  pedidoId =@pedidoId";
            
            try
            {
                if (!dba.open())
                    throw new Exception(dba.LastMessage);
                
                
                // executeNonQuery signals failure by returning false, which is turned into an
                // exception here. This method, like the other update methods, therefore either
                // returns true or throws; it never returns false.
                if(!dba.executeNonQuery(Query,this))
                    throw new Exception(dba.LastMessage);

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                dba.close();
            }
        }


        /// <summary>
        /// Stamps the finalization flag, its date and RetornoIntegracao. The WHERE needs both
        /// pedidoId and pedidoIdGerado to match, so if pedidoIdGerado differs from the stored
        /// value, no row is changed.
        /// </summary>
        public Boolean FinalizarPedido()
        {
            DataBaseAccessLib.DataBaseAccess dba = new DataBaseAccessLib.DataBaseAccess();
            

           String Query=@"UPDATE  ksPedidoTornetor
                                   SET 
                                      pedidoFinalizado =@pedidoFinalizado
                                      ,pedidoFinalizadoData=@pedidoFinalizadoData,
                                       RetornoIntegracao =@RetornoIntegracao
                                 WHERE pedidoId=@pedidoId and pedidoIdGerado=@pedidoIdGerado";
            try
            {
                if (!dba.open())
                    throw new Exception(dba.LastMessage);


                if (!dba.executeNonQuery(Query, this))
                    throw new Exception(dba.LastMessage);

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                dba.close();
            }
        }



        /// <summary>
        /// Marks invoicing, its date and the message on the row matched by both keys. It does not
        /// touch pedidoFinalizado or pedidoEntregue, so each stage flag is changed only by its own
        /// method.
        /// </summary>
        public Boolean FaturarPedido()
        {
            DataBaseAccessLib.DataBaseAccess dba = new DataBaseAccessLib.DataBaseAccess();


           String Query = @"UPDATE  ksPedidoTornetor
                                   SET 
                                      pedidoFaturado =@pedidoFaturado,
                                      pedidoFaturadoData =@pedidoFaturadoData,
                                      RetornoIntegracao =@RetornoIntegracao
                                WHERE pedidoId=@pedidoId and pedidoIdGerado=@pedidoIdGerado";
            try
            {
                if (!dba.open())
                    throw new Exception(dba.LastMessage);


                if (!dba.executeNonQuery(Query, this))
                    throw new Exception(dba.LastMessage);

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                dba.close();
            }
        }

        /// <summary>
        /// Records the delivery flag, dataEntrega and the message, using the same two-key WHERE as
        /// FinalizarPedido and FaturarPedido.
        /// </summary>
        public Boolean EntregarPedido()
        {
            DataBaseAccessLib.DataBaseAccess dba = new DataBaseAccessLib.DataBaseAccess();

            String Query = @"UPDATE  ksPedidoTornetor
                                   SET 
                                      pedidoEntregue =@pedidoEntregue,
                                      dataEntrega =@dataEntrega,
                                      RetornoIntegracao =@RetornoIntegracao
                                WHERE pedidoId=@pedidoId and pedidoIdGerado=@pedidoIdGerado";
            try
            {
                if (!dba.open())
                    throw new Exception(dba.LastMessage);


                if (!dba.executeNonQuery(Query, this))
                    throw new Exception(dba.LastMessage);

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                dba.close();
            }
        }


        /// <summary>
        /// Overwrites only RetornoIntegracao on the row matched by both keys, leaving every flag
        /// and date unchanged.
        /// </summary>
        public Boolean AtualizarMsgIntegracao()
        {
            DataBaseAccessLib.DataBaseAccess dba = new DataBaseAccessLib.DataBaseAccess();


            String Query = @"UPDATE  ksPedidoTornetor
                                   SET                                       
                                      RetornoIntegracao = @RetornoIntegracao
                                WHERE pedidoId=@pedidoId and pedidoIdGerado=@pedidoIdGerado";
            try
            {
                if (!dba.open())
                    throw new Exception(dba.LastMessage);


                if (!dba.executeNonQuery(Query, this))
                    throw new Exception(dba.LastMessage);

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                dba.close();
            }
        }


        /// <summary>
        /// Reads KsHistRepresentante rows with Enviado = 0 and passes null instead of this, so no
        /// field of this instance affects the query. It does not change Enviado, so repeated calls
        /// return the same rows until that column is updated elsewhere.
        /// </summary>
        public System.Data.DataTable RetonaHistRepresentante()
        {
            DataBaseAccessLib.DataBaseAccess dba = new DataBaseAccessLib.DataBaseAccess();
            String sql = @"SELECT khr.ID, 
       khr.ClienteId, 
       khr.ClienteidERP, 
       khr.RepresentanteIdOld, 
       khr.RepresentanteId, 
       khr.Medicoid, 
       khr.Data, 
       khr.Usuarioid, 
       khr.Enviado
FROM dbo.KsHistRepresentante khr WITH(NOLOCK) WHERE Enviado=0 ";
                
            try
            {
                if (!dba.open())
                    throw new Exception(dba.LastMessage);

                System.Data.DataTable dt = dba.getDataTable(sql, null);
                return dt;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                dba.close();
            }
        }




    }

}
