/*
 * Serializable class with no members and no base type, so it carries no data.
 */
using System;

namespace SELREVIK
{
    [Serializable]
    public class IntegraTornetorCancelarNF
    {
    }
}
