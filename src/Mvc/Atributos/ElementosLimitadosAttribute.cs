/*
 * Parameter-only marker attribute with no data or behaviour of its own.
 */
namespace Dalrazo.Mvc.Atributos;

[AttributeUsage(AttributeTargets.Parameter)]
public class ElementosLimitadosAttribute : Attribute
{
    public ElementosLimitadosAttribute()
    {
    }
}
