/*
 * Abstract serializable base that gives every derived message its string status, message and
 * Token.
 */
using System;

namespace SELREVIK
{
    [Serializable]
    public abstract class IntegraTornetorEntity
    {
        public String status { get; set; }
        public String message { get; set; }
        public String Token { get; set; }
    }
}
