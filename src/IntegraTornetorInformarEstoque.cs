/*
 * Serializable message that adds a CNPJ string and an Itens string to the inherited status fields.
 */
using System;

namespace SELREVIK
{
    [Serializable]
    public class IntegraTornetorInformarEstoque:IntegraTornetorEntity
    {
       
        public String CNPJ { get; set; }
        public String Itens { get; set; }
        
    }
}
