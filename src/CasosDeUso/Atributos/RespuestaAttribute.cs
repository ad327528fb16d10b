using System.Net;

namespace Dalrazo.CasosDeUso.Atributos;

/// <summary>
/// Sets the answer that MiddlewareDeExcepciones gives to the exception class it is put on. With
/// MantenerObjetoRpta the body is the exception's Data alone.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class RespuestaAttribute: Attribute
{
    public HttpStatusCode CodigoDeEstado { get; }

    public string Descripcion { get; }

    public bool MantenerObjetoRpta { get; }

    public RespuestaAttribute(HttpStatusCode p_codigoDeEstado, string p_descripcion, bool p_mantenerObjetoRpta= false)
    {
        CodigoDeEstado= p_codigoDeEstado;
        Descripcion= p_descripcion;
        MantenerObjetoRpta= p_mantenerObjetoRpta;
    }
}
