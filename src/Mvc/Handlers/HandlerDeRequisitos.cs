/*
 * Grants a RequisitoDeAutorizacion only when the user has a "requisite" claim for every
 * comma-separated entry in its Requisitos.
 */
using Dalrazo.Mvc.Modelos;

using Microsoft.AspNetCore.Authorization;

namespace Dalrazo.Mvc.Handlers;
public class HandlerDeRequisitos : AuthorizationHandler<RequisitoDeAutorizacion>
{
  
  protected override Task HandleRequirementAsync( AuthorizationHandlerContext p_contexto, RequisitoDeAutorizacion p_requisitoDeAutorización ) {
		// Entries are trimmed and empty ones dropped, so " a, ,b" requires "a" and "b"; an empty
		// list lets All succeed.
		var v_requisitosDelRequisito = p_requisitoDeAutorización.Requisitos.Split( ",", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries );

		var v_requisitosDelUsuario = p_contexto.User.Claims.Where( (c) => c.Type == "requisite" ).Select( (c) => c.Value ).ToArray();

		if( v_requisitosDelRequisito.All( r => v_requisitosDelUsuario.Contains( r ) ) ) {
			p_contexto.Succeed( p_requisitoDeAutorización );
		}

		// On failure nothing is marked, which leaves the outcome to the other handlers.
		return Task.CompletedTask;
	}
}
