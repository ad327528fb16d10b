namespace Dalrazo.CasosDeUso.Excepciones;

/// <summary>
/// A use case error: answered with 400, or with 500 when it carries an inner exception.
/// </summary>
public class DalrazoException: Exception
{
    public DalrazoException(string p_mensaje): base(p_mensaje)
    { }

    public DalrazoException(string p_mensaje, Exception p_excepcionInterna): base(p_mensaje, p_excepcionInterna)
    { }
}
