/*
 * Applies authentication options to the service collection through their Configura. The provider
 * overload first gets those options from an injection options provider, creating defaults when
 * none are stored.
 */
using Dalrazo.Mvc.Configuraciones;

namespace Dalrazo.Inyecciones.Configuraciones;

public static class ConfiguracionDeAutenticacion
{
    public static void ConfiguraAutenticacion(this IServiceCollection p_servicios, OpcionesDeInyeccionDeAutenticacion p_opciones)
        => p_opciones.Configura(p_servicios);

    public static void ConfiguraAutenticacion(this IServiceCollection p_servicios, ProveedorDeOpcionesDeInyeccion p_opciones)
        => p_servicios.ConfiguraAutenticacion(p_opciones.Autenticacion());

    public static OpcionesDeInyeccionDeAutenticacion Autenticacion(this ProveedorDeOpcionesDeInyeccion p_proveedor)
    {
        // A null from Dame means none are stored yet, so a new default is created, passed to
        // Asigna and returned.
        OpcionesDeInyeccionDeAutenticacion? v_opciones = p_proveedor.Dame<OpcionesDeInyeccionDeAutenticacion>();
        if (v_opciones is null)
        {
            v_opciones = new OpcionesDeInyeccionDeAutenticacion();
            p_proveedor.Asigna<OpcionesDeInyeccionDeAutenticacion>(v_opciones);
        }
        return v_opciones;
    }
}
