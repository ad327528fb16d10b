/*
 * Declares a use case error for forbidden actions, built from a message alone.
 */
namespace Dalrazo.CasosDeUso.Excepciones;

/// <summary>
/// Answered with 403.
/// </summary>
public class NoPermitidoException: DalrazoException
{
    /// <summary>
    /// The message goes unchanged to DalrazoException; no inner exception can be given.
    /// </summary>
    public NoPermitidoException(string p_mensaje): base(p_mensaje)
    { }
}
