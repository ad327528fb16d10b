/*
 * Keeps an ordered list of standard authorization setups and registers each into the service
 * collection when Configura runs. Usa appends without checking for duplicates, so the same kind
 * added twice is registered twice, and Quita removes every entry of the given kind.
 */
namespace Dalrazo.Mvc.Configuraciones;

public class OpcionesDeInyeccionDeAutorizacion: Inyecciones.Configuraciones.IOpcionesDeInyeccion, Inyecciones.Configuraciones.IOpcionesConfigurables<OpcionesDeInyeccionDeAutorizacion.IConfiguracion>
{
    public interface IConfiguracion
    {
        void Configura(IServiceCollection p_servicios);
    }
    
    public enum AutorizacionEstandar
    {
        Roles,
        Requisitos
    }

    private class Configuracion: IConfiguracion
    {
        public AutorizacionEstandar Tipo { get; init; }

        public Configuracion(AutorizacionEstandar p_tipo)
        {
            Tipo= p_tipo;
        }

        public void Configura(IServiceCollection p_servicios)
        {
            switch(Tipo)
            {
                case AutorizacionEstandar.Roles:
                    // Roles only adds the framework's authorization services, with no custom
                    // provider or handler.
                    p_servicios.AddAuthorization();
                    break;
                case AutorizacionEstandar.Requisitos:
                    // Requisitos adds the policy provider and handler as singletons but does not
                    // call AddAuthorization, so used alone it registers none of the services that
                    // call adds.
                    p_servicios.AddSingleton<IAuthorizationPolicyProvider, Servicios.ProveedorDePoliticaDeRequisitos>();
                    p_servicios.AddSingleton<IAuthorizationHandler, Handlers.HandlerDeRequisitos>();
                    break;
                default:
                    // Reached only by values outside the two named members, such as a cast
                    // integer.
                    throw new NotImplementedException();
            }
        }
    }

    IList<IConfiguracion> Inyecciones.Configuraciones.IOpcionesConfigurables<IConfiguracion>.Configuraciones
    {
        get => configuraciones;
    }

    private IList<IConfiguracion> configuraciones= new List<IConfiguracion>();

    public void Quita(AutorizacionEstandar p_tipo)
    {
        // The pattern match skips entries added through the interface's live list that are not
        // this private type.
        foreach(var configuracion in configuraciones.Where(c => c is Configuracion v_configuracion && v_configuracion.Tipo== p_tipo).ToList())
        {
            configuraciones.Remove(configuracion);
        }
    }

    public void Usa(AutorizacionEstandar p_tipo)
    {
        configuraciones.Add(new Configuracion(p_tipo));
    }

    internal void Configura(IServiceCollection p_servicios)
    {
        foreach(var configuracion in configuraciones)
        {
            configuracion.Configura(p_servicios);
        }
    }
}
