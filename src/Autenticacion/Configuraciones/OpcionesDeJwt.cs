using System.Text;

using Microsoft.IdentityModel.Tokens;

namespace Dalrazo.Autenticacion.Configuraciones;

/// <summary>
/// JWT settings, bindable from configuration. Clave is the symmetric key the tokens are signed with.
/// </summary>
public class OpcionesDeJwt
{
    public string Emisor { get; set; }= "";

    public string Audiencia { get; set; }= "";

    public string Clave { get; set; }= "";

    public TokenValidationParameters DameParametrosDeValidacionDeAcceso()
    {
        return new TokenValidationParameters
        {
            ValidateIssuer= true,
            ValidIssuer= Emisor,
            ValidateAudience= true,
            ValidAudience= Audiencia,
            ValidateLifetime= true,
            ValidateIssuerSigningKey= true,
            IssuerSigningKey= new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Clave))
        };
    }
}
