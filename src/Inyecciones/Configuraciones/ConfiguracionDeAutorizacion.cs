/*
 * Applies authorization options to the service collection by calling their Configura. The provider
 * overload first obtains them from an injection options provider, or makes default ones.
 */
using Dalrazo.Mvc.Configuraciones;

namespace Dalrazo.Inyecciones.Configuraciones;

public static class ConfiguracionDeAutorizacion
{
    public static void ConfiguraAutorizacion(this IServiceCollection p_servicios, OpcionesDeInyeccionDeAutorizacion p_opciones)
        => p_opciones.Configura(p_servicios);

    public static void ConfiguraAutorizacion(this IServiceCollection p_servicios, ProveedorDeOpcionesDeInyeccion p_opciones)
        => p_servicios.ConfiguraAutorizacion(p_opciones.Autorizacion());

    public static OpcionesDeInyeccionDeAutorizacion Autorizacion(this ProveedorDeOpcionesDeInyeccion p_proveedor)
    {
        // If Dame gives null, a new default instance is created, handed to Asigna, and that
        // instance is what the caller receives.
        OpcionesDeInyeccionDeAutorizacion? v_opciones = p_proveedor.Dame<OpcionesDeInyeccionDeAutorizacion>();
        if (v_opciones is null)
        {
            v_opciones = new OpcionesDeInyeccionDeAutorizacion();
            p_proveedor.Asigna<OpcionesDeInyeccionDeAutorizacion>(v_opciones);
        }
        return v_opciones;
    }
}
