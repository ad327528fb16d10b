/*
 * A use case error for a missing element, answered with its own status instead of the base type's
 * 400.
 */
using Dalrazo.CasosDeUso.Excepciones;

namespace Dalrazo.Bd.Llamadas;

/// <summary>
/// Answered with 404.
/// </summary>
public class NoExisteException: DalrazoException
{
    public NoExisteException(string p_mensaje): base(p_mensaje)
    { }
}
