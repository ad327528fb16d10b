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
    /// <param name="p_conexto">Contexto de la accion</param>
    public override void OnActionExecuting(ActionExecutingContext p_conexto)
    {
        // Actions not on controllers skip the per-parameter rules but still get the model state
        // check below.
        if (p_conexto.ActionDescriptor is ControllerActionDescriptor controllerActionDescriptor)
        {
            foreach (ParameterInfo parametro in controllerActionDescriptor.MethodInfo.GetParameters())
            {
                object? argumento = null;
                // A parameter with no bound argument is validated as null, so a rule such as
                // Required still reports it.
                if (p_conexto.ActionArguments.ContainsKey(parametro.Name!))
                {
                    argumento = p_conexto.ActionArguments[parametro.Name!];
                }
                ValidateAttributes(parametro, argumento, p_conexto.ModelState);
            }

        }

        // Model state also holds binding errors, so those are rejected here too.
        if (!p_conexto.ModelState.IsValid)
        {
            // Setting Result stops the action from running.
            p_conexto.Result = new BadRequestObjectResult(p_conexto.ModelState);
        }
    }

    private void ValidateAttributes(ParameterInfo p_parametro, object? p_argumentos, ModelStateDictionary p_estado)
    {
        foreach (CustomAttributeData customAttribute in p_parametro.CustomAttributes)
        {
            // Attributes that are not validation rules are skipped.
            if (p_parametro.GetCustomAttribute(customAttribute.AttributeType) is ValidationAttribute attributeInstance)
            {
                if (!attributeInstance.IsValid(p_argumentos))
                {
                    p_estado.AddModelError(p_parametro.Name!, attributeInstance.FormatErrorMessage(p_parametro.Name!));
                }
            }
        }
    }
}
