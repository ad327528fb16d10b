/*
 * Holds at most one authentication setup and applies it to the service collection. UsaJwtBearer
 * replaces whatever was set before, Quita clears it, and Configura does nothing while nothing is
 * set.
 */
namespace Dalrazo.Mvc.Configuraciones;

public class OpcionesDeInyeccionDeAutenticacion: Inyecciones.Configuraciones.IOpcionesDeInyeccion, Inyecciones.Configuraciones.IOpcionesConfigurablesUnicas<OpcionesDeInyeccionDeAutenticacion.IConfiguracion>
{
    public interface IConfiguracion
    {
        void Configura(IServiceCollection p_servicios);
    }

    private class ConfiguracionJwtBearer: IConfiguracion
    {
        public Autenticacion.Configuraciones.OpcionesDeJwt opciones { get; init; }

        public ConfiguracionJwtBearer(ref Autenticacion.Configuraciones.OpcionesDeJwt p_opciones)
        {
            opciones= p_opciones;
        }

        public void Configura(IServiceCollection p_servicios)
        {
#pragma warning disable
            // Makes Bearer the default scheme for authenticate and challenge as well as the
            // general default, and registers the JWT handler under that same name.
            p_servicios.AddAuthentication(p_opciones =>
            {
                p_opciones.DefaultAuthenticateScheme= "Bearer";
                p_opciones.DefaultScheme= "Bearer";
                p_opciones.DefaultChallengeScheme= "Bearer";
            })
            .AddJwtBearer("Bearer", p_opciones => 
            {
                // SaveToken keeps the validated token in the authentication properties; the
                // delegate runs when the framework builds the handler options, so the validation
                // parameters are read from the stored options then, not during this call.
                p_opciones.SaveToken= true;
                p_opciones.TokenValidationParameters= opciones.DameParametrosDeValidacionDeAcceso();
            });
#pragma warning restore
        }
    }

    IConfiguracion Inyecciones.Configuraciones.IOpcionesConfigurablesUnicas<IConfiguracion>.Configuracion { get => configuracion; set => configuracion= value; }

    private IConfiguracion configuracion;

    public void Quita()
    {
        configuracion= null;
    }

    public void UsaJwtBearer(ref Autenticacion.Configuraciones.OpcionesDeJwt p_opciones)
    {
        configuracion= new ConfiguracionJwtBearer(ref p_opciones);
    }

    internal void Configura(IServiceCollection p_servicios)
    {
        configuracion?.Configura(p_servicios);
    }
}
