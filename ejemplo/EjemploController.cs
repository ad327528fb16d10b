/*
 * Exposes example endpoints that exercise library features through the pipeline that Program sets
 * up: the standard or custom route prefix, the element limit, enum binding by name, model
 * validation, full path decoding, requirement authorization and exception answers. Most actions
 * just return their input or a fixed string, so the response shows what the library did to the
 * request. PruebasDelEjemplo calls these routes.
 */
using System.ComponentModel.DataAnnotations;
using System.Net;

using Dalrazo.Api.Modelos;
using Dalrazo.Bd.Llamadas;
using Dalrazo.CasosDeUso.Atributos;
using Dalrazo.CasosDeUso.Excepciones;
using Dalrazo.Mvc.Atributos;
using Dalrazo.Mvc.Binders;

using Microsoft.AspNetCore.Mvc;

namespace Dalrazo.Ejemplo;

/// <summary>
/// Makes the embedded wwwroot of this assembly served.
/// </summary>
public class ArchivosEstaticosDelEjemplo: IStaticFileLib
{ }

/// <summary>
/// Bound from the route by EnumBinder and written as a JSON string by name; the test expects "Azul"
/// both ways.
/// </summary>
public enum Color
{
    Rojo,
    Verde,
    Azul
}

/// <summary>
/// With MantenerObjetoRpta set, the answer is 409 and the body holds only Data, without the usual
/// error fields.
/// </summary>
[Respuesta(HttpStatusCode.Conflict, "Conflicto", true)]
public class ConflictoException: Exception
{
    public ConflictoException()
    {
        // The only entry in Data, so it becomes the whole response body.
        Data["motivo"]= "El recurso ya existe";
    }
}

public class EjemploController: ControllerBase
{
    /// <summary>
    /// The tests expect /STD/api/ruta to reach this action, while a bare /api/ruta reaches
    /// RutaAMedida.
    /// </summary>
    [HttpGet("api/ruta")]
    public string RutaEstandar() => "estandar";

    [HttpGet("CUS/api/ruta")]
    public string RutaAMedida() => "a medida";

    /// <summary>
    /// The tests expect 50 both for cantidad=500 and with no cantidad at all.
    /// </summary>
    [HttpGet("api/elementos")]
    public int Elementos([ElementosLimitados] int cantidad) => cantidad;

    [HttpGet("api/colores/{color}")]
    public Color Colores([ModelBinder(typeof(EnumBinder<Color>))] Color color) => color;

    /// <summary>
    /// Out-of-range input such as numero=30 is answered with 400 before the action runs.
    /// </summary>
    [HttpGet("api/validacion")]
    [ValidacionDeModelo]
    public int? Validacion([Required, Range(1, 10)] int? numero) => numero;

    /// <summary>
    /// Under Kestrel, a%2Fb arrives here as "a/b".
    /// </summary>
    [HttpGet("api/eco/{valor}")]
    public string Eco(string valor) => valor;

    /// <summary>
    /// A token must carry both leer and escribir; only leer gives 403.
    /// </summary>
    [HttpGet("api/protegido")]
    [Requisitos("leer,escribir")]
    public string Protegido() => "permitido";

    /// <summary>
    /// An unknown tipo throws InvalidOperationException, which the middleware answers with 500.
    /// </summary>
    [HttpGet("api/excepciones/{tipo}")]
    public IActionResult Excepciones(string tipo) => throw (tipo switch
    {
        "dalrazo" => new DalrazoException("Datos incorrectos"),
        "dalrazo-interna" => new DalrazoException("Fallo al guardar", new IOException("Disco lleno")),
        "no-permitido" => new NoPermitidoException("Sin permiso"),
        "no-existe" => new NoExisteException("No hay tal elemento"),
        "no-implementado" => new NotImplementedException("Pendiente"),
        "conflicto" => new ConflictoException(),
        _ => new InvalidOperationException($"Tipo desconocido: {tipo}")
    });
}
