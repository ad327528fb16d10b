/*
 * An action filter that caps or fills in the integer arguments of parameters marked with
 * ElementosLimitadosAttribute. The limit comes from the Cantidad of the registered
 * OpcionesFiltroMaximoElementos.
 */
using System.Reflection;

using Dalrazo.Mvc.Atributos;
using Dalrazo.Mvc.Configuraciones;

using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Dalrazo.Mvc.Filtros;
public class FiltroMaximoElementos: IActionFilter
{
  public void OnActionExecuting( ActionExecutingContext context ) {
		var v_maximo = context.HttpContext.RequestServices.GetRequiredService<IOptions<OpcionesFiltroMaximoElementos>>().Value.Cantidad;

		// Actions that are not controller actions, or that have no marked parameters, are left
		// unchanged.
		var v_parametros = (context.ActionDescriptor as ControllerActionDescriptor)?.MethodInfo.GetParameters().Where( p => p.GetCustomAttributes<ElementosLimitadosAttribute>().Any() );
		if( v_parametros == null || !v_parametros.Any() ) return;

		foreach( var v_parametro in v_parametros ) {
			if( context.ActionArguments.ContainsKey( v_parametro.Name ) ) {
				// Values that are not int become null here and are left as they are; with a limit
				// of 50, an argument of 200 becomes 50.
				var v_valor = context.ActionArguments[v_parametro.Name] as int?;
				if( v_valor.HasValue && v_valor.Value > v_maximo ) {
					context.ActionArguments[v_parametro.Name] = v_maximo;
				}
			} else {
				// A marked parameter with no bound argument receives the limit itself.
				context.ActionArguments[v_parametro.Name] = v_maximo;
			}
		}
	}

  public void OnActionExecuted( ActionExecutedContext context ) {
	}
}
