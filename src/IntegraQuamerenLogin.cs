/*
 * Adds a user, a password and a validity string to IntegraTornetorEntity.
 */
using System;

namespace SELREVIK
{
[Serializable]
    public class IntegraQuamerenLogin : IntegraTornetorEntity
    {
        public String Usuario { get; set; }
        public string Senha { get; set; }
        public string Validade { get; set; }
    }
}
