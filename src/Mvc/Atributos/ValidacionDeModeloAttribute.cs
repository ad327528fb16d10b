/*
 * Action filter that, before a controller action runs, checks each method parameter's validation
 * attributes against its bound argument and records failures in model state. OnActionExecuting
 * walks the parameters and hands each to ValidateAttributes. Afterwards, any invalid model state,
 * including errors left by model binding, short-circuits the action with a 400 response carrying
 * that state.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Dalrazo.Mvc.Atributos;

/// <summary>
/// Atributo que comprueba que los datos del api son correctos
/// </summary>
public class ValidacionDeModeloAttribute : ActionFilterAttribute
{
    /// <summary>
    /// Metodo que comprueba que al ejecutar una accion, esta es valida
    /// </summary>
    /// <param name="p_contexto">Contexto de la accion</param>
    public override void OnActionExecuting(ActionExecutingContext p_contexto)
    {
        if (p_contexto.ActionDescriptor is ControllerActionDescriptor controllerActionDescriptor)
        {
            foreach (ParameterInfo parametro in controllerActionDescriptor.MethodInfo.GetParameters())
            {
                object? argumento = null;
                // A parameter with no bound argument is validated as null, so a Required attribute
                // on it fails.
                if (p_contexto.ActionArguments.ContainsKey(parametro.Name!))
                {
                    argumento = p_contexto.ActionArguments[parametro.Name!];
                }
                ValidateAttributes(parametro, argumento, p_contexto.ModelState);
            }

        }

        if (!p_contexto.ModelState.IsValid)
        {
            // Setting Result stops the action from executing.
            p_contexto.Result = new BadRequestObjectResult(p_contexto.ModelState);
        }
    }

    private void ValidateAttributes(ParameterInfo p_parametro, object? p_argumento, ModelStateDictionary p_estado)
    {
        foreach (CustomAttributeData customAttribute in p_parametro.CustomAttributes)
        {
            // Only attributes deriving from ValidationAttribute are checked; any others are
            // skipped.
            if (p_parametro.GetCustomAttribute(customAttribute.AttributeType) is ValidationAttribute attributeInstance)
            {
                if (!attributeInstance.IsValid(p_argumento))
                {
                    p_estado.AddModelError(p_parametro.Name!, attributeInstance.FormatErrorMessage(p_parametro.Name!));
                }
            }
        }
    }
}
