using System;

namespace SELREVIK
{
    /// <summary>
    /// The client of an order, as the web service sends it.
    /// </summary>
    [Serializable]
    public class ClienteData
    {
        public int Id { get; set; }
        public String Nome { get; set; }
        public String Email { get; set; }
        public String Cpf_cnpj { get; set; }
        public String Rg_ie { get; set; }
    }
}
