/*
 * Fetches the static-file options from a configuration options provider, or creates default ones,
 * and passes the IApplicationBuilder to the options' own Configura.
 */
using Dalrazo.Mvc.Configuraciones;

namespace Dalrazo.Inyecciones.Configuraciones;

public static class ConfiguracionDeArchivosEstaticos
{
    public static void ConfiguraArchivosEstaticos(this IApplicationBuilder p_aplicacion, OpcionesDeConfiguracionDeArchivosEstaticos p_opciones)
        => p_opciones.Configura(p_aplicacion);

    public static void ConfiguraArchivosEstaticos(this IApplicationBuilder p_aplicacion, ProveedorDeOpcionesDeConfiguracion p_opciones)
        => p_aplicacion.ConfiguraArchivosEstaticos(p_opciones.ArchivosEstaticos());

    public static OpcionesDeConfiguracionDeArchivosEstaticos ArchivosEstaticos(this ProveedorDeOpcionesDeConfiguracion p_proveedor)
    {
        // When Dame yields null, a fresh default instance is made and handed to Asigna. That same
        // instance is returned, so the caller always gets an object it can adjust.
        OpcionesDeConfiguracionDeArchivosEstaticos? v_opciones = p_proveedor.Dame<OpcionesDeConfiguracionDeArchivosEstaticos>();
        if (v_opciones is null)
        {
            v_opciones = new OpcionesDeConfiguracionDeArchivosEstaticos();
            p_proveedor.Asigna<OpcionesDeConfiguracionDeArchivosEstaticos>(v_opciones);
        }
        return v_opciones;
    }
}
