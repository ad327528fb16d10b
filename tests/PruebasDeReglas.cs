/*
 * Unit tests for the rules below the example app: middleware positions, requirement matching and
 * the element limit filter. Paso builds steps that only record their name in aplicados, so Aplica
 * returns the order in which ConfiguraMiddlewares applied them. Posiciones reads the stored
 * positions, sorted, through the IOpcionesConfigurables list.
 */
using System.Security.Claims;

using Dalrazo.Inyecciones.Configuraciones;
using Dalrazo.Mvc.Atributos;
using Dalrazo.Mvc.Configuraciones;
using Dalrazo.Mvc.Filtros;
using Dalrazo.Mvc.Handlers;
using Dalrazo.Mvc.Modelos;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace Dalrazo.Pruebas;

/// <summary>
/// The rules that the jobs rest on.
/// </summary>
public class PruebasDeReglas
{
    /// <summary>
    /// Shared by the steps of a test; Aplica clears it before each run.
    /// </summary>
    private readonly List<string> aplicados= [];

    private Action<IApplicationBuilder> Paso(string p_nombre) => _ => aplicados.Add(p_nombre);

    private static int[] Posiciones(OpcionesDeConfiguracionDeMiddlewares p_opciones)
        => ((IOpcionesConfigurables<OpcionesDeConfiguracionDeMiddlewares.IConfiguracion>)p_opciones).Configuraciones.Select(c => c.Posicion).Order().ToArray();

    private List<string> Aplica(OpcionesDeConfiguracionDeMiddlewares p_opciones)
    {
        aplicados.Clear();
        // The recording steps need no services, so an empty provider is enough to build on.
        new ApplicationBuilder(new ServiceCollection().BuildServiceProvider()).ConfiguraMiddlewares(p_opciones);
        return aplicados;
    }

    [Fact]
    public void MiddlewaresInsertaDesplazaYAnadeAlFinal()
    {
        // Including c at 1 and then b at 1 moves c to 2, and including d at 10 places it at 3, the
        // first free position after the end, giving 0 to 3.
        var v_opciones= new OpcionesDeConfiguracionDeMiddlewares();
        v_opciones.Incluye(0, Paso("a"));
        v_opciones.Incluye(1, Paso("c"));
        v_opciones.Incluye(1, Paso("b"));
        v_opciones.Incluye(10, Paso("d"));

        Assert.Equal([0, 1, 2, 3], Posiciones(v_opciones));
        Assert.Equal(["a", "b", "c", "d"], Aplica(v_opciones));
    }

    [Fact]
    public void MiddlewaresQuitarRenumera()
    {
        var v_opciones= new OpcionesDeConfiguracionDeMiddlewares();
        v_opciones.Incluye(0, Paso("a"));
        v_opciones.IncluyeRouting(1);
        v_opciones.Incluye(2, Paso("b"));
        v_opciones.Incluye(3, Paso("c"));

        // Removing routing from position 1 moves b and c down to 1 and 2; Quita(1) then removes b,
        // leaving a and c at 0 and 1.
        v_opciones.QuitaRouting();
        Assert.Equal([0, 1, 2], Posiciones(v_opciones));
        v_opciones.Quita(1);
        Assert.Equal([0, 1], Posiciones(v_opciones));
        Assert.Equal(["a", "c"], Aplica(v_opciones));
    }

    [Theory]
    [InlineData("", new string[0], true)]
    [InlineData(",,", new string[0], true)]
    [InlineData("leer, escribir", new[] { "escribir", "leer" }, true)]
    [InlineData("leer", new[] { "Leer" }, false)]
    [InlineData("leer", new[] { "leer-todo" }, false)]
    public async Task RequisitosExactosYSensiblesAMayusculas(string p_requisitos, string[] p_reclamaciones, bool p_concedido)
    {
        var v_requisito= new RequisitoDeAutorizacion(p_requisitos);
        // Requirements are read from claims of type "requisite".
        var v_usuario= new ClaimsPrincipal(new ClaimsIdentity(p_reclamaciones.Select(r => new Claim("requisite", r))));
        var v_contexto= new AuthorizationHandlerContext([v_requisito], v_usuario, null);

        await new HandlerDeRequisitos().HandleAsync(v_contexto);

        Assert.Equal(p_concedido, v_contexto.HasSucceeded);
    }

    /// <summary>
    /// A long parameter carrying the attribute, so the filter sees the attribute on a non-int
    /// argument.
    /// </summary>
    private static void AccionConLong([ElementosLimitados] long cantidad)
    { }

    [Fact]
    public void FiltroMaximoElementosNoTocaLoQueNoEsInt()
    {
        // Only the options services are registered, which is enough for the filter to run in this
        // test.
        var v_http= new DefaultHttpContext { RequestServices= new ServiceCollection().AddOptions().BuildServiceProvider() };
        var v_descriptor= new ControllerActionDescriptor { MethodInfo= typeof(PruebasDeReglas).GetMethod(nameof(AccionConLong), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)! };
        var v_contexto= new ActionExecutingContext(new ActionContext(v_http, new RouteData(), v_descriptor), [], new Dictionary<string, object?> { ["cantidad"]= 500L }, null!);

        new FiltroMaximoElementos().OnActionExecuting(v_contexto);

        // The value stays 500 as a long, whereas an int 500 would be capped to 50.
        Assert.Equal(500L, v_contexto.ActionArguments["cantidad"]);
    }
}
