/*
 * Tests MiddlewareDeExcepciones by running it around a next delegate that throws, then reading the
 * status and JSON body back from a memory stream. The theory checks the status code, description,
 * type name and message for several exception types. The fact checks that a class marked with
 * Respuesta sets the status and that its body holds only the exception's Data.
 */
using System.Net;
using System.Text.Json;

using Dalrazo.Bd.Llamadas;
using Dalrazo.CasosDeUso.Atributos;
using Dalrazo.CasosDeUso.Excepciones;
using Dalrazo.Mvc.Middlewares;

using Microsoft.AspNetCore.Http;

namespace Dalrazo.Pruebas;

public class PruebasDeMiddlewareDeExcepciones
{
    [Respuesta(HttpStatusCode.Conflict, "Conflicto", true)]
    private class ExcepcionConRespuesta: Exception
    { }

    /// <summary>
    /// DalrazoException gives 400 alone but 500 with an inner exception; a type with no mapping
    /// falls back to 500.
    /// </summary>
    public static TheoryData<Exception, int, string> Casos => new()
    {
        { new DalrazoException("mensaje"), 400, "Solicitud incorrecta" },
        { new DalrazoException("mensaje", new Exception("interna")), 500, "Error interno del servidor" },
        { new NotImplementedException("mensaje"), 501, "No implementado" },
        { new NoPermitidoException("mensaje"), 403, "Acceso no permitido" },
        { new NoExisteException("mensaje"), 404, "No encontrado" },
        { new InvalidOperationException("mensaje"), 500, "Error interno del servidor" },
    };

    [Theory, MemberData(nameof(Casos))]
    public async Task CadaExcepcionDaSuCodigoYSuDescripcion(Exception p_excepcion, int p_codigo, string p_descripcion)
    {
        var (v_codigo, v_cuerpo)= await Ejecuta(p_excepcion);

        Assert.Equal(p_codigo, v_codigo);
        Assert.Equal(p_descripcion, v_cuerpo.GetProperty("descripcionDeError").GetString());
        // tipoDeError is the short type name, for example "NoExisteException".
        Assert.Equal(p_excepcion.GetType().Name, v_cuerpo.GetProperty("tipoDeError").GetString());
        Assert.Equal("mensaje", v_cuerpo.GetProperty("mensajeDeError").GetString());
    }

    [Fact]
    public async Task RespuestaFijaElCodigoYDejaSoloLosDatos()
    {
        var v_excepcion= new ExcepcionConRespuesta();
        v_excepcion.Data["campo"]= "valor";

        var (v_codigo, v_cuerpo)= await Ejecuta(v_excepcion);

        Assert.Equal(409, v_codigo);
        Assert.Equal("valor", v_cuerpo.GetProperty("campo").GetString());
        // The standard error fields are absent when the attribute keeps only the data.
        Assert.False(v_cuerpo.TryGetProperty("descripcionDeError", out _));
    }

    private static async Task<(int, JsonElement)> Ejecuta(Exception p_excepcion)
    {
        var v_contexto= new DefaultHttpContext();
        // A default context writes to a stream that can't be read back, so a memory stream
        // captures the body.
        v_contexto.Response.Body= new MemoryStream();
        var v_middleware= new MiddlewareDeExcepciones(_ => throw p_excepcion);

        await v_middleware.InvokeAsync(v_contexto);

        Assert.Equal("application/json", v_contexto.Response.ContentType);
        // The stream is rewound after the middleware writes, or parsing would start at its end.
        v_contexto.Response.Body.Position= 0;
        return (v_contexto.Response.StatusCode, (await JsonDocument.ParseAsync(v_contexto.Response.Body)).RootElement);
    }
}
