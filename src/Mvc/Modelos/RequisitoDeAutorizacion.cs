/*
 * An authorization requirement holding one string, which ProveedorDePoliticaDeRequisitos fills
 * with the policy name. A null string is rejected.
 */
namespace Dalrazo.Mvc.Modelos;

public class RequisitoDeAutorizacion : IAuthorizationRequirement
{
    public string Requisitos { get; init; }

    public RequisitoDeAutorizacion(string p_requisitos)
    {
        Requisitos = p_requisitos ?? throw new ArgumentNullException(nameof(p_requisitos));
    }
}
