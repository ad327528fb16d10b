using Microsoft.AspNetCore.Authorization;

namespace Dalrazo.Mvc.Atributos;

/// <summary>
/// Atributo que comprueba que los permisos son correctos
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = false)]
public class RequisitosAttribute : AuthorizeAttribute
{
    /// <summary>
    /// Recupera los permisos especificados
    /// </summary>
    public RequisitosAttribute(string p_permisos) : base(p_permisos)
    { }
}
