/*
 * Binds an enum of type T from the request: the raw value found under the model name is recorded
 * in model state, and its first string is converted with Utilidades.Enumeradores.MapeaEnum.
 */
namespace Dalrazo.Mvc.Binders;

public class EnumBinder<T>: IModelBinder where T: struct, System.Enum
{
    public Task BindModelAsync(ModelBindingContext p_contexto)
    {
        if(p_contexto== null)
        {
            throw new ArgumentNullException(nameof(p_contexto));
        }

        var nombre= p_contexto.ModelName;
        var valorRecibido= p_contexto.ValueProvider.GetValue(nombre);

        if(valorRecibido== ValueProviderResult.None)
        {
            return Task.CompletedTask;
        }

        p_contexto.ModelState.SetModelValue(nombre, valorRecibido);
            
        var valor= valorRecibido.FirstValue;

        // An absent or empty value returns without setting Result, so binding is left unsuccessful
        // and MapeaEnum is never called with it.
        if(string.IsNullOrEmpty(valor))
        {
            return Task.CompletedTask;
        }

        p_contexto.Result= ModelBindingResult.Success(Utilidades.Enumeradores.MapeaEnum<T>(valor));

        return Task.CompletedTask;
    }
}
