/*
 * Creates authorization policies on demand. Any name the base provider does not know gets a policy
 * with a single RequisitoDeAutorizacion holding that name. The new policy is added to the
 * AuthorizationOptions the base reads, so later lookups of the same name return it instead of
 * building another.
 */
namespace Dalrazo.Mvc.Servicios;

public class ProveedorDePoliticaDeRequisitos : DefaultAuthorizationPolicyProvider
{
    private readonly AuthorizationOptions opcionesDeAutorizacion;
    private readonly SemaphoreSlim cerrojo = new(1, 1);

    public ProveedorDePoliticaDeRequisitos(IOptions<AuthorizationOptions> p_opcionesDeAutorizacion) : base(p_opcionesDeAutorizacion)
    {
        opcionesDeAutorizacion = p_opcionesDeAutorizacion.Value;
    }

    public async override Task<AuthorizationPolicy?> GetPolicyAsync(string policyName)
    {
        // The shared options' policies are read and written by one request at a time.
        await cerrojo.WaitAsync();
        try
        {
            AuthorizationPolicy? v_politica = await base.GetPolicyAsync(policyName);
            if (v_politica is null)
            {
                v_politica = new AuthorizationPolicyBuilder()
                            .AddRequirements(new RequisitoDeAutorizacion(policyName))
                            .Build();
                // The semaphore keeps two concurrent first lookups of one name from both building
                // and adding a policy.
                opcionesDeAutorizacion.AddPolicy(policyName, v_politica);
            }
            return v_politica;
        }
        finally
        {
            cerrojo.Release();
        }
    }
}
