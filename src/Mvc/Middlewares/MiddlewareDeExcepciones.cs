/*
 * Wraps the rest of the pipeline and turns any exception that escapes it into a JSON error
 * response with a matching status code. C# takes the first catch clause that matches, so the
 * specific exception types are listed before the general ones. Other exception types fall back to
 * a RespuestaAttribute on their type, and to 500 without one. Every branch builds its body through
 * GeneraRespuesta, which also sets the status and content type and writes a trace line; the catch
 * then writes that body.
 */
using System.Text.Json;
using Dalrazo.Bd.Llamadas;
using Dalrazo.CasosDeUso.Atributos;
using Dalrazo.CasosDeUso.Excepciones;

namespace Dalrazo.Mvc.Middlewares;

public class MiddlewareDeExcepciones
{
    private readonly RequestDelegate siguiente;

    public MiddlewareDeExcepciones(RequestDelegate p_siguiente)
    {
        siguiente = p_siguiente;
    }

    public async Task InvokeAsync(HttpContext p_contexto)
    {
        try
        {
            await siguiente(p_contexto);
        }
        catch (NoPermitidoException v_excepcionDeNoPermitido)
        {
            await p_contexto.Response.WriteAsync(GeneraRespuesta403(p_contexto, v_excepcionDeNoPermitido));
        }
        catch (NoExisteException v_excepcionDeNoExiste)
        {
            await p_contexto.Response.WriteAsync(GeneraRespuesta404(p_contexto, v_excepcionDeNoExiste));
        }
        catch (DalrazoException v_excepcionDeCasoDeUso) when (v_excepcionDeCasoDeUso.InnerException is null)
        {
            await p_contexto.Response.WriteAsync(GeneraRespuesta400(p_contexto, v_excepcionDeCasoDeUso));
        }
        catch (DalrazoException v_excepcionDeCasoDeUso)
        {
            await p_contexto.Response.WriteAsync(GeneraRespuesta500(p_contexto, v_excepcionDeCasoDeUso));
        }
        catch (NotImplementedException v_excepcionDeNoImplementado)
        {
            await p_contexto.Response.WriteAsync(GeneraRespuesta501(p_contexto, v_excepcionDeNoImplementado));
        }
        catch (Exception v_excepcion)
        {
            // The attribute is looked up on the exception's runtime type, including attributes
            // inherited from base classes. SingleOrDefault throws if more than one is found.
            RespuestaAttribute? v_atributoDeRespuesta = v_excepcion.GetType().GetCustomAttributes(typeof(RespuestaAttribute), true).SingleOrDefault() as RespuestaAttribute;
            if (v_atributoDeRespuesta is not null)
            {
                // The attribute supplies the status code, the description and whether the body
                // should be only the exception's Data.
                await p_contexto.Response.WriteAsync(GeneraRespuesta(p_contexto, v_excepcion, (int)v_atributoDeRespuesta.CodigoDeEstado, v_atributoDeRespuesta.Descripcion, v_atributoDeRespuesta.MantenerObjetoRpta));
            }
            else
            {
                await p_contexto.Response.WriteAsync(GeneraRespuesta500(p_contexto, v_excepcion));
            }
        }
    }

    private static string GeneraRespuesta400(HttpContext p_contexto, Exception p_excepcion)
    {
        return GeneraRespuesta(p_contexto, p_excepcion, StatusCodes.Status400BadRequest, "Solicitud incorrecta", false);
    }

    private static string GeneraRespuesta403(HttpContext p_contexto, NoPermitidoException p_excepcion)
    {
        return GeneraRespuesta(p_contexto, p_excepcion, StatusCodes.Status403Forbidden, "Acceso no permitido", false);
    }

    private static string GeneraRespuesta404(HttpContext p_contexto, NoExisteException p_excepcion)
    {
        return GeneraRespuesta(p_contexto, p_excepcion, StatusCodes.Status404NotFound, "No encontrado", false);
    }

    private static string GeneraRespuesta500(HttpContext p_contexto, Exception p_excepcion)
    {
        return GeneraRespuesta(p_contexto, p_excepcion, StatusCodes.Status500InternalServerError, "Error interno del servidor", false);
    }

    private static string GeneraRespuesta501(HttpContext p_contexto, NotImplementedException p_excepcion)
    {
        return GeneraRespuesta(p_contexto, p_excepcion, StatusCodes.Status501NotImplemented, "No implementado", false);
    }

    /// <summary>
    /// Sets the content type and status on the response before the caller writes the body. It
    /// traces the code, description, TraceIdentifier and the full exception.
    /// </summary>
    private static string GeneraRespuesta(HttpContext p_contexto, Exception p_excepcion, int p_codigoDeEstado, string p_descripcion, bool p_mantenObjetoRpta)
    {
        p_contexto.Response.ContentType = "application/json";
        p_contexto.Response.StatusCode = p_codigoDeEstado;
        System.Diagnostics.Trace.WriteLine($"{p_codigoDeEstado} {p_descripcion}: [{p_contexto.TraceIdentifier}] {p_excepcion}");
        // With p_mantenObjetoRpta set, the body is just the exception's Data. Otherwise it is an
        // envelope: for example, a NoExisteException with message "x" and empty Data gives
        // {"descripcionDeError":"No
        // encontrado","tipoDeError":"NoExisteException","mensajeDeError":"x","datosDeError":{}}.
        return p_mantenObjetoRpta
            ? JsonSerializer.Serialize(p_excepcion.Data, new JsonSerializerOptions() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase })
            : JsonSerializer.Serialize(new
            {
                descripcionDeError = p_descripcion,
                tipoDeError = p_excepcion.GetType().Name,
                mensajeDeError = p_excepcion.Message,
                datosDeError = p_excepcion.Data
            }, new JsonSerializerOptions() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });
    }
}
